/*
 * Keeps the program's autostart entry in the Windows registry in step with a checkbox, swaps hover
 * icons on several link pictures, and opens web pages or the options dialog from the form. The
 * larger part loads, shows and saves the voltage settings of eight slots. LoadVoltages reads each
 * slot's enable flag and two byte values from Config and checks their ranges against
 * VoltageControl limits. It then fills a pair of combo boxes through SetComboSelection and copies
 * the shown selection back into VoltageControl.VidTable and VidTableOffsets through
 * StoreComboValues. SaveVoltageToConfig writes those same tables back under the same keys, so a
 * save followed by a load gives the same selection.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZalneNo
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Writes or removes the autostart entry of the program in the Windows registry
        /// </summary>
        /// <returns>false if the registry could not be written</returns>
        private bool UpdateRunKey()
        {
            RegistryKey runKey;
            // autoStartEnabled is the field OnAutoStartChanged sets just before calling here, so
            // the branch follows the checkbox the user has just changed.
            if (autoStartEnabled)
            {
                try
                {
                    // CreateSubKey opens the key if it exists and creates it otherwise; any
                    // exception, such as denied access to LocalMachine without administrator
                    // rights, is caught and reported as false.
                    runKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
                    // The executable path is wrapped in double quotes so that a path with spaces
                    // is read as a single command when Windows starts the program at logon.
                    runKey.SetValue("AutoStartEntry", "\"" + ThisProcess.MainModule.FileName + "\"");
                    runKey.Close();
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                try
                {
                    // DeleteValue with throwOnMissingValue set to false ignores a value that is
                    // absent, so turning autostart off when it was never on still returns true.
                    runKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
                    runKey.DeleteValue("AutoStartEntry", false);
                    runKey.Close();
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        private void OnAutoStartChanged(object objectSender, EventArgs eventArgs)
        {
            // Only Checked counts as enabled; Unchecked and Indeterminate both lead to the else
            // branch and write "0".
            if (AutoStartCheckBox.CheckState == CheckState.Checked)
            {
                autoStartEnabled = true;
                // The config flag is written before the registry attempt, and the config write
                // does not depend on whether that attempt succeeds.
                Config.WriteValue("AutoStart", "AutoStartEnable", "1");
            }
            else
            {
                autoStartEnabled = false;
                Config.WriteValue("AutoStart", "AutoStartEnable", "0");
            }
            // When the registry write fails, the checkbox is set back to Unchecked and an error
            // box is shown with the form's title as its caption.
            if (!UpdateRunKey())
            {
                AutoStartCheckBox.CheckState = CheckState.Unchecked;
                MessageBox.Show("Error during the writing of the Windows Registry!", Instance.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// This functions opens the default Windows-browser on the support site
        /// </summary>
        private void OnWebLinkClick(object objectSender, EventArgs eventArgs)
        {
            // Each link click handler in this file calls the same OpenWebsite, so every one of
            // these links opens the same page.
            OpenWebsite();
        }

        private void OnWebLinkEnter(object objectSender, MouseEventArgs eventArgs)
        {
            // The old bitmap is disposed before it is replaced so its GDI resources are released
            // on every hover. This needs Image to be non-null on entry. The Bitmap(Type, string)
            // constructor loads the named resource embedded in the type's assembly, and it throws
            // if that resource is missing.
            WebLinkPicture.Image.Dispose();
            WebLinkPicture.Image = new Bitmap(GetType(), "Icon_About_Hot.png");
        }

        private void OnWebLinkLeave(object objectSender, EventArgs eventArgs)
        {
            WebLinkPicture.Image.Dispose();
            // Leaving restores the normal icon by the same dispose-then-load steps, so enter and
            // leave events can alternate any number of times.
            WebLinkPicture.Image = new Bitmap(GetType(), "Icon_About.png");
        }

        private void OnForumLinkClick(object objectSender, EventArgs eventArgs)
        {
            OpenWebsite();
        }

        private void OnForumLinkEnter(object objectSender, MouseEventArgs eventArgs)
        {
            // Forum, Donate, Update and Help share the calculator icon pair, while Web and Support
            // use their own pairs.
            ForumLinkPicture.Image.Dispose();
            ForumLinkPicture.Image = new Bitmap(GetType(), "Icon_Calculator_Hot.png");
        }

        private void OnForumLinkLeave(object objectSender, EventArgs eventArgs)
        {
            ForumLinkPicture.Image.Dispose();
            ForumLinkPicture.Image = new Bitmap(GetType(), "Icon_Calculator.png");
        }

        private void OnDonateLinkClick(object objectSender, EventArgs eventArgs)
        {
            OpenWebsite();
        }

        private void OnDonateLinkEnter(object objectSender, MouseEventArgs eventArgs)
        {
            DonateLinkPicture.Image.Dispose();
            DonateLinkPicture.Image = new Bitmap(GetType(), "Icon_Calculator_Hot.png");
        }

        private void OnDonateLinkLeave(object objectSender, EventArgs eventArgs)
        {
            DonateLinkPicture.Image.Dispose();
            DonateLinkPicture.Image = new Bitmap(GetType(), "Icon_Calculator.png");
        }

        private void OnSupportLinkClick(object objectSender, EventArgs eventArgs)
        {
            OpenWebsite();
        }

        private void OnSupportLinkEnter(object objectSender, MouseEventArgs eventArgs)
        {
            SupportLinkPicture.Image.Dispose();
            SupportLinkPicture.Image = new Bitmap(GetType(), "Icon_Support_Hot.png");
        }

        private void OnSupportLinkLeave(object objectSender, EventArgs eventArgs)
        {
            SupportLinkPicture.Image.Dispose();
            SupportLinkPicture.Image = new Bitmap(GetType(), "Icon_Support.png");
        }

        private void OnUpdateLinkClick(object objectSender, EventArgs eventArgs)
        {
            OpenWebsite();
        }

        private void OnUpdateLinkEnter(object objectSender, MouseEventArgs eventArgs)
        {
            UpdateLinkPicture.Image.Dispose();
            UpdateLinkPicture.Image = new Bitmap(GetType(), "Icon_Calculator_Hot.png");
        }

        private void OnUpdateLinkLeave(object objectSender, EventArgs eventArgs)
        {
            UpdateLinkPicture.Image.Dispose();
            UpdateLinkPicture.Image = new Bitmap(GetType(), "Icon_Calculator.png");
        }

        private void OnHelpLinkClick(object objectSender, EventArgs eventArgs)
        {
            OpenWebsite();
        }

        private void OnHelpLinkEnter(object objectSender, MouseEventArgs eventArgs)
        {
            HelpLinkPicture.Image.Dispose();
            HelpLinkPicture.Image = new Bitmap(GetType(), "Icon_Calculator_Hot.png");
        }

        private void OnHelpLinkLeave(object objectSender, EventArgs eventArgs)
        {
            HelpLinkPicture.Image.Dispose();
            HelpLinkPicture.Image = new Bitmap(GetType(), "Icon_Calculator.png");
        }

        private void OpenWebsite()
        {
            try
            {
                // Process.Start with an address hands it to the shell, which opens the default
                // browser; the empty catch drops any failure, such as no registered handler, so a
                // click never raises an error.
                Process.Start("http://www.notebookcheck.net/support.1603.0.html");
            }
            catch
            {
            }
        }

        private void OnOptionsClick(object objectSender, EventArgs eventArgs)
        {
            // dialogOpen stops a second options dialog from opening while one is already showing.
            if (!dialogOpen)
            {
                dialogOpen = true;
                OptionsDialog FormStart = new OptionsDialog();
                // ShowDialog blocks until the dialog closes. A form shown modally is not disposed
                // on close, so it is disposed explicitly next.
                FormStart.ShowDialog(this);
                FormStart.Dispose();
                // After the dialog closes, RestoreWindow runs if OptionsMenuItem is disabled.
                if (!OptionsMenuItem.Enabled)
                {
                    RestoreWindow();
                }
                dialogOpen = false;
            }
        }

        private void OnBaseLinkClick(object objectSender, EventArgs eventArgs)
        {
            // The address is built by appending "support.html" to the baseUrl field, so baseUrl
            // must supply everything before that page name.
            string StartProcessShell = baseUrl + "support.html";
            try
            {
                Process.Start(StartProcessShell);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the voltage settings of all eight states from the configuration and shows them
        /// </summary>
        private void LoadVoltages()
        {
            string configValue, voltageValue;
            bool invalid;
            // multiplier and value get initial values because they are read after the try block,
            // and the compiler requires definite assignment there.
            byte multiplier = 0;
            byte value = 0;
            // Slots 0 to 7 are handled on their own; an invalid slot is unchecked and does not
            // stop the loop.
            for (int CheckBoxID = 0; CheckBoxID < 8; CheckBoxID++)
            {
                configValue = Config.ReadValue(CPUVoltage, "CPUVoltageEnable" + CheckBoxID.ToString(), "");
                if (configValue == "1")
                {
                    VoltageControl.TableValid[CheckBoxID] = true;
                }
                else if (configValue == "0")
                {
                    VoltageControl.TableValid[CheckBoxID] = false;
                }
                else
                {
                    // Any flag other than "1" or "0", including a missing key read as the empty
                    // default, is rewritten as "0" in the config, so the next load finds a clean
                    // value.
                    Config.WriteValue(CPUVoltage, "CPUVoltageEnable" + CheckBoxID.ToString(), "0");
                    VoltageControl.TableValid[CheckBoxID] = false;
                }

                if (!VoltageControl.TableValid[CheckBoxID])
                {
                    // A disabled slot only gets its checkbox cleared; its combo boxes and
                    // VoltageControl tables keep whatever they held before.
                    ResetEnableCheckBox(CheckBoxID);
                    continue;
                }

                // The multiplier is read from the key named by the CPUVoltageMultiplier field plus
                // the slot number, and the value from "CPUVoltageValue" plus the slot number,
                // which are the keys SaveVoltageToConfig writes.
                configValue = Config.ReadValue(CPUVoltage, CPUVoltageMultiplier + CheckBoxID.ToString(), "");
                voltageValue = Config.ReadValue(CPUVoltage, "CPUVoltageValue" + CheckBoxID.ToString(), "");
                try
                {
                    // Convert.ToByte throws FormatException for empty or non-numeric text and
                    // OverflowException for numbers outside 0 to 255; the catch below turns both
                    // into an invalid slot.
                    multiplier = Convert.ToByte(configValue);
                    value = Convert.ToByte(voltageValue);
                    // The multiplier must lie in MinVid..MaxVid inclusive and the value must not
                    // exceed StartIndex, so a slot with stored multiplier MinVid+3 and value 0
                    // passes these checks.
                    if (multiplier < VoltageControl.MinVid)
                    {
                        invalid = true;
                    }
                    else if (multiplier > VoltageControl.MaxVid)
                    {
                        invalid = true;
                    }
                    else if (value > VoltageControl.StartIndex)
                    {
                        invalid = true;
                    }
                    else
                    {
                        invalid = false;
                    }
                }
                catch
                {
                    invalid = true;
                }

                if (invalid)
                {
                    // A failed check clears TableValid for the slot but does not rewrite the
                    // config, so the bad values stay in the file until the slot is saved.
                    VoltageControl.TableValid[CheckBoxID] = false;
                    ResetEnableCheckBox(CheckBoxID);
                }
                else
                {
                    // The order matters: StoreComboValues reads the tables back from the combo
                    // selections, so it must run after SetComboSelection has set them.
                    SetComboSelection(CheckBoxID, value, multiplier);
                    SetEnableCheckBox(CheckBoxID);
                    EnableCoreControls(CheckBoxID);
                    StoreComboValues(CheckBoxID);
                    // Set again because the value check above could have cleared it otherwise.
                    VoltageControl.TableValid[CheckBoxID] = true;
                }
            }
        }

        /// <summary>
        /// This functions sets the ComboBox_SelectedIndex based on VoltageControl.VidTable and VoltageControl.VidTableOffsets
        /// </summary>
        /// <param name="CheckBoxID">Input as int based on the CheckBoxNumber from 0 to 7</param>
        /// <param name="BusSpeedIndex">Input as byte based on VoltageControl.VidTable</param>
        /// <param name="BusVoltageIndex">Input as byte based on VoltageControl.VidTableOffsets</param>
        private void SetComboSelection(int CheckBoxID, byte BusSpeedIndex, byte BusVoltageIndex)
        {
            int InputValue = CheckBoxID;
            // Slots 0, 6 and 7 put BusSpeedIndex into ComboB and BusVoltageIndex into ComboA,
            // while slots 1 to 5 use the reverse pairing. StoreComboValues reads the same pairing,
            // so each slot's round trip keeps its values.
            switch (InputValue)
            {
                case 0:
                    Core0ComboB.SelectedIndex = BusSpeedIndex;
                    // The combo index is the stored value minus MinVid; for example,
                    // BusVoltageIndex MinVid+5 selects index 5. Setting an index beyond the
                    // combo's items throws, which is why LoadVoltages range-checks first.
                    Core0ComboA.SelectedIndex = BusVoltageIndex - VoltageControl.MinVid;
                    return;

                case 1:
                    Core1ComboA.SelectedIndex = BusSpeedIndex;
                    Core1ComboB.SelectedIndex = BusVoltageIndex - VoltageControl.MinVid;
                    return;

                case 2:
                    Core2ComboA.SelectedIndex = BusSpeedIndex;
                    Core2ComboB.SelectedIndex = BusVoltageIndex - VoltageControl.MinVid;
                    return;

                case 3:
                    Core3ComboA.SelectedIndex = BusSpeedIndex;
                    Core3ComboB.SelectedIndex = BusVoltageIndex - VoltageControl.MinVid;
                    return;

                case 4:
                    Core4ComboA.SelectedIndex = BusSpeedIndex;
                    Core4ComboB.SelectedIndex = BusVoltageIndex - VoltageControl.MinVid;
                    return;

                case 5:
                    Core5ComboA.SelectedIndex = BusSpeedIndex;
                    Core5ComboB.SelectedIndex = BusVoltageIndex - VoltageControl.MinVid;
                    return;

                case 6:
                    Core6ComboB.SelectedIndex = BusSpeedIndex;
                    Core6ComboA.SelectedIndex = BusVoltageIndex - VoltageControl.MinVid;
                    return;

                case 7:
                    Core7ComboB.SelectedIndex = BusSpeedIndex;
                    Core7ComboA.SelectedIndex = BusVoltageIndex - VoltageControl.MinVid;
                    return;

                default:
                    // IDs outside 0 to 7 change nothing.
                    return;
            }
        }

        /// <summary>
        /// This functions sets the CheckState to Unchecked
        /// </summary>
        /// <param name="CheckBoxIDAtRuntime">Input as int based on the CheckBoxNumber from 0 to 7</param>
        private void ResetEnableCheckBox(int CheckBoxIDAtRuntime)
        {
            // Slot IDs outside 0 to 7 fall to the default case and leave every checkbox as it is.
            switch (CheckBoxIDAtRuntime)
            {
                case 0:
                    Core0CheckBox.CheckState = CheckState.Unchecked;
                    break;
                case 1:
                    Core1CheckBox.CheckState = CheckState.Unchecked;
                    break;
                case 2:
                    Core2CheckBox.CheckState = CheckState.Unchecked;
                    break;
                case 3:
                    Core3CheckBox.CheckState = CheckState.Unchecked;
                    break;
                case 4:
                    Core4CheckBox.CheckState = CheckState.Unchecked;
                    break;
                case 5:
                    Core5CheckBox.CheckState = CheckState.Unchecked;
                    break;
                case 6:
                    Core6CheckBox.CheckState = CheckState.Unchecked;
                    break;
                case 7:
                    Core7CheckBox.CheckState = CheckState.Unchecked;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This functions sets the CheckState to Checked
        /// </summary>
        /// <param name="CheckBoxIDAtRuntime">Input as int based on the CheckBoxNumber from 0 to 7</param>
        private void SetEnableCheckBox(int CheckBoxIDAtRuntime)
        {
            // This is the counterpart of ResetEnableCheckBox and uses the same slot-to-checkbox
            // mapping.
            switch (CheckBoxIDAtRuntime)
            {
                case 0:
                    Core0CheckBox.CheckState = CheckState.Checked;
                    break;
                case 1:
                    Core1CheckBox.CheckState = CheckState.Checked;
                    break;
                case 2:
                    Core2CheckBox.CheckState = CheckState.Checked;
                    break;
                case 3:
                    Core3CheckBox.CheckState = CheckState.Checked;
                    break;
                case 4:
                    Core4CheckBox.CheckState = CheckState.Checked;
                    break;
                case 5:
                    Core5CheckBox.CheckState = CheckState.Checked;
                    break;
                case 6:
                    Core6CheckBox.CheckState = CheckState.Checked;
                    break;
                case 7:
                    Core7CheckBox.CheckState = CheckState.Checked;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This functions stores the ComboBox values of the CheckBoxID in VoltageControl.VidTable and VoltageControl.VidTableOffsets
        /// </summary>
        /// <param name="InputValue">Input as int based on the CheckBoxNumber from 0 to 7</param>
        private void StoreComboValues(int InputValue)
        {
            // This reverses SetComboSelection. The speed-side index is stored as it stands, and
            // MinVid is added back to the other index, so combo index 5 becomes VidTableOffsets
            // entry MinVid+5. The result is cast to byte.
            switch (InputValue)
            {
                case 0:
                    VoltageControl.VidTable[0] = (byte)Core0ComboB.SelectedIndex;
                    VoltageControl.VidTableOffsets[0] = (byte)(Core0ComboA.SelectedIndex + VoltageControl.MinVid);
                    return;
                case 1:
                    VoltageControl.VidTable[1] = (byte)Core1ComboA.SelectedIndex;
                    VoltageControl.VidTableOffsets[1] = (byte)(Core1ComboB.SelectedIndex + VoltageControl.MinVid);
                    return;
                case 2:
                    VoltageControl.VidTable[2] = (byte)Core2ComboA.SelectedIndex;
                    VoltageControl.VidTableOffsets[2] = (byte)(Core2ComboB.SelectedIndex + VoltageControl.MinVid);
                    return;
                case 3:
                    VoltageControl.VidTable[3] = (byte)Core3ComboA.SelectedIndex;
                    VoltageControl.VidTableOffsets[3] = (byte)(Core3ComboB.SelectedIndex + VoltageControl.MinVid);
                    return;
                case 4:
                    VoltageControl.VidTable[4] = (byte)Core4ComboA.SelectedIndex;
                    VoltageControl.VidTableOffsets[4] = (byte)(Core4ComboB.SelectedIndex + VoltageControl.MinVid);
                    return;
                case 5:
                    VoltageControl.VidTable[5] = (byte)Core5ComboA.SelectedIndex;
                    VoltageControl.VidTableOffsets[5] = (byte)(Core5ComboB.SelectedIndex + VoltageControl.MinVid);
                    return;
                case 6:
                    VoltageControl.VidTable[6] = (byte)Core6ComboB.SelectedIndex;
                    VoltageControl.VidTableOffsets[6] = (byte)(Core6ComboA.SelectedIndex + VoltageControl.MinVid);
                    return;
                case 7:
                    VoltageControl.VidTable[7] = (byte)Core7ComboB.SelectedIndex;
                    VoltageControl.VidTableOffsets[7] = (byte)(Core7ComboA.SelectedIndex + VoltageControl.MinVid);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Writes the voltage setting of the CheckBoxID to the configuration
        /// </summary>
        /// <param name="CheckBoxID">Input as int based on the CheckBoxNumber from 0 to 7</param>
        private void SaveVoltageToConfig(int CheckBoxID)
        {
            // For a slot that is not valid, only the enable flag is written as "0". Old multiplier
            // and value keys stay in the config, but LoadVoltages never reads them while the flag
            // is "0".
            if (!VoltageControl.TableValid[CheckBoxID])
            {
                Config.WriteValue(CPUVoltage, "CPUVoltageEnable" + CheckBoxID.ToString(), "0");
                return;
            }
            Config.WriteValue(CPUVoltage, "CPUVoltageEnable" + CheckBoxID.ToString(), "1");
            // VidTableOffsets goes under the multiplier key and VidTable under the value key,
            // matching the order in which LoadVoltages passes them to SetComboSelection.
            Config.WriteValue(CPUVoltage, CPUVoltageMultiplier + CheckBoxID.ToString(), VoltageControl.VidTableOffsets[CheckBoxID].ToString());
            Config.WriteValue(CPUVoltage, "CPUVoltageValue" + CheckBoxID.ToString(), VoltageControl.VidTable[CheckBoxID].ToString());
        }

        /// <summary>
        /// This functions sets the ComboBoxForeColor based on the CheckBoxID to light blue
        /// </summary>
        /// <param name="CheckBoxID">Input as int based on the CheckBoxNumber from 0 to 7</param>
        private void SetComboGray(int CheckBoxID)
        {
            // Both combos of the slot get the same fixed ARGB color, and IDs outside 0 to 7 leave
            // all colors unchanged.
            switch (CheckBoxID)
            {
                case 0:
                    Core0ComboA.ForeColor = Color.FromArgb(-8355585);
                    Core0ComboB.ForeColor = Color.FromArgb(-8355585);
                    return;

                case 1:
                    Core1ComboB.ForeColor = Color.FromArgb(-8355585);
                    Core1ComboA.ForeColor = Color.FromArgb(-8355585);
                    return;

                case 2:
                    Core2ComboB.ForeColor = Color.FromArgb(-8355585);
                    Core2ComboA.ForeColor = Color.FromArgb(-8355585);
                    return;

                case 3:
                    Core3ComboB.ForeColor = Color.FromArgb(-8355585);
                    Core3ComboA.ForeColor = Color.FromArgb(-8355585);
                    return;

                case 4:
                    Core4ComboB.ForeColor = Color.FromArgb(-8355585);
                    Core4ComboA.ForeColor = Color.FromArgb(-8355585);
                    return;

                case 5:
                    Core5ComboB.ForeColor = Color.FromArgb(-8355585);
                    Core5ComboA.ForeColor = Color.FromArgb(-8355585);
                    return;

                case 6:
                    Core6ComboA.ForeColor = Color.FromArgb(-8355585);
                    Core6ComboB.ForeColor = Color.FromArgb(-8355585);
                    return;

                case 7:
                    Core7ComboA.ForeColor = Color.FromArgb(-8355585);
                    Core7ComboB.ForeColor = Color.FromArgb(-8355585);
                    return;

                default:
                    return;
            }
        }

        /// <summary>
        /// This functions sets the ComboBoxForeColor based on the CheckBoxID to ForestGreen
        /// </summary>
        /// <param name="CheckBoxID">Input as int based on the CheckBoxNumber from 0 to 7</param>
        private void SetComboGreen(int CheckBoxID)
        {
            // The same slot-to-combo mapping as SetComboGray, but both combos get ForestGreen.
            switch (CheckBoxID)
            {
                case 0:
                    Core0ComboA.ForeColor = Color.ForestGreen;
                    Core0ComboB.ForeColor = Color.ForestGreen;
                    return;
                case 1:
                    Core1ComboB.ForeColor = Color.ForestGreen;
                    Core1ComboA.ForeColor = Color.ForestGreen;
                    return;
                case 2:
                    Core2ComboB.ForeColor = Color.ForestGreen;
                    Core2ComboA.ForeColor = Color.ForestGreen;
                    return;
                case 3:
                    Core3ComboB.ForeColor = Color.ForestGreen;
                    Core3ComboA.ForeColor = Color.ForestGreen;
                    return;
                case 4:
                    Core4ComboB.ForeColor = Color.ForestGreen;
                    Core4ComboA.ForeColor = Color.ForestGreen;
                    return;
                case 5:
                    Core5ComboB.ForeColor = Color.ForestGreen;
                    Core5ComboA.ForeColor = Color.ForestGreen;
                    return;
                case 6:
                    Core6ComboA.ForeColor = Color.ForestGreen;
                    Core6ComboB.ForeColor = Color.ForestGreen;
                    return;
                case 7:
                    Core7ComboA.ForeColor = Color.ForestGreen;
                    Core7ComboB.ForeColor = Color.ForestGreen;
                    return;
                default:
                    return;
            }
        }
    }
}
