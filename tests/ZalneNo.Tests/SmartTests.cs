/*
 * Tests the S.M.A.R.T. window and the drive temperature limit. Each test sets drive readings with
 * Program.SetHardware and then calls CheckSmartStatus so the form reads them. The first test opens
 * the window with a label click. It copies what the window shows into a dictionary inside the
 * dialog handler, because the window is open only there, and it checks the copied values after
 * RunAnswering returns. The second test sets the limit through an input dialog and counts the tray
 * balloons raised by status and temperature changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace ZalneNo.Tests
{
	/// <summary>
	/// Every class in the ZalneNo collection gets the same Program and xUnit runs their tests one
	/// at a time, so readings and settings left by one test are seen by the next.
	/// </summary>
	[Collection("ZalneNo")]
	public class SmartTests
	{
		private readonly Program program;

		public SmartTests(Program program)
		{
			this.program = program;
		}

		[Fact]
		public void SmartWindowShowsAttributesTemperatureStatusAndCorrectedPowerOnTime()
		{
			MainForm form = program.Form;
			program.ShowTab(5);
			Program.SetHardware("drive_temp", 41);
			Program.SetHardware("power_on_hours", 1500);
			program.Run(() => form.DiskDrive.CheckSmartStatus());
			// The correction value is written after the status check and before the window opens;
			// 1500 power-on hours with a value of 2 show as 3000 hours.
			form.Config.WriteValue("SMART", "CorrectionValue", "2");
			Dictionary<string, string> shown = new Dictionary<string, string>();
			List<string> seen = program.RunAnswering(() => Program.Click(program.Get<Label>("ProfileLabelE")), delegate (Form dialog)
			{
				ListView list = (ListView)Program.Field(dialog, "listView1");
				shown["rows"] = list.Items.Count.ToString();
				foreach (ListViewItem item in list.Items)
				{
					if (item.Text == "194")
					{
						// Sub-items 1, 6 and 7 of row 194 hold its name, the value 41 and the raw
						// field; 41 is 29 in hexadecimal, hence 000000000029.
						shown["194"] = item.SubItems[1].Text + "|" + item.SubItems[6].Text + "|" + item.SubItems[7].Text;
					}
				}
				shown["temperature"] = ((SmartForm)dialog).TemperatureLabel.Text;
				shown["status"] = ((SmartForm)dialog).SmartStatusLabel.Text;
				shown["lifetime"] = ((Label)Program.Field(dialog, "label_HDLifeTime")).Text;
				dialog.Close();
			});
			Assert.Equal(new[] { "SmartForm" }, seen);
			Assert.Equal("8", shown["rows"]);
			Assert.Equal("HDA Temperature|41|000000000029", shown["194"]);
			Assert.Equal("41°C", shown["temperature"]);
			Assert.Equal("OK", shown["status"]);
			Assert.Equal("3000 hours", shown["lifetime"]);
		}

		[Fact]
		public void TemperatureLimitIsCheckedAndAProblemShowsTheBalloon()
		{
			MainForm form = program.Form;
			program.ShowTab(5);
			Label limit = program.Get<Label>("maxTempLabel");
			string message = null;
			// A limit of 85 is refused: the input dialog is answered, then an error box opens and
			// its text is kept before it is closed.
			List<string> seen = program.RunAnswering(() => Program.Click(limit), dialog => Program.Answer(dialog, "85"), box => { message = Program.MessageText(box); box.Close(); });
			Assert.Equal(new[] { "InputDialog", "MessageBoxForm" }, seen);
			Assert.Equal("ERROR -> Wrong temperature input!", message);
			program.RunAnswering(() => Program.Click(limit), dialog => Program.Answer(dialog, "50"));
			Assert.Equal("50", program.Setting("SMART", "HDTempLimit"));
			program.Run(() => Assert.Equal("(max. 50°C)", limit.Text));

			int balloons = 0;
			EventHandler counter = delegate { balloons++; };
			program.Run(() => form.TrayIcon.BalloonTipShown += counter);
			try
			{
				Program.SetHardware("drive_temp", 45);
				program.Run(() => form.DiskDrive.CheckSmartStatus());
				// 45°C is under the new 50°C limit and the status is good, so no balloon is raised
				// yet.
				Assert.Equal(0, balloons);
				program.Run(() => Assert.Equal("45°C", program.Get<Label>("currentTempLabel").Text));
				Program.SetHardware("smart_status", 1);
				program.Run(() => form.DiskDrive.CheckSmartStatus());
				Assert.Equal(1, balloons);
				Assert.False(form.DiskDrive.SmartStatusOk);
				Program.SetHardware("smart_status", 0);
				Program.SetHardware("drive_temp", 55);
				program.Run(() => form.DiskDrive.CheckSmartStatus());
				Program.SetHardware("drive_temp", 45);
				program.Run(() => form.DiskDrive.CheckSmartStatus());
				Program.SetHardware("drive_temp", 56);
				program.Run(() => form.DiskDrive.CheckSmartStatus());
				// The failing status gave the first balloon; the 55, 45 and 56 readings add
				// exactly one more.
				Assert.Equal(2, balloons);
			}
			finally
			{
				// Restores a good status and a lower temperature and unhooks the counter so later
				// tests on the shared Program see neither.
				Program.SetHardware("smart_status", 0);
				Program.SetHardware("drive_temp", 38);
				program.Run(() => form.TrayIcon.BalloonTipShown -= counter);
			}
		}
	}
}
