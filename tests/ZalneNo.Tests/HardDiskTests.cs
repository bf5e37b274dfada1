/*
 * Checks that the hard disk settings reach both the settings file and the drive, read back through
 * the drive's IDENTIFY data. Idle times for mains and battery, the APM level and the acoustic
 * level are chosen from their combos. A drive that refuses the acoustic command must leave the
 * combo and the setting unchanged. A second test switches the power source and counts the six
 * monitor passes needed for the battery idle time, then the mains one, to be applied.
 */
using System.Windows.Forms;
using Xunit;

namespace ZalneNo.Tests
{
	[Collection("ZalneNo")]
	public class HardDiskTests
	{
		private readonly Program program;

		public HardDiskTests(Program program)
		{
			this.program = program;
		}

		// A word of the drive's IDENTIFY data, as the drive reports it now
		private int IdentifyWord(int word)
		{
			byte[] data = new byte[512];
			Assert.True((bool)Program.Call(program.Form.DiskDrive, "SendCommand", (byte)0xEC, (byte)0, (byte)1, data));
			// IDENTIFY data is 16-bit little-endian words: word n is byte 2n as the low half and
			// byte 2n+1 as the high half.
			return data[word * 2] | data[word * 2 + 1] << 8;
		}

		[Fact]
		public void IdleTimesApmAndAcousticLevelsGoToTheDriveAndTheSettings()
		{
			MainForm form = program.Form;
			program.ShowTab(5);
			Program.SetHardware("ac_line", 1);
			program.Run(() => program.Get<ComboBox>("idleOnMainsCombo").SelectedIndex = 3);
			Assert.Equal("60", program.Setting("HDControl", "HDidleTimeOnlie"));
			Assert.Equal(60, IdentifyWord(129));
			program.Run(() => program.Get<ComboBox>("idleOnBatteryCombo").SelectedIndex = 8);
			Assert.Equal("242", program.Setting("HDControl", "HDidleTimeBattery"));
			// On mains the battery choice is only stored; the drive keeps the mains value of 60.
			Assert.Equal(60, IdentifyWord(129));
			program.Run(() => program.Get<ComboBox>("apmComboBox").SelectedIndex = 2);
			Assert.Equal("254", program.Setting("HDControl", "HDadvancedPowerManagement"));
			Assert.Equal(254, IdentifyWord(91));

			ComboBox acoustic = program.Get<ComboBox>("acousticCombo");
			program.Run(() => acoustic.SelectedIndex = 1);
			Assert.Equal("128", program.Setting("HDControl", "HDacousticManagement"));
			// Only the low byte of word 94 holds the level compared here.
			Assert.Equal(128, IdentifyWord(94) & 0xFF);
			Program.SetHardware("drive_refuses_acoustic", 1);
			try
			{
				program.Run(delegate ()
				{
					acoustic.SelectedIndex = 2;
					// A refused command puts the combo back on its previous entry.
					Assert.Equal(1, acoustic.SelectedIndex);
				});
				// The setting also keeps the 128 of the last accepted level.
				Assert.Equal("128", program.Setting("HDControl", "HDacousticManagement"));
			}
			finally
			{
				Program.SetHardware("drive_refuses_acoustic", 0);
			}
			string details = program.Run(() => program.Get<ToolTip>("toolTip").GetToolTip(program.Get<PictureBox>("profilePictureBoxE")));
			// The picture box's tooltip names the drive's model, serial number and firmware
			// revision.
			Assert.Equal("Physical Hard Drive 0 details\n  Model: SIMULATED ATA DISK 60GB\n  Serial Number: SIM0123456789\n  Firmware Revision: SIM1.00", details);
		}

		[Fact]
		public void BatteryIdleTimeIsAppliedWhenThePowerSourceChanges()
		{
			MainForm form = program.Form;
			program.ShowTab(5);
			program.Run(delegate ()
			{
				program.Get<ComboBox>("idleOnMainsCombo").SelectedIndex = 1;
				program.Get<ComboBox>("idleOnBatteryCombo").SelectedIndex = 7;
			});
			// On mains, mains entry 1 gives 24.
			Assert.Equal(24, IdentifyWord(129));
			Program.SetHardware("ac_line", 0);
			try
			{
				// The monitor checks the power source every sixth pass
				for (int i = 0; i < 6; i++)
				{
					program.Tick();
				}
				// After the sixth pass on battery, battery entry 7 gives 241.
				Assert.Equal(241, IdentifyWord(129));
			}
			finally
			{
				Program.SetHardware("ac_line", 1);
			}
			// Back on mains, another six passes are needed before 24 returns.
			for (int i = 0; i < 6; i++)
			{
				program.Tick();
			}
			Assert.Equal(24, IdentifyWord(129));
		}
	}
}
