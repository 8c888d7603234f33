/*
 * Receives remote notification payloads as JSON strings, converts each to a Hashtable and raises
 * one of two static events: one for notifications received at launch, one for the rest. Nothing is
 * raised when no handler is subscribed.
 */
using System;
using System.Collections;
using UnityEngine;
using Prime31;

public class ADMManager : AbstractManager {
    static ADMManager() 
    {
        // Registers this type with the base manager before any static member is first used.
        AbstractManager.initialize(typeof(ADMManager));
    }

    public static event Action<Hashtable> remoteNotificationReceivedAtLaunch;
    public static event Action<Hashtable> remoteNotificationReceived;

    public void remoteNotificationWasReceivedAtLaunch(string json)
    {
        if (remoteNotificationReceivedAtLaunch != null)
        {
            remoteNotificationReceivedAtLaunch(json.hashtableFromJson());
        }
    }
    public void remoteNotificationWasReceived(string json)
    {
        if (remoteNotificationReceived != null)
        {
            remoteNotificationReceived(json.hashtableFromJson());
        }
    }
}
