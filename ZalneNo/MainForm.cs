/*
 * Runs the application's main window and its tray presence across partial class files, and holds
 * the constants, config section and key names, controls and state fields those files share. Main
 * starts the form, and ShowTrayIcons shows up to three tray icons and arranges for the first
 * activation to hide the window into the tray. Closing the window only hides it unless Windows is
 * ending the session. WndProc reacts to power broadcast messages by pausing the update timer, then
 * reapplying fan, CPU and drive idle policies. ExitApplication stops monitoring, removes the tray
 * icons and ends the process.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

namespace ZalneNo
{
public partial class MainForm : System.Windows.Forms.Form
{
    // ERROR MESSAGES

    private const string ErrorCaption = "ERROR!";
    private const string WrongTemperatureMessage = "ERROR -> Wrong temperature input!";

    private const string FanOffTemperatureLabel = "Set Fan OFF Temperature";
    private const string FanOffTemperatureRangeText = "°C < Fan OFF Temp < ";

    private const string FanOnTemperatureLabel = "Set Fan ON Temperature";
    private const string FanOnTemperatureRangeText = "°C < Fan ON Temp < ";

        
    private const string UserIdleTimeLabel = "Set User Idle Time";
    private const string UserIdleTimeHint = "(set user idle time in minutes)";
    private const string WrongIdleTimeMessage = "ERROR -> Wrong User Idle Time input!";

    private const string ProcessStartErrorMessage = "ERROR -> Can't start the process ";
    private const string ProcessStopErrorMessage = "ERROR -> Can't stop the process ";


    private const string HardDiskTemperatureHint = "Set the maximum Hard Disk temperature.";
    private const string DefaultValuePrefix = "(Default: ";

    private const string RegistryWriteErrorMessage = "Error during the writing of the Windows Registry!";
    
    private const string DriveIdleTimeHintStart = "Set the idle time after which the Physical Drive 0 (";
    /// <summary>
    /// Closes the parenthesis opened after the drive model in the idle-time tooltip, which is built
    /// as "(" + model + this text.
    /// </summary>
    private const string DriveIdleTimeHintEnd = ") will turn off.";
    
    private const string AcousticChangePrefix = "Change the Physical Drive 0 (";
    private const string AcousticManagementHelp = ") Acoustic Management properties" +
        "\n- default: Vendor’s recommended acoustic management value" +
        "\n- quiet: Device power consumption may decrease with decreasing acoustic management levels" +
        "\n- loud: Device performance may increase with increasing acoustic management levels";
    private const string DriveDetailsModelPrefix = "Physical Hard Drive 0 details" +
        "\n  Model: ";
    private const string DriveSerialNumberPrefix = "\n  Serial Number: ";        
    /// <summary>
    /// Spliced between the serial number and the firmware revision in the six-part details array
    /// that InitializeControls joins into the drive tooltip.
    /// </summary>
    private const string DriveFirmwarePrefix = "\n  Firmware Revision: ";

    private const string ApmChangePrefix = "Change the Physical Drive 0 (";
    /// <summary>
    /// Follows the drive model in the APM tooltip; the three numbers listed match the levels that
    /// apmComboBox indices 0, 1 and 2 apply.
    /// </summary>
    private const string ApmHelpText = ") Advanced Power Management value" +
        "\n- Minimum power consumption with HD spin down (1)" +
        "\n- Minimum power consumption without HD spin down (128)" +
        "\n- Maximum performance (254)";
    private const string DriveNoAcousticPrefix = "Physical Drive 0 (";
    private const string DriveNoAcousticSuffix = ") doesn't support Acoustic Management.";
    private const string DriveNoApmPrefix = "Physical Drive 0 (";
    private const string DriveNoApmSuffix = ") doesn't support Advanced Power Management.";
    
    private const string NewPowerProfileMessage = "New active power profile detected!" +
        "\nDefault CPU speed of the new profile has been loaded." +
        "\nActive profile: ";

    private const string VersionCheckUrl = "http://www.chc-updates.example/chc/chc_ver.txt";
    private const string NewVersionPrefix = "New Version ";
    private const string NewVersionSuffix = " of Centrino Hardware Control available." +
        "\nYou can download the new Version on http://www.chc-updates.example";
    
    private const string CpuCalculationErrorMessage = "ERROR -> The CPU made calculation errors!\n\n" 
        + "!!!  THE CPU IS NOT STABLE WITH THIS VOLTAGE  !!!";

    private const string CpuCheckDllMissingMessage = "ERROR -> cpucheck.dll not found!";
    private const string CheckCountdownLabel = "Check will finish in:  ";

    private const string FanStoppedStatus = "Notebook FAN stopped";
    private const string FanRunningStatus = "Notebook FAN running";
    private const string FanControlTitle = "Notebook FAN control";

    private const byte DefaultFanOffTemperature = 0x2B;
    private const byte DefaultFanOnTemperature = 0x37;
    private const byte DefaultIdleLimit = 0x14;

    private const byte DefaultHddTemperatureLimit = 0x2E;
    private const byte MaxFanTemperature = 0x3C;
    private const byte MinFanTemperature = 0x28;
    private const byte MaxHddTemperature = 0x3C;

    public const UInt32 ClockLimitLow = 10500;
    public const UInt32 ClockLimitLowDc = 10500;
    public const UInt32 ClockLimitMid = 45000;
    public const UInt32 ClockLimitHigh = 26000;
    public const UInt32 ClockLimitTop = 56000;
    public const UInt32 ClockLimitMax = 32500;

    private const UInt32 CpuLoadThreshold = 75;

    private const string SettingsFileName = "settings.ini";

    private const UInt16 ShortPollInterval = 5;
    
    private const UInt16 MinIntervalValue = 1;
    private const UInt16 MaxIntervalValue = 9999;
    
    private const UInt16 MinStep = 1;
    private const UInt16 DefaultStep = 50;
    
    private const string HelpFileName = "ZalneNo_Help.chm";
    
    private const string EscortExeName = "ZalneNo_Escort.exe";
    private const string CpuCheckExeName = "cpucheck.exe";
    
    private const string Sp35CpuIdArg = "SP35CPID=";
    private const string SmbusAddressArg = "SMBADR=";
    private const string ChcCpuIdArg = "CHCPID=";
    private const string CheckTypeArg = "checkType=";

    private const byte ThermalLimitLow = 55;
    private const byte ThermalLimitHigh = 80;
    public const byte PublicDefaultFactor = 20;
    private const byte FanLowLoadLimit = 40;
    private const byte FanHighLoadLimit = 80;
    private const byte FanMidLoadLimit = 30;

    private const int CheckModeTwo = 2;
    private const int CheckModeOne = 1;
    private const int InfoIconType = 64;
    private const int InvalidValue = -1;
    private const int InvalidValueAlt = -2;
    private const int ClockStepCount = 6;
    private const int RetryCount = 3;
    private const int IdleCheckInterval = 9;

    private const UInt32 WmPowerBroadcast = 536;
    private const UInt32 PowerEventSuspendQuery = 4;
    private const UInt32 PowerEventSuspend = 5;
    private const UInt32 PowerEventStandbyQuery = 6;
    private const UInt32 PowerEventResumeSuspend = 7;
    private const UInt32 PowerEventResumeAuto = 8;
    private const UInt32 PowerEventResumeCritical = 10;
    private const UInt32 PowerEventOther = 18;

    /// <summary>
    /// The strings from here down double as ConfigStore section and key names, so renaming one
    /// changes which lines of the settings file are read and written, and existing stored values
    /// are then no longer found.
    /// </summary>
    private const string FanTemp = "FanTemp";
    private const string FanOnTemp = "FanOnTemp";
    private const string FanOffTemp = "FanOffTemp";
    private const string FancntlEnable = "FancntlEnable";
    private const string ATIcntl = "ATIcntl";
    private const string ATIcntlEnable = "ATIcntlEnable";
    private const string ATIcntlIdleTime = "ATIcntlIdleTime";
    private const string ATIcntlClkDown = "ATIcntlClkDown";
    public const string ATImaxClock = "ATImaxClock";
    private const string ATImaxClockEnable = "ATImaxClockEnable";
    public const string ATImaxClockXCLK = "ATImaxClockXCLK";
    public const string ATImaxClockMCLK = "ATImaxClockMCLK";
    private const string Taskbar = "Taskbar";
    private const string ThirtyTwoBitColorValue = "32BitColorValue";
    private const string ShowCPUclockIcon = "ShowCPUclockIcon";
    private const string AutoUpdate = "AutoUpdate";
    private const string AutoUpdateEnable = "AutoUpdateEnable";
    private const string AutoStart = "AutoStart";
    private const string AutoStartEnable = "AutoStartEnable";
    private const string CentrinoHardwareControl = "CentrinoHardwareControl";
    private const string CPUVoltage = "CPUVoltage";
    private const string CPUVoltageEnable = "CPUVoltageEnable";
    private const string CPUVoltageMultiplier = "CPUVoltageMultiplier";
    private const string CPUVoltageValue = "CPUVoltageValue";
    private const int DefaultColorValue = -8355585;
    private const string HDControl = "HDControl";
    /// <summary>
    /// Key for the mains drive idle code under "HDControl". A stored value that NormalizeLevel
    /// rejects, or that fails to parse as a byte, is replaced by "0".
    /// </summary>
    private const string HDidleTimeOnlie = "HDidleTimeOnlie";
    /// <summary>
    /// Key for the battery idle code. A rejected or unparsable value is replaced by "241", unlike
    /// the mains key's fallback of "0".
    /// </summary>
    private const string HDidleTimeBattery = "HDidleTimeBattery";
    private const string HDadvancedPowerManagement = "HDadvancedPowerManagement";
    /// <summary>
    /// Key for the acoustic level. A stored 255 or a value from 1 to 127 is rejected, and the level
    /// the drive reports is saved in its place.
    /// </summary>
    private const string HDacousticManagement = "HDacousticManagement";
    private const string ProcessorPolicy = "ProcessorPolicy";
    /// <summary>
    /// Both throttle keys are accepted only as 0 to 3, because the values become combo indices
    /// directly; otherwise the current policy's level is saved instead.
    /// </summary>
    private const string ProcessorThrottleAC = "ProcessorThrottleAC";
    private const string ProcessorThrottleDC = "ProcessorThrottleDC";
    private const string DefPowerSchemeNumber = "DefPowerSchemeNumber";
    private const string DefaultProcessorThrottleAC = "DefaultProcessorThrottleAC";
    private const string DefaultProcessorThrottleDC = "DefaultProcessorThrottleDC";
    /// <summary>
    /// Stored as "0" or "1"; anything else, including a missing entry, turns the icon on and saves
    /// "1".
    /// </summary>
    private const string ShowCPUspeedIcon = "ShowCPUspeedIcon";
    /// <summary>
    /// Read only when VoltageControl.CpuModel is nonzero. "1" checks the box and disables the
    /// custom controls, "0" leaves it clear, and any other value also leaves it clear and saves
    /// "0".
    /// </summary>
    private const string ProcessorCustomMultiplier = "ProcessorCustomMultiplier";
    private const string CustDynSwitch = "CustDynSwitch";
    private const string CustDynSwitchEnable = "CustDynSwitchEnable";
    private const string CustDynSwitchMinMulti = "CustDynSwitchMinMulti";
    private const string CustDynSwitchMaxMulti = "CustDynSwitchMaxMulti";
    private const string CustDynSwitchMinLoad = "CustDynSwitchMinLoad";
    private const string CustDynSwitchMaxLoad = "CustDynSwitchMaxLoad";
    public const string SMART = "SMART";
    private const string HDTempLimit = "HDTempLimit";
    private const string ShowSmartError = "ShowSmartError";
    public const string CorrectionValue = "CorrectionValue";

    private Process ThisProcess;
    private Process FanControlProcess;
    private Process CpuCheckProcess;
    private Thread WorkerThread;
    private System.Windows.Forms.Timer RefreshTimer;
    private string baseUrl;
    private UInt32 pendingCounter;
    public bool CheckRunning;
    public UInt32 CpuSpeed;
    public Byte FanOffTemperatureValue;
    public Byte FanOnTemperatureValue;
    public Int32 IdleMinutes;
    public UInt16 RefreshSeconds;
    public bool ShowTrayIcon;
    public bool StartMinimized;
    private bool autoStartEnabled;
    private bool updateCheckEnabled;
    public bool AutoStartEnabled;
    public bool ShowCpuSpeed;
    private bool policyIconShown;
    private bool clockIconShown;
    private byte iconSize;

    public TrayIcon Balloon;
    public ClockTuner Tuner;
    public ConfigStore Config;
    public VoltageController VoltageControl;
    public PhysicalDrive DiskDrive;
    public WindowMessenger Messenger;
    public PowerMonitor PowerSource;
    public ProcessorPowerManager PolicyManager;
    public SmartForm SmartDialog;
    private static CpuLoadCounter CpuLoad;
    public CheckWindow checkWindow;

    private Label titleLabel;
    private Label fanStatusLabel;
    private PictureBox WebLinkPicture;
    private PictureBox ForumLinkPicture;
    private Label hddLabel;
    private Label idleLabel;
    private Label memoryClockLabel;
    private Label coreClockLabel;
    private Label fanOnTemperatureLabel;
    private Label fanOffTemperatureLabel;
    private System.Windows.Forms.Timer updateTimer;
    public NotifyIcon TrayIcon;
    public ContextMenu TrayMenu;
    private MenuItem showItem;
    public MenuItem OptionsMenuItem;
    private MenuItem exitItem;
    private MenuItem separatorItem;
    private IContainer components;
    private TabControl optionsTabs;
    private TabPage generalTab;
    private Label cpuTemperatureLabel;
    private Label boardTemperatureLabel;
    private Label cpuLoadLabel;
    private CheckBox atiControlCheckBox;
    public CheckBox ClockDownCheckBox;
    private ToolTip toolTip;
    public Label cpuTitleLabel;
    private Label cpuNoteLabel;
    private Button startButton;
    public PictureBox ShowCpuIcon;
    public Label cpuLabelB;
    public Label cpuLabelA;
    public Label StatusLabel;
    private PictureBox DonateLinkPicture;
    public MenuItem maxClockMenuItem;
    public MenuItem atiControlMenuItem;
    public MenuItem clockDownMenuItem;
    private Label cpuLabelC;
    private Label cpuLabelD;
    private MenuItem fanControlMenuItem;
    private ColorDialog colorDialog;
    private TabPage voltageTab;
    private TabPage fanTab;
    private TabPage hddTab;
    private PictureBox generalPictureA;
    private PictureBox generalPictureB;
    private PictureBox generalPictureC;
    private PictureBox generalPictureD;
    private PictureBox generalPictureE;
    private PictureBox generalPictureF;
    private PictureBox SupportLinkPicture;
    private MenuItem extraMenuItem;
    public CheckBox MaxClockCheckBox;
    private PictureBox voltagePictureA;
    private PictureBox voltagePictureB;
    private ComboBox idleOnMainsCombo;
    private ComboBox idleOnBatteryCombo;
    private PictureBox voltagePictureC;
    private ComboBox acousticCombo;
    public Label VoltageValueLabel;
    public Label VoltageUnitLabel;
    private CheckBox fanControlCheckBox;
    private MenuItem voltageMenuItem;
    private TabPage powerTab;
    private TabPage acousticTab;
    public PictureBox StatusPicture;
    private PictureBox linkPictureA;
    private PictureBox UpdateLinkPicture;
    private PictureBox HelpLinkPicture;
    private PictureBox linkPictureB;
    private PictureBox linkPictureC;
    private PictureBox linkPictureD;
    private PictureBox linkPictureE;
    private CheckBox AutoStartCheckBox;
    private Label acousticLabelA;
    private Label acousticLabelB;
    private PictureBox acousticPictureBox;
    private PictureBox acousticPictureB;
    private PictureBox acousticPictureC;
    private PictureBox acousticPictureD;
    private PictureBox acousticPictureE;
    private ComboBox dcThrottleCombo;
    private ComboBox acThrottleCombo;
    private PictureBox acousticPictureF;
    public CheckBox CustomMultiplierCheckBox;
    private Label acousticLabelC;
    private Label acousticLabelD;
    private CheckBox customSwitchingCheckBox;
    private Label apmLabelA;
    private Label apmLabelB;
    private Label apmLabelC;
    public Label ApmLabel;
    public Label ApmValueLabel;
    public Label ApmUnitLabel;
    private Label apmLabelD;
    private Label apmLabelE;
    private Label apmLabelF;
    public Label ApmStatusLabel;
    private Label apmLabelG;
    private Label apmLabelH;
    private Label apmLabelI;
    private Label apmLabelJ;
    public Label ApmHelpLabel;
    private Label apmLabelK;
    private Label apmLabelL;
    private Label apmLabelM;
    private Label apmLabelN;
    private CheckBox autoUpdateCheckBox;
    private Label apmLabelO;
    private Label apmLabelP;
    private Label apmLabelQ;
    private ComboBox apmComboBox;
    private PictureBox apmPictureBox;
    public Label ProfileLabel;
    private PictureBox profilePictureBoxA;
    private PictureBox profilePictureBoxB;
    private MenuItem profileMenuItemA;
    private MenuItem profileMenuItemB;
    private MenuItem profileMenuItemC;
    private MenuItem profileMenuItemD;
    private MenuItem profileMenuItemE;
    private PictureBox profilePictureBoxC;
    private PictureBox profilePictureBoxD;
    public PictureBox ProfilePictureBox;
    public Label ProfileLabelA;
    public Label ProfileLabelB;
    private PictureBox profilePictureBoxE;
    private Label maxTempLabel;
    private Label currentTempLabel;
    public Label ProfileLabelE;
    private PictureBox profilePictureBoxF;
    private Label profileLabelF;
    private Label profileLabelG;
    private Label profileLabelH;
    public ComboBox Core1ComboB;
    public CheckBox Core1CheckBox;
    public CheckBox Core0CheckBox;
    public ComboBox Core0ComboB;
    public ComboBox Core1ComboA;
    public ComboBox Core0ComboA;
    private PictureBox infoPicture;
    public PictureBox ProfilePictureBoxB;
    public ComboBox Core3ComboB;
    public ComboBox Core2ComboB;
    public ComboBox Core5ComboB;
    public ComboBox Core4ComboB;
    public ComboBox Core7ComboA;
    public ComboBox Core6ComboA;
    public CheckBox Core3CheckBox;
    public CheckBox Core2CheckBox;
    public ComboBox Core2ComboA;
    public ComboBox Core3ComboA;
    public CheckBox Core5CheckBox;
    public CheckBox Core4CheckBox;
    public ComboBox Core4ComboA;
    public ComboBox Core5ComboA;
    public CheckBox Core7CheckBox;
    public CheckBox Core6CheckBox;
    public ComboBox Core6ComboB;
    public ComboBox Core7ComboB;
    private Panel settingsPanel;
    public Label SettingsLabelA;
    public Label SettingsLabelB;
    public Label SettingsLabelC;
    public Label SettingsLabelD;
    public Label SettingsLabelE;
    public Label SettingsLabelF;
    public Label SettingsLabelG;
    public Label SettingsLabelH;
    public Label LabelAnchor;
    public Label SettingsLabelJ;
    public Label SettingsLabelK;
    public Label SettingsLabelL;
    public Label SettingsLabelM;
    public Label SettingsLabelN;
    public Label SettingsLabelO;
    private NotifyIcon trayIconB;
    private CheckBox policyIconCheckBox;
    private Label trayLabelA;
    public PictureBox TrayPictureBox;
    private Label trayLabelB;
    public PictureBox TrayPictureBoxB;
    private NotifyIcon trayIconC;
    private CheckBox clockIconCheckBox;
    private Label trayLabelC;
    private Label trayLabelD;
    private MenuItem trayMenuItemA;
    private MenuItem trayMenuItemB;
    public PictureBox TrayPictureBoxC;
    private PictureBox trayPictureBoxD;
    private FontDialog fontDialog;

    private CpuSpeedResult lastSpeed;
    /// <summary>
    /// Backing field for Instance, which creates a new form when this is null or disposed; creating
    /// is true only while that constructor runs.
    /// </summary>
    private static MainForm instance;
    private static bool creating;
    private bool exitRequested;
    private byte monitorTicks;
    private byte smartCheckPasses;
    private byte powerCheckPasses;
    private byte tooltipFanState;
    private bool trayTextChanged;
    private string statusMessage;
    private string voltageText;
    private string atiClockText;
    private string fanText;
    private UInt32 lastClock;
    private byte lastVidCode;
    private UInt32 lastEngineClock;
    private UInt32 lastMemoryClock;
    private byte lastFanState;
    private bool lastOnAcPower;
    private byte lastAcState;
    private byte lastDcState;
    private UInt32 speedValue;
    private Bitmap iconBitmap;
    private SolidBrush brush;
    private Graphics graphics;
    private Icon trayIconImage;
    public IntPtr TrayHandle;
    private byte lastIconTemperature;
    private Icon altIcon;
    private IntPtr clockIconHandle;
    private bool dialogOpen;
    private byte[] coreFlags;
    private int errorIndex;
    private bool saveFlag;
    private int cpuIndex;
    private int fanSpeed;
    private int elapsedTicks;
    private int maxClock;
    private int minClock;
    /// <summary>
    /// Tab index recorded by the previous UpdateCheckStates call. The per-core apply block runs
    /// only when this is 2, that is, when the user is leaving that tab.
    /// </summary>
    private int retryValue;
    /// <summary>
    /// Which source's drive idle time ScheduleRefresh last applied: 1 for mains, 0 for battery.
    /// ApplyFanPolicy and the drive handlers set 3, which matches neither branch and so forces the
    /// next call to apply again.
    /// </summary>
    private byte policyLevel;
    /// <summary>
    /// Counts consecutive failed SetIdleTime calls in ScheduleRefresh. It resets to 0 on success,
    /// or once it passes 10, when the current source is marked applied anyway.
    /// </summary>
    private byte acousticMode;
    /// <summary>
    /// Last acoustic combo index the drive accepted. OnDriveModeChanged reverts the selection to it
    /// when SetAcousticLevel fails.
    /// </summary>
    private int apmValue;
    private byte hddLevel;
    private byte hddAlert;
    private ComboBox profileCombo;
    private byte pendingAction;

    // CPU identification and information gathering functions

    [DllImport("Cpuinf32.dll")] private static extern CpuSpeedResult cpuspeed(Int16 clocks);

    [DllImport("Cpuinf32.dll")] private static extern uint cpurawspeed(Int16 clocks);
    [DllImport("Cpuinf32.dll")] private static extern uint cpunormspeed(Int16 clocks);
    [DllImport("Cpuinf32.dll")] private static extern uint ProcessorCount();

    // Idle Time function
    
    [DllImport("USER32.DLL")]  static extern bool GetLastInputInfo(ref LASTINPUTINFO ii);
    
    
    [System.Runtime.InteropServices.DllImport("user32")]
    private static extern System.Int32 SetWindowPos(System.IntPtr hwnd, System.Int32 hWndInsertAfter, System.Int32 x, System.Int32 y, System.Int32 cx, System.Int32 cy, System.Int32 wFlags);
    
// Function to Activate Window

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);

// For Releasing Memory after Minimizing
    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    public static extern bool SetProcessWorkingSetSize(IntPtr proc,int min,int max);
    
// Function to release Handles to prevent memory leaks
    [DllImport("user32.dll")]
    static extern bool DestroyIcon(IntPtr hIcon);

    /// <summary>
    /// Returns milliseconds since the last user input, or -1 when GetLastInputInfo fails, so
    /// callers can tell a failure from zero idle time. Example: TickCount 500000 and dwTime 440000
    /// give 60000.
    /// </summary>
    private int IdleTimeMilliseconds()
    {
        LASTINPUTINFO ii = new LASTINPUTINFO();
        // GetLastInputInfo requires cbSize to hold the structure size before the call, or the call
        // fails.
        ii.cbSize = Marshal.SizeOf(ii);
        if (GetLastInputInfo(ref ii))
        {
                        return (Environment.TickCount - ii.dwTime);
        }
        else
        { return -1;}
    }

    private void RestoreWindow()
    {
        Activate();
        // Making the window topmost (-1) and then not topmost (-2), with no move, no resize and
        // show flags, brings it to the front without leaving it pinned above other windows.
        SetWindowPos(this.Handle, -1, 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0040);
        SetWindowPos(this.Handle, -2, 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0040);
    }


    /// <summary>
    /// Runs as a background check. After a 10 second wait it compares major.minor of the installed
    /// and published versions and shows a balloon when they differ in any way, not only when the
    /// published one is newer.
    /// </summary>
    public static void CheckForUpdate()
    {
        MainForm HCref = Instance;
        string NewBuild, UpdAvail;
    	
    	int NextPeriod=0;

        Thread.Sleep(10000);

        if (HCref.updateCheckEnabled)
        {
            try
            {
                // An empty download result skips the comparison, so nothing is shown when no
                // version text arrives.
                NewBuild = HCref.Balloon.DownloadText(VersionCheckUrl, 30);
                if (NewBuild != "")
                {
                    // Cut the installed version down to major.minor
                    UpdAvail = System.Windows.Forms.Application.ProductVersion;
                    NextPeriod = UpdAvail.IndexOf(".",0,UpdAvail.Length);
                    NextPeriod++;
                    NextPeriod = UpdAvail.IndexOf(".", NextPeriod, UpdAvail.Length - NextPeriod);
                    UpdAvail = UpdAvail.Substring(0, NextPeriod);

                    // Cut the published version down to major.minor
                    NextPeriod = NewBuild.IndexOf(".",0,NewBuild.Length);
                    NextPeriod++;
                    NextPeriod = NewBuild.IndexOf(".", NextPeriod, NewBuild.Length - NextPeriod);
                    NewBuild = NewBuild.Substring(0, NextPeriod);

                       if (UpdAvail != NewBuild)
                       {
                            HCref.Balloon.ShowBalloonTip(1, HCref.Text, (NewVersionPrefix + NewBuild + NewVersionSuffix), ZalneNo.TrayIcon.BalloonIconType.Info, uint.MaxValue);
                       }
                }
            }
            catch {}
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        { 
            // The three tray icons are disposed before components, and only on an explicit dispose
            // with a non-null container.
            TrayIcon.Dispose();
            trayIconB.Dispose();
            trayIconC.Dispose();
            components.Dispose();
        }
        base.Dispose(disposing);
    }


    /// <summary>
    /// Creates a new form when none exists or the last one was disposed. Main constructs its form
    /// directly rather than through this property.
    /// </summary>
    public static MainForm Instance
    {
        get
        {
            if (instance == null || instance.IsDisposed)
            {
                creating = true;
                instance = new MainForm();
                creating = false;
            }
            return instance;
        }
    }

    [STAThread]
    static void Main() 
    { 
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.DoEvents();
        System.Windows.Forms.Application.DoEvents();
        System.Windows.Forms.Application.Run(new MainForm());
    }

// Specify size and mode of all pictureboxes
    public void FitPictureToImage(System.Windows.Forms.PictureBox PicBox)
    {
        // Image must be non-null. The box takes the image's own size, so StretchImage changes
        // nothing until the box is resized later.
        PicBox.Size = PicBox.Image.Size;
        PicBox.SizeMode = PictureBoxSizeMode.StretchImage;
    }
    

private void ShowTrayIcons(object sender, System.EventArgs e)
    {
        // The form's first activation then hides it into the tray, and OnFirstActivated detaches
        // itself so this happens only once.
        this.Activated += new System.EventHandler(OnFirstActivated);

        TrimWorkingSet();

        TrayIcon.Visible = true;
        Balloon.FindTrayWindow();
        // The second tray icon appears only when the policy can be written and the stored setting
        // asks for it; the third depends only on clockIconShown.
        if (PolicyManager.CanWritePolicy && policyIconShown) trayIconB.Visible = true;
        if (clockIconShown) 
        {
        trayIconC.Visible = true;
        }
    }

    private void StopMonitoring()
    {
        // The timer is stopped before the policy and clock are reapplied and the SMBus device is
        // reset. Any exception from aborting the worker thread, including a null thread, is
        // swallowed.
        updateTimer.Enabled=false;
        PolicyManager.ReapplyIfPending();
        ReapplyClockIfEnabled();
        Tuner.ResetSmbusDevice();
        try
        {
            WorkerThread.Abort();
        }
        catch
        {}
    }

    public void ExitApplication()
    {
        StopMonitoring();
        try
        {
            // Each icon is hidden and its Icon cleared before Dispose so it leaves the
            // notification area. Each sits in its own try so a failure on one does not skip the
            // rest.
            TrayIcon.Visible = false;
            TrayIcon.Icon = null;
            TrayIcon.Dispose();
        }
        catch
        {}
        try
        {            
            trayIconB.Visible = false;
            trayIconB.Icon = null;
            trayIconB.Dispose();		    
        }
        catch
        {}
        try
        {            
            trayIconC.Visible = false;
            trayIconC.Icon = null;
            trayIconC.Dispose();		    
        }
        catch
        {}        
        // Ending by killing the process means no normal form shutdown follows this call.
        ThisProcess.Kill();       
    }
    
    private void OnExitClick(object sender, System.EventArgs e)
    {
        ExitApplication();
    }


    private void OnStopClick(object sender, System.EventArgs e)
    {
        StopMonitoring();
    }

    private void OnSessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
    {
        ExitApplication();
    }

    // To catch Special Windows Messages 
    protected override void WndProc(ref Message msg)
    {
        const int WM_QUERYENDSESSION = 0x11;
        switch(msg.Msg)
        {
            // Allow the form to close when Windows ends the session
            case WM_QUERYENDSESSION:
                // Lets OnFormClosing allow the close instead of cancelling it, so the session can
                // end.
                exitRequested = true;
                break;
                
            case (int)WmPowerBroadcast:
                // Two groups of wParam values are handled. 4 and 5 pause the update timer. 6, 7, 8
                // and 18 refresh power status, reapply the fan policy (which restarts the timer)
                // and refresh the tray state. 10 refreshes without reapplying the fan policy, so
                // the timer is not restarted there. Every message still goes to base.WndProc.
                uint powerEvent = (uint)msg.WParam.ToInt32();
                switch(powerEvent)
                {
                    case PowerEventSuspendQuery:
                    case PowerEventSuspend:
                        RestartAfterResume();
                        break;
                    case PowerEventStandbyQuery:
                    case PowerEventResumeSuspend:
                    case PowerEventResumeAuto:
                    case PowerEventOther:
                        PowerSource.UpdatePowerStatus();
                        ApplyFanPolicy();
                        RefreshTrayState();
                        break;
                    case PowerEventResumeCritical:
                        PowerSource.UpdatePowerStatus();
                        RefreshTrayState();
                        break;
                }
                break;
                    
            default: 
                break;
        }
        base.WndProc(ref msg);
    }
    private void ApplyFanPolicy()
    {
        // Setting 3 makes the next ScheduleRefresh reapply the drive idle time whatever source was
        // applied before.
        policyLevel=3;
        if(PolicyManager.CanWritePolicy)
        {
            if(VoltageControl.CpuModel != 0)
            {
                ApplyCustomPolicyIfEnabled();
            }
            else if(PowerSource.OnAcPower)
            {
                // On mains with target state 2, the state is switched to 3, loaded, and then set
                // back to 2 and loaded again, so the level is written even if it looks unchanged.
                if(PolicyManager.TargetState==2)
                {
                    PolicyManager.TargetState=3;
                    LoadCPUSpeed(true);
                    PolicyManager.TargetState=2;
                    LoadCPUSpeed(true);
                }
            }
        }
        // Restarts the timer that RestartAfterResume disabled.
        updateTimer.Enabled = true;
    }
    
    private void RestartAfterResume()
    {
        updateTimer.Enabled=false;
        // The SMBus device is reset only when Tuner reports a thermal alarm; the timer is disabled
        // either way.
        if (Tuner.ThermalAlarm)
        {
            Tuner.ResetSmbusDevice();
        }
    }

    private void RefreshTrayState()
    {
        if (PolicyManager.CanWritePolicy)
        {
            LoadCPUSpeed(false);
        }
        if (DiskDrive.DriveFound)
        {
            // Only when a drive was found, because ScheduleRefresh calls into DiskDrive to set the
            // idle time.
            ScheduleRefresh();
        }
    }

    private void HideToTray()
    {
        // The window is restored to Normal and hidden before the border style changes, then
        // minimized and hidden again. The Options menu item is re-enabled while the window is
        // hidden.
        WindowState = FormWindowState.Normal;
        Hide();
        OptionsMenuItem.Enabled = true;
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        WindowState = FormWindowState.Minimized;
        Hide();
    }

    private void OnFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (Visible)
        {
            HideToTray();
            TrimWorkingSet();
        }
        // Closing is cancelled unless a session-end message set exitRequested, so the close button
        // only sends the window to the tray.
        if (!exitRequested) e.Cancel = true;
    }
    
    private void OnFirstActivated(object sender, System.EventArgs e)
    {
        // Detached first so that later activations no longer hide the window.
        this.Activated -= new System.EventHandler(this.OnFirstActivated);
        HideToTray();
    }
  }
}
