using System;
using System.Diagnostics;

/// <summary>
/// Times the block of a using statement and reports it to BasicProfiler.
/// </summary>
public class BasicProfilerTimer : IDisposable
{
	private readonly string name;
	private readonly Stopwatch stopwatch;

	public BasicProfilerTimer(string name)
	{
		this.name = name;
		stopwatch = Stopwatch.StartNew();
	}

	public void Dispose()
	{
		stopwatch.Stop();
		BasicProfiler.Report(name, stopwatch.Elapsed.TotalMilliseconds);
	}
}
