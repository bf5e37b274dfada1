/*
 * Checks the fan temperatures and fan control through the shared program. Entering temperatures
 * stores them, and an entry that is refused brings an error box and keeps the old value. Turning
 * fan control on starts the escort process with this process's id and the SMBus base. Each monitor
 * pass then writes a limit to sensor register 13, which SensorRegister reads back through the
 * tuner's own SMBus read. The menu item turns control off, ends the escort, and finally the shared
 * CPU temperature goes back to 50.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;

namespace ZalneNo.Tests
{
	[Collection("ZalneNo")]
	public class FanTests
	{
		private readonly Program program;

		public FanTests(Program program)
		{
			this.program = program;
		}

		private byte SensorRegister(byte register)
		{
			// The last element is the out parameter; reflection writes the value read back into
			// this array, which is why it is returned from arguments[3].
			object[] arguments = new object[] { program.Form.Tuner.PciInfo.SmbusBase, register, (byte)0x4C, (byte)0 };
			Assert.True((bool)Program.Call(program.Form.Tuner, "TrySmbusRead", arguments));
			return (byte)arguments[3];
		}

		[Fact]
		public void TemperaturesAreAskedForAndRefusedOutsideTheirRange()
		{
			program.ShowTab(3);
			Label off = program.Get<Label>("fanOffTemperatureLabel");
			program.RunAnswering(() => Program.Click(off), dialog => Program.Answer(dialog, "40"));
			Assert.Equal("40", program.Setting("FanTemp", "FanOffTemp"));
			string message = null;
			// The second entry brings the input dialog and then an error box, and both are
			// answered in that order.
			List<string> seen = program.RunAnswering(() => Program.Click(off), dialog => Program.Answer(dialog, "50"), box => { message = Program.MessageText(box); box.Close(); });
			Assert.Equal(new[] { "InputDialog", "MessageBoxForm" }, seen);
			Assert.Equal("ERROR -> Wrong temperature input!", message);
			// The refused 50 leaves the stored OFF temperature at 40.
			Assert.Equal("40", program.Setting("FanTemp", "FanOffTemp"));
			program.RunAnswering(() => Program.Click(program.Get<Label>("fanOnTemperatureLabel")), dialog => Program.Answer(dialog, "58"));
			Assert.Equal("58", program.Setting("FanTemp", "FanOnTemp"));
			program.Run(() => Assert.Equal("40°C", off.Text));
		}

		[Fact]
		public void FanControlRunsTheEscortAndWritesTheThresholdsForTheTemperature()
		{
			MainForm form = program.Form;
			program.ShowTab(3);
			program.RunAnswering(() => Program.Click(program.Get<Label>("fanOffTemperatureLabel")), dialog => Program.Answer(dialog, "40"));
			program.RunAnswering(() => Program.Click(program.Get<Label>("fanOnTemperatureLabel")), dialog => Program.Answer(dialog, "58"));
			Program.SetHardware("cpu_temp", 50);
			program.Run(() => program.Get<CheckBox>("fanControlCheckBox").Checked = true);
			Assert.Equal("1", program.Setting("FanTemp", "FancntlEnable"));
			Process escort = program.Get<Process>("FanControlProcess");
			Assert.False(escort.HasExited);
			// The escort gets the process id and the SMBus base in decimal, separated by one
			// space.
			Assert.Equal("SP35CPID=" + Process.GetCurrentProcess().Id + " SMBADR=" + form.Tuner.PciInfo.SmbusBase, escort.StartInfo.Arguments);
			program.Run(() => Assert.True(program.Get<MenuItem>("fanControlMenuItem").Checked));

			// Below the ON temperature the sensor's limit is the ON temperature; from it on, the OFF one
			program.Tick();
			Assert.Equal(58, SensorRegister(13));
			Program.SetHardware("cpu_temp", 59);
			program.Tick();
			Assert.Equal(40, SensorRegister(13));
			Program.SetHardware("cpu_temp", 45);
			program.Tick();
			// At 45, between OFF and ON, the limit stays at the OFF value set at 59; it does not
			// go back to ON on the way down.
			Assert.Equal(40, SensorRegister(13));
			Program.SetHardware("cpu_temp", 40);
			program.Tick();
			// Only when the temperature reaches the OFF value of 40 does the limit return to the
			// ON value of 58.
			Assert.Equal(58, SensorRegister(13));

			Process running = Process.GetProcessById(escort.Id);
			program.Run(() => program.Get<MenuItem>("fanControlMenuItem").PerformClick());
			// Turning fan control off from the menu must end the escort within five seconds.
			Assert.True(running.WaitForExit(5000));
			Assert.Equal("0", program.Setting("FanTemp", "FancntlEnable"));
			// This brings back the 50 °C that the shared program starts with, for later tests.
			Program.SetHardware("cpu_temp", 50);
		}
	}
}
