using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace ZalneNo.Tests
{
	/// <summary>
	/// ZalneNo.exe run as a user runs it, in a folder of its own, with fan control on.
	/// </summary>
	[Collection("ZalneNo")]
	public class OverheatTests
	{
		// The escort process started for the given process
		private static int FindEscort(int processId)
		{
			foreach (string process in Directory.GetDirectories("/proc"))
			{
				try
				{
					string commandLine = File.ReadAllText(Path.Combine(process, "cmdline")).Replace('\0', ' ');
					if (commandLine.Contains("ZalneNo_Escort.exe") && commandLine.Contains("SP35CPID=" + processId + " "))
					{
						return int.Parse(Path.GetFileName(process));
					}
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
			return 0;
		}

		[Fact]
		public void OverheatCountsDownAndAsksForTheShutdownAndTheEscortsEndExits()
		{
			string folder = Program.CopyProgram(new[] { "[FanTemp]", "FancntlEnable=1", "[AutoUpdate]", "AutoUpdateEnable=0" }, new[] { "cpu_temp=95" });
			StringBuilder errors = new StringBuilder();
			Process program = Program.StartCopy(folder);
			program.ErrorDataReceived += delegate (object sender, DataReceivedEventArgs e)
			{
				lock (errors)
				{
					errors.AppendLine(e.Data);
				}
			};
			program.BeginErrorReadLine();
			try
			{
				// Over 90 °C for more than ten passes, then a minute of countdown
				DateTime end = DateTime.Now.AddSeconds(150);
				while (DateTime.Now < end && !errors.ToString().Contains("ExitWindowsEx: shutdown requested (flags 0x5"))
				{
					System.Threading.Thread.Sleep(500);
				}
				Assert.Contains("ExitWindowsEx: shutdown requested (flags 0x5", errors.ToString());
				int escort = FindEscort(program.Id);
				Assert.NotEqual(0, escort);
				Process.GetProcessById(escort).Kill();
				Assert.True(program.WaitForExit(20000));
			}
			finally
			{
				if (!program.HasExited)
				{
					program.Kill();
				}
				Directory.Delete(folder, true);
			}
		}
	}
}
