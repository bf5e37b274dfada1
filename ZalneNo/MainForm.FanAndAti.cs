using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ZalneNo
{
	public partial class MainForm : Form
	{
		private void ApplyFanOffTemperature(object sender, EventArgs e)
		{
			bool flag = false;
			byte b = 0;
			try
			{
				byte upper = (this.FanOnTemperatureValue < 46) ? this.FanOnTemperatureValue : (byte)46;
				string input = InputDialog.Prompt("Set Fan OFF Temperature", "(" + 20 + "°C < Fan OFF Temp < " + upper + "°C)", "Set Fan OFF Temperature", this.FanOffTemperatureValue.ToString());
				if (input == "")
				{
					b = this.FanOffTemperatureValue;
				}
				else
				{
					b = System.Convert.ToByte(input);
				}
				if (b <= 20 || b >= this.FanOnTemperatureValue || b >= 46)
				{
					flag = true;
				}
			}
			catch
			{
				flag = true;
			}
			if (flag)
			{
				MessageBox.Show("ERROR -> Wrong temperature input!", string.Intern(ZalneNo_CPU_Check.StringDecoder.Decode("", 1640386157)), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
				return;
			}
			this.DisplayCpuTemperature(b);
			this.Config.WriteValue("FanTemp", FanOffTemp, b.ToString());
		}
		private void ApplyFanOnTemperature(object sender, EventArgs e)
		{
			bool flag = false;
			byte b = 0;
			try
			{
				string input = InputDialog.Prompt("Set Fan ON Temperature", "(" + this.FanOffTemperatureValue + "°C < Fan ON Temp < " + 60 + "°C)", "Set Fan ON Temperature", this.FanOnTemperatureValue.ToString());
				if (input == "")
				{
					b = this.FanOnTemperatureValue;
				}
				else
				{
					b = System.Convert.ToByte(input);
				}
				if (b <= this.FanOffTemperatureValue || b >= 60)
				{
					flag = true;
				}
			}
			catch
			{
				flag = true;
			}
			if (flag)
			{
				MessageBox.Show("ERROR -> Wrong temperature input!", string.Intern(ZalneNo_CPU_Check.StringDecoder.Decode("", 1648071121)), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
				return;
			}
			this.DisplaySecondTemperature(b);
			this.Config.WriteValue("FanTemp", "FanOnTemp", b.ToString());
		}
		private void EnableFanControl()
		{
			this.Tuner.ThermalAlarm = true;
			if (!this.AutoStartEnabled)
			{
				this.AutoStartEnabled = true;
				this.StartEscortProcess();
			}
			this.cpuLabelD.Enabled = true;
			this.countdownLabel.Enabled = true;
			this.cpuLabelC.Enabled = true;
			this.versionLabel.Enabled = true;
			this.TrayMenuItemD.Checked = true;
			this.trayShown = true;
		}
		private void DisableFanControl()
		{
			this.Tuner.ThermalAlarm = false;
			if (this.AutoStartEnabled)
			{
				this.AutoStartEnabled = false;
				this.StopEscortProcess();
			}
			this.cpuLabelD.Enabled = false;
			this.countdownLabel.Enabled = false;
			this.cpuLabelC.Enabled = false;
			this.versionLabel.Enabled = false;
			this.TrayMenuItemD.Checked = false;
			this.trayShown = true;
			this.toolTip.SetToolTip(this.trayPictureBoxD, "Notebook FAN control");
		}
		private void MirrorFanCheckState(object sender, EventArgs e)
		{
			if (!this.TrayMenuItemD.Checked)
			{
				this.voltageCheckBox.CheckState = CheckState.Checked;
				return;
			}
			this.voltageCheckBox.CheckState = CheckState.Unchecked;
		}
		private void OnFanCheckChanged(object sender, EventArgs e)
		{
			if (this.voltageCheckBox.CheckState != CheckState.Unchecked)
			{
				this.EnableFanControl();
				this.Config.WriteValue("FanTemp", FancntlEnable, "1");
				return;
			}
			this.Tuner.ResetSmbusDevice();
			this.DisableFanControl();
			this.Config.WriteValue("FanTemp", FancntlEnable, "0");
		}
		private void LoadAtiSettings()
		{
			string text = this.Config.ReadValue(ATIcntl, "ATIcntlEnable", "");
			if (text == "1")
			{
				this.ShowTrayIcon = true;
			}
			else if (text == "0")
			{
				this.ShowTrayIcon = false;
			}
			else
			{
				this.ShowTrayIcon = false;
				this.Config.WriteValue(ATIcntl, "ATIcntlEnable", "0");
			}
			if (!this.ShowTrayIcon)
			{
				this.startCheckBox.Checked = false;
			}
			else
			{
				this.startCheckBox.Checked = true;
			}
			bool flag = false;
			ushort num = 0;
			try
			{
				num = System.Convert.ToUInt16(this.Config.ReadValue(ATIcntl, "ATIcntlIdleTime", ""));
			}
			catch
			{
				flag = true;
			}
			if (num < 1 || num > 9999)
			{
				flag = true;
			}
			if (flag)
			{
				num = 5;
				this.Config.WriteValue(ATIcntl, "ATIcntlIdleTime", 5.ToString());
			}
			this.ShowIdleTime(num);
			text = this.Config.ReadValue(ATIcntl, ATIcntlClkDown, "");
			if (text == "1")
			{
				this.StartMinimized = true;
			}
			else if (text == "0")
			{
				this.StartMinimized = false;
			}
			else
			{
				this.StartMinimized = false;
				this.Config.WriteValue(ATIcntl, ATIcntlClkDown, "0");
			}
			if (this.StartMinimized)
			{
				this.StartWithWindows.Checked = true;
			}
			else
			{
				this.StartWithWindows.Checked = false;
			}
		}
		private void ShowIdleTime(ushort x)
		{
			this.RefreshSeconds = x;
			this.IdleMinutes = 60000 * (int)x;
			this.idleLabel.ForeColor = this.GetHeatColor((uint)x, 1u, 50u);
			Label label = this.idleLabel;
			uint num = (uint)x;
			label.Text = num.ToString() + " min";
		}
		private void ApplyIdleTime(object sender, EventArgs e)
		{
			ushort num = 0;
			bool flag = false;
			try
			{
				string input = InputDialog.Prompt("Set User Idle Time", UserIdleTimeHint, "Set User Idle Time", this.RefreshSeconds.ToString());
				if (input == "")
				{
					num = this.RefreshSeconds;
				}
				else
				{
					num = System.Convert.ToUInt16(input);
				}
				ushort num2 = 1;
				if (num < num2 || num > 9999)
				{
					flag = true;
				}
			}
			catch
			{
				flag = true;
			}
			if (flag)
			{
				MessageBox.Show("ERROR -> Wrong User Idle Time input!", string.Intern(ZalneNo_CPU_Check.StringDecoder.Decode("", 764036546)), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
				return;
			}
			this.ShowIdleTime(num);
			this.Config.WriteValue(ATIcntl, "ATIcntlIdleTime", num.ToString());
		}
		private void SyncMenuCheckState(object sender, EventArgs e)
		{
			if (!this.TrayMenuItemB.Checked)
			{
				this.startCheckBox.CheckState = CheckState.Checked;
				return;
			}
			this.startCheckBox.CheckState = CheckState.Unchecked;
		}
		private void ToggleAtiControl(object sender, EventArgs e)
		{
			this.SyncFanControlState();
			if (this.ShowTrayIcon)
			{
				this.Config.WriteValue(ATIcntl, "ATIcntlEnable", "1");
			}
			else
			{
				this.Config.WriteValue(ATIcntl, "ATIcntlEnable", "0");
			}
			this.Tuner.RefreshClockDisplay();
		}
		private void SyncFanControlState()
		{
			if (this.startCheckBox.Checked)
			{
				this.ShowTrayIcon = true;
				this.hddLabel.Enabled = true;
				this.idleLabel.Enabled = true;
				this.TrayMenuItemB.Checked = true;
			}
			else
			{
				this.ShowTrayIcon = false;
				this.hddLabel.Enabled = false;
				this.idleLabel.Enabled = false;
				this.TrayMenuItemB.Checked = false;
			}
		}
		private void SyncKeyCheckState(object sender, EventArgs e)
		{
			if (!this.TrayMenuItemC.Checked)
			{
				this.StartWithWindows.CheckState = CheckState.Checked;
				return;
			}
			this.StartWithWindows.CheckState = CheckState.Unchecked;
		}
		private void ToggleIdleControl(object sender, EventArgs e)
		{
			this.UpdateIdleControls();
			if (this.StartMinimized)
			{
				this.Config.WriteValue(ATIcntl, ATIcntlClkDown, "1");
				this.Tuner.UpdateIndicator();
			}
			else
			{
				this.Config.WriteValue(ATIcntl, ATIcntlClkDown, "0");
				this.Tuner.RefreshClockDisplay();
			}
		}
		private void UpdateIdleControls()
		{
			if (this.StartWithWindows.Checked)
			{
				this.StartMinimized = true;
				this.startCheckBox.Enabled = false;
				this.VoltageEnabled.Enabled = false;
				this.apmLabelM.Enabled = false;
				this.trayLabelB.Enabled = false;
				this.apmLabelL.Enabled = false;
				this.hddLabel.Enabled = false;
				this.idleLabel.Enabled = false;
				this.TrayMenuItemC.Checked = true;
				this.TrayMenuItemB.Enabled = false;
				this.TrayMenuItemA.Enabled = false;
				return;
			}
			this.StartMinimized = false;
			this.startCheckBox.Enabled = true;
			this.TrayMenuItemC.Checked = false;
			this.apmLabelL.Enabled = true;
			this.SyncFanControlState();
			this.VoltageEnabled.Enabled = true;
			this.apmLabelM.Enabled = true;
			this.trayLabelB.Enabled = true;
			this.TrayMenuItemB.Enabled = true;
			this.TrayMenuItemA.Enabled = true;
		}
		private void LoadMaxClock()
		{
			bool flag = false;
			string text = this.Config.ReadValue("ATImaxClock", "ATImaxClockXCLK", "");
			uint num;
			try
			{
				num = System.Convert.ToUInt32(text);
				if (num % 500u != 0u || num < 10500u || num > 56000u)
				{
					flag = true;
				}
				else
				{
					flag = false;
					this.Tuner.Frequencies.MaxCoreClock = num;
				}
			}
			catch
			{
				flag = true;
			}
			if (flag)
			{
				this.Tuner.Frequencies.MaxCoreClock = 45000u;
				this.Config.WriteValue("ATImaxClock", "ATImaxClockXCLK", 45000L);
			}
			text = this.Config.ReadValue("ATImaxClock", ATImaxClockMCLK, "");
			try
			{
				num = System.Convert.ToUInt32(text);
				if (num % 500u != 0u || num < 10500u || num > 32500u)
				{
					flag = true;
				}
				else
				{
					flag = false;
					this.Tuner.Frequencies.MaxMemoryClock = num;
				}
			}
			catch
			{
				flag = true;
			}
			if (flag)
			{
				this.Tuner.Frequencies.MaxMemoryClock = ClockLimitHigh;
				this.Config.WriteValue("ATImaxClock", ATImaxClockMCLK, 26000L);
			}
			text = this.Config.ReadValue("ATImaxClock", "ATImaxClockEnable", "");
			flag = false;
			try
			{
				byte b = System.Convert.ToByte(text);
				if (b == 1)
				{
					this.ApplyClockSettings();
					this.VoltageEnabled.CheckState = CheckState.Checked;
					this.TrayMenuItemA.Checked = true;
				}
				else if (b == 0)
				{
					this.RevertClockSettings();
					this.VoltageEnabled.CheckState = CheckState.Unchecked;
					this.TrayMenuItemA.Checked = false;
				}
				else
				{
					flag = true;
				}
			}
			catch
			{
				flag = true;
			}
			if (flag)
			{
				this.RevertClockSettings();
				this.VoltageEnabled.CheckState = CheckState.Unchecked;
				this.TrayMenuItemA.Checked = false;
				this.Config.WriteValue("ATImaxClock", "ATImaxClockEnable", "0");
			}
			this.RefreshClockLabel();
			this.VoltageEnabled.CheckedChanged += new EventHandler(this.OnMaxClockCheckChanged);
			this.TrayMenuItemA.Click += new EventHandler(this.ToggleMaxClockCheck);
		}
		public void ApplyClockSettings()
		{
			this.Tuner.Frequencies.HighEngineClock = this.Tuner.Frequencies.MaxCoreClock;
			this.Tuner.Frequencies.HighMemoryClock = this.Tuner.Frequencies.MaxMemoryClock;
			this.Tuner.Clock.LastHighPll = 0u;
		}
		private void RevertClockSettings()
		{
			this.Tuner.Frequencies.HighEngineClock = this.Tuner.Clock.DefaultEngineClock;
			this.Tuner.Frequencies.HighMemoryClock = this.Tuner.Clock.DefaultMemoryClock;
			this.Tuner.Clock.LastHighPll = 0u;
		}
		private void ReapplyClockIfEnabled()
		{
			if (this.Tuner.DeviceFound)
			{
				if ((this.Tuner.Frequencies.HighEngineClock != this.Tuner.Clock.DefaultEngineClock) || (this.Tuner.Frequencies.HighMemoryClock != this.Tuner.Clock.DefaultMemoryClock))
				{
					this.RevertClockSettings();
				}
				this.Tuner.RefreshClockDisplay();
			}
		}
		private void OnMaxClockCheckChanged(object sender, EventArgs e)
		{
			if (this.VoltageEnabled.CheckState == CheckState.Unchecked)
			{
				this.TrayMenuItemA.Checked = false;
				this.RevertClockSettings();
				this.Tuner.RefreshClockDisplay();
				this.Config.WriteValue("ATImaxClock", "ATImaxClockEnable", "0");
				return;
			}
			this.TrayMenuItemA.Checked = true;
			this.ApplyClockSettings();
			this.Tuner.RefreshClockDisplay();
			this.Config.WriteValue("ATImaxClock", "ATImaxClockEnable", "1");
		}
		private void ToggleMaxClockCheck(object sender, EventArgs e)
		{
			if (!this.TrayMenuItemA.Checked)
			{
				this.TrayMenuItemA.Checked = true;
				this.VoltageEnabled.CheckState = CheckState.Checked;
				return;
			}
			this.TrayMenuItemA.Checked = false;
			this.VoltageEnabled.CheckState = CheckState.Unchecked;
		}
		private void OnAboutClick(object sender, EventArgs e)
		{
			ClockOverclockForm overclockForm = new ClockOverclockForm();
			overclockForm.ShowDialog(this);
			overclockForm.Dispose();
			this.RefreshClockLabel();
		}
		private void RefreshClockLabel()
		{
			Label label = this.trayLabelB;
			uint num = this.Tuner.Frequencies.MaxCoreClock;
			uint num2 = num / 100u;
			string text = "(" + num2.ToString();
			string separator = ".00 MHz / ";
			uint num3 = this.Tuner.Frequencies.MaxMemoryClock;
			label.Text = text + separator + (num3 / 100u).ToString() + ".00 MHz)";
		}
		private void LoadColorSettings()
		{
			string text = this.Config.ReadValue(Taskbar, "32BitColorValue", "");
			if (text.Length < 3)
			{
				text = "xxx";
			}
			string s = text.Remove(0, 2);
			int argb = this.fontDialog.Color.ToArgb();
			bool flag = false;
			try
			{
				int num = int.Parse(s, NumberStyles.HexNumber);
				this.fontDialog.Color = Color.FromArgb(num);
				this.acousticLabelA.BackColor = this.fontDialog.Color;
			}
			catch
			{
				flag = true;
			}
			if (flag)
			{
				this.fontDialog.Color = Color.FromArgb(argb);
				this.Config.WriteValue(Taskbar, "32BitColorValue", "0x" + string.Format("{0:X2}", argb));
			}
			this.InitializeBrushes();
			text = this.Config.ReadValue(Taskbar, "ShowCPUclockIcon", "");
			if (text == "1")
			{
				this.smartWarningShown = true;
				this.trayCheckBoxB.CheckState = CheckState.Checked;
			}
			else
			{
				this.smartWarningShown = false;
				this.trayCheckBoxB.CheckState = CheckState.Unchecked;
				if (text != "0")
				{
					this.Config.WriteValue(Taskbar, "ShowCPUclockIcon", "0");
				}
			}
			this.trayCheckBoxB.CheckedChanged += new EventHandler(this.OnCpuIconCheckChanged);
		}
		private void SaveColorSetting()
		{
			this.Config.WriteValue(Taskbar, "32BitColorValue", "0x" + string.Format("{0:X2}", this.fontDialog.Color.ToArgb()));
		}
		private void PickColor(object sender, EventArgs e)
		{
			int[] array = new int[4];
			array[0] = this.fontDialog.Color.B << 16 | this.fontDialog.Color.G << 8 | this.fontDialog.Color.R;
			array[1] = Color.Lavender.B << 16 | Color.Lavender.G << 8 | Color.Lavender.R;
			array[2] = array[0];
			array[3] = array[1];
			this.colorDialog.CustomColors = array;
			this.colorDialog.Color = this.fontDialog.Color;
			this.colorDialog.ShowDialog();
			this.fontDialog.Color = this.colorDialog.Color;
			this.acousticLabelA.BackColor = this.colorDialog.Color;
			this.InitializeBrushes();
			this.SaveColorSetting();
		}
		private void OnCpuIconCheckChanged(object sender, EventArgs e)
		{
			if (this.trayCheckBoxB.CheckState == CheckState.Checked)
			{
				this.smartWarningShown = true;
				this.Config.WriteValue(Taskbar, "ShowCPUclockIcon", "1");
				this.trayIconC.Visible = true;
				this.InitializeBrushes();
				return;
			}
			this.smartWarningShown = false;
			this.Config.WriteValue(Taskbar, "ShowCPUclockIcon", "0");
			this.trayIconC.Visible = false;
		}
		private void LoadAutoUpdate()
		{
			string text = this.Config.ReadValue("AutoUpdate", "AutoUpdateEnable", "");
			if (text == "1")
			{
				this.updateCheckEnabled = true;
				this.apmCheckBox.CheckState = CheckState.Checked;
			}
			else if (text == "0")
			{
				this.updateCheckEnabled = false;
				this.apmCheckBox.CheckState = CheckState.Unchecked;
			}
			else
			{
				this.updateCheckEnabled = true;
				this.apmCheckBox.CheckState = CheckState.Checked;
				this.Config.WriteValue("AutoUpdate", "AutoUpdateEnable", "1");
			}
			this.apmCheckBox.CheckedChanged += new EventHandler(this.OnAutoUpdateChanged);
		}
		private void OnAutoUpdateChanged(object sender, EventArgs e)
		{
			if (this.apmCheckBox.CheckState == CheckState.Unchecked)
			{
				this.updateCheckEnabled = false;
				this.Config.WriteValue("AutoUpdate", "AutoUpdateEnable", "0");
				return;
			}
			this.updateCheckEnabled = true;
			this.Config.WriteValue("AutoUpdate", "AutoUpdateEnable", "1");
		}
		private void LoadAutoStart()
		{
			string text = this.Config.ReadValue("AutoStart", "AutoStartEnable", "");
			if (text == "0")
			{
				this.autoStartEnabled = false;
				this.AutoStartCheckBox.CheckState = CheckState.Unchecked;
			}
			else
			{
				this.autoStartEnabled = true;
				this.AutoStartCheckBox.CheckState = CheckState.Checked;
				if (text != "1")
				{
					this.Config.WriteValue("AutoStart", "AutoStartEnable", "1");
				}
			}
			if (!this.UpdateRunKey())
			{
				this.AutoStartCheckBox.Enabled = false;
				this.trayLabelD.Enabled = false;
			}
			this.AutoStartCheckBox.CheckedChanged += new EventHandler(this.OnAutoStartChanged);
		}
	}
}
