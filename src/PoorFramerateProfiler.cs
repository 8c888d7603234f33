/*
 * Tracks frame times from a Stopwatch. Each Update call feeds the gap since the last call into the
 * current Period, which counts frames, keeps the min and max, and counts frames over 20 ms and
 * over 50 ms. Once the watch passes 15 s the period is closed, a summary of every period so far is
 * logged, and Reset starts a fresh period and restarts the watch. Periods are never dropped, so
 * each log has one column per period, joined by " | ".
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;

public class PoorFramerateProfiler
{
	private Stopwatch watch;
	private TimeSpan lastTimeStamp;
	private List<Period> profilePeriods;
	private Period currentPeriod;
	private string name;

	private class Period
	{
	    public int frameCounter;
	    public int poorFramesCounter;
		public int poorExtremeFramesCounter;
	     public double minTime;
	     public double maxTime;
	    private double totalSeconds;
	    
		public Period()
		{
		    frameCounter = 0;
		    poorFramesCounter = 0;
			poorExtremeFramesCounter = 0;
		    minTime = Double.MaxValue;
		    maxTime = 0.0;
		}
		
		public void Profile( TimeSpan deltaElapsed )
		{
		    ++frameCounter;
		    double milliseconds = deltaElapsed.TotalMilliseconds;
		    if (milliseconds > maxTime) maxTime = milliseconds;
		    if (milliseconds < minTime) minTime = milliseconds;
		    if (milliseconds > timeConsideredPoorFramerate) ++poorFramesCounter;
			if (milliseconds > timeConsideredExtremePoorFramerate) ++poorExtremeFramesCounter;
		}
	    public void Stop(double totalSeconds)
	    {
	        this.totalSeconds = totalSeconds;
	    }

		public void Debug(string[] texts, int index)
		{
			string debugText= "";
		    // Percentages are of this period's frames; e.g. 45 poor frames out of 900 gives
		    // "(45=5.0%)", and 900 frames over 15.0 s gives 60.000 average fps.
		    double ppoorframes = (double)poorFramesCounter / (double)frameCounter * 100.0;
			double pextreme = (double)poorExtremeFramesCounter / (double)frameCounter * 100.0;
			
			texts[0] += debugText+ frameCounter + " | ";
			texts[1] += debugText+ String.Format("({0}={1}%) | ", 
			                                     poorFramesCounter, ppoorframes.ToString("0.0") );
			texts[2] += debugText+ String.Format("({0}={1}%) | ",
			                                     poorExtremeFramesCounter, pextreme.ToString("0.0") );
			texts[3] += debugText+ minTime.ToString("0.000")+ " | ";
			texts[4] += debugText+ maxTime.ToString("0.000")+ " | ";
			texts[5] += debugText+ (frameCounter / totalSeconds).ToString("0.000") + " | ";
		}
	}
	
	public PoorFramerateProfiler()
	{
		watch = new Stopwatch();
		name = CreateProfilerName();
	    profilePeriods = new List<Period>();
		Reset ();
	}
	
	//ProfilerConstants.
	static double timeConsideredPoorFramerate = 20.0;
	/// <summary>
	/// Thresholds are milliseconds, compared with each frame's gap; being static, they are shared
	/// by all profilers and read directly by Period.
	/// </summary>
	static double timeConsideredExtremePoorFramerate = 50.0;
	static TimeSpan timeToMeasure = TimeSpan.FromSeconds(15);
	
	public void Update()
	{
		//Profiling
		TimeSpan nowTime = watch.Elapsed;
		// lastTimeStamp is zero right after Reset, so the first frame of a period is timed from
		// the watch restart.
		TimeSpan deltaElapsed = nowTime - lastTimeStamp;
		lastTimeStamp = nowTime;

		//Profile current frame.
		currentPeriod.Profile(deltaElapsed);
		
		//See if next period has arrived.
		if (nowTime > timeToMeasure)
	    {
	        // DebugLog reads the watch before Reset restarts it, so the total it prints is this
	        // period's length.
	        currentPeriod.Stop(nowTime.TotalSeconds);
	        DebugLog();
	        Reset();
	    }
	}

	private void Reset()
	{
	    currentPeriod = new Period();
		profilePeriods.Add(currentPeriod);
		watch.Reset();
		watch.Start();	
		lastTimeStamp = new TimeSpan(0);
	}
	
	private void DebugLog()
	{
	    double totalSeconds = watch.Elapsed.TotalSeconds;

		// Entries start null; += on a null string acts as on an empty one, so each row builds up
		// from nothing.
		string[] texts = new string[6];
		for (int i=0; i < profilePeriods.Count; ++i)
		{
			profilePeriods[i].Debug(texts, i+1);
		}


		string log = string.Empty;
		log += "Profiling Summery:\n\n";
		log += name;
		log += "\n";
		log += String.Format("Total time: {0}\n",
		                     totalSeconds.ToString("0.000") );
		log += String.Format("Total frames: {0}\n", texts[0]);
		log += String.Format("Poor frames (time>{0}ms): {1}\n",
		                     timeConsideredPoorFramerate.ToString("0.0"), texts[1] );
		log += String.Format("Extremely poor frames (time>{0}ms): {1}\n",
		                     timeConsideredExtremePoorFramerate.ToString("0.0"), texts[2] );
		log += String.Format("Min time : {0}\n", texts[3]);
		log += String.Format("Max time : {0}\n", texts[4]);
		log += String.Format("Average fps : {0}\n", texts[5]);

		UnityEngine.Debug.Log(log);
	}

	private string CreateProfilerName()
	{
		string name = string.Empty;
		string retChar = "\n";
		
		// name starts empty, so this always returns "Nothing" plus a newline.
		if (string.IsNullOrEmpty(name))
		{
			name = "Nothing"+retChar;
		}
		return name;
	}
	
	private string CreateProfileNameAdProviders()
	{
		string name = string.Empty;
		string retChar = "\n";
		
		return name;
	}	
}
