using System.Runtime.InteropServices;

namespace ZalneNo
{
	public enum PowerActions
	{
		Shutdown = 0x01
	}

	/// <summary>
	/// Ends the Windows session: used by the overheat countdown to shut the notebook down.
	/// </summary>
	public class PowerControl
	{
		private const uint ForceFlag = 0x04;
		private const uint ReasonHardwareIssue = 0x00010000;

		[DllImport("user32.dll")]
		private static extern bool ExitWindowsEx(uint flags, uint reason);

		public static bool ExitWindows(PowerActions action, bool force)
		{
			uint flags = (uint)action;
			if (force)
			{
				flags |= ForceFlag;
			}
			return ExitWindowsEx(flags, ReasonHardwareIssue);
		}
	}
}
