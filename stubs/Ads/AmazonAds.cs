// Stand-in for the Amazon mobile ads SDK behind AdProvider.AmazonAds: a cached ad that plays for its length and reports whether the viewer watched it to the end.
using System;
using System.Collections;
using UnityEngine;

public static class AmazonAds
{
	public static bool Cached = true;
	public static bool WatchedToEnd = true;
	public static float AdSeconds = 2f;
	public static int Shown;

	public static IEnumerator Play()
	{
		Shown++;
		float end = Time.realtimeSinceStartup + AdSeconds;
		while (Time.realtimeSinceStartup < end)
		{
			yield return null;
		}
	}
}

public class AmazonAdsVideos : AdProviderVideos
{
	public override bool IsAvailable(string gameLocation)
	{
		return AmazonAds.Cached;
	}

	public override IEnumerator Show(string gameLocation, Func<bool, bool, bool> didComplete)
	{
		if (!AmazonAds.Cached)
		{
			didComplete(false, false);
			yield break;
		}
		yield return AmazonAds.Play();
		didComplete(true, AmazonAds.WatchedToEnd);
	}
}

public class AmazonAdsInterstitials : AdProviderInterstitials
{
	public override bool IsAvailable(string gameLocation)
	{
		return AmazonAds.Cached;
	}

	public override IEnumerator Show(string gameLocation, bool requireCached, Func<bool> shouldShowCallback)
	{
		if ((requireCached && !AmazonAds.Cached) || !shouldShowCallback())
		{
			yield break;
		}
		yield return AmazonAds.Play();
	}
}
