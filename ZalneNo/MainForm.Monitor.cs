/*
 * Drives the main window's monitor display and tray icons from a timer. OnMonitorTick applies
 * voltage changes on every tick, and on every fourth tick runs a full pass: it polls the tuner and
 * thermal state, refreshes the window labels and tray texts, and on slower counters checks the
 * power source, disk SMART status and working set. OptionsMenuItem.Enabled works as the "window
 * hidden" flag. ShowMainWindow clears it, the toggle reads it, and the tick refreshes the window
 * labels only while it is false. Tray texts and icons are rebuilt only when a cached last value
 * differs from the current reading. Label colours come from GetHeatColor.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ZalneNo
{
	public partial class MainForm : Form
	{
		private void OnExitClicked(object sender, EventArgs e)
		{
			this.ExitApplication();
		}

		/// <summary>
		/// Brings the window back from the tray. The labels are refreshed before Show so the window
		/// does not first appear with stale values.
		/// </summary>
		public void ShowMainWindow()
		{
			bool flag = this.VoltageControl.CpuModel != 0;
			if (flag)
			{
				this.UpdateMultiplierLabels();
			}
			this.RefreshDisplay();
			// Clearing this item marks the window as visible. OnToggleClicked, OnMonitorTick and
			// UpdateTrayText all read this state.
			this.OptionsMenuItem.Enabled = false;
			this.WindowState = FormWindowState.Normal;
			this.FormBorderStyle = FormBorderStyle.Fixed3D;
			this.Show();
			this.RestoreWindow();
		}
        private void OnRestoreClicked(object sender, EventArgs e)
        {
            this.ShowMainWindow();
        }
        /// <summary>
        /// An enabled OptionsMenuItem means the window is currently hidden, so the toggle shows it.
        /// Otherwise it hides the window to the tray.
        /// </summary>
        private void OnToggleClicked(object sender, EventArgs e)
        {
            bool enabled = this.OptionsMenuItem.Enabled;
            if (enabled)
            {
                this.ShowMainWindow();
            }
            else
            {
                this.HideToTray();
            }
        }
        /// <summary>
        /// Passing -1 for both sizes to SetProcessWorkingSetSize asks Windows to trim as many pages
        /// as it can from the process working set. The call is made only on NT-family platforms.
        /// </summary>
        private void TrimWorkingSet()
        {
            bool flag = Environment.OSVersion.Platform == PlatformID.Win32NT;
            if (flag)
            {
                MainForm.SetProcessWorkingSetSize(this.ThisProcess.Handle, -1, -1);
            }
        }
        private void StopEscortProcess()
        {
            try
            {
                // The Exited handler is detached before Kill so that the deliberate kill is not
                // handled like the process ending on its own.
                this.FanControlProcess.Exited -= this.OnExitClick;
                this.FanControlProcess.Kill();
                this.FanControlProcess.Close();
                this.Messenger = null;
            }
            catch
            {
                MessageBox.Show("ERROR -> Can't stop the process ZalneNo_Escort.exe!", "ZalneNo - Error!", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                this.ExitApplication();
            }
        }
        /// <summary>
        /// The timer is switched off for the whole handler so that a slow pass, or a message box
        /// pumping messages, cannot start a second overlapping tick. Every path re-enables it
        /// before returning.
        /// </summary>
        private void OnMonitorTick(object sender, EventArgs e)
        {
            this.updateTimer.Enabled = false;
            bool hasCpuModel = this.VoltageControl.CpuModel != 0;
            if (hasCpuModel)
            {
                this.VoltageControl.ApplyVidChanges();
            }
            // Only every fourth tick runs a full pass. Ticks 1 to 3 re-enable the timer and
            // return, and tick 4 resets the counter to 0 and continues.
            this.monitorTicks += 1;
            if (this.monitorTicks < 4)
            {
                this.updateTimer.Enabled = true;
                return;
            }
            this.monitorTicks = 0;
            try
            {
                // The tuner's update method is picked from the StartMinimized and ShowTrayIcon
                // settings. When tray icons are shown, the pick also depends on comparing
                // IdleTimeMilliseconds with IdleMinutes.
                bool deviceFound = this.Tuner.DeviceFound;
                if (deviceFound)
                {
                    bool startMinimized = this.StartMinimized;
                    if (startMinimized)
                    {
                        this.Tuner.UpdateIndicator();
                    }
                    else
                    {
                        bool showTrayIcon = this.ShowTrayIcon;
                        if (showTrayIcon)
                        {
                            if (this.IdleTimeMilliseconds() > this.IdleMinutes)
                            {
                                this.Tuner.UpdateIndicator();
                            }
                            else
                            {
                                this.Tuner.RefreshClockDisplay();
                            }
                        }
                        else
                        {
                            this.Tuner.LoadClockState();
                        }
                    }
                }
                bool probeSucceeded = this.Tuner.ProbeSucceeded;
                if (probeSucceeded)
                {
                    // On a thermal alarm, the fan-off and fan-on thresholds are passed to the
                    // tuner, the messenger is signalled and the fan tooltip is updated. Without an
                    // alarm, the sensors are simply read. In both cases the tray temperature icon
                    // follows.
                    bool thermalAlarm = this.Tuner.ThermalAlarm;
                    if (thermalAlarm)
                    {
                        this.Tuner.RecordSmbusResult(this.FanOffTemperatureValue, this.FanOnTemperatureValue);
                        this.Messenger.SignalShutdownWindow();
                        this.UpdateTooltip();
                    }
                    else
                    {
                        this.Tuner.ReadThermalSensors();
                    }
                    this.UpdateTrayIcon();
                }
                // The window labels are redrawn only while the window is visible, which is shown
                // by OptionsMenuItem being disabled.
                bool flag = !this.OptionsMenuItem.Enabled;
                if (flag)
                {
                    this.RefreshDisplay();
                }
                this.UpdateTrayText();
                // The counter is compared with > 5, so the power status check runs on every sixth
                // full pass, which is every 24 ticks.
                this.powerCheckPasses += 1;
                if (this.powerCheckPasses > 5)
                {
                    this.powerCheckPasses = 0;
                    this.PowerSource.UpdatePowerStatus();
                    bool refreshNeeded = this.DiskDrive.DriveFound;
                    if (refreshNeeded)
                    {
                        this.ScheduleRefresh();
                    }
                    bool canWritePolicy = this.PolicyManager.CanWritePolicy;
                    if (canWritePolicy)
                    {
                        this.LoadCPUSpeed(false);
                    }
                }
                // The SMART check runs when the counter reaches 101. The next full pass, at 102,
                // trims the working set and restarts the cycle. SMART is switched on first if the
                // drive supports it but has it off.
                this.smartCheckPasses += 1;
                if (this.smartCheckPasses > 100)
                {
                    bool flag2 = this.smartCheckPasses == 101;
                    if (flag2)
                    {
                        bool cz = this.DiskDrive.SmartAvailable;
                        if (cz)
                        {
                            bool flag3 = !this.DiskDrive.SmartEnabled;
                            if (flag3)
                            {
                                this.DiskDrive.EnableSmart();
                            }
                            this.DiskDrive.CheckSmartStatus();
                        }
                    }
                    else
                    {
                        this.TrimWorkingSet();
                        this.smartCheckPasses = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ZalneNo - Watch dog...", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                try
                {
                    this.ExitApplication();
                }
                catch
                {
                    this.ThisProcess.Kill();
                }
            }
            this.updateTimer.Enabled = true;
        }
        /// <summary>
        /// Refreshes every window label group. Temperatures are shown only after a successful
        /// probe, the voltage copy only with a known CPU model, and bus clocks only when the tuner
        /// device was found.
        /// </summary>
        private void RefreshDisplay()
        {
            bool probeSucceeded = this.Tuner.ProbeSucceeded;
            if (probeSucceeded)
            {
                this.UpdateTemperatureLabels();
            }
            bool flag = this.VoltageControl.CpuModel != 0;
            if (flag)
            {
                this.CopyLabelStyle();
            }
            this.UpdateCpuLabels();
            bool deviceFound = this.Tuner.DeviceFound;
            if (deviceFound)
            {
                this.UpdateBusSpeedLabel();
            }
        }
        /// <summary>
        /// Both temperatures use a 40–60 °C colour scale, so readings at or below 40 get the first
        /// colour.
        /// </summary>
        private void UpdateTemperatureLabels()
        {
            this.cpuTemperatureLabel.ForeColor = this.GetHeatColor((uint)this.Tuner.Temperature, 40u, 60u);
            this.cpuTemperatureLabel.Text = this.Tuner.Temperature.ToString() + "°C";
            this.boardTemperatureLabel.ForeColor = this.GetHeatColor((uint)this.Tuner.SensorReading, 40u, 60u);
            this.boardTemperatureLabel.Text = this.Tuner.SensorReading.ToString() + "°C";
        }
        /// <summary>
        /// Any exception from the query is swallowed and reported as 0% load.
        /// </summary>
        public uint QueryCpuLoad() //takes cpu usage
        {
            uint result;
            try
            {
                result = (uint)CpuLoad.Query();
                return result;
            }
            catch
            {
            }
            result = 0u;
            return result;
        }
        private void UpdateCpuLabels()
        {
            // A new load reading is taken unless a policy reapply is pending with no voltage apply
            // pending and no check window open. In that single case, the last CpuSpeed value is
            // shown again.
            bool needsReapply = this.PolicyManager.NeedsReapply;
            if (!needsReapply || this.VoltageControl.PendingApply || this.checkWindow != null)
            {
                this.CpuSpeed = this.QueryCpuLoad();
            }
            this.cpuLoadLabel.ForeColor = this.GetHeatColor((uint)this.CpuSpeed, 0u, 100u);
            this.cpuLoadLabel.Text = this.CpuSpeed.ToString() + "%";
            this.SettingsLabelK.ForeColor = this.cpuLoadLabel.ForeColor;
            this.SettingsLabelK.Text = this.cpuLoadLabel.Text;
            // This refreshes lastSpeed while the window is shown. UpdateTrayText reuses the value
            // and reads it again itself only when the window is hidden.
            this.lastSpeed = cpuspeed(0);
            this.profileLabelH.ForeColor = this.GetHeatColor(this.lastSpeed.Edx, 600u, this.pendingCounter);
            this.profileLabelH.Text = this.lastSpeed.Edx.ToString() + "MHz";
            this.apmLabelQ.ForeColor = this.profileLabelH.ForeColor;
            this.apmLabelQ.Text = this.profileLabelH.Text;
            this.apmLabelP.ForeColor = this.profileLabelH.ForeColor;
            this.apmLabelP.Text = this.profileLabelH.Text;
            bool hasCpuModel = this.VoltageControl.CpuModel != 0;
            if (hasCpuModel)
            {
                // Adding 25 before dividing by 100 rounds the clock to a whole multiplier. For
                // example, 1575 MHz gives 16x and 1574 MHz gives 15x.
                uint multiplier = (this.lastSpeed.Edx + 25u) / 100u;
                this.profileLabelH.Text = this.profileLabelH.Text + " (" + multiplier + "x)";
            }
            bool canWritePolicy = this.PolicyManager.CanWritePolicy;
            if (canWritePolicy)
            {
                // The label shows the AC state on AC power and the DC state on battery. The same
                // TargetState/CurrentState pairing is labelled AC/DC in UpdateTrayText.
                bool onAcPower = this.PowerSource.OnAcPower;
                if (onAcPower)
                {
                    this.profileLabelG.Text = this.GetPowerModeName(this.PolicyManager.TargetState);
                }
                else
                {
                    this.profileLabelG.Text = this.GetPowerModeName(this.PolicyManager.CurrentState);
                }
            }
            // This copy runs even when the policy cannot be written, so apmLabelB then repeats
            // whatever profileLabelG already held.
            this.apmLabelB.Text = this.profileLabelG.Text;
        }
        /// <summary>
        /// Maps a state byte 0–3 to its display name. Any other value gives an empty string, which
        /// leaves the label blank.
        /// </summary>
        private string GetPowerModeName(byte x) //display state of performance
        {
            byte b = x;
            string result;
            switch (b)
            {
                case 0:
                    {
                        result = "Max. Performance";
                        return result;
                    }
                case 1:
                    {
                        result = "Battery Optimized";
                        return result;
                    }
                case 2:
                    {
                        result = "Max. Battery";
                        return result;
                    }
                case 3:
                    {
                        result = "Dynamic switching";
                        return result;
                    }
            }
            result = "";
            return result;
        }
        private void CopyLabelStyle()
        {
            this.cpuLabelA.ForeColor = this.StatusLabel.ForeColor;
            this.cpuLabelA.Text = this.StatusLabel.Text;
        }
        /// <summary>
        /// The voltage label is coloured by VidCode on a 0..StartIndex scale, and the step label by
        /// StepCode on a MinVid..MaxVid scale. Each is mirrored onto a settings label with the same
        /// colour.
        /// </summary>
        public void UpdateMultiplierLabels()
        {
            this.StatusLabel.ForeColor = this.GetHeatColor(this.VoltageControl.VidCode, 0u, this.VoltageControl.StartIndex);
            this.StatusLabel.Text = this.VoltageControl.GetVoltageText(this.VoltageControl.VidCode);
            this.SettingsLabelL.ForeColor = this.StatusLabel.ForeColor;
            this.SettingsLabelL.Text = this.StatusLabel.Text;
            this.ApmValueLabel.ForeColor = this.GetHeatColor(this.VoltageControl.StepCode, this.VoltageControl.MinVid, this.VoltageControl.MaxVid);
            this.ApmValueLabel.Text = this.VoltageControl.StepCode.ToString() + "x";
            this.SettingsLabelN.ForeColor = this.ApmValueLabel.ForeColor;
            this.SettingsLabelN.Text = this.ApmValueLabel.Text;
        }
        private void UpdateTooltip()
        {
            // The tooltip is reset only when the throttle level changes. Level 0 counts as the fan
            // being stopped, and any other level as running.
            bool flag = this.tooltipFanState != this.Tuner.ThrottleLevel;
            if (flag)
            {
                this.tooltipFanState = this.Tuner.ThrottleLevel;
                bool flag2 = this.Tuner.ThrottleLevel == 0;
                if (flag2)
                {
                    this.toolTip.SetToolTip(this.trayPictureBoxD, FanStoppedStatus);
                }
                else
                {
                    this.toolTip.SetToolTip(this.trayPictureBoxD, FanRunningStatus);
                }
            }
        }
        /// <summary>
        /// Builds the tray tooltip texts from cached parts. Each part is rebuilt only when its
        /// source value differs from the last one seen, and that sets trayTextChanged. The icon
        /// texts are assigned once at the end, and only if something changed.
        /// </summary>
        private void UpdateTrayText()
        {
            try
            {
                // While the window is hidden, UpdateCpuLabels is not called, so the clock must be
                // read here instead.
                bool enabled = this.OptionsMenuItem.Enabled;
                if (enabled)
                {
                    this.lastSpeed = cpuspeed(0);
                }
                bool flag = this.lastClock != this.lastSpeed.Edx;
                if (flag)
                {
                    this.lastClock = this.lastSpeed.Edx;
                    this.statusMessage = "Clock: " + this.lastSpeed.Edx.ToString() + "MHz";
                    // speedValue uses the same +25 rounding as the window label. It also feeds the
                    // clock icon, so 1800 MHz gives 18.
                    this.speedValue = (this.lastSpeed.Edx + 25u) / 100u;
                    bool hasCpuModel = this.VoltageControl.CpuModel != 0;
                    if (hasCpuModel)
                    {
                        this.statusMessage = this.statusMessage + " (" + this.speedValue + "x)";
                    }
                    this.trayTextChanged = true;
                }
                bool flag2 = this.VoltageControl.CpuModel != 0 && this.lastVidCode != this.VoltageControl.VidCode;
                if (flag2)
                {
                    this.lastVidCode = this.VoltageControl.VidCode;
                    this.voltageText = "\nVoltage: " + this.VoltageControl.GetVoltageText(this.VoltageControl.VidCode);
                    this.trayTextChanged = true;
                }
                bool deviceFound = this.Tuner.DeviceFound;
                if (deviceFound)
                {
                    bool flag4 = this.lastEngineClock != this.Tuner.Clock.EngineClock || this.lastMemoryClock != this.Tuner.Clock.MemoryClock;
                    if (flag4)
                    {
                        this.lastEngineClock = this.Tuner.Clock.EngineClock;
                        this.lastMemoryClock = this.Tuner.Clock.MemoryClock;
                        // Tuner clocks are held in hundredths of MHz. 10525 becomes "105.25", and
                        // D2 pads the remainder, so 10505 becomes "105.05".
                        this.atiClockText = "\nATI: " + this.Tuner.Clock.EngineClock / 100u + "." + string.Format("{0:D2}", this.Tuner.Clock.EngineClock % 100u) + " / " + this.Tuner.Clock.MemoryClock / 100u + "." + string.Format("{0:D2}", this.Tuner.Clock.MemoryClock % 100u) + " MHz";
                        this.trayTextChanged = true;
                    }
                }
                // The fan line is tracked only while the clock icon is shown and a thermal alarm
                // is active. It changes whenever the throttle level moves between zero and
                // non-zero values.
                bool clockIconShown = this.clockIconShown;
                if (clockIconShown)
                {
                    bool thermalAlarm = this.Tuner.ThermalAlarm;
                    if (thermalAlarm)
                    {
                        bool flag7 = this.lastFanState != this.Tuner.ThrottleLevel;
                        if (flag7)
                        {
                            this.lastFanState = this.Tuner.ThrottleLevel;
                            bool flag8 = this.lastFanState == 0;
                            if (flag8)
                            {
                                this.fanText = "\nNotebook FAN stopped";
                            }
                            else
                            {
                                this.fanText = "\nNotebook FAN running";
                            }
                            this.trayTextChanged = true;
                        }
                    }
                }
                bool flag5 = this.trayTextChanged;
                if (flag5)
                {
                    this.trayTextChanged = false;
                    this.TrayIcon.Text = this.statusMessage + this.voltageText + this.atiClockText;
                    bool flag9 = this.clockIconShown;
                    if (flag9)
                    {
                        bool thermalAlarm2 = this.Tuner.ThermalAlarm;
                        if (thermalAlarm2)
                        {
                            // With a thermal alarm, the clock icon's text carries the fan line in
                            // place of the ATI line. Otherwise it copies the main icon's text.
                            this.trayIconC.Text = this.statusMessage + this.voltageText + this.fanText;
                        }
                        else
                        {
                            this.trayIconC.Text = this.TrayIcon.Text;
                        }
                        this.UpdateClockIcon(this.speedValue);
                    }
                }
                bool canWritePolicy = this.PolicyManager.CanWritePolicy;
                if (canWritePolicy)
                {
                    // The arrow marks the active power source. The text is rebuilt when the power
                    // source or either state changes.
                    bool flag6 = this.lastOnAcPower != this.PowerSource.OnAcPower || (this.lastAcState != this.PolicyManager.TargetState || this.lastDcState != this.PolicyManager.CurrentState);
                    if (flag6)
                    {
                        this.lastOnAcPower = this.PowerSource.OnAcPower;
                        this.lastAcState = this.PolicyManager.TargetState;
                        this.lastDcState = this.PolicyManager.CurrentState;
                        bool onAcPower = this.PowerSource.OnAcPower;
                        if (onAcPower)
                        {
                            this.trayIconB.Text = "AC: " + this.GetPowerModeName(this.PolicyManager.TargetState) + "  <-- \nDC: " + this.GetPowerModeName(this.PolicyManager.CurrentState);
                        }
                        else
                        {
                            this.trayIconB.Text = string.Concat(new string[]
                            {
                                "AC: ",
                                this.GetPowerModeName(this.PolicyManager.TargetState),
                                "\nDC: ",
                                this.GetPowerModeName(this.PolicyManager.CurrentState),
                                "  <-- "
                            });
                        }
                    }
                }
            }
            catch
            {
                this.trayTextChanged = false;
            }
        }
        /// <summary>
        /// Clocks are in hundredths of MHz, so the core clock's colour scale of 10500–45000 spans
        /// 105.00–450.00 MHz.
        /// </summary>
        private void UpdateBusSpeedLabel()
        {
            this.coreClockLabel.ForeColor = this.GetHeatColor(this.Tuner.Clock.EngineClock, 10500u, 45000u);
            this.coreClockLabel.Text = (this.Tuner.Clock.EngineClock / 100u).ToString() + "." + string.Format("{0:D2}", this.Tuner.Clock.EngineClock % 100u) + "MHz";
            this.memoryClockLabel.ForeColor = this.GetHeatColor(this.Tuner.Clock.MemoryClock, 10500u, ClockLimitHigh);
            this.memoryClockLabel.Text = (this.Tuner.Clock.MemoryClock / 100u).ToString() + "." + string.Format("{0:D2}", this.Tuner.Clock.MemoryClock % 100u) + "MHz";
        }
        /// <summary>
        /// Picks a colour for value on the scale from x to max. Values below x are raised to x. The
        /// index is 13 × (value − x) / range, so with x = 40 and max = 60, a value of 50 gives 6. A
        /// value at max gives 13, which falls to the default branch, and a zero range always gives
        /// 0.
        /// </summary>
        public Color GetHeatColor(uint value, uint x, uint max)
        {
            if (value < x)
            {
                value = x;
            }
            uint range = max - x;
            byte b;
            if (range != 0u)
            {
                b = (byte)(13u * (value - x) / range);
            }
            else
            {
                b = 0;
            }
            Color result;
            switch (b)
            {
                case 0:
                    result = Color.FromArgb(3381759);
                    break;
                case 1:
                    result = Color.FromArgb(3368703);
                    break;
                case 2:
                    result = Color.FromArgb(3355647);
                    break;
                case 3:
                    result = Color.FromArgb(3355647);
                    break;
                case 4:
                    result = Color.FromArgb(6697983);
                    break;
                case 5:
                    result = Color.FromArgb(10040319);
                    break;
                case 6:
                    result = Color.FromArgb(13382655);
                    break;
                case 7:
                    result = Color.FromArgb(16724991);
                    break;
                case 8:
                    result = Color.FromArgb(16724940);
                    break;
                case 9:
                    result = Color.FromArgb(16724889);
                    break;
                case 10:
                    result = Color.FromArgb(16724889);
                    break;
                case 11:
                    result = Color.FromArgb(16724838);
                    break;
                default:
                    result = Color.FromArgb(16724787);
                    break;
            }
            // The colours above carry no alpha; Windows draws label text opaque, so do the same everywhere
            return Color.FromArgb(255, result);
        }
        /// <summary>
        /// The brush takes the font dialog's colour. The cached clock and icon temperature start at
        /// 255 so that the first real reading differs from them and is drawn.
        /// </summary>
        private void InitializeBrushes()
        {
            this.brush = new SolidBrush(this.fontDialog.Color);
            this.lastClock = 255u;
            this.lastIconTemperature = 255;
        }
        private void UpdateTrayIcon()
        {
            // The icon is redrawn only when the temperature changes. Tens and units are drawn
            // separately so they fit the small bitmap: 57 gives "5" at x = −3 and "7°" at x = 3.
            bool flag = this.lastIconTemperature != this.Tuner.Temperature;
            if (flag)
            {
                this.lastIconTemperature = this.Tuner.Temperature;
                this.iconBitmap = new Bitmap((int)this.iconSize, (int)this.iconSize);
                this.graphics = Graphics.FromImage(this.iconBitmap);
                this.graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                this.graphics.DrawString((this.Tuner.Temperature / 10).ToString() + "", this.fontDialog.Font, this.brush, -3f, 2f);
                this.graphics.DrawString(this.Tuner.Temperature % 10 + "°", this.fontDialog.Font, this.brush, 3f, 2f);
                bool flag2 = this.TrayHandle != IntPtr.Zero;
                if (flag2)
                {
                    // GetHicon creates an unmanaged icon handle that Icon.FromHandle does not take
                    // ownership of. So the previous handle is destroyed here and the new one kept
                    // in TrayHandle for the next redraw.
                    MainForm.DestroyIcon(this.TrayHandle);
                }
                this.TrayHandle = this.iconBitmap.GetHicon();
                // The bitmap and graphics can be disposed once the HICON exists, because the icon
                // is built from that handle and not from the bitmap.
                this.graphics.Dispose();
                this.iconBitmap.Dispose();
                Icon trayIconImage = Icon.FromHandle(this.TrayHandle);
                this.trayIconImage = trayIconImage;
                this.TrayIcon.Icon = this.trayIconImage;
            }
        }
        /// <summary>
        /// Draws the rounded multiplier as two digits with a dot between them. For 18, this draws
        /// "1. " and "8", which reads as 1.8. The old clock icon handle is freed before it is
        /// replaced, as in UpdateTrayIcon.
        /// </summary>
        private void UpdateClockIcon(uint x)
        {
            this.iconBitmap = new Bitmap((int)this.iconSize, (int)this.iconSize);
            this.graphics = Graphics.FromImage(this.iconBitmap);
            this.graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            this.graphics.DrawString(x / 10u + ". ", this.fontDialog.Font, this.brush, -2f, 2f);
            this.graphics.DrawString(string.Concat(x % 10u), this.fontDialog.Font, this.brush, 6f, 2f);
            bool flag = this.clockIconHandle != IntPtr.Zero;
            if (flag)
            {
                MainForm.DestroyIcon(this.clockIconHandle);
            }
            this.clockIconHandle = this.iconBitmap.GetHicon();
            this.graphics.Dispose();
            this.iconBitmap.Dispose();
            this.altIcon = Icon.FromHandle(this.clockIconHandle);
            this.trayIconC.Icon = this.altIcon;
        }
        /// <summary>
        /// Stores the fan-off threshold and shows it on the 40–60 °C colour scale. On a thermal
        /// alarm, OnMonitorTick passes this stored value to the tuner.
        /// </summary>
        private void DisplayFanOffTemperature(byte temperature)
        {
            this.FanOffTemperatureValue = temperature;
            this.fanOffTemperatureLabel.ForeColor = this.GetHeatColor((uint)temperature, 40u, 60u);
            this.fanOffTemperatureLabel.Text = temperature.ToString() + "°C";
        }
        /// <summary>
        /// Stores the fan-on threshold in the same way. It is passed with the fan-off value to
        /// RecordSmbusResult when a thermal alarm is active.
        /// </summary>
        private void DisplayFanOnTemperature(byte temperature)
        {
            this.FanOnTemperatureValue = temperature;
            this.fanOnTemperatureLabel.ForeColor = this.GetHeatColor((uint)temperature, 40u, 60u);
            this.fanOnTemperatureLabel.Text = temperature.ToString() + "°C";
        }
    }
}
