using UnityEngine;


public static class TactileBuildRuntimeSupport
{
    public static void DumpScriptConfig()
    {
        
        var str = string.Empty;

#if UNITY_ANDROID
        str += "UNITY_ANDROID ";
#endif
#if IS_APPSTORE_BUILD
        str += "IS_APPSTORE_BUILD ";
#endif            
#if ANDROID_AMAZON
        str += "ANDROID_AMAZON ";
#endif            
    }
}
