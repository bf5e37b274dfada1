/*
 * A dialog that edits the ATI maximum engine and memory clocks in MHz. The tuner holds the clocks
 * in hundredths of a MHz, so the inputs show them divided by 100. OK multiplies them back, drops
 * anything off a 5 MHz step and stores both in the settings file. The new values are applied at
 * once only while the main form's maximum-clock box is checked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalneNo
{
	/// <summary>
	/// Sets the ATI maximum engine and memory clocks, in steps of 5 MHz within the limits that
	/// the settings are read with, saves them and applies them when the maximum clock is on.
	/// </summary>
	public class ClockOverclockForm : Form
	{
		/// <summary>
		/// This is read from MainForm.Instance when the dialog is built, so the main form must
		/// already exist.
		/// </summary>
		private MainForm mainForm = MainForm.Instance;
		private Label coreLabel;
		private Label memoryLabel;
		public NumericUpDown CoreClockInput;
		public NumericUpDown MemoryClockInput;
		public Button OkButton;
		private Button cancelButton;

		public ClockOverclockForm()
		{
			coreLabel = new Label();
			memoryLabel = new Label();
			CoreClockInput = new NumericUpDown();
			MemoryClockInput = new NumericUpDown();
			OkButton = new Button();
			cancelButton = new Button();
			SuspendLayout();
			coreLabel.Location = new Point(12, 16);
			coreLabel.Name = "coreLabel";
			coreLabel.Size = new Size(150, 16);
			coreLabel.Text = "Max. core clock (MHz):";
			CoreClockInput.Location = new Point(168, 12);
			CoreClockInput.Name = "CoreClockInput";
			CoreClockInput.Size = new Size(80, 20);
			CoreClockInput.Minimum = MainForm.ClockLimitLow / 100;
			CoreClockInput.Maximum = MainForm.ClockLimitTop / 100;
			CoreClockInput.Increment = 5;
			// NumericUpDown throws on a Value outside Minimum..Maximum, so the stored clock must
			// lie within the limits set just above.
			CoreClockInput.Value = mainForm.Tuner.Frequencies.MaxCoreClock / 100;
			memoryLabel.Location = new Point(12, 44);
			memoryLabel.Name = "memoryLabel";
			memoryLabel.Size = new Size(150, 16);
			memoryLabel.Text = "Max. memory clock (MHz):";
			MemoryClockInput.Location = new Point(168, 40);
			MemoryClockInput.Name = "MemoryClockInput";
			MemoryClockInput.Size = new Size(80, 20);
			MemoryClockInput.Minimum = MainForm.ClockLimitLowDc / 100;
			MemoryClockInput.Maximum = MainForm.ClockLimitMax / 100;
			MemoryClockInput.Increment = 5;
			MemoryClockInput.Value = mainForm.Tuner.Frequencies.MaxMemoryClock / 100;
			OkButton.Location = new Point(92, 76);
			OkButton.Name = "OkButton";
			OkButton.Size = new Size(75, 23);
			OkButton.Text = "OK";
			// OK has no DialogResult of its own; the handler closes the dialog by setting one
			// after the values are saved. Enter also reaches it through AcceptButton.
			OkButton.Click += new EventHandler(OnOkClick);
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(173, 76);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(75, 23);
			cancelButton.Text = "Cancel";
			AcceptButton = OkButton;
			CancelButton = cancelButton;
			ClientSize = new Size(260, 110);
			Controls.Add(coreLabel);
			Controls.Add(CoreClockInput);
			Controls.Add(memoryLabel);
			Controls.Add(MemoryClockInput);
			Controls.Add(OkButton);
			Controls.Add(cancelButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ClockOverclockForm";
			StartPosition = FormStartPosition.CenterParent;
			Text = "ATI max clock";
			ResumeLayout(false);
		}

		// Values between the 5 MHz steps are rounded down to the step
		private uint ToClockUnits(decimal megahertz)
		{
			// The decimal is cut to whole MHz before scaling. For example, 347.9 gives 34700, and
			// 34700 % 500 = 200 leaves 34500, which is 345 MHz.
			uint units = (uint)megahertz * 100;
			return units - units % 500;
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			mainForm.Tuner.Frequencies.MaxCoreClock = ToClockUnits(CoreClockInput.Value);
			mainForm.Tuner.Frequencies.MaxMemoryClock = ToClockUnits(MemoryClockInput.Value);
			mainForm.Config.WriteValue(MainForm.ATImaxClock, MainForm.ATImaxClockXCLK, mainForm.Tuner.Frequencies.MaxCoreClock);
			mainForm.Config.WriteValue(MainForm.ATImaxClock, MainForm.ATImaxClockMCLK, mainForm.Tuner.Frequencies.MaxMemoryClock);
			// Only a checked maximum-clock box sends the new values to the card now; otherwise
			// they are only stored.
			if (mainForm.MaxClockCheckBox.CheckState == CheckState.Checked)
			{
				mainForm.ApplyClockSettings();
				mainForm.Tuner.RefreshClockDisplay();
			}
			DialogResult = DialogResult.OK;
		}
	}
}
