/*
 * Abstract contract for video ad providers, whose Show coroutine reports its outcome through a
 * callback taking two flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class AdProviderVideos
{
    public abstract bool IsAvailable(string gameLocation);
    public abstract IEnumerator Show(string gameLocation, System.Func<bool, bool, bool> didComplete);
}
