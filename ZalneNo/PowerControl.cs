/*
 * Shuts Windows down through ExitWindowsEx after trying to enable the process's shutdown
 * privilege. ExitWindows builds the flag word from the action and adds the force bit when asked.
 * It then opens the current process token, looks up the privilege's LUID into the one-entry
 * privilege structure and enables it. The shutdown request is made whether or not those privilege
 * steps succeeded.
 */
using System;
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
		private const uint TokenAdjustPrivileges = 0x20;
		private const uint TokenQuery = 0x08;
		private const uint PrivilegeEnabled = 0x02;

		// TOKEN_PRIVILEGES with one privilege
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct TokenPrivileges
		{
			public uint Count;
			/// <summary>
			/// Pack = 4 puts this 8-byte LUID at offset 4, right after Count, matching the native
			/// structure whose LUID is two 32-bit halves; default packing would place it at offset
			/// 8.
			/// </summary>
			public long Luid;
			public uint Attributes;
		}

		[DllImport("user32.dll")]
		private static extern bool ExitWindowsEx(uint flags, uint reason);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GetCurrentProcess();

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool OpenProcessToken(IntPtr process, uint desiredAccess, out IntPtr token);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges newState, int length, IntPtr previousState, IntPtr returnLength);

		public static bool ExitWindows(PowerActions action, bool force)
		{
			// The enum value is the flag word itself: Shutdown gives 0x01, and with force it
			// becomes 0x01 | 0x04 = 0x05.
			uint flags = (uint)action;
			if (force)
			{
				flags |= ForceFlag;
			}
			// Windows NT shuts down only for a process that has enabled its shutdown privilege
			IntPtr token;
			TokenPrivileges privileges = new TokenPrivileges();
			privileges.Count = 1;
			privileges.Attributes = PrivilegeEnabled;
			// The && skips the lookup when the token can't be opened, and the lookup writes the
			// LUID straight into the structure's field.
			if (OpenProcessToken(GetCurrentProcess(), TokenAdjustPrivileges | TokenQuery, out token) && LookupPrivilegeValue(null, "SeShutdownPrivilege", out privileges.Luid))
			{
				// A length of 0 and null pointers ask for no copy of the previous privileges;
				// whatever this returns, the shutdown request below is still made.
				AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero);
			}
			// ExitWindowsEx starts the shutdown and returns at once, so true means the request was
			// accepted, not that the session has ended.
			return ExitWindowsEx(flags, ReasonHardwareIssue);
		}
	}
}
