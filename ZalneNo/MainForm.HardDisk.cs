/*
 * Loads and applies the settings for physical drive 0 and the processor power policy. It also
 * keeps the per-core combo states in step with the voltage table. InitializeControls and
 * LoadProcessorSettings read each value from the Config store, check it, and write a default back
 * when it is missing or out of range. Only after that do they set each combo and attach its change
 * handler, so the initial selection never fires a handler. The change handlers write the new value
 * to DiskDrive and Config. They then set policyLevel to 3 and call ScheduleRefresh, which pushes
 * the idle time for the current power source.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO.Ports;
using System.Resources;
using System.Security.Principal;
using System.Windows.Forms;

namespace ZalneNo
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Acts only when the previously recorded tab index is 2, that is, on the first tab change
		/// after tab 2 was shown. It then stores the current tab for the next call. For each of
		/// cores 0 to 7 whose combo is enabled and green, it reapplies the stored table entry if
		/// that core's TableValid flag is set, and otherwise unchecks the core's checkbox.
		/// </summary>
		private void UpdateCheckStates(object sender, EventArgs e)
		{
			if (this.retryValue == 2)
			{
				if (this.Core0ComboB.Enabled && this.Core0ComboB.ForeColor == Color.ForestGreen)
				{
					if (this.VoltageControl.TableValid[0])
					{
						this.ApplyFlag(0);
					}
					else
					{
						this.Core0CheckBox.CheckState = CheckState.Unchecked;
					}
				}
				if (this.Core1ComboA.Enabled && this.Core1ComboA.ForeColor == Color.ForestGreen)
				{
					if (this.VoltageControl.TableValid[1])
					{
						this.ApplyFlag(1);
					}
					else
					{
						this.Core1CheckBox.CheckState = CheckState.Unchecked;
					}
				}
				if (this.Core2ComboA.Enabled && this.Core2ComboA.ForeColor == Color.ForestGreen)
				{
					if (this.VoltageControl.TableValid[2])
					{
						this.ApplyFlag(2);
					}
					else
					{
						this.Core2CheckBox.CheckState = CheckState.Unchecked;
					}
				}
				if (this.Core3ComboA.Enabled && this.Core3ComboA.ForeColor == Color.ForestGreen)
				{
					if (this.VoltageControl.TableValid[3])
					{
						this.ApplyFlag(3);
					}
					else
					{
						this.Core3CheckBox.CheckState = CheckState.Unchecked;
					}
				}
				if (this.Core4ComboA.Enabled && this.Core4ComboA.ForeColor == Color.ForestGreen)
				{
					if (this.VoltageControl.TableValid[4])
					{
						this.ApplyFlag(4);
					}
					else
					{
						this.Core4CheckBox.CheckState = CheckState.Unchecked;
					}
				}
				if (this.Core5ComboA.Enabled && this.Core5ComboA.ForeColor == Color.ForestGreen)
				{
					if (this.VoltageControl.TableValid[5])
					{
						this.ApplyFlag(5);
					}
					else
					{
						this.Core5CheckBox.CheckState = CheckState.Unchecked;
					}
				}
				if (this.Core6ComboB.Enabled && this.Core6ComboB.ForeColor == Color.ForestGreen)
				{
					if (this.VoltageControl.TableValid[6])
					{
						this.ApplyFlag(6);
					}
					else
					{
						this.Core6CheckBox.CheckState = CheckState.Unchecked;
					}
				}
				if (this.Core7ComboB.Enabled && this.Core7ComboB.ForeColor == Color.ForestGreen)
				{
					if (this.VoltageControl.TableValid[7])
					{
						this.ApplyFlag(7);
					}
					else
					{
						this.Core7CheckBox.CheckState = CheckState.Unchecked;
					}
				}
			}
			this.retryValue = this.optionsTabs.SelectedIndex;
		}

		/// <summary>
		/// Passes the core's stored VidTable entry and its offset to SetComboSelection, then grays
		/// that core's combo; both steps use the same index.
		/// </summary>
		private void ApplyFlag(int index)
		{
			this.SetComboSelection(index, this.VoltageControl.VidTable[index], this.VoltageControl.VidTableOffsets[index]);
			this.SetComboGray(index);
		}

		private void InitializeControls()
		{
			// The tooltip text is built from six parts: model, serial number and firmware, each
			// after its label.
			this.ProfileLabelB.Text = this.DiskDrive.DriveModel;
			string[] details = new string[6];
			details[0] = "Physical Hard Drive 0 details\n  Model: ";
			details[1] = this.DiskDrive.DriveModel;
			details[2] = "\n  Serial Number: ";
			details[3] = this.DiskDrive.DriveSerial;
			details[4] = DriveFirmwarePrefix;
			details[5] = this.DiskDrive.DriveFirmware;
			this.toolTip.SetToolTip(this.profilePictureBoxE, string.Concat(details));
			// Convert.ToByte throws on a missing ("") or non-numeric value and on anything above
			// 255, so every such case lands in the catch and is treated as invalid.
			string text = this.Config.ReadValue("HDControl", HDidleTimeOnlie, "");
			bool invalid = false;
			byte b = 0;
			try
			{
				b = Convert.ToByte(text);
				b = this.NormalizeLevel(b, ref invalid);
			}
			catch
			{
				invalid = true;
			}
			if (invalid)
			{
				this.DiskDrive.IdleTimeAc = 0;
				this.Config.WriteValue("HDControl", HDidleTimeOnlie, "0");
			}
			else
			{
				this.DiskDrive.IdleTimeAc = b;
			}
			text = this.Config.ReadValue("HDControl", HDidleTimeBattery, "");
			invalid = false;
			b = 0;
			try
			{
				b = Convert.ToByte(text);
				b = this.NormalizeLevel(b, ref invalid);
			}
			catch
			{
				invalid = true;
			}
			if (!invalid)
			{
				this.DiskDrive.IdleTimeBattery = b;
			}
			else
			{
				this.DiskDrive.IdleTimeBattery = 241;
				this.Config.WriteValue("HDControl", HDidleTimeBattery, "241");
			}
			// ToComboIndex returns 13 for 0, the AC fallback, because 0 is not in its table.
			this.idleOnMainsCombo.SelectedIndex = (int)this.ToComboIndex(this.DiskDrive.IdleTimeAc);
			this.idleOnBatteryCombo.SelectedIndex = (int)this.ToComboIndex(this.DiskDrive.IdleTimeBattery);
			// Handlers are attached after SelectedIndex is set, so loading does not write the
			// values straight back. The battery combo's handler applies the battery idle time.
			this.idleOnMainsCombo.SelectedIndexChanged += new EventHandler(this.OnDriveIdleChanged);
			this.idleOnBatteryCombo.SelectedIndexChanged += new EventHandler(this.OnDriveAcousticChanged);
			this.toolTip.SetToolTip(this.VoltageUnitLabel, "Set the idle time after which the Physical Drive 0 (" + this.DiskDrive.DriveModel + DriveIdleTimeHintEnd);
			// AcousticState 255 is treated as "no acoustic management support", and the else
			// branch disables the acoustic controls.
			if (this.DiskDrive.AcousticState != 255)
			{
				text = this.Config.ReadValue("HDControl", HDacousticManagement, "");
				invalid = false;
				b = 255;
				try
				{
					b = Convert.ToByte(text);
					// A stored value of 255 or 1 to 127 is rejected; only 0 and 128 to 254 are
					// applied to the drive. For example, "100" is rejected, while "200" is applied
					// if the drive's level differs.
					if (b == 255 || (b >= 1 && b <= 127))
					{
						invalid = true;
					}
				}
				catch
				{
					invalid = true;
				}
				if (invalid)
				{
					// On a rejected value or a failed set, the level the drive reports is written
					// to Config, replacing the bad stored value.
					this.Config.WriteValue("HDControl", HDacousticManagement, this.DiskDrive.AcousticLevel.ToString());
				}
				else if (this.DiskDrive.AcousticLevel != b && !this.DiskDrive.SetAcousticLevel(b))
				{
					this.Config.WriteValue("HDControl", HDacousticManagement, this.DiskDrive.AcousticLevel.ToString());
				}
				// The "default" entry is inserted at index 0, so indexes 0 to 2 line up with
				// AcousticState 0 to 2 and with the cases in OnDriveModeChanged.
				this.acousticCombo.Items.Insert(0, "default (" + this.DiskDrive.DefaultAcousticLevel + ")");
				switch (this.DiskDrive.AcousticState)
				{
				case 0:
					// apmValue holds the last accepted acoustic combo index; OnDriveModeChanged
					// reverts to it when the drive rejects a new level.
					this.apmValue = 0;
					this.acousticCombo.SelectedIndex = 0;
					break;
				case 1:
					this.apmValue = 1;
					this.acousticCombo.SelectedIndex = 1;
					break;
				case 2:
					this.apmValue = 2;
					this.acousticCombo.SelectedIndex = 2;
					break;
				default:
					// Any other state adds a "custom" entry at index 3 showing the drive's current
					// level. That level is also saved as CustomAcousticLevel, which
					// OnDriveModeChanged uses for index 3.
					this.acousticCombo.Items.Insert(3, "custom (" + this.DiskDrive.AcousticLevel + ")");
					this.apmValue = 2;
					this.acousticCombo.SelectedIndex = 3;
					this.DiskDrive.CustomAcousticLevel = this.DiskDrive.AcousticLevel;
					break;
				}
				this.acousticCombo.SelectedIndexChanged += new EventHandler(this.OnDriveModeChanged);
				this.toolTip.SetToolTip(this.acousticPictureBox, "Change the Physical Drive 0 (" + this.DiskDrive.DriveModel + AcousticManagementHelp);
			}
			else
			{
				this.VoltageValueLabel.Enabled = false;
				this.acousticCombo.Enabled = false;
				this.toolTip.SetToolTip(this.acousticPictureBox, "Physical Drive 0 (" + this.DiskDrive.DriveModel + ") doesn't support Acoustic Management.");
			}
			if (!this.DiskDrive.ApmSupported)
			{
				this.apmComboBox.Enabled = false;
				this.toolTip.SetToolTip(this.apmPictureBox, "Physical Drive 0 (" + this.DiskDrive.DriveModel + DriveNoApmSuffix);
			}
			else
			{
				text = this.Config.ReadValue("HDControl", "HDadvancedPowerManagement", "");
				invalid = false;
				b = 0;
				try
				{
					b = Convert.ToByte(text);
					// APM values 0 and 255 are rejected; a rejected or unparsable value falls back
					// to 128 (combo index 1) and is persisted.
					if (b == 0 || b == 255)
					{
						invalid = true;
					}
				}
				catch
				{
					invalid = true;
				}
				if (invalid)
				{
					this.apmComboBox.SelectedIndex = 1;
					this.DiskDrive.ApmLevel = 128;
					this.Config.WriteValue("HDControl", "HDadvancedPowerManagement", "128");
				}
				else
				{
					this.DiskDrive.ApmLevel = b;
					// 1, 128 and 254 map to the three fixed entries. Any other byte, such as 200,
					// becomes CustomApmLevel and adds a "custom (200)" entry at index 3.
					switch (b)
					{
					case 1:
						this.apmComboBox.SelectedIndex = 0;
						break;
					case 128:
						this.apmComboBox.SelectedIndex = 1;
						break;
					case 254:
						this.apmComboBox.SelectedIndex = 2;
						break;
					default:
						this.DiskDrive.CustomApmLevel = b;
						this.apmComboBox.Items.Add(string.Concat("custom (", b.ToString(), ")"));
						this.apmComboBox.SelectedIndex = 3;
						break;
					}
				}
				this.apmComboBox.SelectedIndexChanged += new EventHandler(this.OnAdvancedPowerChanged);
				this.toolTip.SetToolTip(this.apmPictureBox, "Change the Physical Drive 0 (" + this.DiskDrive.DriveModel + ApmHelpText);
			}
			// Applies the idle time for the current power source once loading is done; policyLevel
			// decides whether anything is sent.
			this.ScheduleRefresh();
		}

		private void OnAdvancedPowerChanged(object sender, EventArgs e)
		{
			// Index 3 or higher uses CustomApmLevel, so this mapping is the inverse of the switch
			// in InitializeControls.
			switch (this.apmComboBox.SelectedIndex)
			{
			case 0:
				this.DiskDrive.ApmLevel = 1;
				break;
			case 1:
				this.DiskDrive.ApmLevel = 128;
				break;
			case 2:
				this.DiskDrive.ApmLevel = 254;
				break;
			default:
				this.DiskDrive.ApmLevel = this.DiskDrive.CustomApmLevel;
				break;
			}
			this.Config.WriteValue("HDControl", "HDadvancedPowerManagement", (int)this.DiskDrive.ApmLevel);
			this.PowerSource.UpdatePowerStatus();
			// 3 matches neither ScheduleRefresh state (1 for AC applied, 0 for battery applied),
			// so the next call always resends the idle time.
			this.policyLevel = 3;
			// Busy is set only for the duration of the refresh call.
			this.DiskDrive.Busy = true;
			this.ScheduleRefresh();
			this.DiskDrive.Busy = false;
		}

		/// <summary>
		/// Accepts only the idle-time bytes listed below, which are the 13 values offered by the
		/// idle combos plus 0. Any other byte returns 0 with invalid set to true.
		/// </summary>
		private byte NormalizeLevel(byte x, ref bool invalid)
		{
			invalid = false;
			switch (x)
			{
			case 0:
			case 12:
			case 24:
			case 36:
			case 60:
			case 120:
			case 180:
			case 240:
			case 241:
			case 242:
			case 244:
			case 246:
			case 248:
			case 250:
				return x;
			}
			invalid = true;
			return 0;
		}

		/// <summary>
		/// Maps an idle-time byte to its position in the idle combos; ApplyIdleSetting performs the
		/// reverse mapping. Every byte not in the list, including 0, gives 13.
		/// </summary>
		private byte ToComboIndex(byte x)
		{
			switch (x)
			{
			case 12:
				return 0;
			case 24:
				return 1;
			case 36:
				return 2;
			case 60:
				return 3;
			case 120:
				return 4;
			case 180:
				return 5;
			case 240:
				return 6;
			case 241:
				return 7;
			case 242:
				return 8;
			case 244:
				return 9;
			case 246:
				return 10;
			case 248:
				return 11;
			case 250:
				return 12;
			}
			return 13;
		}

		private void OnDriveIdleChanged(object sender, EventArgs e)
		{
			this.ApplyIdleSetting(false, this.idleOnMainsCombo.SelectedIndex);
		}

		private void OnDriveAcousticChanged(object sender, EventArgs e)
		{
			this.ApplyIdleSetting(true, this.idleOnBatteryCombo.SelectedIndex);
		}

		/// <summary>
		/// x selects the battery setting when true and the AC setting when false. An index outside
		/// 0 to 12, such as 13 or -1, leaves b at 0, and 0 is then stored and persisted.
		/// </summary>
		private void ApplyIdleSetting(bool x, int index)
		{
			byte b = 0;
			switch (index)
			{
			case 0:
				b = 12;
				break;
			case 1:
				b = 24;
				break;
			case 2:
				b = 36;
				break;
			case 3:
				b = 60;
				break;
			case 4:
				b = 120;
				break;
			case 5:
				b = 180;
				break;
			case 6:
				b = 240;
				break;
			case 7:
				b = 241;
				break;
			case 8:
				b = 242;
				break;
			case 9:
				b = 244;
				break;
			case 10:
				b = 246;
				break;
			case 11:
				b = 248;
				break;
			case 12:
				b = 250;
				break;
			}
			if (x)
			{
				this.DiskDrive.IdleTimeBattery = b;
				this.Config.WriteValue("HDControl", HDidleTimeBattery, b.ToString());
			}
			else
			{
				this.DiskDrive.IdleTimeAc = b;
				this.Config.WriteValue("HDControl", HDidleTimeOnlie, b.ToString());
			}
			// The power status is refreshed before ScheduleRefresh reads OnAcPower, and
			// policyLevel 3 forces the new value to be sent even if the same source was already
			// applied.
			this.PowerSource.UpdatePowerStatus();
			this.policyLevel = 3;
			this.DiskDrive.Busy = true;
			this.ScheduleRefresh();
			this.DiskDrive.Busy = false;
		}

		/// <summary>
		/// policyLevel records which source's idle time was last applied: 1 for AC and 0 for
		/// battery. A matching state returns at once, so repeated calls send nothing.
		/// </summary>
		private void ScheduleRefresh()
		{
			if (this.PowerSource.OnAcPower)
			{
				if (this.policyLevel == 1)
				{
					return;
				}
				if (this.DiskDrive.SetIdleTime(this.DiskDrive.IdleTimeAc))
				{
					this.policyLevel = 1;
					this.acousticMode = 0;
					return;
				}
				// acousticMode counts failed SetIdleTime attempts in a row. On the 11th failure
				// the count exceeds 10, and the state is marked applied anyway so retries stop.
				this.acousticMode += 1;
				if (this.acousticMode > 10)
				{
					this.policyLevel = 1;
					this.acousticMode = 0;
				}
			}
			else
			{
				// Battery branch: it mirrors the AC branch, using state 0 and IdleTimeBattery.
				if (this.policyLevel == 0)
				{
					return;
				}
				if (this.DiskDrive.SetIdleTime(this.DiskDrive.IdleTimeBattery))
				{
					this.policyLevel = 0;
					this.acousticMode = 0;
					return;
				}
				this.acousticMode += 1;
				if (this.acousticMode > 10)
				{
					this.policyLevel = 0;
					this.acousticMode = 0;
				}
			}
		}

		private void OnDriveModeChanged(object sender, EventArgs e)
		{
			byte b;
			switch (this.acousticCombo.SelectedIndex)
			{
			// Index 0 uses the drive's default level, 1 and 2 use the fixed levels 128 and 254,
			// and any higher index uses CustomAcousticLevel.
			case 0:
				b = this.DiskDrive.DefaultAcousticLevel;
				break;
			case 1:
				b = 128;
				break;
			case 2:
				b = 254;
				break;
			default:
				b = this.DiskDrive.CustomAcousticLevel;
				break;
			}
			this.DiskDrive.Busy = true;
			bool flag = this.DiskDrive.SetAcousticLevel(b);
			this.DiskDrive.Busy = false;
			if (!flag)
			{
				// The handler is detached while reverting to apmValue, so setting SelectedIndex
				// does not re-enter this method and try to set the drive again.
				this.acousticCombo.SelectedIndexChanged -= new EventHandler(this.OnDriveModeChanged);
				this.acousticCombo.SelectedIndex = this.apmValue;
				this.acousticCombo.SelectedIndexChanged += new EventHandler(this.OnDriveModeChanged);
				return;
			}
			this.apmValue = this.acousticCombo.SelectedIndex;
			// What is persisted is the AcousticLevel the drive reports, not the requested b.
			this.Config.WriteValue("HDControl", HDacousticManagement, this.DiskDrive.AcousticLevel.ToString());
		}

		private void LoadProcessorSettings()
		{
			string text = "";
			byte b = 0;
			// The policy is loaded first, because the fallbacks below read CurrentPolicy and
			// ActivePowerProfile.
			this.PolicyManager.LoadPolicy();
			// Stored throttle states must be 0 to 3, which TryReadPolicyByte checks. Otherwise the
			// level from the loaded policy is used and saved.
			if (this.TryReadPolicyByte("ProcessorThrottleAC", ref b))
			{
				this.PolicyManager.TargetState = b;
			}
			else
			{
				this.PolicyManager.TargetState = this.PolicyManager.CurrentPolicy.AcSettings.Level;
				this.Config.WriteValue("ProcessorPolicy", "ProcessorThrottleAC", (int)this.PolicyManager.TargetState);
			}
			if (this.TryReadPolicyByte(ProcessorThrottleDC, ref b))
			{
				this.PolicyManager.CurrentState = b;
			}
			else
			{
				this.PolicyManager.CurrentState = this.PolicyManager.CurrentPolicy.DcSettings.Level;
				this.Config.WriteValue("ProcessorPolicy", ProcessorThrottleDC, (int)this.PolicyManager.CurrentState);
			}
			text = this.Config.ReadValue("ProcessorPolicy", ShowCPUspeedIcon, "");
			// "1" shows the tray icon and "0" hides it. Any other value, including a missing one,
			// shows it and stores "1".
			if (!(text == "1"))
			{
				if (!(text == "0"))
				{
					this.policyIconShown = true;
					this.policyIconCheckBox.CheckState = CheckState.Checked;
					this.Config.WriteValue("ProcessorPolicy", ShowCPUspeedIcon, "1");
				}
				else
				{
					this.policyIconShown = false;
					this.policyIconCheckBox.CheckState = CheckState.Unchecked;
				}
			}
			else
			{
				this.policyIconShown = true;
				this.policyIconCheckBox.CheckState = CheckState.Checked;
			}
			this.policyIconCheckBox.CheckedChanged += new EventHandler(this.OnTrayCheckChanged);
			text = this.Config.ReadValue("ProcessorPolicy", "DefPowerSchemeNumber", "");
			try
			{
				// An empty or non-numeric scheme number throws, so the active power profile
				// becomes the default scheme and is persisted.
				this.PolicyManager.DefaultSchemeId = Convert.ToUInt32(text);
			}
			catch
			{
				this.PolicyManager.DefaultSchemeId = this.PolicyManager.ActivePowerProfile;
				this.Config.WriteValue("ProcessorPolicy", "DefPowerSchemeNumber", (long)((ulong)this.PolicyManager.ActivePowerProfile));
			}
			try
			{
				// Shows the active profile's name from the current user's PowerCfg key. If the key
				// or value is missing, the exception is swallowed and the label is left unchanged.
				RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Control Panel\\PowerCfg\\PowerPolicies\\" + this.PolicyManager.ActivePowerProfile.ToString());
				this.acousticLabelD.Text = registryKey.GetValue("Name").ToString();
				registryKey.Close();
			}
			catch
			{
			}
			if (this.TryReadPolicyValue(DefaultProcessorThrottleAC, 3, ref b))
			{
				this.PolicyManager.DefaultAcState = b;
			}
			else
			{
				this.PolicyManager.DefaultAcState = this.PolicyManager.TargetState;
				this.WritePolicyValue(DefaultProcessorThrottleAC, this.PolicyManager.TargetState);
			}
			if (this.TryReadPolicyValue("DefaultProcessorThrottleDC", 3, ref b))
			{
				this.PolicyManager.DefaultDcState = b;
			}
			else
			{
				this.PolicyManager.DefaultDcState = this.PolicyManager.CurrentState;
				this.WritePolicyValue("DefaultProcessorThrottleDC", this.PolicyManager.CurrentState);
			}
			// The combos are filled before SelectedIndex is set, because TargetState and
			// CurrentState (0 to 3) are used directly as item indexes.
			this.FillThrottleCombos(true);
			this.acThrottleCombo.SelectedIndex = (int)this.PolicyManager.TargetState;
			this.dcThrottleCombo.SelectedIndex = (int)this.PolicyManager.CurrentState;
			this.acThrottleCombo.SelectedIndexChanged += new EventHandler(this.OnAcThrottleChanged);
			this.dcThrottleCombo.SelectedIndexChanged += new EventHandler(this.OnDcThrottleChanged);
			// With CpuModel 0 the custom multiplier setting is neither read nor wired.
			if (this.VoltageControl.CpuModel == 0)
			{
				return;
			}
			text = this.Config.ReadValue("ProcessorPolicy", ProcessorCustomMultiplier, "");
			if (text == "1")
			{
				this.CustomMultiplierCheckBox.CheckState = CheckState.Checked;
				this.VoltageControl.PendingApply = true;
				this.DisableCustomControls();
			}
			else if (text == "0")
			{
				this.CustomMultiplierCheckBox.CheckState = CheckState.Unchecked;
				this.VoltageControl.PendingApply = false;
				this.UpdateCustomControlStates();
			}
			else
			{
				this.CustomMultiplierCheckBox.CheckState = CheckState.Unchecked;
				this.VoltageControl.PendingApply = false;
				this.UpdateCustomControlStates();
				this.Config.WriteValue("ProcessorPolicy", ProcessorCustomMultiplier, "0");
			}
			this.CustomMultiplierCheckBox.CheckedChanged += new EventHandler(this.OnCustomCheckChanged);
		}

		/// <summary>
		/// Returns true only for a stored value from 0 to 3. y is overwritten by any value that
		/// parses, even when false is returned, and is left unchanged when parsing throws.
		/// </summary>
		private bool TryReadPolicyByte(string x, ref byte y)
		{
			string text = this.Config.ReadValue("ProcessorPolicy", x, "");
			try
			{
				y = Convert.ToByte(text);
				if (y < 4)
				{
					return true;
				}
				return false;
			}
			catch
			{
			}
			return false;
		}
	}
}
