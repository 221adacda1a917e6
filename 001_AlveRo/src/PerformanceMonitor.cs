/*
 * Times a code section with a Stopwatch that either constructor starts. Stop halts the watch and
 * returns at once for runs under 20 ms.
 */
using System;

namespace AlveRo;

public class PerformanceMonitor
{
	string message;
	bool cutZeros;
	System.Diagnostics.Stopwatch watch;

	public PerformanceMonitor(string message)
	{
		Start(message);
	}

	public PerformanceMonitor(string message, bool cutZeros)
	{
		this.cutZeros = cutZeros;
		Start(message);
	}

	public void Start(string message)
	{
		this.message = message + " ";

		// Each Start creates a new Stopwatch, so restarting discards any earlier elapsed time.
		watch = new System.Diagnostics.Stopwatch();
		watch.Start();
	}

	public void Stop()
	{
		watch.Stop();

		TimeSpan ts = watch.Elapsed;

		if (ts.TotalMilliseconds < 20) return;

		string result = String.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);

	}
}
