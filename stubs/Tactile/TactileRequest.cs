// Stand-in for the maker's TactileRequest: an HTTP GET/POST over UnityEngine.WWW, polled once a frame from the caller's fiber.
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;

public static class TactileRequest
{
	private static Func<bool> holdWhile;
	private static float timeoutSeconds;
	private static int retries;

	/// <summary>
	/// Requests wait to start while holdWhile is true; an attempt that errs or runs longer than
	/// timeout seconds is retried up to retries times.
	/// </summary>
	public static void Configure(Func<bool> holdWhile, float timeout, int retries)
	{
		TactileRequest.holdWhile = holdWhile;
		timeoutSeconds = timeout;
		TactileRequest.retries = retries;
	}

	public static IEnumerator Run(string url, Action<WWW> callback)
	{
		return Run(url, null, callback);
	}

	public static IEnumerator Run(string url, WWWForm form, Action<WWW> callback)
	{
		WWW request = null;
		for (int attempt = 0; attempt <= retries; attempt++)
		{
			while (holdWhile != null && holdWhile())
			{
				yield return null;
			}
			request = form != null ? new WWW(url, form) : new WWW(url);
			Stopwatch clock = Stopwatch.StartNew();
			while (!request.isDone && (timeoutSeconds <= 0f || clock.Elapsed.TotalSeconds < timeoutSeconds))
			{
				yield return null;
			}
			if (request.isDone && request.error == null)
			{
				break;
			}
		}
		if (callback != null)
		{
			callback(request);
		}
	}
}
