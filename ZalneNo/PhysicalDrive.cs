using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZalneNo
{
	/// <summary>
	/// Physical drive 0 through ATA pass-through: its identity, the standby timer, advanced power
	/// and acoustic management, and its SMART data, temperature and status.
	/// </summary>
	public class PhysicalDrive
	{
		public struct SmartAttribute
		{
			public byte Id;
			public byte Threshold;
			public byte Value;
			public byte Worst;
			public ulong Raw;
		}

		private const string DrivePath = "\\\\.\\PhysicalDrive0";
		private const uint GenericRead = 0x80000000;
		private const uint GenericWrite = 0x40000000;
		private const uint ShareReadWrite = 3;
		private const uint OpenExisting = 3;
		private const uint IoctlAtaPassThrough = 0x0004D02C;
		private const ushort AtaFlagsDrdyRequired = 0x01;
		private const ushort AtaFlagsDataIn = 0x02;
		private const int SectorSize = 512;
		private const byte CommandIdentify = 0xEC;
		private const byte CommandSmart = 0xB0;
		private const byte CommandSetFeatures = 0xEF;
		private const byte CommandIdle = 0xE3;
		private const byte SmartReadData = 0xD0;
		private const byte SmartReadThresholds = 0xD1;
		private const byte SmartEnableOperations = 0xD8;
		private const byte SmartReturnStatus = 0xDA;
		private const byte FeatureEnableApm = 0x05;
		private const byte FeatureEnableAcoustic = 0x42;
		private const byte TemperatureAttribute = 194;
		private const string TemperatureWarningText = "WARNING!! -> Hard Disk temperature exceeds ";

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flags, IntPtr template);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool DeviceIoControl(IntPtr device, uint ioControlCode, byte[] inBuffer, int inBufferSize, byte[] outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

		[DllImport("kernel32.dll")]
		private static extern bool CloseHandle(IntPtr handle);

		private MainForm mainForm = MainForm.Instance;

		public string DriveModel = "";
		public string DriveSerial = "";
		public string DriveFirmware = "";
		public string DriveName = "";
		public string DriveSize = "";
		public byte IdleTimeAc;
		public byte IdleTimeBattery;
		public bool ApmSupported;
		public byte ApmLevel;
		public byte CustomApmLevel;
		// 255 = no acoustic management; 0 = the vendor's default level, 1 = quiet (128), 2 = loud (254), 3 = another level
		public byte AcousticState = 255;
		public byte AcousticLevel;
		public byte DefaultAcousticLevel;
		public byte CustomAcousticLevel;
		// Set by the handlers while they change the drive; the SMART check leaves the drive alone then
		public bool Busy;
		// True once the drive answered: the power-source checks then re-apply its idle time
		public bool DriveFound;
		public bool SmartBalloonEnabled = true;
		public bool SmartAvailable;
		public bool SmartEnabled;
		public bool SmartStatusOk = true;
		public SmartAttribute[] Attributes = new SmartAttribute[0];
		public byte Temperature;
		public byte TemperatureLimit = 55;
		private bool warningShown;

		public PhysicalDrive()
		{
			DriveFound = Identify();
		}

		// Sends one ATA command; data holds the sector read for a data-in command.
		// taskFile: features, sector count, LBA low, LBA mid, LBA high, device, command; it holds the returned registers afterwards.
		private bool SendCommand(byte[] taskFile, byte[] data)
		{
			IntPtr handle = CreateFile(DrivePath, GenericRead | GenericWrite, ShareReadWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
			if (handle == IntPtr.Zero || handle == new IntPtr(-1))
			{
				return false;
			}
			try
			{
				// ATA_PASS_THROUGH_EX: the data buffer offset is pointer-sized and aligned
				int offsetField = IntPtr.Size == 8 ? 24 : 20;
				int headerSize = offsetField + IntPtr.Size + 16;
				int dataLength = data == null ? 0 : SectorSize;
				byte[] buffer = new byte[headerSize + dataLength];
				BitConverter.GetBytes((ushort)headerSize).CopyTo(buffer, 0);
				BitConverter.GetBytes((ushort)(AtaFlagsDrdyRequired | (data == null ? 0 : AtaFlagsDataIn))).CopyTo(buffer, 2);
				BitConverter.GetBytes(dataLength).CopyTo(buffer, 8);
				BitConverter.GetBytes(10).CopyTo(buffer, 12);
				BitConverter.GetBytes((long)headerSize).CopyTo(buffer, offsetField);
				Array.Copy(taskFile, 0, buffer, headerSize - 8, 7);
				int returned;
				if (!DeviceIoControl(handle, IoctlAtaPassThrough, buffer, buffer.Length, buffer, buffer.Length, out returned, IntPtr.Zero))
				{
					return false;
				}
				Array.Copy(buffer, headerSize - 8, taskFile, 0, 7);
				if (data != null)
				{
					Array.Copy(buffer, headerSize, data, 0, SectorSize);
				}
				// Status register: ERR bit
				return (taskFile[6] & 0x01) == 0;
			}
			finally
			{
				CloseHandle(handle);
			}
		}

		private bool SendCommand(byte command, byte features, byte sectorCount, byte[] data)
		{
			byte[] taskFile = new byte[] { features, sectorCount, 0, 0, 0, 0xA0, command };
			return SendCommand(taskFile, data);
		}

		private bool SendSmartCommand(byte feature, byte[] data, byte[] taskFile)
		{
			taskFile[0] = feature;
			taskFile[1] = 1;
			taskFile[3] = 0x4F;
			taskFile[4] = 0xC2;
			taskFile[5] = 0xA0;
			taskFile[6] = CommandSmart;
			return SendCommand(taskFile, data);
		}

		private static ushort Word(byte[] data, int index)
		{
			return BitConverter.ToUInt16(data, index * 2);
		}

		// ATA strings hold two characters a word, the first in the high byte
		private static string AtaString(byte[] data, int firstWord, int words)
		{
			StringBuilder text = new StringBuilder();
			for (int i = firstWord; i < firstWord + words; i++)
			{
				text.Append((char)data[i * 2 + 1]);
				text.Append((char)data[i * 2]);
			}
			return text.ToString().Trim(' ', '\0');
		}

		// IDENTIFY DEVICE: identity, size, and the supported features with their levels
		private bool Identify()
		{
			byte[] data = new byte[SectorSize];
			if (!SendCommand(CommandIdentify, 0, 1, data))
			{
				return false;
			}
			DriveSerial = AtaString(data, 10, 10);
			DriveFirmware = AtaString(data, 23, 4);
			DriveModel = AtaString(data, 27, 20);
			DriveName = "Physical Drive 0: " + DriveModel;
			ulong sectors = (uint)(Word(data, 60) | Word(data, 61) << 16);
			if ((Word(data, 83) & 0x0400) != 0)
			{
				sectors = BitConverter.ToUInt64(data, 200);
			}
			DriveSize = string.Format("{0:0.0} GB", sectors * SectorSize / 1e9);
			SmartAvailable = (Word(data, 82) & 0x0001) != 0;
			SmartEnabled = (Word(data, 85) & 0x0001) != 0;
			ApmSupported = (Word(data, 83) & 0x0008) != 0;
			if ((Word(data, 83) & 0x0200) == 0)
			{
				AcousticState = 255;
				return true;
			}
			ushort acoustic = Word(data, 94);
			AcousticLevel = (byte)acoustic;
			DefaultAcousticLevel = (byte)(acoustic >> 8);
			if (AcousticLevel == DefaultAcousticLevel)
			{
				AcousticState = 0;
			}
			else if (AcousticLevel == 128)
			{
				AcousticState = 1;
			}
			else if (AcousticLevel == 254)
			{
				AcousticState = 2;
			}
			else
			{
				AcousticState = 3;
			}
			return true;
		}

		// The standby timer code (as the idle combos store it), then the APM level
		public bool SetIdleTime(byte standbyTimer)
		{
			bool done = SendCommand(CommandIdle, 0, standbyTimer, null);
			if (ApmSupported && ApmLevel != 0)
			{
				done &= SendCommand(CommandSetFeatures, FeatureEnableApm, ApmLevel, null);
			}
			return done;
		}

		// True when the drive reports the new level afterwards
		public bool SetAcousticLevel(byte level)
		{
			if (!SendCommand(CommandSetFeatures, FeatureEnableAcoustic, level, null) || !Identify())
			{
				Identify();
				return false;
			}
			return AcousticLevel == level;
		}

		public bool EnableSmart()
		{
			bool done = SendSmartCommand(SmartEnableOperations, null, new byte[7]);
			SmartEnabled = done || SmartEnabled;
			return done;
		}

		// Reads the SMART attributes, thresholds and status, and warns when the drive reports a
		// problem or is hotter than its limit
		public void CheckSmartStatus()
		{
			if (Busy)
			{
				return;
			}
			byte[] values = new byte[SectorSize];
			byte[] thresholds = new byte[SectorSize];
			if (!SendSmartCommand(SmartReadData, values, new byte[7]) || !SendSmartCommand(SmartReadThresholds, thresholds, new byte[7]))
			{
				return;
			}
			int count = 0;
			SmartAttribute[] attributes = new SmartAttribute[30];
			for (int i = 0; i < 30; i++)
			{
				int entry = 2 + i * 12;
				if (values[entry] == 0)
				{
					continue;
				}
				SmartAttribute attribute = new SmartAttribute();
				attribute.Id = values[entry];
				attribute.Value = values[entry + 3];
				attribute.Worst = values[entry + 4];
				for (int b = 5; b >= 0; b--)
				{
					attribute.Raw = attribute.Raw << 8 | values[entry + 5 + b];
				}
				for (int t = 0; t < 30; t++)
				{
					if (thresholds[2 + t * 12] == attribute.Id)
					{
						attribute.Threshold = thresholds[2 + t * 12 + 1];
					}
				}
				if (attribute.Id == TemperatureAttribute)
				{
					Temperature = (byte)attribute.Raw;
				}
				attributes[count++] = attribute;
			}
			Array.Resize(ref attributes, count);
			Attributes = attributes;
			byte[] taskFile = new byte[7];
			if (SendSmartCommand(SmartReturnStatus, null, taskFile))
			{
				// LBA mid/high turn to F4h/2Ch when a threshold is exceeded
				SmartStatusOk = !(taskFile[3] == 0xF4 && taskFile[4] == 0x2C);
			}
			bool overheated = Temperature > TemperatureLimit;
			if (SmartBalloonEnabled && (!SmartStatusOk || overheated))
			{
				if (!warningShown)
				{
					string text = SmartStatusOk ? TemperatureWarningText + TemperatureLimit + "°C!" : SmartForm.strSMART_BALLOON_WARNINGTEXT;
					mainForm.Balloon.ShowBalloonTip(1, mainForm.Text, text, TrayIcon.BalloonIconType.Warning, 30000);
					warningShown = true;
				}
			}
			else
			{
				warningShown = false;
			}
			mainForm.RefreshTempLabels();
		}
	}
}
