using UnityEngine;

/// <summary>
/// Where BasicProfilerTimer scopes report; timings go to the log.
/// </summary>
public class BasicProfiler
{
	public static void Report(string name, double milliseconds)
	{
		Debug.Log(string.Format("[Profiler] {0}: {1:0.0} ms", name, milliseconds));
	}
}
