using System.Diagnostics;

namespace Utils.Profiling
{
	/// <summary>
	/// Measures the real time since it was made.
	/// </summary>
	public class Timer
	{
		readonly Stopwatch _stopwatch = Stopwatch.StartNew();

		public double elapsedSeconds { get { return _stopwatch.Elapsed.TotalSeconds; } }
	}
}
