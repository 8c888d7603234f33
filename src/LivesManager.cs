/*
 * Empty class whose only member is a constructor with no body.
 */
using UnityEngine;

public class LivesManager
{
    public LivesManager()
    {
    }

}
