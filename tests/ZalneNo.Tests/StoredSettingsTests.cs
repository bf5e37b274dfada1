/*
 * Starts separate copies of the program, each in its own folder with a prepared settings.ini, and
 * checks how start-up rewrites stored values that break the rules. CheckAfterStart handles the
 * whole life of a copy: it creates the folder, starts the process, waits until start-up has
 * written settings, and runs the check. Its finally block kills the process and deletes the folder
 * even when an assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ZalneNo.Tests
{
	[Collection("ZalneNo")]
	public class StoredSettingsTests
	{
		// Starts a copy of the program with these settings and checks them once its start has gone through them
		private static void CheckAfterStart(string[] stored, Action<ConfigStore> check)
		{
			string folder = Program.CopyProgram(stored, new string[0]);
			Process program = Program.StartCopy(folder);
			try
			{
				ConfigStore settings = new ConfigStore(Path.Combine(folder, "settings.ini"));
				// None of the prepared files sets AutoStartEnable, so a non-empty value shows that
				// start-up has written settings; the wait is at most 120 × 500 ms = 60 s, and the
				// check runs even if it times out.
				for (int i = 0; i < 120 && settings.ReadValue("AutoStart", "AutoStartEnable", "") == ""; i++)
				{
					Thread.Sleep(500);
				}
				check(settings);
			}
			finally
			{
				program.Kill();
				program.WaitForExit(10000);
				Directory.Delete(folder, true);
			}
		}

		// Stored values that break the rules are replaced at the start by their defaults
		[Fact]
		public void InvalidStoredValuesAreReplacedAtTheStart()
		{
			CheckAfterStart(new[]
			{
				"[ATImaxClock]", "ATImaxClockXCLK=45100", "ATImaxClockMCLK=33000", "ATImaxClockEnable=7",
				"[FanTemp]", "FanOffTemp=50", "FanOnTemp=58",
				"[HDControl]", "HDidleTimeOnlie=7", "HDidleTimeBattery=7", "HDadvancedPowerManagement=255", "HDacousticManagement=100",
				"[ProcessorPolicy]", "ProcessorThrottleAC=4",
				"[CustDynSwitch]", "CustDynSwitchMinMulti=7", "CustDynSwitchMaxMulti=20", "CustDynSwitchMinLoad=75", "CustDynSwitchMaxLoad=80",
				"[SMART]", "HDTempLimit=85",
				"[AutoUpdate]", "AutoUpdateEnable=0"
			}, delegate (ConfigStore settings)
			{
				Assert.Equal("1", settings.ReadValue("AutoStart", "AutoStartEnable", ""));
				// XCLK 45100 comes back as 45000 and MCLK 33000 as 26000, and the switch value 7
				// comes back as 0.
				Assert.Equal("45000", settings.ReadValue("ATImaxClock", "ATImaxClockXCLK", ""));
				Assert.Equal("26000", settings.ReadValue("ATImaxClock", "ATImaxClockMCLK", ""));
				Assert.Equal("0", settings.ReadValue("ATImaxClock", "ATImaxClockEnable", ""));
				// FanOffTemp 50 is replaced by 43 while FanOnTemp 58 is kept.
				Assert.Equal("43", settings.ReadValue("FanTemp", "FanOffTemp", ""));
				Assert.Equal("58", settings.ReadValue("FanTemp", "FanOnTemp", ""));
				// Both idle times were stored as 7 but come back differently: HDidleTimeOnlie as 0
				// and HDidleTimeBattery as 241; APM 255 becomes 128 and acoustic 100 becomes 254.
				Assert.Equal("0", settings.ReadValue("HDControl", "HDidleTimeOnlie", ""));
				Assert.Equal("241", settings.ReadValue("HDControl", "HDidleTimeBattery", ""));
				Assert.Equal("128", settings.ReadValue("HDControl", "HDadvancedPowerManagement", ""));
				Assert.Equal("254", settings.ReadValue("HDControl", "HDacousticManagement", ""));
				Assert.Equal("0", settings.ReadValue("ProcessorPolicy", "ProcessorThrottleAC", ""));
				// MinMulti 7 becomes 6, MinLoad 75 becomes 40 and HDTempLimit 85 becomes 46; the
				// max multiplier and max load are not asserted.
				Assert.Equal("6", settings.ReadValue("CustDynSwitch", "CustDynSwitchMinMulti", ""));
				Assert.Equal("40", settings.ReadValue("CustDynSwitch", "CustDynSwitchMinLoad", ""));
				Assert.Equal("46", settings.ReadValue("SMART", "HDTempLimit", ""));
			});
		}

		// An invalid memory clock is replaced and leaves a valid stored max clock switch as it was
		[Fact]
		public void AnInvalidMemoryClockKeepsTheMaxClocksEnabled()
		{
			CheckAfterStart(new[] { "[ATImaxClock]", "ATImaxClockXCLK=40000", "ATImaxClockMCLK=33000", "ATImaxClockEnable=1", "[AutoUpdate]", "AutoUpdateEnable=0" }, delegate (ConfigStore settings)
			{
				// In the first test the switch held 7 and became 0; here a stored 1 stays 1 while
				// MCLK is replaced.
				Assert.Equal("26000", settings.ReadValue("ATImaxClock", "ATImaxClockMCLK", ""));
				Assert.Equal("1", settings.ReadValue("ATImaxClock", "ATImaxClockEnable", ""));
			});
		}
	}
}
