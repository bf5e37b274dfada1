/*
 * Tests the per-core voltage rows, each pairing a multiplier with a VID. The start button runs a
 * check during which the CPU sits at that row's pair. The tests read the registers back through
 * VoltageControl.ReadMsrRegisters and compare StepCode and VidCode with the row. They call Tick to
 * let the monitor apply rows that have been stored. Both tests first call UseFixedPolicy, which
 * turns off the custom multiplier and custom switching and selects the first AC throttle entry.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZalneNo.Tests
{
	[Collection("ZalneNo")]
	public class VoltageTableTests
	{
		private readonly Program program;

		public VoltageTableTests(Program program)
		{
			this.program = program;
		}

		private void UseFixedPolicy()
		{
			program.ShowTab(2);
			program.Run(delegate ()
			{
				program.Form.CustomMultiplierCheckBox.Checked = false;
				program.Get<CheckBox>("customSwitchingCheckBox").Checked = false;
				program.Get<ComboBox>("acThrottleCombo").SelectedIndex = 0;
			});
		}

		// Runs the check; the answer notes the multiplier and VID the CPU runs at meanwhile
		private List<string> RunCheck(int[] during)
		{
			MainForm form = program.Form;
			return program.RunAnswering(() => program.Get<Button>("startButton").PerformClick(), delegate (Form window)
			{
				// The check runs for a while, and so does whatever else the program runs meanwhile
				for (int i = 0; i < 15; i++)
				{
					Application.DoEvents();
					Thread.Sleep(100);
				}
				// The registers are read while the check window is still open, so during[0] gets
				// the step and during[1] the VID in use mid-check.
				form.VoltageControl.ReadMsrRegisters();
				during[0] = form.VoltageControl.StepCode;
				during[1] = form.VoltageControl.VidCode;
				window.Close();
			});
		}

		[Fact]
		public void CheckedRowIsStoredAndAppliedAtItsMultiplier()
		{
			MainForm form = program.Form;
			UseFixedPolicy();
			int[] before = program.Run(() => { form.VoltageControl.ReadMsrRegisters(); return new int[] { form.VoltageControl.StepCode, form.VoltageControl.VidCode }; });
			program.Run(delegate ()
			{
				form.Core1CheckBox.Checked = true;
				// The multiplier list starts at MinVid, so index 12 - MinVid picks multiplier 12;
				// the VID list is indexed directly, so 25 means VID 25; in row 1 ComboB holds the
				// multiplier and ComboA the VID.
				form.Core1ComboB.SelectedIndex = 12 - form.VoltageControl.MinVid;
				form.Core1ComboA.SelectedIndex = 25;
			});
			int[] during = new int[2];
			Assert.Equal(new[] { "CheckWindow" }, RunCheck(during));
			Assert.Equal(new[] { 12, 25 }, during);
			program.Run(delegate ()
			{
				form.VoltageControl.ReadMsrRegisters();
				// Once the check window closes, the registers are back at the pair read before the
				// check.
				Assert.Equal(before, new int[] { form.VoltageControl.StepCode, form.VoltageControl.VidCode });
			});
			Assert.Equal("1", program.Setting("CPUVoltage", "CPUVoltageEnable1"));
			Assert.Equal("12", program.Setting("CPUVoltage", "CPUVoltageMultiplier1"));
			Assert.Equal("25", program.Setting("CPUVoltage", "CPUVoltageValue1"));

			// The monitor puts the row's VID on whenever the CPU runs at the row's multiplier
			program.Run(() => form.VoltageControl.WriteMsrPair(33, 12));
			program.Tick();
			program.Run(delegate ()
			{
				form.VoltageControl.ReadMsrRegisters();
				Assert.Equal(25, form.VoltageControl.VidCode);
				form.Core1ComboA.SelectedIndex = 30;
				// The monitor runs as in the program: it leaves the pair being checked alone
				program.Get<System.Windows.Forms.Timer>("updateTimer").Enabled = true;
			});
			// The new VID 30 is checked with the monitor timer running, and it is stored as well.
			RunCheck(during);
			Assert.Equal(new[] { 12, 30 }, during);
			Assert.Equal("30", program.Setting("CPUVoltage", "CPUVoltageValue1"));
			program.Run(delegate ()
			{
				program.Get<System.Windows.Forms.Timer>("updateTimer").Enabled = false;
				form.Core1CheckBox.Checked = false;
			});
			Assert.Equal("0", program.Setting("CPUVoltage", "CPUVoltageEnable1"));
			// With the row off, the same write is left alone and VID 33 stays.
			program.Run(() => form.VoltageControl.WriteMsrPair(33, 12));
			program.Tick();
			program.Run(delegate ()
			{
				form.VoltageControl.ReadMsrRegisters();
				Assert.Equal(33, form.VoltageControl.VidCode);
			});
		}

		[Fact]
		public void CustomMultiplierPinsRowZeroUntilSwitchedOff()
		{
			MainForm form = program.Form;
			UseFixedPolicy();
			program.Run(delegate ()
			{
				form.Core0CheckBox.Checked = true;
				// In row 0 the roles are swapped: ComboA holds the multiplier (8 here) and ComboB
				// the VID (20).
				form.Core0ComboA.SelectedIndex = 8 - form.VoltageControl.MinVid;
				form.Core0ComboB.SelectedIndex = 20;
			});
			int[] during = new int[2];
			RunCheck(during);
			Assert.Equal(new[] { 8, 20 }, during);
			program.Run(delegate ()
			{
				Assert.True(form.CustomMultiplierCheckBox.Enabled);
				form.CustomMultiplierCheckBox.Checked = true;
			});
			Assert.Equal("1", program.Setting("ProcessorPolicy", "ProcessorCustomMultiplier"));
			program.Tick();
			program.Run(delegate ()
			{
				form.VoltageControl.ReadMsrRegisters();
				Assert.Equal(8, form.VoltageControl.StepCode);
				Assert.Equal(20, form.VoltageControl.VidCode);
				// While the custom multiplier is on, row 1 cannot be changed.
				Assert.False(form.Core1CheckBox.Enabled);
				form.CustomMultiplierCheckBox.Checked = false;
				// Maximum performance on mains: the highest multiplier and VID again
				form.VoltageControl.ReadMsrRegisters();
				Assert.Equal(form.VoltageControl.MaxVid, form.VoltageControl.StepCode);
				Assert.Equal(form.VoltageControl.StartIndex, form.VoltageControl.VidCode);
				form.Core0CheckBox.Checked = false;
			});
			Assert.Equal("0", program.Setting("ProcessorPolicy", "ProcessorCustomMultiplier"));
		}
	}
}
