/*
 * Provides a single shared combo box on the options tab for editing the dynamic-switching limits,
 * plus the hard disk temperature limit and the SMART dialog. FillLoadCombo fills and places the
 * combo and tags it with a pendingAction code. SaveComboSelection then commits the choice to
 * PolicyManager and Config, or OnComboLeave drops it, and both go through DetachComboHandlers. The
 * temperature editor checks its input before saving it. ShowSmartDialog raises ShowCpuSpeed only
 * while its modal dialog is open.
 */
namespace ZalneNo
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class MainForm : Form
    {
        private void FillLoadCombo(object sender, EventArgs e)
        {
            // An edit that is still open is closed first, without saving.
            if (pendingAction != 0)
            {
                DetachComboHandlers();
                pendingAction = 0;
            }
            this.profileCombo.Location = this.LabelAnchor.Location;
            this.profileCombo.Top -= 4;
            this.profileCombo.Width = 0x2d;
            this.profileCombo.Items.Clear();
            // Items run from MinRatio + 10 to 100, and the selected index is MaxRatio's offset in
            // that range. For example, MinRatio 30 gives items 40..100, and MaxRatio 70 gives
            // index 30. If MaxRatio lies outside the range, the first item stays selected.
            int selected = 0;
            int num = this.PolicyManager.MinRatio + 10;
            for (int i = num; i <= 100; i++)
            {
                this.profileCombo.Items.Add(i);
                if (i == this.PolicyManager.MaxRatio)
                {
                    selected = i - num;
                }
            }
            // pendingAction is still 0 here, so a SaveComboSelection raised by this selection
            // returns without saving. Only after it becomes 4 does a user change commit MaxRatio.
            this.profileCombo.SelectedIndex = selected;
            this.pendingAction = 4;
            AttachComboHandlers();
        }

        private void StyleVoltageCombo()
        {
            this.profileCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.profileCombo.Font = new Font("Verdana", 6.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.profileCombo.ForeColor = Color.FromArgb(0x80, 0x80, 0xff);
        }

        private void DetachComboHandlers()
        {
            // Every way out of an edit comes here, and the combo is also taken off the second tab
            // page.
            this.profileCombo.LostFocus -= new EventHandler(OnComboLeave);
            this.infoPicture.Click -= new EventHandler(OnComboLeave);
            this.profileCombo.SelectedIndexChanged -= new EventHandler(SaveComboSelection);
            this.optionsTabs.TabPages[1].Controls.Remove(this.profileCombo);
        }

        private void SaveComboSelection(object sender, EventArgs e)
        {
            // Returns at once when no edit is open.
            if (this.pendingAction != 0)
            {
                this.DetachComboHandlers();
                if (this.pendingAction == 1)
                {
                    // Codes 1 to 4 choose LowThreshold, HighThreshold, MinRatio or MaxRatio. The
                    // selected item is narrowed with Convert.ToByte and saved under that value's
                    // own key in the CustDynSwitch section.
                    this.PolicyManager.LowThreshold = Convert.ToByte(this.profileCombo.Items[this.profileCombo.SelectedIndex]);
                    this.Config.WriteValue(CustDynSwitch, CustDynSwitchMinMulti, this.PolicyManager.LowThreshold.ToString());
                }
                else if (this.pendingAction == 2)
                {
                    this.PolicyManager.HighThreshold = Convert.ToByte(this.profileCombo.Items[this.profileCombo.SelectedIndex]);
                    this.Config.WriteValue(CustDynSwitch, "CustDynSwitchMaxMulti", this.PolicyManager.HighThreshold.ToString());
                }
                else if (this.pendingAction == 3)
                {
                    this.PolicyManager.MinRatio = Convert.ToByte(this.profileCombo.Items[this.profileCombo.SelectedIndex]);
                    this.Config.WriteValue(CustDynSwitch, CustDynSwitchMinLoad, this.PolicyManager.MinRatio.ToString());
                }
                else if (this.pendingAction == 4)
                {
                    this.PolicyManager.MaxRatio = Convert.ToByte(this.profileCombo.Items[this.profileCombo.SelectedIndex]);
                    this.Config.WriteValue(CustDynSwitch, "CustDynSwitchMaxLoad", this.PolicyManager.MaxRatio.ToString());
                }
                // The code is cleared before the report rebuild and the label refresh, so a later
                // event finds no open edit.
                this.pendingAction = 0;
                this.PolicyManager.BuildStepsReport();
            }
            else
            {
                return;
            }
            this.RefreshCustomLabels();
        }

        private void OnComboLeave(object sender, EventArgs e)
        {
            // Cancels the edit without writing anything.
            if (this.pendingAction != 0)
            {
                this.DetachComboHandlers();
                this.pendingAction = 0;
            }
        }

        private void ApplyIfDirty()
        {
            // The steps report is rebuilt only when PolicyManager says it can write the policy.
            if (this.PolicyManager.CanWritePolicy)
            {
                PolicyManager.BuildStepsReport();
            }
        }

        private void ShowInfo(object sender, EventArgs e)
        {
            MessageBox.Show(this.PolicyManager.StepsReport, base.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        public void SetSmartErrorVisible(bool visible)
        {
            if (visible)
            {
                this.DiskDrive.SmartBalloonEnabled = true;
                this.Config.WriteValue(SMART, "ShowSmartError", "1");
            }
            else
            {
                this.DiskDrive.SmartBalloonEnabled = false;
                this.Config.WriteValue(SMART, "ShowSmartError", "0");
            }
        }

        private void OnEditMaxTemp(object sender, EventArgs e)
        {
            bool flag = false;
            byte num = 0;
            try
            {
                string text1 = InputDialog.Prompt(HardDiskTemperatureHint, "(Default: " + 0x37 + "°C)", "Set the maximum Hard Disk temperature.", this.DiskDrive.TemperatureLimit.ToString());
                // An empty answer means the default of 55. A value of 80 or more, or text that
                // Convert.ToByte rejects, sets the error flag. For example, "90" fails, "300"
                // throws an overflow and fails, and "" gives 55. The catch also covers any
                // exception from the prompt itself.
                if (text1 == "")
                {
                    num = 0x37;
                }
                else
                {
                    num = Convert.ToByte(text1);
                }
                if (num >= 80)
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
                MessageBox.Show("ERROR -> Wrong temperature input!", ZalneNo_CPU_Check.StringDecoder.Decode("", 265229735), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            }
            else
            {
                // Only a valid limit gets here: it is stored, saved under HDTempLimit and shown,
                // and then the colour and SMART status are re-evaluated against it.
                this.DiskDrive.TemperatureLimit = num;
                this.Config.WriteValue(SMART, HDTempLimit, num);
                this.maxTempLabel.Text = "(max. " + num + "°C)";
                this.RefreshTempLabels();
                this.DiskDrive.CheckSmartStatus();
            }
        }

        public void RefreshTempLabels()
        {
            this.currentTempLabel.Text = this.DiskDrive.Temperature + "°C";
            this.currentTempLabel.ForeColor = GetHeatColor(this.DiskDrive.Temperature, 20, this.DiskDrive.TemperatureLimit);
            // ShowSmartDialog raises ShowCpuSpeed only around its blocking ShowDialog call, so
            // SmartDialog is updated here only while it is open.
            if (this.ShowCpuSpeed)
            {
                this.SmartDialog.UpdateSmartInfo();
            }
        }

        private void OnSmartButtonClick(object sender, EventArgs e)
        {
            ShowSmartDialog();
        }

        private void OnSmartMenuClick(object sender, EventArgs e)
        {
            ShowSmartDialog();
        }

        private void ShowSmartDialog()
        {
            this.SmartDialog = new SmartForm();
            this.ShowCpuSpeed = true;
            // ShowDialog blocks until the dialog closes. The flag drops before Dispose, so
            // RefreshTempLabels stops touching the dialog before it is disposed.
            this.SmartDialog.ShowDialog(this);
            this.ShowCpuSpeed = false;
            this.SmartDialog.Dispose();
            TrimWorkingSet();
        }

        /// <summary>
        /// Laid out as the Win32 LASTINPUTINFO structure: cbSize holds the structure size and
        /// dwTime the tick count of the last input.
        /// </summary>
        public struct LASTINPUTINFO
        {
            public int cbSize;
            public int dwTime;
        }

        private struct CpuSpeedResult
        {
            public uint Eax;
            public uint Ebx;
            public uint Ecx;
            public uint Edx;
        }
    }
}
