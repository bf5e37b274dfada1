/*
 * Lets the user view, edit and save the fan temperature limits, the ATI clock-down, idle-time and
 * max-clock options, the tray colour and CPU-clock icon, and the auto-update and auto-start flags.
 * Each Load method reads a key from Config, falls back to a default when the value is missing or
 * out of range, writes that default back, and sets the matching check box or label. Several Load
 * methods attach their CheckedChanged handlers only at the end, so setting the initial state does
 * not fire them. Menu items and check boxes mirror each other: a menu click flips the check box,
 * and the check-box handler does the work and persists it.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ZalneNo
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Asks for a new fan-off limit and accepts only values above 20, below the current fan-on
		/// value and below 46. For example, with fan-on at 50 the hint shows 46 as the upper bound
		/// and 21 to 45 pass. An empty answer keeps the current value, but it is still checked
		/// against the bounds.
		/// </summary>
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
					// Non-numeric text, negatives and values over 255 make Convert.ToByte throw,
					// and the catch below turns that into the same error as an out-of-range
					// number.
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
			// The value is shown first and then persisted under the FanTemp section. A rejected
			// input returns earlier, so nothing is written.
			this.DisplayFanOffTemperature(b);
			this.Config.WriteValue("FanTemp", FanOffTemp, b.ToString());
		}
		/// <summary>
		/// Same flow as the fan-off prompt, but the accepted range lies strictly between the
		/// current fan-off value and 60.
		/// </summary>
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
			this.DisplayFanOnTemperature(b);
			this.Config.WriteValue("FanTemp", "FanOnTemp", b.ToString());
		}
		/// <summary>
		/// Turns on the thermal alarm and enables the fan labels and menu check. StartEscortProcess
		/// runs only when AutoStartEnabled was false, so repeated calls do not start it twice.
		/// </summary>
		private void EnableFanControl()
		{
			this.Tuner.ThermalAlarm = true;
			if (!this.AutoStartEnabled)
			{
				this.AutoStartEnabled = true;
				this.StartEscortProcess();
			}
			this.cpuLabelD.Enabled = true;
			this.fanOffTemperatureLabel.Enabled = true;
			this.cpuLabelC.Enabled = true;
			this.fanOnTemperatureLabel.Enabled = true;
			this.fanControlMenuItem.Checked = true;
			this.trayTextChanged = true;
		}
		/// <summary>
		/// Mirror of EnableFanControl. StopEscortProcess runs only if AutoStartEnabled was set, and
		/// the tray tooltip goes back to its plain text.
		/// </summary>
		private void DisableFanControl()
		{
			this.Tuner.ThermalAlarm = false;
			if (this.AutoStartEnabled)
			{
				this.AutoStartEnabled = false;
				this.StopEscortProcess();
			}
			this.cpuLabelD.Enabled = false;
			this.fanOffTemperatureLabel.Enabled = false;
			this.cpuLabelC.Enabled = false;
			this.fanOnTemperatureLabel.Enabled = false;
			this.fanControlMenuItem.Checked = false;
			this.trayTextChanged = true;
			this.toolTip.SetToolTip(this.trayPictureBoxD, "Notebook FAN control");
		}
		/// <summary>
		/// Menu click handler. It only inverts the check box. The menu item's own check is set
		/// later by EnableFanControl or DisableFanControl.
		/// </summary>
		private void MirrorFanCheckState(object sender, EventArgs e)
		{
			if (!this.fanControlMenuItem.Checked)
			{
				this.fanControlCheckBox.CheckState = CheckState.Checked;
				return;
			}
			this.fanControlCheckBox.CheckState = CheckState.Unchecked;
		}
		private void OnFanCheckChanged(object sender, EventArgs e)
		{
			// Both Checked and Indeterminate count as on. Only Unchecked turns fan control off.
			if (this.fanControlCheckBox.CheckState != CheckState.Unchecked)
			{
				this.EnableFanControl();
				this.Config.WriteValue("FanTemp", FancntlEnable, "1");
				return;
			}
			// The SMBus device is reset before fan control is disabled and the off state is saved.
			this.Tuner.ResetSmbusDevice();
			this.DisableFanControl();
			this.Config.WriteValue("FanTemp", FancntlEnable, "0");
		}
		/// <summary>
		/// Reads the ATI enable flag, the idle time and the clock-down flag. Any value other than
		/// "1" or "0" is treated as off and rewritten as "0".
		/// </summary>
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
				this.atiControlCheckBox.Checked = false;
			}
			else
			{
				this.atiControlCheckBox.Checked = true;
			}
			bool flag = false;
			ushort num = 0;
			try
			{
				// An empty or non-numeric entry throws here. A parsed 0 or anything above 9999 is
				// rejected by the range check below, so both cases fall back to 5.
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
				this.ClockDownCheckBox.Checked = true;
			}
			else
			{
				this.ClockDownCheckBox.Checked = false;
			}
		}
		/// <summary>
		/// Stores x in RefreshSeconds and scales it by 60000 into IdleMinutes, so 5 becomes 300000.
		/// GetHeatColor picks the label colour from x against the bounds 1 and 50.
		/// </summary>
		private void ShowIdleTime(ushort x)
		{
			this.RefreshSeconds = x;
			this.IdleMinutes = 60000 * (int)x;
			this.idleLabel.ForeColor = this.GetHeatColor((uint)x, 1u, 50u);
			Label label = this.idleLabel;
			uint num = (uint)x;
			label.Text = num.ToString() + " min";
		}
		/// <summary>
		/// Prompts for the idle time. An empty answer keeps RefreshSeconds, and the accepted range
		/// is 1 to 9999, the same as at load time.
		/// </summary>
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
		/// <summary>
		/// Menu click handler. It inverts the ATI check box and leaves the menu item to
		/// SyncFanControlState.
		/// </summary>
		private void SyncMenuCheckState(object sender, EventArgs e)
		{
			if (!this.atiControlMenuItem.Checked)
			{
				this.atiControlCheckBox.CheckState = CheckState.Checked;
				return;
			}
			this.atiControlCheckBox.CheckState = CheckState.Unchecked;
		}
		private void ToggleAtiControl(object sender, EventArgs e)
		{
			// ShowTrayIcon must be refreshed from the check box before it is saved, otherwise the
			// old state would be written.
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
		/// <summary>
		/// Copies the ATI check box state into ShowTrayIcon, the hdd and idle labels, and the ATI
		/// menu check.
		/// </summary>
		private void SyncFanControlState()
		{
			if (this.atiControlCheckBox.Checked)
			{
				this.ShowTrayIcon = true;
				this.hddLabel.Enabled = true;
				this.idleLabel.Enabled = true;
				this.atiControlMenuItem.Checked = true;
			}
			else
			{
				this.ShowTrayIcon = false;
				this.hddLabel.Enabled = false;
				this.idleLabel.Enabled = false;
				this.atiControlMenuItem.Checked = false;
			}
		}
		private void SyncKeyCheckState(object sender, EventArgs e)
		{
			if (!this.clockDownMenuItem.Checked)
			{
				this.ClockDownCheckBox.CheckState = CheckState.Checked;
				return;
			}
			this.ClockDownCheckBox.CheckState = CheckState.Unchecked;
		}
		/// <summary>
		/// After the controls update, clock-down on calls UpdateIndicator and off calls
		/// RefreshClockDisplay, each after the flag is saved.
		/// </summary>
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
		/// <summary>
		/// Checked clock-down locks the ATI and max-clock controls and their menu items. Unchecking
		/// unlocks them, and it calls SyncFanControlState so the hdd and idle labels follow the ATI
		/// check box instead of all being enabled.
		/// </summary>
		private void UpdateIdleControls()
		{
			if (this.ClockDownCheckBox.Checked)
			{
				this.StartMinimized = true;
				this.atiControlCheckBox.Enabled = false;
				this.MaxClockCheckBox.Enabled = false;
				this.apmLabelM.Enabled = false;
				this.trayLabelB.Enabled = false;
				this.apmLabelL.Enabled = false;
				this.hddLabel.Enabled = false;
				this.idleLabel.Enabled = false;
				this.clockDownMenuItem.Checked = true;
				this.atiControlMenuItem.Enabled = false;
				this.maxClockMenuItem.Enabled = false;
				return;
			}
			this.StartMinimized = false;
			this.atiControlCheckBox.Enabled = true;
			this.clockDownMenuItem.Checked = false;
			this.apmLabelL.Enabled = true;
			this.SyncFanControlState();
			this.MaxClockCheckBox.Enabled = true;
			this.apmLabelM.Enabled = true;
			this.trayLabelB.Enabled = true;
			this.atiControlMenuItem.Enabled = true;
			this.maxClockMenuItem.Enabled = true;
		}
		/// <summary>
		/// Clock values are in hundredths of a MHz, as RefreshClockLabel divides by 100. The core
		/// clock must be a multiple of 500 between 10500 and 56000 (105 to 560 MHz), otherwise
		/// 45000 is used. The memory clock follows the same step rule between 10500 and 32500.
		/// </summary>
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
			// Every path through this block resets flag, so a failure of the core-clock check
			// above does not carry over into the memory-clock result.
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
				// Only 0 or 1 are accepted. Any other number, or text that does not parse, reverts
				// to default clocks and stores "0".
				byte b = System.Convert.ToByte(text);
				if (b == 1)
				{
					this.ApplyClockSettings();
					this.MaxClockCheckBox.CheckState = CheckState.Checked;
					this.maxClockMenuItem.Checked = true;
				}
				else if (b == 0)
				{
					this.RevertClockSettings();
					this.MaxClockCheckBox.CheckState = CheckState.Unchecked;
					this.maxClockMenuItem.Checked = false;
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
				this.MaxClockCheckBox.CheckState = CheckState.Unchecked;
				this.maxClockMenuItem.Checked = false;
				this.Config.WriteValue("ATImaxClock", "ATImaxClockEnable", "0");
			}
			this.RefreshClockLabel();
			// The handlers are attached only after the initial state is set, so loading does not
			// run OnMaxClockCheckChanged and rewrite the config.
			this.MaxClockCheckBox.CheckedChanged += new EventHandler(this.OnMaxClockCheckChanged);
			this.maxClockMenuItem.Click += new EventHandler(this.ToggleMaxClockCheck);
		}
		/// <summary>
		/// Copies the stored maximum core and memory clocks into the high clock slots and zeroes
		/// LastHighPll. The display is refreshed by the callers.
		/// </summary>
		public void ApplyClockSettings()
		{
			this.Tuner.Frequencies.HighEngineClock = this.Tuner.Frequencies.MaxCoreClock;
			this.Tuner.Frequencies.HighMemoryClock = this.Tuner.Frequencies.MaxMemoryClock;
			this.Tuner.Clock.LastHighPll = 0u;
		}
		/// <summary>
		/// Puts the defaults from Tuner.Clock back into the high clock slots and zeroes
		/// LastHighPll, like ApplyClockSettings does.
		/// </summary>
		private void RevertClockSettings()
		{
			this.Tuner.Frequencies.HighEngineClock = this.Tuner.Clock.DefaultEngineClock;
			this.Tuner.Frequencies.HighMemoryClock = this.Tuner.Clock.DefaultMemoryClock;
			this.Tuner.Clock.LastHighPll = 0u;
		}
		/// <summary>
		/// Does nothing unless a device was found. It reverts when either high clock differs from
		/// its default, then refreshes the clock display in every case.
		/// </summary>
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
		/// <summary>
		/// Unchecked reverts to the default clocks and saves "0". Checked or Indeterminate applies
		/// the maximum clocks and saves "1". Both paths keep the menu check in step.
		/// </summary>
		private void OnMaxClockCheckChanged(object sender, EventArgs e)
		{
			if (this.MaxClockCheckBox.CheckState == CheckState.Unchecked)
			{
				this.maxClockMenuItem.Checked = false;
				this.RevertClockSettings();
				this.Tuner.RefreshClockDisplay();
				this.Config.WriteValue("ATImaxClock", "ATImaxClockEnable", "0");
				return;
			}
			this.maxClockMenuItem.Checked = true;
			this.ApplyClockSettings();
			this.Tuner.RefreshClockDisplay();
			this.Config.WriteValue("ATImaxClock", "ATImaxClockEnable", "1");
		}
		/// <summary>
		/// Setting CheckState here raises CheckedChanged, which is wired in LoadMaxClock, so
		/// OnMaxClockCheckChanged applies the change and saves it.
		/// </summary>
		private void ToggleMaxClockCheck(object sender, EventArgs e)
		{
			if (!this.maxClockMenuItem.Checked)
			{
				this.maxClockMenuItem.Checked = true;
				this.MaxClockCheckBox.CheckState = CheckState.Checked;
				return;
			}
			this.maxClockMenuItem.Checked = false;
			this.MaxClockCheckBox.CheckState = CheckState.Unchecked;
		}
		/// <summary>
		/// Shows the dialog modally and disposes it after it closes, then rebuilds the clock label
		/// from the current maximum clocks.
		/// </summary>
		private void OnAboutClick(object sender, EventArgs e)
		{
			ClockOverclockForm overclockForm = new ClockOverclockForm();
			overclockForm.ShowDialog(this);
			overclockForm.Dispose();
			this.RefreshClockLabel();
		}
		/// <summary>
		/// Integer division by 100 drops the remainder, so 45000 and 26000 show as "(450.00 MHz /
		/// 260.00 MHz)".
		/// </summary>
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
		/// <summary>
		/// The colour is stored as "0x" plus hex digits. A stored "0xFF000000" loses its first two
		/// characters and parses as opaque black.
		/// </summary>
		private void LoadColorSettings()
		{
			string text = this.Config.ReadValue(Taskbar, "32BitColorValue", "");
			// Strings shorter than 3 characters become "xxx", so Remove leaves "x", which fails to
			// parse and takes the fallback path instead of throwing in Remove.
			if (text.Length < 3)
			{
				text = "xxx";
			}
			string s = text.Remove(0, 2);
			// The current dialog colour is kept before parsing so it can be restored and saved if
			// the stored value is unreadable.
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
				// X2 sets only a minimum width. A negative ARGB, such as any opaque colour, prints
				// all 8 hex digits, which the load path reads back.
				this.Config.WriteValue(Taskbar, "32BitColorValue", "0x" + string.Format("{0:X2}", argb));
			}
			this.InitializeBrushes();
			text = this.Config.ReadValue(Taskbar, "ShowCPUclockIcon", "");
			if (text == "1")
			{
				this.clockIconShown = true;
				this.clockIconCheckBox.CheckState = CheckState.Checked;
			}
			else
			{
				this.clockIconShown = false;
				this.clockIconCheckBox.CheckState = CheckState.Unchecked;
				// Anything other than "1" means the icon is hidden. The key is rewritten only when
				// it held neither "0" nor "1".
				if (text != "0")
				{
					this.Config.WriteValue(Taskbar, "ShowCPUclockIcon", "0");
				}
			}
			this.clockIconCheckBox.CheckedChanged += new EventHandler(this.OnCpuIconCheckChanged);
		}
		private void SaveColorSetting()
		{
			this.Config.WriteValue(Taskbar, "32BitColorValue", "0x" + string.Format("{0:X2}", this.fontDialog.Color.ToArgb()));
		}
		/// <summary>
		/// Seeds the four custom colour slots with the current colour and Lavender, each twice,
		/// then applies and saves whatever colour the dialog holds when it closes.
		/// </summary>
		private void PickColor(object sender, EventArgs e)
		{
			int[] array = new int[4];
			// Custom colours are packed in blue-green-red order, so blue is shifted into the high
			// byte and red sits in the low byte.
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
			if (this.clockIconCheckBox.CheckState == CheckState.Checked)
			{
				this.clockIconShown = true;
				this.Config.WriteValue(Taskbar, "ShowCPUclockIcon", "1");
				this.trayIconC.Visible = true;
				// Brushes are rebuilt only when the icon becomes visible. Hiding it leaves them as
				// they are.
				this.InitializeBrushes();
				return;
			}
			this.clockIconShown = false;
			this.Config.WriteValue(Taskbar, "ShowCPUclockIcon", "0");
			this.trayIconC.Visible = false;
		}
		/// <summary>
		/// A missing or unknown value turns auto-update on and writes "1". Only an explicit "0"
		/// turns it off.
		/// </summary>
		private void LoadAutoUpdate()
		{
			string text = this.Config.ReadValue("AutoUpdate", "AutoUpdateEnable", "");
			if (text == "1")
			{
				this.updateCheckEnabled = true;
				this.autoUpdateCheckBox.CheckState = CheckState.Checked;
			}
			else if (text == "0")
			{
				this.updateCheckEnabled = false;
				this.autoUpdateCheckBox.CheckState = CheckState.Unchecked;
			}
			else
			{
				this.updateCheckEnabled = true;
				this.autoUpdateCheckBox.CheckState = CheckState.Checked;
				this.Config.WriteValue("AutoUpdate", "AutoUpdateEnable", "1");
			}
			this.autoUpdateCheckBox.CheckedChanged += new EventHandler(this.OnAutoUpdateChanged);
		}
		private void OnAutoUpdateChanged(object sender, EventArgs e)
		{
			if (this.autoUpdateCheckBox.CheckState == CheckState.Unchecked)
			{
				this.updateCheckEnabled = false;
				this.Config.WriteValue("AutoUpdate", "AutoUpdateEnable", "0");
				return;
			}
			this.updateCheckEnabled = true;
			this.Config.WriteValue("AutoUpdate", "AutoUpdateEnable", "1");
		}
		/// <summary>
		/// Auto-start is on unless the stored value is exactly "0", and any value other than "0" or
		/// "1" is rewritten as "1".
		/// </summary>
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
			// When UpdateRunKey returns false, the check box and its label are disabled, but the
			// flag read above keeps its value.
			if (!this.UpdateRunKey())
			{
				this.AutoStartCheckBox.Enabled = false;
				this.trayLabelD.Enabled = false;
			}
			this.AutoStartCheckBox.CheckedChanged += new EventHandler(this.OnAutoStartChanged);
		}
	}
}
