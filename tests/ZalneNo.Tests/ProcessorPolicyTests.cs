/*
 * Checks that the processor throttle choices reach the power scheme that is active. ActivePolicy
 * reads that scheme's processor policy again for each assertion. The AC and DC combos, the tray
 * level items and the default entry must all set the scheme's levels and check the matching tray
 * item. A second test loads another scheme, which must bring in its own default states and show
 * one balloon. Its finally block reloads scheme 0 so later tests start from it.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace ZalneNo.Tests
{
	[Collection("ZalneNo")]
	public class ProcessorPolicyTests
	{
		private readonly Program program;

		public ProcessorPolicyTests(Program program)
		{
			this.program = program;
		}

		private ProcessorPowerManager.ProcessorPowerPolicy ActivePolicy()
		{
			ProcessorPowerManager.ProcessorPowerPolicy policy = new ProcessorPowerManager.ProcessorPowerPolicy();
			// A new read on each call, so every assertion sees the scheme as it stands after the
			// preceding change.
			ProcessorPowerManager.ReadProcessorPwrScheme(program.Form.PolicyManager.ActivePowerProfile, ref policy);
			return policy;
		}

		[Fact]
		public void CombosAndTrayLevelsSetThePolicyOfTheActiveScheme()
		{
			MainForm form = program.Form;
			program.ShowTab(1);
			program.Run(delegate ()
			{
				ComboBox ac = program.Get<ComboBox>("acThrottleCombo");
				ComboBox dc = program.Get<ComboBox>("dcThrottleCombo");
				ac.SelectedIndex = 2;
				Assert.Equal(2, form.PolicyManager.TargetState);
				Assert.Equal(2, ActivePolicy().AcSettings.Level);
				// AC level 2 is marked by the tray's C item.
				Assert.True(program.Get<MenuItem>("profileMenuItemC").Checked);
				dc.SelectedIndex = 1;
				Assert.Equal(1, ActivePolicy().DcSettings.Level);

				// The tray's fourth level on mains goes to the AC combo
				program.Get<MenuItem>("profileMenuItemB").PerformClick();
				// The tray item moves the AC combo to index 3, and the scheme's AC level follows.
				Assert.Equal(3, ac.SelectedIndex);
				Assert.Equal(3, ActivePolicy().AcSettings.Level);
				Assert.True(program.Get<MenuItem>("profileMenuItemB").Checked);
				Assert.False(program.Get<MenuItem>("profileMenuItemC").Checked);

				// The profile default entry selects the scheme's own default state
				ac.SelectedIndex = 4;
				// Index 4 does not stay selected: the combo moves to the scheme's default AC
				// state.
				Assert.Equal(form.PolicyManager.DefaultAcState, ac.SelectedIndex);
				ac.SelectedIndex = 0;
			});
			// Only the last choices are stored: AC back at 0, DC still at 1.
			Assert.Equal("0", program.Setting("ProcessorPolicy", "ProcessorThrottleAC"));
			Assert.Equal("1", program.Setting("ProcessorPolicy", "ProcessorThrottleDC"));
		}

		[Fact]
		public void NewActiveSchemeBringsItsDefaultStates()
		{
			MainForm form = program.Form;
			int balloons = 0;
			// Counts the balloons shown while the other scheme is loaded; exactly one is expected.
			EventHandler counter = delegate { balloons++; };
			program.Run(() => form.TrayIcon.BalloonTipShown += counter);
			try
			{
				Program.SetHardware("power_scheme", 3);
				// LoadCPUSpeed is invoked by name through reflection, with false as its single
				// argument.
				program.Run(() => Program.Call(form, "LoadCPUSpeed", false));
				program.Run(delegate ()
				{
					Assert.Equal(3u, form.PolicyManager.ActivePowerProfile);
					// Scheme 3 of the stand-in runs the degrade level on mains and battery
					Assert.Equal(2, form.PolicyManager.TargetState);
					Assert.Equal(2, form.PolicyManager.CurrentState);
					Assert.Equal(2, program.Get<ComboBox>("acThrottleCombo").SelectedIndex);
					Assert.True(program.Get<MenuItem>("profileMenuItemC").Checked);
				});
				// A single balloon follows the switch to scheme 3.
				Assert.Equal(1, balloons);
			}
			finally
			{
				// Scheme 0 is set and loaded again so later tests see the starting scheme and its
				// states.
				Program.SetHardware("power_scheme", 0);
				program.Run(() => Program.Call(form, "LoadCPUSpeed", false));
				program.Run(() => form.TrayIcon.BalloonTipShown -= counter);
			}
		}
	}
}
