using System.Runtime.InteropServices;

namespace ZalneNo
{
	/// <summary>
	/// Whether the notebook runs on mains power, from the system power status.
	/// </summary>
	public class PowerMonitor
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct SystemPowerStatus
		{
			public byte ACLineStatus;
			public byte BatteryFlag;
			public byte BatteryLifePercent;
			public byte Reserved1;
			public int BatteryLifeTime;
			public int BatteryFullLifeTime;
		}

		[DllImport("kernel32.dll")]
		private static extern bool GetSystemPowerStatus(ref SystemPowerStatus status);

		public bool OnAcPower = true;

		public PowerMonitor()
		{
			UpdatePowerStatus();
		}

		public void UpdatePowerStatus()
		{
			SystemPowerStatus status = new SystemPowerStatus();
			if (GetSystemPowerStatus(ref status))
			{
				// 0 = offline, 1 = online, 255 = unknown (taken as mains)
				OnAcPower = status.ACLineStatus != 0;
			}
		}
	}
}
