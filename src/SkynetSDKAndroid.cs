#if UNITY_ANDROID && !UNITY_EDITOR
using UnityEngine;

public class SkynetSDKAndroid
{
    private static AndroidJavaObject _plugin;
}
#endif
