/*
 * Checks graphics clock control through the shared running program. It turns ATI control on with
 * an idle time of 1, idles past that time to drop both clocks, and returns to activity to restore
 * them. It then enters maximum clocks through the overclock dialog and clocks down from the tray
 * menu. Clocks() reads the engine and memory clocks on the UI thread, in hundredths of MHz. The
 * finally block turns every option off again, so later tests in the collection see the normal
 * clocks.
 */
using System.Windows.Forms;
using Xunit;

namespace ZalneNo.Tests
{
	[Collection("ZalneNo")]
	public class AtiTests
	{
		private readonly Program program;

		public AtiTests(Program program)
		{
			this.program = program;
		}

		private uint[] Clocks()
		{
			return program.Run(() => new uint[] { program.Form.Tuner.Clock.EngineClock, program.Form.Tuner.Clock.MemoryClock });
		}

		[Fact]
		public void IdleClockDownAndMaxClocksSetThePllToTheNearestClocks()
		{
			MainForm form = program.Form;
			program.ShowTab(4);
			Program.SetHardware("idle_seconds", 0);
			program.Run(() => program.Get<CheckBox>("atiControlCheckBox").Checked = true);
			Assert.Equal("1", program.Setting("ATIcntl", "ATIcntlEnable"));
			program.RunAnswering(() => Program.Click(program.Get<Label>("idleLabel")), dialog => Program.Answer(dialog, "1"));
			Assert.Equal("1", program.Setting("ATIcntl", "ATIcntlIdleTime"));
			try
			{
				// Idle past the idle time: the lowest clocks, 105 MHz on the stand-in's 2.25 / 4.5 MHz steps
				Program.SetHardware("idle_seconds", 120);
				program.Tick();
				Assert.Equal(new uint[] { 10575, 10350 }, Clocks());
				Program.SetHardware("idle_seconds", 0);
				program.Tick();
				// With no idle time left, the normal clocks of 337.50 and 225.00 MHz come back.
				Assert.Equal(new uint[] { 33750, 22500 }, Clocks());

				program.RunAnswering(() => Program.Click(program.Get<Label>("trayLabelB")), delegate (Form dialog)
				{
					ClockOverclockForm overclock = (ClockOverclockForm)dialog;
					overclock.CoreClockInput.Value = 400;
					overclock.MemoryClockInput.Value = 250;
					overclock.OkButton.PerformClick();
				});
				// Settings keep clocks in hundredths of MHz, so the 400 entered becomes 40000.
				Assert.Equal("40000", program.Setting("ATImaxClock", "ATImaxClockXCLK"));
				Assert.Equal("25000", program.Setting("ATImaxClock", "ATImaxClockMCLK"));
				program.Run(() => Assert.Equal("(400.00 MHz / 250.00 MHz)", program.Get<Label>("trayLabelB").Text));
				program.Run(() => form.MaxClockCheckBox.Checked = true);
				Assert.Equal("1", program.Setting("ATImaxClock", "ATImaxClockEnable"));
				// Enabling the maximum sets the nearest steps: 400 / 2.25 = 177.8 rounds to 178
				// steps, 400.50 MHz; 250 / 4.5 = 55.6 rounds to 56 steps, 252.00 MHz.
				Assert.Equal(new uint[] { 40050, 25200 }, Clocks());

				// Clock down all the time, from the tray menu
				program.Run(() => form.clockDownMenuItem.PerformClick());
				Assert.Equal("1", program.Setting("ATIcntl", "ATIcntlClkDown"));
				Assert.Equal(new uint[] { 10575, 10350 }, Clocks());
				// While clock-down is on, the ATI control box can't be changed.
				program.Run(() => Assert.False(program.Get<CheckBox>("atiControlCheckBox").Enabled));
			}
			finally
			{
				// Turning all three options off returns the shared program to its normal clocks,
				// which are checked after this block.
				program.Run(delegate ()
				{
					program.Get<CheckBox>("ClockDownCheckBox").Checked = false;
					form.MaxClockCheckBox.Checked = false;
					program.Get<CheckBox>("atiControlCheckBox").Checked = false;
				});
			}
			Assert.Equal(new uint[] { 33750, 22500 }, Clocks());
		}
	}
}
