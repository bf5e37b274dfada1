/*
 * Builds the main form. The constructor creates each hardware part, loads settings for the parts
 * that answered, and disables the tabs and menu items of the rest; it then starts the update check
 * and hooks the shutdown events. Later calls run one voltage row's stability check, re-read the
 * power policy, fill the throttle lists, and read stored temperatures and drive options, storing
 * defaults where values are missing or invalid.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZalneNo
{
	public partial class MainForm : Form
	{
		public MainForm()
		{
			// The parts created below read MainForm.Instance while they are built
			instance = this;
			InitializeComponent();
			// Keeps everything up to and including the last '/', so a/b/c.txt gives a/b/; with no
			// '/' the index is -1 and the result is empty.
			baseUrl = VersionCheckUrl.Substring(0, VersionCheckUrl.LastIndexOf('/') + 1);
			iconSize = (byte)SystemInformation.SmallIconSize.Width;
			// One flag for each of the eight voltage table rows; a failed stability check sets its
			// row's entry to 1.
			coreFlags = new byte[8];
			// No policy state shown yet: the first tray update sets the menu checks and the flag
			hddAlert = 255;
			ThisProcess = Process.GetCurrentProcess();
			Config = new ConfigStore(SettingsFileName);
			CpuLoad = new CpuLoadCounter();
			PowerSource = new PowerMonitor();
			Balloon = new TrayIcon(TrayIcon);
			VoltageControl = new VoltageController();
			Tuner = new ClockTuner();
			PolicyManager = new ProcessorPowerManager();
			DiskDrive = new PhysicalDrive();
			// All 64 VID codes are added in order, so an index in these lists equals the VID code.
			for (byte i = 0; i < 64; i++)
			{
				string voltage = VoltageControl.GetVoltageText(i);
				Core0ComboB.Items.Add(voltage);
				Core1ComboA.Items.Add(voltage);
				Core2ComboA.Items.Add(voltage);
				Core3ComboA.Items.Add(voltage);
				Core4ComboA.Items.Add(voltage);
				Core5ComboA.Items.Add(voltage);
				Core6ComboB.Items.Add(voltage);
				Core7ComboB.Items.Add(voltage);
			}
			if (VoltageControl.CpuModel != 0)
			{
				VoltageControl.RefreshVoltageControls();
				LoadVoltages();
				pendingCounter = VoltageControl.MaxVid * 100u;
			}
			AttachVoltageTableHandlers();
			Tuner.ScanPciDevices();
			if (Tuner.DeviceFound)
			{
				Tuner.RunStartupChecks();
				LoadAtiSettings();
				LoadMaxClock();
			}
			else
			{
				powerTab.Enabled = false;
				maxClockMenuItem.Enabled = atiControlMenuItem.Enabled = clockDownMenuItem.Enabled = false;
			}
			// DetectThermalAlarm must run before LoadFanSettings, which reads Tuner.ThermalAlarm
			// to decide whether fan control may be switched on.
			if (Tuner.ProbeSucceeded)
			{
				Tuner.DetectThermalAlarm();
				LoadFanSettings();
			}
			else
			{
				fanTab.Enabled = false;
				fanControlMenuItem.Enabled = false;
			}
			if (PolicyManager.CanWritePolicy)
			{
				LoadProcessorSettings();
				if (VoltageControl.CpuModel != 0)
				{
					InitializeCustomSettings();
				}
			}
			if (DiskDrive.DriveFound)
			{
				InitializeControls();
				LoadSmartSettings();
			}
			else
			{
				hddTab.Enabled = false;
				trayMenuItemA.Enabled = false;
			}
			LoadColorSettings();
			LoadAutoUpdate();
			LoadAutoStart();
			// A background thread does not keep the process alive, so the update check cannot hold
			// up exit.
			WorkerThread = new Thread(new ThreadStart(CheckForUpdate));
			WorkerThread.IsBackground = true;
			WorkerThread.Start();
			Load += new EventHandler(ShowTrayIcons);
			Closing += new CancelEventHandler(OnFormClosing);
			// SessionEnding is a static event, so it holds a reference to this form for as long as
			// the handler stays attached.
			SystemEvents.SessionEnding += new SessionEndingEventHandler(OnSessionEnding);
			Application.ApplicationExit += new EventHandler(OnStopClick);
			updateTimer.Enabled = true;
		}

		// The voltage table's handlers follow the stored rows, so loading them neither re-applies nor marks them
		private void AttachVoltageTableHandlers()
		{
			Core0CheckBox.CheckedChanged += new EventHandler(OnCore0CheckChanged);
			Core1CheckBox.CheckedChanged += new EventHandler(OnCore1CheckChanged);
			Core2CheckBox.CheckedChanged += new EventHandler(OnCore2CheckChanged);
			Core3CheckBox.CheckedChanged += new EventHandler(OnCore3CheckChanged);
			Core4CheckBox.CheckedChanged += new EventHandler(OnCore4CheckChanged);
			Core5CheckBox.CheckedChanged += new EventHandler(OnCore5CheckChanged);
			Core6CheckBox.CheckedChanged += new EventHandler(OnCore6CheckChanged);
			Core7CheckBox.CheckedChanged += new EventHandler(OnCore7CheckChanged);
			Core0ComboA.SelectedIndexChanged += new EventHandler(OnCore0IndexChanged);
			Core0ComboB.SelectedIndexChanged += new EventHandler(OnCore0SelectionChanged);
			Core1ComboA.SelectedIndexChanged += new EventHandler(OnCore1IndexChanged);
			Core1ComboB.SelectedIndexChanged += new EventHandler(OnCore1SelectionChanged);
			Core2ComboA.SelectedIndexChanged += new EventHandler(OnCore2IndexChanged);
			Core2ComboB.SelectedIndexChanged += new EventHandler(OnCore2SelectionChanged);
			Core3ComboA.SelectedIndexChanged += new EventHandler(OnCore3IndexChanged);
			Core3ComboB.SelectedIndexChanged += new EventHandler(OnCore3SelectionChanged);
			Core4ComboA.SelectedIndexChanged += new EventHandler(OnCore4IndexChanged);
			Core4ComboB.SelectedIndexChanged += new EventHandler(OnCore4SelectionChanged);
			Core5ComboA.SelectedIndexChanged += new EventHandler(OnCore5IndexChanged);
			Core5ComboB.SelectedIndexChanged += new EventHandler(OnCore5SelectionChanged);
			Core6ComboA.SelectedIndexChanged += new EventHandler(OnCore6IndexChanged);
			Core6ComboB.SelectedIndexChanged += new EventHandler(OnCore6SelectionChanged);
			Core7ComboA.SelectedIndexChanged += new EventHandler(OnCore7IndexChanged);
			Core7ComboB.SelectedIndexChanged += new EventHandler(OnCore7SelectionChanged);
			cpuTitleLabel.Click += new EventHandler(OnVoltageHelpClicked);
			ShowCpuIcon.Click += new EventHandler(OnVoltageHelpRequested);
		}

		// The escort process watches this program and the SMBus while the fan is under control
		private void StartEscortProcess()
		{
			try
			{
				FanControlProcess = new Process();
				FanControlProcess.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, EscortExeName);
				// The escort gets this program's process id and the SMBus base address, each after
				// its argument prefix.
				FanControlProcess.StartInfo.Arguments = Sp35CpuIdArg + ThisProcess.Id + " " + SmbusAddressArg + Tuner.PciInfo.SmbusBase;
				FanControlProcess.StartInfo.UseShellExecute = false;
				FanControlProcess.EnableRaisingEvents = true;
				// SynchronizingObject makes Exited, and with it OnExitClick, run on this form's
				// thread.
				FanControlProcess.SynchronizingObject = this;
				FanControlProcess.Exited += OnExitClick;
				FanControlProcess.Start();
				Messenger = new WindowMessenger();
			}
			catch
			{
				MessageBox.Show(ProcessStartErrorMessage + EscortExeName + "!", "ZalneNo - Error!", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
				ExitApplication();
			}
		}

		// Runs the stability check of one voltage table row: the CPU is put on the row's multiplier
		// and VID while cpucheck.exe loads it and the check window counts down. A failed check sets
		// coreFlags[row]; the CPU goes back to its previous multiplier and VID afterwards.
		private void CheckCoreSetting(int row, byte vid, byte multiplierIndex)
		{
			errorIndex = row;
			saveFlag = false;
			// The registers are read first so that VidCode and StepCode hold the values now in
			// force, which are written back at the end.
			VoltageControl.ReadMsrRegisters();
			byte previousVid = VoltageControl.VidCode;
			byte previousMultiplier = VoltageControl.StepCode;
			// The combo index is offset by MinVid to form the multiplier code; for example, index
			// 3 with MinVid 6 writes 9.
			VoltageControl.WriteMsrPair(vid, (byte)(multiplierIndex + VoltageControl.MinVid));
			checkWindow = new CheckWindow();
			checkWindow.Closing += new CancelEventHandler(OnFormClosing2);
			RefreshTimer = new System.Windows.Forms.Timer();
			RefreshTimer.Interval = 100;
			RefreshTimer.Tick += new EventHandler(OnCountdownTick);
			try
			{
				CpuCheckProcess = new Process();
				CpuCheckProcess.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CpuCheckExeName);
				CpuCheckProcess.StartInfo.Arguments = ChcCpuIdArg + ThisProcess.Id + " " + CheckTypeArg + CheckModeOne;
				CpuCheckProcess.StartInfo.UseShellExecute = false;
				CpuCheckProcess.EnableRaisingEvents = true;
				CpuCheckProcess.SynchronizingObject = this;
				CpuCheckProcess.Exited += new EventHandler(OnProcessExited);
				CpuCheckProcess.Start();
				ResetCountdown();
				RefreshTimer.Enabled = true;
				// ShowDialog blocks until the check window closes, and everything below runs only
				// after that.
				checkWindow.ShowDialog(this);
			}
			catch
			{
				// A failure to start the check process or to show the window marks the row as
				// failed.
				coreFlags[row] = 1;
				MessageBox.Show(ProcessStartErrorMessage + CpuCheckExeName + "!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
			}
			RefreshTimer.Enabled = false;
			try
			{
				// The Exited handler is removed before Kill so that killing does not raise
				// OnProcessExited. If the process never started, HasExited throws and the empty
				// catch ends this step.
				CpuCheckProcess.Exited -= new EventHandler(OnProcessExited);
				if (!CpuCheckProcess.HasExited)
				{
					CpuCheckProcess.Kill();
				}
			}
			catch
			{
			}
			checkWindow.Dispose();
			checkWindow = null;
			// The previous VID and multiplier are restored whatever the outcome, including a
			// failed start.
			VoltageControl.WriteMsrPair(previousVid, previousMultiplier);
		}

		// Re-checks the processor policy: a new active power profile brings its default throttle
		// states; the policy is applied when forced or changed, and the tray shows the state in force
		private void LoadCPUSpeed(bool force)
		{
			// The profile is noted before LoadPolicy so that a switch of the active power profile
			// can be detected.
			uint previousProfile = PolicyManager.ActivePowerProfile;
			PolicyManager.LoadPolicy();
			bool changed = PolicyManager.ActivePowerProfile != previousProfile;
			if (changed)
			{
				byte b = 0;
				// When no stored AC default can be read, the current policy's AC level becomes the
				// default and is stored; the DC default below is handled the same way.
				if (!TryReadPolicyValue(DefaultProcessorThrottleAC, 3, ref b))
				{
					b = PolicyManager.CurrentPolicy.AcSettings.Level;
					WritePolicyValue(DefaultProcessorThrottleAC, b);
				}
				PolicyManager.DefaultAcState = b;
				if (!TryReadPolicyValue(DefaultProcessorThrottleDC, 3, ref b))
				{
					b = PolicyManager.CurrentPolicy.DcSettings.Level;
					WritePolicyValue(DefaultProcessorThrottleDC, b);
				}
				PolicyManager.DefaultDcState = b;
				try
				{
					// OpenSubKey returns null for a missing profile key, and the empty catch then
					// leaves the label's previous name in place.
					RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Control Panel\\PowerCfg\\PowerPolicies\\" + PolicyManager.ActivePowerProfile.ToString());
					acousticLabelD.Text = registryKey.GetValue("Name").ToString();
					registryKey.Close();
				}
				catch
				{
				}
				// Passing false only relabels the fifth entry of each list with the new defaults,
				// so those entries must already exist.
				FillThrottleCombos(false);
				// Selecting the profile default entry sets, saves and applies each state
				acThrottleCombo.SelectedIndex = 4;
				dcThrottleCombo.SelectedIndex = 4;
				Balloon.ShowBalloonTip(1, Text, NewPowerProfileMessage + acousticLabelD.Text, ZalneNo.TrayIcon.BalloonIconType.Info, 10000);
			}
			if (force || changed)
			{
				PolicyManager.ApplyPolicy();
			}
			// On AC power the tray shows the target state; on battery it shows the current one.
			byte state = PowerSource.OnAcPower ? PolicyManager.TargetState : PolicyManager.CurrentState;
			UpdateTrayState(state);
			if (changed)
			{
				SetTrayIcon(state);
			}
		}

		// The four throttle states, and a fifth entry for the power profile's default state
		private void FillThrottleCombos(bool fill)
		{
			// The first call must pass true, which adds the four modes and an empty fifth entry;
			// without that entry Items[4] throws. Each later true call would add five more
			// entries.
			if (fill)
			{
				for (byte i = 0; i < 4; i++)
				{
					dcThrottleCombo.Items.Add(GetPowerModeName(i));
					acThrottleCombo.Items.Add(GetPowerModeName(i));
				}
				dcThrottleCombo.Items.Add("");
				acThrottleCombo.Items.Add("");
			}
			acThrottleCombo.Items[4] = "Profile default (" + GetPowerModeName(PolicyManager.DefaultAcState) + ")";
			dcThrottleCombo.Items[4] = "Profile default (" + GetPowerModeName(PolicyManager.DefaultDcState) + ")";
		}

		private void AttachComboHandlers()
		{
			// Losing focus and clicking the info picture both end editing through OnComboLeave.
			profileCombo.LostFocus += new EventHandler(OnComboLeave);
			infoPicture.Click += new EventHandler(OnComboLeave);
			profileCombo.SelectedIndexChanged += new EventHandler(SaveComboSelection);
			// Adding the combo to the second tab page moves it there, and BringToFront draws it
			// above that page's other controls.
			optionsTabs.TabPages[1].Controls.Add(profileCombo);
			profileCombo.BringToFront();
		}

		// Reads one stored temperature; a missing or unreadable value, or one outside low..high
		// (both excluded), gives the default, which is stored
		private byte ReadTemperatureSetting(string section, string key, byte low, byte high, byte defaultValue)
		{
			byte b;
			try
			{
				// An empty or non-numeric value throws FormatException, and one above 255 throws
				// OverflowException; both fall through to the default. With low 20 and high 46,
				// only 21 to 45 are kept.
				b = Convert.ToByte(Config.ReadValue(section, key, ""));
				if (b > low && b < high)
				{
					return b;
				}
			}
			catch
			{
			}
			Config.WriteValue(section, key, defaultValue);
			return defaultValue;
		}

		private void LoadFanSettings()
		{
			bool sensorFound = Tuner.ThermalAlarm;
			byte off = ReadTemperatureSetting(FanTemp, FanOffTemp, 20, 46, DefaultFanOffTemperature);
			// The lower bound for the on temperature is the off temperature just read, so on must
			// lie above off; with off at 40, on is accepted from 41 to 59.
			byte on = ReadTemperatureSetting(FanTemp, FanOnTemp, off, 60, DefaultFanOnTemperature);
			DisplayFanOffTemperature(off);
			DisplayFanOnTemperature(on);
			string text = Config.ReadValue(FanTemp, FancntlEnable, "");
			// The handler is attached before the box is checked, so checking it below already runs
			// OnFanCheckChanged.
			fanControlCheckBox.CheckedChanged += new EventHandler(OnFanCheckChanged);
			if (sensorFound && text == "1")
			{
				fanControlCheckBox.CheckState = CheckState.Checked;
			}
			else
			{
				DisableFanControl();
				fanControlCheckBox.Enabled = sensorFound;
				fanControlMenuItem.Enabled = sensorFound;
				// A stored 1 is kept when the sensor is missing, so it applies again once the
				// sensor answers; any value other than 0 or 1 becomes 0.
				if (text != "0" && text != "1")
				{
					Config.WriteValue(FanTemp, FancntlEnable, "0");
				}
			}
		}

		private void LoadSmartSettings()
		{
			// Limits from 1 to 79 °C are kept; anything else is replaced by the stored default.
			DiskDrive.TemperatureLimit = ReadTemperatureSetting(SMART, HDTempLimit, 0, 80, DefaultHddTemperatureLimit);
			maxTempLabel.Text = "(max. " + DiskDrive.TemperatureLimit + "°C)";
			string text = Config.ReadValue(SMART, ShowSmartError, "");
			// Only an explicit 0 turns the warning balloon off; a missing or other value turns it
			// on and is stored as 1.
			DiskDrive.SmartBalloonEnabled = text != "0";
			if (text != "0" && text != "1")
			{
				Config.WriteValue(SMART, ShowSmartError, "1");
			}
			// SMART is switched on when the drive supports it but has it off, and the first status
			// check then runs at once.
			if (DiskDrive.SmartAvailable)
			{
				if (!DiskDrive.SmartEnabled)
				{
					DiskDrive.EnableSmart();
				}
				DiskDrive.CheckSmartStatus();
			}
		}
	}
}
