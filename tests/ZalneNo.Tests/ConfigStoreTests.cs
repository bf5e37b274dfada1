/*
 * Checks that values written through one ConfigStore are read back as text by a new instance on
 * the same file. A missing key gives the default, and a key looked up in another section also
 * gives the default. The file has a unique name and is deleted from the base directory afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace ZalneNo.Tests
{
	public class ConfigStoreTests
	{
		[Fact]
		public void ValuesWrittenAreReadBackAfterARestart()
		{
			string name = "config-test-" + Guid.NewGuid().ToString("N") + ".ini";
			try
			{
				ConfigStore config = new ConfigStore(name);
				Assert.Equal("none", config.ReadValue("ATImaxClock", "ATImaxClockXCLK", "none"));
				config.WriteValue("ATImaxClock", "ATImaxClockXCLK", 45000L);
				config.WriteValue("FanTemp", "FanOnTemp", (byte)55);
				config.WriteValue("ATImaxClock", "ATImaxClockEnable", "1");
				// This second write to the same key replaces the 45000 written above.
				config.WriteValue("ATImaxClock", "ATImaxClockXCLK", 50000);

				ConfigStore restarted = new ConfigStore(name);
				Assert.Equal("50000", restarted.ReadValue("ATImaxClock", "ATImaxClockXCLK", ""));
				Assert.Equal("1", restarted.ReadValue("ATImaxClock", "ATImaxClockEnable", ""));
				Assert.Equal("55", restarted.ReadValue("FanTemp", "FanOnTemp", ""));
				Assert.Equal("", restarted.ReadValue("FanTemp", "ATImaxClockEnable", ""));
			}
			finally
			{
				File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
			}
		}
	}
}
