/*
 * Sends Windows power broadcast messages straight into the main form's WndProc and checks the
 * reactions. Suspend stops the monitor timer, resume restarts it and sends the idle time to the
 * drive again, and a power status change on battery selects the profile set in dcThrottleCombo. A
 * second test checks that closing the window hides it to the tray and that the tray menu brings it
 * back and opens the options dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace ZalneNo.Tests
{
	[Collection("ZalneNo")]
	public class WindowAndPowerEventTests
	{
		/// <summary>
		/// 536 is 0x218, the Windows WM_POWERBROADCAST message; the wParam codes used are 4 for
		/// suspend, 7 for resume and 10 for a power status change.
		/// </summary>
		private const int PowerBroadcast = 536;
		private readonly Program program;

		public WindowAndPowerEventTests(Program program)
		{
			this.program = program;
		}

		private void PowerEvent(int powerEvent)
		{
			program.Run(delegate ()
			{
				Message message = Message.Create(program.Form.Handle, PowerBroadcast, new IntPtr(powerEvent), IntPtr.Zero);
				Program.Call(program.Form, "WndProc", message);
			});
		}

		/// <summary>
		/// Sends command 0xEC with a 512-byte buffer and returns byte 258 of the reply, which the
		/// test compares with 0 and then with IdleTimeAc.
		/// </summary>
		private int StandbyTimer()
		{
			byte[] data = new byte[512];
			Program.Call(program.Form.DiskDrive, "SendCommand", (byte)0xEC, (byte)0, (byte)1, data);
			return data[258];
		}

		[Fact]
		public void SuspendStopsTheMonitorAndResumeReappliesTheDriveAndPolicy()
		{
			MainForm form = program.Form;
			Timer monitor = program.Get<Timer>("updateTimer");
			program.Run(() => monitor.Enabled = true);
			PowerEvent(4);
			program.Run(() => Assert.False(monitor.Enabled));
			// The drive forgot its standby timer while suspended
			program.Run(() => Program.Call(form.DiskDrive, "SendCommand", (byte)0xE3, (byte)0, (byte)0, null));
			Assert.Equal(0, StandbyTimer());
			PowerEvent(7);
			program.Run(delegate ()
			{
				Assert.True(monitor.Enabled);
				monitor.Enabled = false;
			});
			Assert.Equal(form.DiskDrive.IdleTimeAc, StandbyTimer());

			// On battery after a power status change the tray shows the battery state
			program.Run(() => program.Get<ComboBox>("dcThrottleCombo").SelectedIndex = 2);
			Program.SetHardware("ac_line", 0);
			try
			{
				PowerEvent(10);
				program.Run(delegate ()
				{
					Assert.False(form.PowerSource.OnAcPower);
					Assert.True(program.Get<MenuItem>("profileMenuItemC").Checked);
				});
			}
			finally
			{
				// Restores mains power and sends the change again so later tests start on AC.
				Program.SetHardware("ac_line", 1);
				PowerEvent(10);
			}
			program.Run(() => Assert.True(form.PowerSource.OnAcPower));
		}

		[Fact]
		public void WindowHidesToTheTrayAndTheMenuShowsItAndTheAboutDialog()
		{
			MainForm form = program.Form;
			program.ShowTab(0);
			program.Run(delegate ()
			{
				// Close hides the form instead of disposing it, and enables OptionsMenuItem while
				// it is hidden.
				form.Close();
				Assert.False(form.Visible);
				Assert.False(form.IsDisposed);
				Assert.True(form.OptionsMenuItem.Enabled);
				form.OptionsMenuItem.PerformClick();
				Assert.True(form.Visible);
				Assert.False(form.OptionsMenuItem.Enabled);
			});
			// The showItem entry opens OptionsDialog; no handler is passed for it.
			List<string> seen = program.RunAnswering(() => program.Get<MenuItem>("showItem").PerformClick());
			Assert.Equal(new[] { "OptionsDialog" }, seen);
		}
	}
}
