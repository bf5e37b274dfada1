/*
 * Checks that monitor passes show the hardware readings through the shared program. After the
 * passes, the temperature labels, the multiplier, voltage, load, engine clock and tray text must
 * all match. A new CPU temperature must then update its label and replace the tray icon. When the
 * sensor stops answering, the last reading must stay on screen.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace ZalneNo.Tests
{
	[Collection("ZalneNo")]
	public class MonitoringTests
	{
		private readonly Program program;

		public MonitoringTests(Program program)
		{
			this.program = program;
		}

		[Fact]
		public void LabelsAndTrayTextsFollowTheHardware()
		{
			MainForm form = program.Form;
			Program.SetHardware("cpu_temp", 57);
			Program.SetHardware("board_temp", 44);
			program.Run(() => program.Get<MenuItem>("OptionsMenuItem").PerformClick());
			program.Tick();
			program.Tick();
			program.Run(delegate ()
			{
				Assert.True(form.Visible);
				Assert.Equal("57°C", program.Get<Label>("cpuTemperatureLabel").Text);
				Assert.Equal("44°C", program.Get<Label>("boardTemperatureLabel").Text);
				form.VoltageControl.ReadMsrRegisters();
				// With a StepCode of 8, this label reads "800MHz (8x)".
				Assert.Equal(form.VoltageControl.StepCode * 100 + "MHz (" + form.VoltageControl.StepCode + "x)", program.Get<Label>("profileLabelH").Text);
				Assert.Equal(form.VoltageControl.GetVoltageText(form.VoltageControl.VidCode), form.StatusLabel.Text);
				Assert.Equal(form.VoltageControl.StepCode + "x", form.ApmValueLabel.Text);
				Assert.EndsWith("%", program.Get<Label>("cpuLoadLabel").Text);
				uint engine = form.Tuner.Clock.EngineClock;
				// The engine clock is in hundredths of MHz, so 33750 is shown as "337.50MHz".
				Assert.Equal(engine / 100 + "." + (engine % 100).ToString("D2") + "MHz", program.Get<Label>("coreClockLabel").Text);
				Assert.Contains("Clock: " + form.VoltageControl.StepCode * 100 + "MHz", form.TrayIcon.Text);
				Assert.Contains("Voltage: " + form.VoltageControl.GetVoltageText(form.VoltageControl.VidCode), form.TrayIcon.Text);
			});
			// The current icon object is kept so the next pass can be shown to set a different
			// one.
			Icon before = program.Run(() => form.TrayIcon.Icon);
			Program.SetHardware("cpu_temp", 63);
			program.Tick();
			program.Run(delegate ()
			{
				Assert.Equal("63°C", program.Get<Label>("cpuTemperatureLabel").Text);
				Assert.NotSame(before, form.TrayIcon.Icon);
			});

			// A sensor that does not answer gives no reading: the last one stays
			Program.SetHardware("sensor_silent", 1);
			try
			{
				program.Tick();
				program.Run(() => Assert.Equal("63°C", program.Get<Label>("cpuTemperatureLabel").Text));
			}
			finally
			{
				// The sensor answers again so later tests get readings.
				Program.SetHardware("sensor_silent", 0);
			}
		}
	}
}
