using System.Diagnostics;

namespace ZalneNo
{
	/// <summary>
	/// The total processor load, from the "Processor / % Processor Time / _Total" counter.
	/// </summary>
	public class CpuLoadCounter
	{
		private PerformanceCounter totalLoad = new PerformanceCounter("Processor", "% Processor Time", "_Total");

		// Load in percent since the previous query
		public float Query()
		{
			return totalLoad.NextValue();
		}
	}
}
