/*
 * Static wrapper that forwards push registration, registration-id lookup and notification clearing
 * to an Android Java plugin object fetched once in the static constructor. Off Android every call
 * returns early, and getRegistrationId returns an empty string.
 */
using UnityEngine;

public class ADMAndroid
{
    static AndroidJavaObject _plugin;

    static ADMAndroid() 
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        // Stays null on other platforms; each method's platform check keeps it from being called
        // there.
        _plugin = AndroidPluginManager.GetPlugin("dk.tactile.adm.ADMPlugin");
    }

    public static string getMessagingProviderId()
    {
        // Constant tag, returned on any platform without touching the plugin.
        return "ADM";
    }

    public static string getRegistrationId()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return string.Empty;
        }
        return _plugin.Call<string>("getRegistrationId", new object[0]);
    }

    public static void registerForPush()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        _plugin.Call("registerForPush", new object[0]);
    }

    public static void clearNotifications()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        _plugin.Call("clearNotifications", new object[0]);
    }
}
