/*
 * Turns on the CPU clock tray icon and checks that a Tick redraws it. It then picks a colour
 * through the colour dialog and checks that the stored setting and the label follow. Finally it
 * turns the icon off and checks that it is hidden and the setting cleared.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace ZalneNo.Tests
{
	[Collection("ZalneNo")]
	public class TrayIconTests
	{
		private readonly Program program;

		public TrayIconTests(Program program)
		{
			this.program = program;
		}

		[Fact]
		public void ClockIconIsShownAndItsColourPickedAndSaved()
		{
			MainForm form = program.Form;
			program.ShowTab(0);
			NotifyIcon clockIcon = program.Get<NotifyIcon>("trayIconC");
			Icon before = program.Run(() => clockIcon.Icon);
			program.Run(() => program.Get<CheckBox>("clockIconCheckBox").Checked = true);
			Assert.Equal("1", program.Setting("Taskbar", "ShowCPUclockIcon"));
			// Puts the options menu item in the state it has while the window is hidden to the
			// tray, before the Tick that must swap the icon.
			program.Run(() => program.Get<MenuItem>("OptionsMenuItem").Enabled = true);
			program.Tick();
			program.Run(delegate ()
			{
				Assert.True(clockIcon.Visible);
				Assert.NotSame(before, clockIcon.Icon);
			});
			program.RunAnswering(() => Program.Click(program.Get<Label>("acousticLabelA")), delegate (Form dialog)
			{
				program.Get<ColorDialog>("colorDialog").Color = Color.FromArgb(255, 0, 128, 0);
				dialog.Close();
			});
			// The colour is stored as 0x plus its ARGB in hex: 255, 0, 128, 0 give FF, 00, 80, 00.
			Assert.Equal("0xFF008000", program.Setting("Taskbar", "32BitColorValue"));
			program.Run(delegate ()
			{
				Assert.Equal(Color.FromArgb(255, 0, 128, 0).ToArgb(), program.Get<Label>("acousticLabelA").BackColor.ToArgb());
				program.Get<CheckBox>("clockIconCheckBox").Checked = false;
				Assert.False(clockIcon.Visible);
			});
			Assert.Equal("0", program.Setting("Taskbar", "ShowCPUclockIcon"));
		}
	}
}
