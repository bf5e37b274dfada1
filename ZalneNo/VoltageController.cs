/*
 * Reads and writes a processor's voltage and frequency control pair through two register calls in
 * an external DLL, and mirrors the result into MainForm's controls. The constructor classifies the
 * processor from the nibbles of a CPUID value. RefreshVoltageControls reads once, extracts the
 * minimum, maximum, current and start codes, seeds the eight-row table and fills two groups of
 * combo boxes. ApplyVidChanges re-reads the registers and picks a target pair. In priority order
 * it forces row 0, chooses a row by CPU load from PolicyManager's tables, or matches the current
 * step against the table. It writes only when the target differs from what was read.
 */
namespace ZalneNo
{
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class VoltageController
    {
        private const string ReadErrorMessage = "Error during the reading of the CPU MSR registers!";
        private const string WriteErrorMessage = "Error during the writing of the CPU MSR registers!";
        private const string DllMissingMessage = "ERROR -> Cpuinf32.dll not found!";
        private const string ReinstallHint = "\nPlease reinstall the application!";
        private const string BaniasTitle = "Voltage Information of Pentium M Banias";
        private const string DothanTitle = "Voltage Information of Pentium M Dothan";
        private const string SonomaTitle = "Voltage Information of Pentium M Sonoma";
        /// <summary>
        /// MinVid, MaxVid and CurrentVid are bytes of the second value read in
        /// RefreshVoltageControls: MaxVid comes from bits 8-15, CurrentVid from bits 16-23 and
        /// MinVid from bits 24-31. StartIndex comes from bits 0-7.
        /// </summary>
        public byte MinVid;
        public byte MaxVid;
        public byte CurrentVid;
        public byte StartIndex;
        /// <summary>
        /// VidCode and StepCode are the low byte and the next byte of the first value read,
        /// refreshed by each ReadMsrRegisters. WriteMsrPair packs the same two bytes in the same
        /// order.
        /// </summary>
        public byte VidCode;
        public byte StepCode;
        [DllImport("Crack.dll")]
        private static extern short CrackGetMSR(short x, uint[] rValue, short len);
        [DllImport("Crack.dll")]
        private static extern short CrackSetMSR(short x, uint[] rValue);
        [DllImport("Cpuinf32.dll")]
        private static extern ushort wincpuidext();
        /// <summary>
        /// Taken from MainForm.Instance at construction, so the form must exist before this object
        /// is created.
        /// </summary>
        private MainForm form = MainForm.Instance;
        /// <summary>
        /// Stays 0 unless the constructor recognises the processor; 1 and 2 choose the title in
        /// RefreshVoltageControls.
        /// </summary>
        public byte CpuModel = 0;
        public bool HasVidTable = false;
        /// <summary>
        /// These arrays form eight rows. VidTable holds the low byte to write, VidTableOffsets
        /// holds the step byte the row applies to, and TableValid marks the rows that
        /// ApplyVidChanges may match.
        /// </summary>
        public bool[] TableValid = new bool[8];
        public byte[] VidTable = new byte[8];
        public byte[] VidTableOffsets = new byte[8];
        /// <summary>
        /// When set, ApplyVidChanges keeps row 0 applied ahead of the load-based and table-based
        /// paths.
        /// </summary>
        public bool PendingApply = false;
        /// <summary>
        /// Receives the read results; only elements 0 and 1 are used.
        /// </summary>
        private uint[] msrValues = new uint[4];
        private uint[] msrWriteBuffer = new uint[2];

        public VoltageController()
        {
            ushort num = 0;
            try
            {
                // If the DLL cannot be loaded, the call throws, the user is told and the
                // application is asked to exit; num is left at 0.
                num = wincpuidext();
            }
            catch
            {
                MessageBox.Show("ERROR -> Cpuinf32.dll not found!\nPlease reinstall the application!", MainForm.Instance.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                this.form.ExitApplication();
            }
            // Splits the value into the nibbles at bits 8-11, 4-7 and 0-3. For example, 0x06D6
            // gives 6, 13 and 6, which the checks below classify as 2.
            byte num2 = (byte) ((num >> 8) & 15);
            byte num3 = (byte) ((num >> 4) & 15);
            byte num4 = (byte) (num & 15);
            if (num2 == 6)
            {
                if (num3 == 9)
                {
                    this.CpuModel = 1;
                }
                else if ((num3 == 13) && (num4 < 8))
                {
                    this.CpuModel = 2;
                }
            }
        }

        public void RefreshVoltageControls()
        {
            this.ReadMsrRegisters();
            // Example: a second value of 0x0A1E2814 gives MaxVid 40, MinVid 10, CurrentVid 30 and,
            // further down, StartIndex 20.
            this.MaxVid = (byte) (this.msrValues[1] >> 8);
            this.MinVid = (byte) (this.msrValues[1] >> 24);
            this.CurrentVid = (byte) (this.msrValues[1] >> 0x10);
            // Any other CpuModel value leaves the title unchanged.
            switch (this.CpuModel)
            {
                case 1:
                    this.form.cpuTitleLabel.Text = "Voltage Information of Pentium M Banias";
                    break;

                case 2:
                    this.form.cpuTitleLabel.Text = "Voltage Information of Pentium M Dothan";
                    break;

                case 3:
                    this.form.cpuTitleLabel.Text = "Voltage Information of Pentium M Sonoma";
                    break;
            }
            this.StartIndex = (byte) this.msrValues[1];
            // Row 0 starts as (CurrentVid, step 0), and rows 1-7 start as (StartIndex, MaxVid -
            // MinVid).
            this.VidTable[0] = this.CurrentVid;
            this.VidTableOffsets[0] = 0;
            for (int j = 1; j < 8; j++)
            {
                this.VidTable[j] = this.StartIndex;
                this.VidTableOffsets[j] = (byte) (this.MaxVid - this.MinVid);
            }
            // Adds every code from MinVid to MaxVid to the first group. In the example that is 31
            // items (10..40), and index 30 holds MaxVid.
            byte num = this.MinVid;
            while (num <= this.MaxVid)
            {
                this.form.Core0ComboA.Items.Add(num);
                this.form.Core1ComboB.Items.Add(num);
                this.form.Core2ComboB.Items.Add(num);
                this.form.Core3ComboB.Items.Add(num);
                this.form.Core4ComboB.Items.Add(num);
                this.form.Core5ComboB.Items.Add(num);
                this.form.Core6ComboA.Items.Add(num);
                this.form.Core7ComboA.Items.Add(num);
                num = (byte) (num + 1);
            }
            // The second group must already hold at least 64 items, or RemoveAt throws. Removing
            // from index 63 downward keeps the lower indices valid and leaves indices
            // 0..StartIndex, which is 21 items for StartIndex 20.
            for (int i = 0x3f; i > this.StartIndex; i--)
            {
                this.form.Core0ComboB.Items.RemoveAt(i);
                this.form.Core1ComboA.Items.RemoveAt(i);
                this.form.Core2ComboA.Items.RemoveAt(i);
                this.form.Core3ComboA.Items.RemoveAt(i);
                this.form.Core4ComboA.Items.RemoveAt(i);
                this.form.Core5ComboA.Items.RemoveAt(i);
                this.form.Core6ComboB.Items.RemoveAt(i);
                this.form.Core7ComboB.Items.RemoveAt(i);
            }
            // The first group is indexed by offset from MinVid, so MaxVid - MinVid selects its
            // last item. The second group is indexed directly by CurrentVid or StartIndex, so
            // CurrentVid must not exceed StartIndex.
            this.form.Core0ComboA.SelectedIndex = 0;
            this.form.Core1ComboB.SelectedIndex = this.MaxVid - this.MinVid;
            this.form.Core2ComboB.SelectedIndex = this.form.Core1ComboB.SelectedIndex;
            this.form.Core3ComboB.SelectedIndex = this.form.Core1ComboB.SelectedIndex;
            this.form.Core4ComboB.SelectedIndex = this.form.Core1ComboB.SelectedIndex;
            this.form.Core5ComboB.SelectedIndex = this.form.Core1ComboB.SelectedIndex;
            this.form.Core6ComboA.SelectedIndex = this.form.Core1ComboB.SelectedIndex;
            this.form.Core7ComboA.SelectedIndex = this.form.Core1ComboB.SelectedIndex;
            this.form.Core0ComboB.SelectedIndex = this.CurrentVid;
            this.form.Core1ComboA.SelectedIndex = this.StartIndex;
            this.form.Core2ComboA.SelectedIndex = this.StartIndex;
            this.form.Core3ComboA.SelectedIndex = this.StartIndex;
            this.form.Core4ComboA.SelectedIndex = this.StartIndex;
            this.form.Core5ComboA.SelectedIndex = this.StartIndex;
            this.form.Core6ComboB.SelectedIndex = this.StartIndex;
            this.form.Core7ComboB.SelectedIndex = this.StartIndex;
            // The voltage controls are enabled only after the combos hold their selections.
            this.form.ApmStatusLabel.Enabled = true;
            this.form.cpuLabelA.Enabled = true;
            this.form.Core0CheckBox.Enabled = true;
            this.form.Core1CheckBox.Enabled = true;
            this.form.Core2CheckBox.Enabled = true;
            this.form.Core3CheckBox.Enabled = true;
            this.form.Core4CheckBox.Enabled = true;
            this.form.Core5CheckBox.Enabled = true;
            this.form.Core6CheckBox.Enabled = true;
            this.form.Core7CheckBox.Enabled = true;
            this.form.cpuTitleLabel.Enabled = true;
            this.form.ShowCpuIcon.Enabled = true;
            this.form.ApmValueLabel.Enabled = true;
            this.form.StatusLabel.Enabled = true;
            this.form.ApmUnitLabel.Enabled = true;
            this.form.ApmLabel.Enabled = true;
            this.form.CustomMultiplierCheckBox.Enabled = true;
            this.form.ApmHelpLabel.Enabled = true;
            this.form.SettingsLabelN.Enabled = true;
            this.form.SettingsLabelL.Enabled = true;
            this.form.SettingsLabelO.Enabled = true;
            this.form.SettingsLabelM.Enabled = true;
        }

        public void ApplyVidChanges()
        {
            // A fresh read sets VidCode and StepCode, which every branch below compares against.
            this.ReadMsrRegisters();
            // Multiplier labels are updated only while OptionsMenuItem is disabled.
            if (!this.form.OptionsMenuItem.Enabled)
            {
                this.form.UpdateMultiplierLabels();
            }
            if (this.form.checkWindow != null)
            {
                // A row's stability check runs: the CPU stays on the pair being checked
                return;
            }
            if (this.PendingApply)
            {
                // Both branches write row 0, so the write happens when either its step byte or its
                // vid byte differs from the current read.
                if (this.StepCode != this.VidTableOffsets[0])
                {
                    this.WriteMsrPair(this.VidTable[0], this.VidTableOffsets[0]);
                }
                else if (this.VidCode != this.VidTable[0])
                {
                    this.WriteMsrPair(this.VidTable[0], this.VidTableOffsets[0]);
                }
            }
            else if (this.form.PolicyManager.NeedsReapply
                && ((this.form.PolicyManager.TargetState == 3 && this.form.PowerSource.OnAcPower)
                    || (this.form.PolicyManager.CurrentState == 3 && !this.form.PowerSource.OnAcPower)))
            {
                // This path runs only when PolicyManager needs a reapply and state 3 applies to
                // the current power source: TargetState on AC, CurrentState on battery.
                this.form.CpuSpeed = this.form.QueryCpuLoad();
                // A load at or above the last RatioTable entry selects the last row. Otherwise the
                // first entry above the load is chosen, but reaching the last index returns
                // without a write. Example with RatioTable {30, 60, 100}: load 45 stops at index
                // 1, load 100 takes index 2, and load 80 walks to index 2 and returns.
                int last = this.form.PolicyManager.RatioTable.Length - 1;
                int index = last;
                if (this.form.CpuSpeed < this.form.PolicyManager.RatioTable[last])
                {
                    index = 0;
                    while (index < last && this.form.CpuSpeed >= this.form.PolicyManager.RatioTable[index])
                    {
                        index++;
                    }
                    if (index >= last)
                    {
                        return;
                    }
                }
                // LabelCodes supplies the low byte and FrequencyTable the step byte; nothing is
                // written when both already match.
                if (this.StepCode != this.form.PolicyManager.FrequencyTable[index] || this.VidCode != this.form.PolicyManager.LabelCodes[index])
                {
                    this.WriteMsrPair(this.form.PolicyManager.LabelCodes[index], this.form.PolicyManager.FrequencyTable[index]);
                }
            }
            else if (this.HasVidTable)
            {
                // The first valid row whose step byte equals the current step decides. Its vid
                // byte is written only if it differs, and the search stops there either way. If no
                // row matches, nothing is written.
                for (int i = 0; i < 8; i++)
                {
                    if (this.TableValid[i] && this.VidTableOffsets[i] == this.StepCode)
                    {
                        if (this.VidTable[i] != this.VidCode)
                        {
                            this.WriteMsrPair(this.VidTable[i], this.VidTableOffsets[i]);
                        }
                        return;
                    }
                }
            }
        }

        public void ReadMsrRegisters()
        {
            // A nonzero return counts as a failed read: the user is told and the application is
            // asked to exit.
            if (CrackGetMSR(0x198, this.msrValues, 2) != 0)
            {
                System.Windows.Forms.MessageBox.Show(ZalneNo_CPU_Check.StringDecoder.Decode("", 242271318), MainForm.Instance.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.ServiceNotification);
                this.form.ExitApplication();
            }
            // The low byte of element 0 becomes VidCode, and bits 8-15 become StepCode.
            this.VidCode = (byte) this.msrValues[0];
            this.StepCode = (byte) (this.msrValues[0] >> 8);
        }

        public void WriteMsrPair(byte vidCode, byte stepCode)
        {
            // Example: vidCode 0x1A and stepCode 0x0C pack to 0x0C1A, the same layout
            // ReadMsrRegisters unpacks. Element 1 is cleared.
            this.msrWriteBuffer[0] = (uint) (vidCode | (stepCode << 8));
            this.msrWriteBuffer[1] = 0;
            // A nonzero return is treated as a failed write and asks the application to exit.
            if (CrackSetMSR(409, this.msrWriteBuffer) != 0)
            {
                System.Windows.Forms.MessageBox.Show(ZalneNo_CPU_Check.StringDecoder.Decode("", 1503650944), MainForm.Instance.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.ServiceNotification);
                this.form.ExitApplication();
            }
        }

        public string GetVoltageText(byte x)
        {
            // Each code maps to 0.700 V plus 16 mV per step; for example, 25 gives 0.700 + 0.400 =
            // 1.100V. Codes above 63 fall through to 0.700V.
            switch (x)
            {
                case 0:
                    return "0.700V";

                case 1:
                    return "0.716V";

                case 2:
                    return "0.732V";

                case 3:
                    return "0.748V";

                case 4:
                    return "0.764V";

                case 5:
                    return "0.780V";

                case 6:
                    return "0.796V";

                case 7:
                    return "0.812V";

                case 8:
                    return "0.828V";

                case 9:
                    return "0.844V";

                case 10:
                    return "0.860V";

                case 11:
                    return "0.876V";

                case 12:
                    return "0.892V";

                case 13:
                    return "0.908V";

                case 14:
                    return "0.924V";

                case 15:
                    return "0.940V";

                case 0x10:
                    return "0.956V";

                case 0x11:
                    return "0.972V";

                case 0x12:
                    return "0.988V";

                case 0x13:
                    return "1.004V";

                case 20:
                    return "1.020V";

                case 0x15:
                    return "1.036V";

                case 0x16:
                    return "1.052V";

                case 0x17:
                    return "1.068V";

                case 0x18:
                    return "1.084V";

                case 0x19:
                    return "1.100V";

                case 0x1a:
                    return "1.116V";

                case 0x1b:
                    return "1.132V";

                case 0x1c:
                    return "1.148V";

                case 0x1d:
                    return "1.164V";

                case 30:
                    return "1.180V";

                case 0x1f:
                    return "1.196V";

                case 0x20:
                    return "1.212V";

                case 0x21:
                    return "1.228V";

                case 0x22:
                    return "1.244V";

                case 0x23:
                    return "1.260V";

                case 0x24:
                    return "1.276V";

                case 0x25:
                    return "1.292V";

                case 0x26:
                    return "1.308V";

                case 0x27:
                    return "1.324V";

                case 40:
                    return "1.340V";

                case 0x29:
                    return "1.356V";

                case 0x2a:
                    return "1.372V";

                case 0x2b:
                    return "1.388V";

                case 0x2c:
                    return "1.404V";

                case 0x2d:
                    return "1.420V";

                case 0x2e:
                    return "1.436V";

                case 0x2f:
                    return "1.452V";

                case 0x30:
                    return "1.468V";

                case 0x31:
                    return "1.484V";

                case 50:
                    return "1.500V";

                case 0x33:
                    return "1.516V";

                case 0x34:
                    return "1.532V";

                case 0x35:
                    return "1.548V";

                case 0x36:
                    return "1.564V";

                case 0x37:
                    return "1.580V";

                case 0x38:
                    return "1.596V";

                case 0x39:
                    return "1.612V";

                case 0x3a:
                    return "1.628V";

                case 0x3b:
                    return "1.644V";

                case 60:
                    return "1.660V";

                case 0x3d:
                    return "1.676V";

                case 0x3e:
                    return "1.692V";

                case 0x3f:
                    return "1.708V";
            }
            return "0.700V";
        }
    }
}
