/*
 * Checks custom dynamic switching through the shared program. The maximum load, minimum load and
 * minimum multiplier are chosen from the one shared combo, then their stored values and the step
 * report from the tray picture are checked. One monitor pass on mains must then run the lowest
 * multiplier. The finally block turns switching off and resets the AC throttle combo, so later
 * tests start without them.
 */
using System.Windows.Forms;
using Xunit;

namespace ZalneNo.Tests
{
	[Collection("ZalneNo")]
	public class DynamicSwitchingTests
	{
		private readonly Program program;

		public DynamicSwitchingTests(Program program)
		{
			this.program = program;
		}

		// Clicks a value label and picks an entry of the combo that it opens
		private void Choose(string label, object value)
		{
			program.Run(delegate ()
			{
				ComboBox combo = program.Get<ComboBox>("profileCombo");
				Program.Click(program.Get<Label>(label));
				// Clicking the label places the shared combo on the second options page; picking
				// an entry must remove it from there again.
				Assert.Same(program.Get<TabControl>("optionsTabs").TabPages[1], combo.Parent);
				// IndexOf matches by value and by type, which is why the multiplier is passed as a
				// byte and the loads as ints.
				combo.SelectedIndex = combo.Items.IndexOf(value);
				Assert.Null(combo.Parent);
			});
		}

		[Fact]
		public void ValuesFromTheComboDecideTheMultiplierByLoad()
		{
			MainForm form = program.Form;
			program.ShowTab(1);
			program.Run(delegate ()
			{
				form.CustomMultiplierCheckBox.Checked = false;
				program.Get<CheckBox>("customSwitchingCheckBox").Checked = true;
				Assert.True(form.TrayPictureBox.Visible);
			});
			Assert.Equal("1", program.Setting("CustDynSwitch", "CustDynSwitchEnable"));
			Choose("LabelAnchor", 100);
			Choose("SettingsLabelH", 90);
			Choose("SettingsLabelD", (byte)8);
			Assert.Equal("100", program.Setting("CustDynSwitch", "CustDynSwitchMaxLoad"));
			Assert.Equal("90", program.Setting("CustDynSwitch", "CustDynSwitchMinLoad"));
			Assert.Equal("8", program.Setting("CustDynSwitch", "CustDynSwitchMinMulti"));
			program.Run(() => Assert.Equal("8x", form.SettingsLabelD.Text));

			string report = null;
			program.RunAnswering(() => Program.Click(form.TrayPictureBox), box => { report = Program.MessageText(box); box.Close(); });
			Assert.StartsWith("Custom dynamic switching steps:", report);
			// 800MHz is the minimum multiplier 8 at 100 MHz each, and every load below the 90%
			// minimum falls into it.
			Assert.Contains("0%   -   89%    -->    800MHz", report);

			// Dynamic switching on mains: below the lowest load the lowest multiplier runs
			program.Run(() => program.Get<ComboBox>("acThrottleCombo").SelectedIndex = 3);
			try
			{
				program.Tick();
				program.Run(delegate ()
				{
					// The registers are read again so that StepCode and VidCode reflect the pass
					// that just ran.
					form.VoltageControl.ReadMsrRegisters();
					Assert.Equal(8, form.VoltageControl.StepCode);
					Assert.Equal(form.PolicyManager.LabelCodes[0], form.VoltageControl.VidCode);
				});
			}
			finally
			{
				program.Run(delegate ()
				{
					program.Get<CheckBox>("customSwitchingCheckBox").Checked = false;
					program.Get<ComboBox>("acThrottleCombo").SelectedIndex = 0;
				});
			}
			// Unchecking the box writes 0 back to the enable setting.
			Assert.Equal("0", program.Setting("CustDynSwitch", "CustDynSwitchEnable"));
		}
	}
}
