/*
 * Reads and reprograms a graphics adapter's engine and memory clock PLL, and drives a temperature
 * sensor and fan over SMBus, all through a native driver that exposes port I/O, PCI configuration
 * space and physical memory. The constructor loads the driver. ScanPciDevices then finds the SMBus
 * host base and the adapter's register base. RunStartupChecks locates the video BIOS image, reads
 * its default and reference clocks and decodes the current PLL state. After that,
 * RefreshClockDisplay and UpdateIndicator retarget the PLL to the high or low frequency pair,
 * while RecordSmbusResult and ResetSmbusDevice run the fan and overheat logic, all sharing the
 * public Clock, Frequencies and PciInfo structs.
 */
namespace ZalneNo
{
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    public class ClockTuner
    {
        private const int  FailureLimit = 30;
        private const int  OverheatTemperature = 90;
        private const int  OverheatRepeatLimit = 10;
        
        private const string DriverMissingMessage = "ERROR -> crack.dll not found!"; /* ERROR -> crack.dll not found! */
        private const string DriverLoadMessage = "ERROR -> Could not load crackNT.sys!"; /* ERROR -> Could not load crackNT.sys! */
        private const string ReinstallMessage = "\nPlease reinstall the application!";
        private const string SmbusWriteMessage = "Error during the writing of the SMBUS registers!";
        private const string SmbusReadMessage = "Error during the reading of the SMBUS registers!";
        private const string PciAccessMessage = "Error during the reading/writing of the PCI registers!";
        private const string BiosMissingMessage = "ERROR -> ATI BIOS not found!"; /* ERROR -> ATI BIOS not found! */
        private const byte PllRegister = 10;
        private const byte MemoryDividerRegister = 13;
        private const byte EngineDividerRegister = 18;
        private const byte ExpectedMemoryDivider = 1;
        private const byte ExpectedEngineDivider = 2;
        private const ushort IndexOffset = 8;
        private const ushort DataOffset = 12;
        private const byte WriteFlag = 128;
        private const byte SmbusWriteDirection = 0;
        private const byte SmbusReadDirection = 1;
        private const byte SensorAddress = 76;
        /// <summary>
        /// Last value read from sensor register 1; a failed read leaves the previous value in
        /// place.
        /// </summary>
        public byte Temperature;
        /// <summary>
        /// Last value read from sensor register 0, kept unchanged when that read fails.
        /// </summary>
        public byte SensorReading;
        public uint BaseClock;
        public ClockState Clock;
        public FrequencyLimits Frequencies;
        public PciDeviceInfo PciInfo;
        [DllImport("Crack.dll", EntryPoint="CrackLoad")]
        private static extern int CrackLoad();
        [DllImport("Crack.dll", EntryPoint="CrackReadIoByte")]
        private static extern byte CrackReadIoByte(ushort portAddress);
        [DllImport("Crack.dll", EntryPoint="CrackReadIoWord")]
        private static extern ushort CrackReadIoWord(ushort portAddress);
        [DllImport("Crack.dll", EntryPoint="CrackReadIoDword")]
        private static extern uint CrackReadIoDword(ushort portAddress);
        [DllImport("Crack.dll", EntryPoint="CrackWriteIoByte")]
        private static extern void CrackWriteIoByte(ushort portAddress, byte wValue);
        [DllImport("Crack.dll", EntryPoint="CrackWriteIoWord")]
        private static extern void CrackWriteIoWord(ushort portAddress, ushort wValue);
        [DllImport("Crack.dll", EntryPoint="CrackWriteIoDword")]
        private static extern void CrackWriteIoDword(ushort portAddress, uint wValue);
        [DllImport("Crack.dll", EntryPoint="CrackReadPCI")]
        private static extern uint CrackReadPCI(uint bus, uint device, uint function, uint reg);
        [DllImport("Crack.dll", EntryPoint="CrackWritePCI")]
        private static extern uint CrackWritePCI(uint bus, uint device, uint function, uint reg, uint wValue);
        [DllImport("Crack.dll", EntryPoint="CrackReadPhysicalMemoryByte")]
        private static extern byte CrackReadPhysicalMemoryByte(uint Address);
        [DllImport("Crack.dll", EntryPoint="CrackReadPhysicalMemoryWord")]
        private static extern ushort CrackReadPhysicalMemoryWord(uint Address);
        [DllImport("Crack.dll", EntryPoint="CrackReadPhysicalMemoryDword")]
        private static extern uint CrackReadPhysicalMemoryDword(uint Address);
        [DllImport("Crack.dll", EntryPoint="CrackWritePhysicalMemoryByte")]
        private static extern void CrackWritePhysicalMemoryByte(uint Address, byte wValue);
        [DllImport("Crack.dll", EntryPoint="CrackWritePhysicalMemoryWord")]
        private static extern void CrackWritePhysicalMemoryWord(uint Address, ushort wValue);
        [DllImport("Crack.dll", EntryPoint="CrackWritePhysicalMemoryDword")]
        private static extern void CrackWritePhysicalMemoryDword(uint Address, uint wValue);
        /// <summary>
        /// Captured once at object creation, before the constructor body runs; every error path
        /// uses its Text as the dialog caption and calls its ExitApplication.
        /// </summary>
        private MainForm mainForm = MainForm.Instance;
        /// <summary>
        /// Set by ScanPciDevices once a nonzero SMBus base is recorded; together with DeviceFound
        /// it lets the bus scan stop early.
        /// </summary>
        public bool ProbeSucceeded = false;
        public bool ThermalAlarm = false;
        /// <summary>
        /// Set by ScanPciDevices when the adapter is found and Clock.RegisterBase is filled in.
        /// </summary>
        public bool DeviceFound = false;
        /// <summary>
        /// Counts consecutive ApplyFanControl failures; any success resets it to zero.
        /// </summary>
        private int failureCount = 0;
        /// <summary>
        /// Maps a post-divider field to its divisor. The field is masked to three bits before use,
        /// so the index is always 0 to 7. Index 0 maps to 0, which makes DivideRounded return the
        /// numerator undivided.
        /// </summary>
        private byte[] dividerTable = new byte[] { 0, 1, 2, 4, 8, 3, 6, 12 };
        /// <summary>
        /// Compared character by character with the bytes starting 0x31 past a candidate BIOS base.
        /// </summary>
        private char[] biosSignature = new char[] { '7', '6', '1', '2', '9', '5', '5', '2', '0' };
        /// <summary>
        /// Fan hysteresis state: 1 once the temperature reaches the on threshold, 0 once it falls
        /// to the off threshold, and unchanged in between.
        /// </summary>
        private byte fanActive = 0;
        /// <summary>
        /// Set when the temperature exceeds 60 and cleared below 51; while set, ApplyFanControl
        /// skips the threshold programming.
        /// </summary>
        private byte fanLatched = 0;
        /// <summary>
        /// Consecutive readings above OverheatTemperature; the countdown warning fires on the
        /// eleventh.
        /// </summary>
        private int overheatCount = 0;
        /// <summary>
        /// 1 when the temperature is 51 or above, or when sensor register 8 reads above 0x10; 0
        /// below 20 or in the low branch of the register 8 check.
        /// </summary>
        public byte ThrottleLevel = 0;

        public ClockTuner()
        {
            // Both low targets start at 10500. The high pair set here is replaced by the BIOS
            // defaults in LoadBiosClockInfo, so these values hold only until RunStartupChecks
            // succeeds.
            this.Frequencies.LowEngineClock = 10500;
            this.Frequencies.LowMemoryClock = 10500;
            this.Frequencies.HighEngineClock = 21000;
            this.Frequencies.HighMemoryClock = 39000;
            // Any exception from the P/Invoke call, such as the DLL failing to load, goes to the
            // catch block. A nonzero return code instead means the driver itself did not start.
            try
            {
                if (CrackLoad() != 0)
                {
                    MessageBox.Show("ERROR -> Could not load crackNT.sys!" + "\nPlease reinstall the application!", this.mainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                    this.mainForm.ExitApplication();
                }
            }
            catch
            {
                MessageBox.Show("ERROR -> crack.dll not found!" + "\nPlease reinstall the application!", this.mainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                this.mainForm.ExitApplication();
            }
        }

        /// <summary>
        /// Physical address is Clock.RegisterBase plus the offset; RegisterBase is zero until
        /// ScanPciDevices has found the adapter.
        /// </summary>
        private void WriteRegisterByte(uint offset, byte x)
        {
            CrackWritePhysicalMemoryByte(this.Clock.RegisterBase + offset, x);
        }

        private void WriteRegisterDword(uint offset, uint x)
        {
            CrackWritePhysicalMemoryDword(this.Clock.RegisterBase + offset, x);
        }

        private uint ReadRegisterDword(uint offset)
        {
            return CrackReadPhysicalMemoryDword(this.Clock.RegisterBase + offset);
        }

        /// <summary>
        /// Index/data pair: the PLL register number is written as a byte at offset 8, then the
        /// 32-bit value is read from offset 12. The two accesses must stay in this order and must
        /// not be interleaved with another PLL access.
        /// </summary>
        private uint ReadPllRegister(byte x)
        {
            this.WriteRegisterByte(8, x);
            return this.ReadRegisterDword(12);
        }

        /// <summary>
        /// Bit 7 of the index byte marks a write, so register 10 is selected as 0x8A before the
        /// 32-bit value goes to offset 12.
        /// </summary>
        private void WritePllRegister(byte x, uint y)
        {
            this.WriteRegisterByte(8, (byte)(x | 0x80));
            this.WriteRegisterDword(12, y);
        }

        /// <summary>
        /// The low three bits of registers 13 and 18 are dividerTable indexes. This needs
        /// ReferenceClock from LoadBiosClockInfo, otherwise both computed clocks come out as zero.
        /// </summary>
        public void LoadClockState()
        {
            this.Clock.MemoryPostDivider = this.ReadPllRegister(13) & 7;
            this.Clock.EnginePostDivider = this.ReadPllRegister(18) & 7;
            this.Clock.PllValue = this.ReadPllRegister(10);
            this.ComputeClocks();
        }

        /// <summary>
        /// Integer division rounded to nearest, half up: 7 by 2 gives (7 + 1) / 2 = 4, and 5 by 4
        /// gives 7 / 4 = 1. A zero divisor returns x unchanged instead of throwing.
        /// </summary>
        private uint DivideRounded(uint x, uint y)
        {
            if (y != 0)
            {
                x = (x + (y / 2)) / y;
            }
            return x;
        }

        /// <summary>
        /// PllValue packs the reference divider in bits 0–7, engine feedback in bits 8–15 and
        /// memory feedback in bits 16–23. Each clock is rounded 2 × feedback × ReferenceClock /
        /// (reference divider × divisor). For example, PllValue 0x00A0B00C with ReferenceClock 2700
        /// and engine index 2 gives 2 × 176 × 2700 / (12 × 2) = 39600.
        /// </summary>
        private void ComputeClocks()
        {
            this.Clock.ReferenceDivider = this.Clock.PllValue & 0xff;
            this.Clock.EngineFeedback = (this.Clock.PllValue & 0xff00) >> 8;
            this.Clock.EngineClock = this.DivideRounded(2 * this.Clock.EngineFeedback * this.Clock.ReferenceClock, this.Clock.ReferenceDivider * this.dividerTable[this.Clock.EnginePostDivider]);
            this.Clock.MemoryFeedback = (this.Clock.PllValue & 0xff0000) >> 0x10;
            this.Clock.MemoryClock = this.DivideRounded(2 * this.Clock.MemoryFeedback * this.Clock.ReferenceClock, this.Clock.ReferenceDivider * this.dividerTable[this.Clock.MemoryPostDivider]);
        }

        /// <summary>
        /// Steps each feedback value by one from its last decoded value until the computed clock
        /// reaches or crosses the target, then keeps whichever neighbour is closer. The reference
        /// divider is left unchanged, so only bits 8–23 of the PLL word move. The start values come
        /// from the Clock fields that ComputeClocks last filled in, not from PllValue directly.
        /// </summary>
        private void AdjustClocks(bool lowClocks)
        {
            uint engineFeedback = this.Clock.EngineFeedback;
            uint memoryFeedback = this.Clock.MemoryFeedback;
            uint referenceDivider = this.Clock.ReferenceDivider;
            uint memoryTarget;
            uint engineTarget;
            if (lowClocks)
            {
                memoryTarget = this.Frequencies.LowMemoryClock;
                engineTarget = this.Frequencies.LowEngineClock;
            }
            else
            {
                memoryTarget = this.Frequencies.HighMemoryClock;
                engineTarget = this.Frequencies.HighEngineClock;
            }

            // The engine side always uses divisor index 2 and the memory side index 1. The callers
            // only adjust when the hardware dividers hold exactly those indexes, so the prediction
            // matches the real divisor.
            uint engineClock = this.DivideRounded(2 * engineFeedback * this.Clock.ReferenceClock, referenceDivider * this.dividerTable[2]);
            if (engineClock < engineTarget)
            {
                // Moving up: if target 21000 gives 20900 at feedback 100 and 21110 at 101, the
                // overshoot of 110 is at least the 100 undershoot, so feedback drops back to 100.
                // Ties also go to the lower value.
                while (true)
                {
                    engineFeedback++;
                    // Feedback occupies one byte of the PLL word, so it is capped at 255. Past
                    // that point the clock stays below the target.
                    if (engineFeedback > 0xff)
                    {
                        engineFeedback = 0xff;
                        break;
                    }
                    uint previous = engineClock;
                    engineClock = this.DivideRounded(2 * engineFeedback * this.Clock.ReferenceClock, referenceDivider * this.dividerTable[2]);
                    if (engineClock == engineTarget)
                    {
                        break;
                    }
                    if (engineClock > engineTarget)
                    {
                        if (engineClock - engineTarget >= engineTarget - previous)
                        {
                            engineFeedback--;
                        }
                        break;
                    }
                }
            }
            else if (engineClock > engineTarget)
            {
                while (true)
                {
                    engineFeedback--;
                    // Feedback is kept at 1 or more, so the field written is never zero even when
                    // the target is below the lowest reachable clock.
                    if (engineFeedback < 1)
                    {
                        engineFeedback = 1;
                        break;
                    }
                    uint previous = engineClock;
                    engineClock = this.DivideRounded(2 * engineFeedback * this.Clock.ReferenceClock, referenceDivider * this.dividerTable[2]);
                    if (engineClock == engineTarget)
                    {
                        break;
                    }
                    if (engineClock < engineTarget)
                    {
                        // Mirror of the upward case: on a tie or when the undershoot is larger,
                        // feedback steps back up to the value that was still above the target.
                        if (engineTarget - engineClock >= previous - engineTarget)
                        {
                            engineFeedback++;
                        }
                        break;
                    }
                }
            }

            uint memoryClock = this.DivideRounded(2 * memoryFeedback * this.Clock.ReferenceClock, referenceDivider * this.dividerTable[1]);
            // Same search for the memory PLL, using divisor index 1 and the same 1 to 255 bounds
            // and tie rule.
            if (memoryClock < memoryTarget)
            {
                while (true)
                {
                    memoryFeedback++;
                    if (memoryFeedback > 0xff)
                    {
                        memoryFeedback = 0xff;
                        break;
                    }
                    uint previous = memoryClock;
                    memoryClock = this.DivideRounded(2 * memoryFeedback * this.Clock.ReferenceClock, referenceDivider * this.dividerTable[1]);
                    if (memoryClock == memoryTarget)
                    {
                        break;
                    }
                    if (memoryClock > memoryTarget)
                    {
                        if (memoryClock - memoryTarget >= memoryTarget - previous)
                        {
                            memoryFeedback--;
                        }
                        break;
                    }
                }
            }
            else if (memoryClock > memoryTarget)
            {
                while (true)
                {
                    memoryFeedback--;
                    if (memoryFeedback < 1)
                    {
                        memoryFeedback = 1;
                        break;
                    }
                    uint previous = memoryClock;
                    memoryClock = this.DivideRounded(2 * memoryFeedback * this.Clock.ReferenceClock, referenceDivider * this.dividerTable[1]);
                    if (memoryClock == memoryTarget)
                    {
                        break;
                    }
                    if (memoryClock < memoryTarget)
                    {
                        if (memoryTarget - memoryClock >= previous - memoryTarget)
                        {
                            memoryFeedback++;
                        }
                        break;
                    }
                }
            }

            // Reassembles the word with the original reference divider in bits 0–7; bits above 23
            // are written as zero.
            uint pllValue = referenceDivider | (engineFeedback << 8) | (memoryFeedback << 16);
            this.WritePllRegister(10, pllValue);
            // The value is read back rather than taken from pllValue, so later comparisons use
            // what the hardware actually holds.
            this.Clock.PllValue = this.ReadPllRegister(10);
        }

        /// <summary>
        /// Applies the high frequency pair. The PLL is only reprogrammed when the live register
        /// differs from the value this mode last left there, so repeated calls do not rewrite it.
        /// </summary>
        public void RefreshClockDisplay()
        {
            this.Clock.MemoryPostDivider = this.ReadPllRegister(13) & 7;
            this.Clock.EnginePostDivider = this.ReadPllRegister(18) & 7;
            this.Clock.PllValue = this.ReadPllRegister(10);
            // Adjustment runs only for the divider combination that AdjustClocks assumes. Any
            // other combination shows the tray picture and leaves the PLL alone.
            if ((this.Clock.MemoryPostDivider == 1) && (this.Clock.EnginePostDivider == 2))
            {
                if (this.Clock.PllValue != this.Clock.LastHighPll)
                {
                    this.AdjustClocks(false);
                    this.Clock.LastHighPll = this.Clock.PllValue;
                    // Clearing the low-mode cache makes the next UpdateIndicator call reprogram
                    // even if the register looks unchanged.
                    this.Clock.LastLowPll = 0;
                }
                this.mainForm.TrayPictureBoxB.Visible = false;
            }
            else
            {
                this.mainForm.TrayPictureBoxB.Visible = true;
            }
            // Decodes whatever PllValue now holds, so the displayed clocks reflect the read-back
            // register after any adjustment.
            this.ComputeClocks();
        }

        /// <summary>
        /// Low-frequency counterpart of RefreshClockDisplay. It uses the low targets and swaps the
        /// roles of LastLowPll and LastHighPll, so alternating between the two methods reprograms
        /// the PLL on every switch.
        /// </summary>
        public void UpdateIndicator()
        {
            this.Clock.MemoryPostDivider = this.ReadPllRegister(13) & 7;
            this.Clock.EnginePostDivider = this.ReadPllRegister(18) & 7;
            this.Clock.PllValue = this.ReadPllRegister(10);
            if ((this.Clock.MemoryPostDivider == 1) && (this.Clock.EnginePostDivider == 2))
            {
                uint num = this.Clock.PllValue;
                if (num != this.Clock.LastLowPll)
                {
                    this.AdjustClocks(true);
                    this.Clock.LastLowPll = this.Clock.PllValue;
                    this.Clock.LastHighPll = 0;
                }
                this.mainForm.TrayPictureBoxB.Visible = false;
            }
            else
            {
                this.mainForm.TrayPictureBoxB.Visible = true;
            }
            this.ComputeClocks();
        }

        /// <summary>
        /// Must run after ScanPciDevices, since LoadClockState reads through Clock.RegisterBase. On
        /// failure it shows the message and calls ExitApplication without touching the clock state.
        /// </summary>
        public void RunStartupChecks()
        {
            if (!this.FindBios())
            {
                MessageBox.Show("ERROR -> ATI BIOS not found!", this.mainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                this.mainForm.ExitApplication();
            }
            else
            {
                this.LoadBiosClockInfo();
                this.LoadClockState();
            }
        }

        /// <summary>
        /// Scans physical memory from 0xC0000 up to 0xEF000 in 4 KiB steps, 48 candidates in all. A
        /// candidate qualifies when its first word is 0xAA55 and the nine bytes from offset 0x31
        /// equal biosSignature. The first match is stored in Clock.BiosAddress.
        /// </summary>
        private bool FindBios()
        {
            uint x = 0xc0000;
            while (x < 0xf0000)
            {
                if (CrackReadPhysicalMemoryWord(x) == 0xaa55)
                {
                    uint num = x + 0x31;
                    bool matched = true;
                    for (int i = 0; i < biosSignature.Length; i++)
                    {
                        uint num3 = num + 1;
                        uint num2 = num;
                        if (CrackReadPhysicalMemoryByte(num2) != biosSignature[i])
                        {
                            matched = false;
                            break;
                        }
                        num = num3;
                    }
                    if (matched)
                    {
                        this.Clock.BiosAddress = x;
                        return true;
                    }
                }
                // Candidates are only checked on 4 KiB boundaries, so an image starting between
                // them is not found.
                x += 0x1000;
            }
            return false;
        }

        /// <summary>
        /// Follows two 16-bit offsets relative to the BIOS base. The word at +0x48 locates a table,
        /// and the word 0x30 into that table locates the clock info block. That block yields the
        /// default engine clock at +8, the default memory clock at +10, the reference clock at +14
        /// and PllLimit at +16.
        /// </summary>
        private void LoadBiosClockInfo()
        {
            uint x = this.Clock.BiosAddress + 0x48;
            ushort y = CrackReadPhysicalMemoryWord(x);
            x = this.Clock.BiosAddress + y;
            x += 0x30;
            this.Clock.ClockInfoAddress = this.Clock.BiosAddress + CrackReadPhysicalMemoryWord(x);
            this.Clock.DefaultEngineClock = CrackReadPhysicalMemoryWord(this.Clock.ClockInfoAddress + 8);
            this.Clock.DefaultMemoryClock = CrackReadPhysicalMemoryWord(this.Clock.ClockInfoAddress + 10);
            this.Clock.ReferenceClock = CrackReadPhysicalMemoryWord(this.Clock.ClockInfoAddress + 14);
            this.Clock.PllLimit = CrackReadPhysicalMemoryWord(this.Clock.ClockInfoAddress + 0x10);
            ushort defaultMemoryClock = this.Clock.DefaultMemoryClock;
            // Zeroing both caches makes the next refresh in either mode reprogram the PLL.
            this.Clock.LastLowPll = this.Clock.LastHighPll = 0;
            // The BIOS defaults become the high targets, replacing the constructor's placeholder
            // values.
            this.Frequencies.HighEngineClock = this.Clock.DefaultEngineClock;
            this.Frequencies.HighMemoryClock = defaultMemoryClock;
        }

        /// <summary>
        /// Wraps SmbusTransfer with direction 0. It returns false when the bus stays busy or the
        /// controller reports an error, and it shows a message and calls ExitApplication only when
        /// the driver call throws.
        /// </summary>
        public bool TrySmbusWrite(ushort x, byte y, byte address, byte value)
        {
            try
            {
                byte num = 0;
                return this.SmbusTransfer(x, y, address, value, 0, ref num);
            }
            catch
            {
                MessageBox.Show("Error during the writing of the SMBUS registers!", this.mainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                this.mainForm.ExitApplication();
                return false;
            }
        }

        /// <summary>
        /// Read form of the wrapper. value is changed only when the transfer completes, so callers
        /// that pre-set it, such as 0xFF, see that value after a failure.
        /// </summary>
        private bool TrySmbusRead(ushort x, byte y, byte address, ref byte value)
        {
            try
            {
                return this.SmbusTransfer(x, y, address, 0, 1, ref value);
            }
            catch
            {
                MessageBox.Show("Error during the reading of the SMBUS registers!", this.mainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                this.mainForm.ExitApplication();
                return false;
            }
        }

        /// <summary>
        /// Waits for an idle controller, then loads the data at base+5 and base+6, the command or
        /// register number at base+3, and the address with the direction bit at base+4. Writing
        /// 0x48 to base+2 then starts the transfer, and completion is polled at 1 ms intervals.
        /// </summary>
        private bool SmbusTransfer(ushort x, byte y, byte address, byte data, byte direction, ref byte result)
        {
            if (!this.WaitUntilIdle(x))
            {
                return false;
            }
            ushort num = x;
            int num2 = 5;
            // Both data ports are written as words carrying the one data byte; reads pass 0 here.
            CrackWriteIoWord((ushort) (num + num2), data);
            CrackWriteIoWord((ushort) (x + 6), data);
            CrackWriteIoByte((ushort) (x + 3), y);
            ushort num4 = (ushort) (x + 4);
            byte num3 = address;
            // The 7-bit address is shifted left with the direction in bit 0, so sensor 76 (0x4C)
            // becomes 0x98 for a write and 0x99 for a read.
            CrackWriteIoByte(num4, (byte) ((num3 << 1) | direction));
            CrackWriteIoByte((ushort) (x + 2), 0x48);
            Thread.Sleep(1);
            if (!this.WaitForCompletion(x, 1))
            {
                return false;
            }
            // Base+5 is read back after writes too; TrySmbusWrite discards that byte.
            result = CrackReadIoByte((ushort) (x + 5));
            return true;
        }

        /// <summary>
        /// Polls bit 0 of the status port, sleeping 1 ms between reads, and gives up after five
        /// busy sleeps. Once idle, any of bits 1–4 that are still set cause the same value to be
        /// written back to the status port. It returns true whether or not those bits were set.
        /// </summary>
        private bool WaitUntilIdle(ushort x)
        {
            byte y = CrackReadIoByte(x);
            byte num2 = 0;
            while ((y & 1) != 0)
            {
                num2 = (byte) (num2 + 1);
                Thread.Sleep(1);
                if (num2 > 4)
                {
                    return false;
                }
                y = CrackReadIoByte(x);
            }
            if ((y & 30) != 0)
            {
                CrackWriteIoByte(x, y);
            }
            return true;
        }

        /// <summary>
        /// Same bounded polling with y milliseconds per sleep. Success also requires bits 2–4 of
        /// the final status to be clear, so an error reported after the bus goes idle still returns
        /// false.
        /// </summary>
        private bool WaitForCompletion(ushort x, byte y)
        {
            byte num3 = CrackReadIoByte(x);
            byte num = 0;
            while ((num3 & 1) != 0)
            {
                num = (byte) (num + 1);
                Thread.Sleep(y);
                if (num > 4)
                {
                    return false;
                }
                num3 = CrackReadIoByte(x);
            }
            return (num3 & 0x1c) == 0;
        }

        /// <summary>
        /// Returns 0 after showing the message when the driver call throws, and ScanPciDevices
        /// treats that 0 as a non-matching ID.
        /// </summary>
        private uint ReadPciRegister(uint x, uint device, uint y, uint register)
        {
            try
            {
                return CrackReadPCI(x, device, y, register);
            }
            catch
            {
                MessageBox.Show("Error during the reading/writing of the PCI registers!", this.mainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                this.mainForm.ExitApplication();
                return 0;
            }
        }

        /// <summary>
        /// Read-modify-write: bits that are zero in mask are cleared and all others are preserved,
        /// so 0xFFF7FFFF clears only bit 19. The value CrackWritePCI returns is not used.
        /// </summary>
        private void ClearPciBits(uint x, uint device, uint y, uint register, uint mask)
        {
            try
            {
                uint num = CrackReadPCI(x, device, y, register);
                num = CrackWritePCI(x, device, y, register, num & mask);
            }
            catch
            {
                MessageBox.Show("Error during the reading/writing of the PCI registers!", this.mainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                this.mainForm.ExitApplication();
            }
        }

        /// <summary>
        /// Reads register 0 of every bus, device and function, up to 256 × 32 × 8 = 65536 reads,
        /// and matches three ID values. The low 16 bits of a match become VendorId and the high 16
        /// bits DeviceId. The scan returns as soon as both the SMBus controller and the adapter are
        /// found, in either order.
        /// </summary>
        public void ScanPciDevices()
        {
            for (ushort i = 0; i <= 0xff; i = (ushort) (i + 1))
            {
                for (ushort j = 0; j <= 0x1f; j = (ushort) (j + 1))
                {
                    for (ushort k = 0; k <= 7; k = (ushort) (k + 1))
                    {
                        uint num = this.ReadPciRegister(i, j, k, 0);
                        // This match only gets bit 19 of register 60 cleared, and the scan
                        // continues.
                        if (num == 0x24cc8086)
                        {
                            this.ClearPciBits(i, j, k, 60, 0xfff7ffff);
                        }
                        if (num == 0x24c38086)
                        {
                            this.PciInfo.SmbusBase = 0;
                            this.PciInfo.VendorId = (ushort) num;
                            this.PciInfo.DeviceId = (ushort) (num >> 0x10);
                            this.PciInfo.Bus = (byte) i;
                            this.PciInfo.Device = (byte) j;
                            this.PciInfo.Function = (byte) k;
                            // The low four bits of register 8 are masked off to form the I/O base,
                            // while BaseLowByte keeps the unmasked low byte from a second read.
                            this.PciInfo.SmbusBase = (ushort) (this.ReadPciRegister(i, j, k, 8) & 0xfff0);
                            this.PciInfo.BaseLowByte = (byte) this.ReadPciRegister(i, j, k, 8);
                            this.PciInfo.VendorName = "Intel®";
                            this.PciInfo.DeviceName = "ATI";
                            // A zero base leaves ProbeSucceeded unchanged, so a controller without
                            // an assigned base does not stop the scan.
                            if (this.PciInfo.SmbusBase != 0)
                            {
                                this.ProbeSucceeded = true;
                                if (this.DeviceFound)
                                {
                                    return;
                                }
                            }
                        }
                        if (num == 0x4e501002)
                        {
                            // Register 6 of the adapter becomes the physical base that all PLL
                            // index/data accesses are offset from.
                            this.Clock.RegisterBase = this.ReadPciRegister(i, j, k, 6);
                            this.DeviceFound = true;
                            if (this.ProbeSucceeded)
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads sensor registers 0 and 1 independently. A failed read keeps the previous stored
        /// value, and the result is false if either read failed.
        /// </summary>
        public bool ReadThermalSensors()
        {
            byte num = 0;
            bool flag = true;
            if (this.TrySmbusRead(this.PciInfo.SmbusBase, 0, 76, ref num))
            {
                this.SensorReading = num;
            }
            else
            {
                flag = false;
            }
            if (this.TrySmbusRead(this.PciInfo.SmbusBase, 1, 76, ref num))
            {
                this.Temperature = num;
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Makes up to ten reads of sensor register 0xFE and sets ThermalAlarm on the first value
        /// equal to 77 or 0xA1. Failed reads use up attempts, and ThermalAlarm is cleared only
        /// after all ten miss.
        /// </summary>
        public void DetectThermalAlarm()
        {
            byte num2 = 0;
            for (int i = 0; i < 10; i++)
            {
                if (this.TrySmbusRead(this.PciInfo.SmbusBase, 0xfe, 76, ref num2))
                {
                    if ((num2 == 77) || (num2 == 0xa1))
                    {
                        this.ThermalAlarm = true;
                        return;
                    }
                }
            }
            this.ThermalAlarm = false;
        }

        public void ShowWarning()
        {
            new OverheatWarning().RunOverheatCountdown("BIOS temperature alert");
        }

        /// <summary>
        /// Runs only when DetectThermalAlarm has set ThermalAlarm. It writes 0 to register 9, then
        /// picks register 14 or 13 by the register 8 value, matching the same branch in
        /// ApplyFanControl. Each of these steps gets at most two attempts.
        /// </summary>
        public void ResetSmbusDevice()
        {
            if (!this.ThermalAlarm)
            {
                return;
            }
            for (int i = 0; i < 2; i++)
            {
                if (this.TrySmbusWrite(this.PciInfo.SmbusBase, 9, 0x4c, 0))
                {
                    break;
                }
            }
            for (int j = 0; j < 2; j++)
            {
                byte num2 = 0;
                if (!this.TrySmbusRead(this.PciInfo.SmbusBase, 8, 0x4c, ref num2))
                {
                    continue;
                }
                if (num2 > 0x10)
                {
                    if (this.TrySmbusWrite(this.PciInfo.SmbusBase, 14, 0x4c, 0x2d))
                    {
                        break;
                    }
                    continue;
                }
                if (this.TrySmbusWrite(this.PciInfo.SmbusBase, 13, 76, 50))
                {
                    break;
                }
            }
            // Returns only once bit 0x40 of register 3 reads clear. Each miss rewrites register 9
            // and waits 200 ms, so every 50 misses, about ten seconds, raise the warning and
            // polling then starts over indefinitely.
            while (true)
            {
                for (int k = 0; k < 50; k++)
                {
                    byte num = 0xff;
                    if (this.TrySmbusRead(this.PciInfo.SmbusBase, 3, 0x4c, ref num) && ((num & 0x40) == 0))
                    {
                        return;
                    }
                    this.TrySmbusWrite(this.PciInfo.SmbusBase, 9, 0x4c, 0);
                    Thread.Sleep(200);
                }
                this.ShowWarning();
            }
        }

        /// <summary>
        /// Takes the fan-off and fan-on temperatures in that order. The warning appears on the 31st
        /// consecutive failure and the count then restarts, so an ongoing fault warns once every 31
        /// calls.
        /// </summary>
        public void RecordSmbusResult(byte fanOffTemperature, byte fanOnTemperature)
        {
            if (!this.ApplyFanControl(fanOffTemperature, fanOnTemperature))
            {
                this.failureCount++;
                if (this.failureCount > 30)
                {
                    this.ShowWarning();
                    this.failureCount = 0;
                }
            }
            else
            {
                this.failureCount = 0;
            }
        }

        /// <summary>
        /// Returns false when any sensor read or write in the pass fails, but the pass continues
        /// after a failure. On the path for temperatures below 20, only the final write's result is
        /// returned and the sensor read result is dropped.
        /// </summary>
        private bool ApplyFanControl(byte x, byte fanOnTemperature)
        {
            bool flag = this.ReadThermalSensors();
            // Hysteresis example: with an off threshold of 45 and an on threshold of 55, a reading
            // of 50 keeps whatever fanActive state came before. If the off threshold is not below
            // the on threshold, the off test runs second and wins.
            if (this.Temperature >= fanOnTemperature)
            {
                this.fanActive = 1;
            }
            if (this.Temperature <= x)
            {
                this.fanActive = 0;
            }
            if (this.Temperature < 51)
            {
                this.fanLatched = 0;
            }
            else
            {
                this.ThrottleLevel = 1;
            }
            // Below 20 the pass stops after one write of 0 to register 9, skipping the threshold,
            // overheat and latch steps.
            if (this.Temperature < 20)
            {
                this.ThrottleLevel = 0;
                return this.TrySmbusWrite(this.PciInfo.SmbusBase, 9, 0x4c, 0);
            }
            // When register 8 reads above 0x10 the threshold goes to register 14, otherwise to
            // register 13. The value is the on threshold while the fan is inactive and the off
            // threshold once it is active.
            if (this.fanLatched == 0)
            {
                byte num2 = 0;
                if (!this.TrySmbusRead(this.PciInfo.SmbusBase, 8, 0x4c, ref num2))
                {
                    flag = false;
                }
                else if (num2 > 0x10)
                {
                    this.ThrottleLevel = 1;
                    if (this.fanActive == 0)
                    {
                        if (!this.TrySmbusWrite(this.PciInfo.SmbusBase, 14, 0x4c, fanOnTemperature))
                        {
                            flag = false;
                        }
                    }
                    else if (!this.TrySmbusWrite(this.PciInfo.SmbusBase, 14, 0x4c, x))
                    {
                        flag = false;
                    }
                }
                else
                {
                    this.ThrottleLevel = 0;
                    if (this.fanActive == 0)
                    {
                        if (!this.TrySmbusWrite(this.PciInfo.SmbusBase, 13, 0x4c, fanOnTemperature))
                        {
                            flag = false;
                        }
                    }
                    else if (!this.TrySmbusWrite(this.PciInfo.SmbusBase, 13, 0x4c, x))
                    {
                        flag = false;
                    }
                }
            }
            // Only a run of more than ten readings above 90 opens the countdown, and any reading
            // at or below 90 resets the run.
            if (this.Temperature > OverheatTemperature)
            {
                this.overheatCount++;
                if (this.overheatCount > OverheatRepeatLimit)
                {
                    new OverheatWarning().RunOverheatCountdown("WARNING -> Temperature exceeds " + OverheatTemperature + "°C");
                    this.overheatCount = 0;
                }
            }
            else
            {
                this.overheatCount = 0;
            }
            // Above 60 the latch is set and register 9 is written with 0. Register 3 is then
            // checked, and because num starts at 0xFF a failed read also counts as bit 0x40 being
            // set.
            if (this.Temperature > 60)
            {
                this.TrySmbusWrite(this.PciInfo.SmbusBase, 9, 0x4c, 0);
                byte num = 0xff;
                this.TrySmbusRead(this.PciInfo.SmbusBase, 3, 0x4c, ref num);
                if ((num & 0x40) != 0)
                {
                    flag = false;
                }
                this.fanLatched = 1;
            }
            else if (this.fanLatched == 0)
            {
                // Unlatched passes at 60 or below write 0x40 to register 9, while latched passes
                // write 0; the latch is cleared once the temperature drops below 51.
                if (!this.TrySmbusWrite(this.PciInfo.SmbusBase, 9, 0x4c, 0x40))
                {
                    flag = false;
                }
            }
            else if (!this.TrySmbusWrite(this.PciInfo.SmbusBase, 9, 0x4c, 0))
            {
                flag = false;
            }
            // Register 15 is written with 0 on every pass that gets this far, and its result also
            // feeds the return value.
            if (!this.TrySmbusWrite(this.PciInfo.SmbusBase, 15, 0x4c, 0))
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Shared clock state: addresses found in BIOS and PCI scans, the raw PLL word and its
        /// decoded fields, the computed clocks, and the per-mode PLL caches. It is a struct held as
        /// a field, so writes through this.Clock change the stored copy, while a copy taken by a
        /// caller is only a snapshot.
        /// </summary>
        public struct ClockState
        {
            public uint BiosAddress;
            public uint ClockInfoAddress;
            public uint RegisterBase;
            public uint EngineClock;
            public uint MemoryClock;
            public uint PllValue;
            public uint MemoryPostDivider;
            public uint EnginePostDivider;
            public uint ReferenceDivider;
            public uint EngineFeedback;
            public uint MemoryFeedback;
            public uint LastLowPll;
            public uint LastHighPll;
            public bool Applied;
            public ushort DefaultEngineClock;
            public ushort DefaultMemoryClock;
            public ushort ReferenceClock;
            public ushort PllLimit;
        }

        /// <summary>
        /// Target clocks for the two modes, in the same units as the BIOS clock fields and the
        /// computed EngineClock and MemoryClock.
        /// </summary>
        public struct FrequencyLimits
        {
            public uint HighMemoryClock;
            public uint HighEngineClock;
            public uint LowMemoryClock;
            public uint LowEngineClock;
            public uint MaxCoreClock;
            public uint MaxMemoryClock;
        }

        /// <summary>
        /// Identity and location of the matched SMBus controller as recorded by ScanPciDevices;
        /// SmbusBase is the I/O base used by every SMBus transfer.
        /// </summary>
        public struct PciDeviceInfo
        {
            public ushort VendorId;
            public string VendorName;
            public ushort DeviceId;
            public string DeviceName;
            public byte BaseLowByte;
            public byte Bus;
            public byte Device;
            public byte Function;
            public ushort SmbusBase;
        }
    }
}
