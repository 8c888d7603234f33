/*
 * Abstract contract for interstitial ad providers: check availability for a game location, then
 * show an ad as a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class AdProviderInterstitials
{
    public abstract bool IsAvailable(string gameLocation);
    public abstract IEnumerator Show(string gameLocation, bool requireCached, System.Func<bool> shouldShowCallback);
}
