// Stand-in for ZalneNo_Escort.exe, the process that stays beside ZalneNo.exe while it controls
// the notebook fan. It takes SP35CPID=<pid> and SMBADR=<SMBus base>, stays while that process
// runs and exits when it ends.
using System;
using System.Diagnostics;
using System.Threading;

namespace ZalneNo_Escort
{
	public static class EscortProgram
	{
		private const string ProcessIdPrefix = "SP35CPID=";
		private const string SmbusAddressPrefix = "SMBADR=";

		public static int Main(string[] args)
		{
			int processId = 0;
			int smbusBase = 0;
			foreach (string argument in args)
			{
				if (argument.StartsWith(ProcessIdPrefix))
				{
					int.TryParse(argument.Substring(ProcessIdPrefix.Length), out processId);
				}
				else if (argument.StartsWith(SmbusAddressPrefix))
				{
					int.TryParse(argument.Substring(SmbusAddressPrefix.Length), out smbusBase);
				}
			}
			if (processId == 0 || smbusBase == 0)
			{
				Console.Error.WriteLine("usage: ZalneNo_Escort.exe " + ProcessIdPrefix + "<pid> " + SmbusAddressPrefix + "<base>");
				return 1;
			}
			while (true)
			{
				try
				{
					if (Process.GetProcessById(processId).HasExited)
					{
						return 0;
					}
				}
				catch (ArgumentException)
				{
					return 0;
				}
				Thread.Sleep(500);
			}
		}
	}
}
