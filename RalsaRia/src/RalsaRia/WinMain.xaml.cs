/*
 * Bridges a native test-bench remote API to an 88-byte named shared-memory block and to window
 * messages. On load, OpenApp maps the block and registers WinMain_JumboEventHandler with the
 * native library. It then hooks WndProc, publishes this window's handle at offset 0 and calls
 * IxdalinConnect, which waits for the event handler to report the brake tester as connected.
 * Device data and status events are written into the block through WriteMap, and then
 * WM_GetData_MESSAGE is sent to the handle stored at offset 4. Incoming WM_USER messages start or
 * stop tests; a one-second timer reconnects or disconnects the link, and a 100 ms timer drains the
 * log queue and performs the final close that CloseApp requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Diagnostics;

namespace RalsaRia {

    public partial class WinMain : Window {

        // EldaTo Core DataExχange Constants
        #region EldaTo Core DataExchange Constants

        public const int oHandle = 0;
        /// <summary>
        /// Byte offsets into the mapped block. Slots 4 and 8 hold 32-bit values, 13 to 20 are
        /// single bytes, 24 and 28 are 32-bit integers, 32 to 48 are 8-byte doubles, and the slots
        /// from 56 on are four bytes apart. Every offset plus the width WriteMap writes there must
        /// stay inside MapFileSize.
        /// </summary>
        public const int oDllHandle = 4;
        public const int oTimeStamp = 8;
        public const int oDIN = 12;

        /// <summary>
        /// Each of these flags takes one byte, so the consecutive offsets 13 to 20 do not overlap.
        /// WriteMap stores true as 1 and false as 0.
        /// </summary>
        public const int oBtnTovabb = 13;
        public const int oBtnVissza = 14;
        public const int oBtnBefek = 15;
        public const int oLengMotorStopp = 16;
        public const int oElindultBal = 17;
        public const int oElindultJobb = 18;
        public const int oGorgoLenyomva = 19;
        public const int oBefekVege = 20;

        /// <summary>
        /// Wheel-speed slots receive 32-bit integers from WriteMap, so they sit four bytes apart.
        /// </summary>
        public const int oForgasjelJobb = 24;
        public const int oForgasjelBal = 28;
        /// <summary>
        /// Force slots are eight bytes apart because WriteMap stores them as doubles. For example,
        /// oFekeroBal at 48 fills bytes 48 to 55, which ends just before oAnalogJobb at 56.
        /// </summary>
        public const int oVezerloEro = 32;

        public const int oFekeroJobb = 40;
        public const int oFekeroBal = 48;
        
        public const int oAnalogJobb = 56;
        public const int oAnalogBal = 60;
        public const int oAnalogVezerlo = 64;

        /// <summary>
        /// Receive the suspension tester's RoadAdherence values, cast to 32-bit integers.
        /// </summary>
        public const int oLengJobb = 68;
        public const int oLengBal = 72;

        /// <summary>
        /// Receive either the last positive weight or that weight scaled by road adherence, as
        /// 32-bit integers. Offset 80 plus four bytes ends at byte 84, inside the 88-byte block.
        /// </summary>
        public const int oSulyJobb = 76;
        public const int oSulyBal = 80;

        #endregion

        // EldaTo Sensor Constants
        #region EldaTo Sensor Constants

        public const int E_NONE = 0;
        /// <summary>
        /// Return codes of the native calls. CallResultToString turns each one into log text, and
        /// zero is the success value that IxdalinConnect and IxdalinDisconnect test for.
        /// </summary>
        public const int E_WRONG_STATE = -1;
        public const int E_EMERGENCY = -2;

        /// <summary>
        /// Device identifiers passed to ExecuteCommand and ExecuteQuery and reported back in event
        /// and status structures.
        /// </summary>
        public const int DID_OVERALL_SYSTEM = 0;
        public const int DID_BRAKE_TESTER = 1;
        public const int DID_SUSPENSION_TESTER = 2;
        public const int DID_SIDESLIP_TESTER = 3;

        /// <summary>
        /// Event kinds carried in TEventArgs.EventId. WinMain_JumboEventHandler acts on
        /// EID_DEVICE_STATUS and EID_DEVICE_DATA.
        /// </summary>
        public const int EID_DEVICE_STATUS = 1;
        public const int EID_DEVICE_DATA = 2;
        public const int EID_SENSOR_DATA = 3;

        /// <summary>
        /// Query identifiers for ExecuteQuery. GetDeviceStatus uses QID_DEVICE_STATUS, whose result
        /// is written straight into a TDeviceStatus.
        /// </summary>
        public const int QID_DEVICE_STATUS = 1;
        public const int QID_DEVICE_DATA = 2;
        public const int QID_DEVICE_ERROR = 3;
        public const int QID_SENSOR_DATA = 4;

        /// <summary>
        /// Commands shared by all devices. The event handler sends CID_ACK_WARNING, and WndProc
        /// sends CID_STOP to the brake tester.
        /// </summary>
        public const int CID_STOP = 1;
        public const int CID_ACK_WARNING = 2;
        public const int CID_START_SENSOR_ACCESS = 3;

        /// <summary>
        /// Brake tester commands. WndProc sends the axle, single-side and 4WD starts, each only
        /// while the tester's diagnostic status has the READY bit.
        /// </summary>
        public const int CID_BRAKE_TEST_AXLE = 1001;
        public const int CID_BRAKE_TEST_AXLE_STOP_4WD_VEHICLE = 1002;
        public const int CID_BRAKE_TEST_LEFT = 1003;
        public const int CID_BRAKE_TEST_RIGHT = 1004;
        public const int CID_BRAKE_TEST_LEFT_4WD = 1005;
        public const int CID_BRAKE_TEST_RIGHT_4WD = 1006;
        public const int CID_BRAKE_WEIGHT = 1010;
        public const int CID_BRAKE_LIFT_UP = 1011;
 
        /// <summary>
        /// Suspension tester commands. WndProc sends the left and right starts, and the status
        /// handler sends CID_SUSPENSION_WEIGHT on every READY status.
        /// </summary>
        public const int CID_SUSPENSION_TEST_SUSPENSION_LEFT = 2001;
        public const int CID_SUSPENSION_TEST_SUSPENSION_RIGHT = 2002;
        public const int CID_SUSPENSION_WEIGHT = 2003;
        public const int CID_SUSPENSION_TEST_NOISE_LEFT = 2004;
        public const int CID_SUSPENSION_TEST_NOISE_RIGHT = 2005;
        public const int CID_SUSPENSION_FREQUENCY_UP = 2006;
        public const int CID_SUSPENSION_FREQUENCY_DOWN = 2007;

        public const int CID_SIDESLIP_TEST = 3001;
        public const int CID_SIDESLIP_AUTO_TEST_ENABLE = 3002;
        public const int CID_SIDESLIP_AUTO_TEST_DISABLE = 3003;

        /// <summary>
        /// Diagnostic status values are single bits, so one status word can carry several. Callers
        /// test them with a mask: a status of 10 has both CONNECTED (2) and READY (8) set.
        /// StatusToString splits such words into their bits.
        /// </summary>
        public const int DSID_NOT_CONNECTED = 1;
        public const int DSID_CONNECTED = 2;
        public const int DSID_BUSY = 4;
        public const int DSID_READY = 8;
        public const int DSID_TESTING = 16;
        public const int DSID_ERROR = 32;

        /// <summary>
        /// Brake tester operating states start at 1001, well above the bit flags below 256 that
        /// StatusToString splits, so the two ranges cannot be confused.
        /// </summary>
        public const int BTDS_ERROR = 1001;
        public const int BTDS_WARNING = 1002;
        public const int BTDS_STANDBY = 1003;
        public const int BTDS_READY = 1005;
        public const int BTDS_TEST_START = 1006;
        public const int BTDS_MOTOR_ON_LEFT_FORWARD = 1007;
        public const int BTDS_MOTOR_ON_RIGHT_FORWARD = 1008;
        public const int BTDS_MOTOR_ON_LEFT_REVERSE = 1009;
        public const int BTDS_MOTOR_ON_RIGHT_REVERSE = 1010;
        public const int BTDS_TEST = 1011;
        public const int BTDS_TEST_END = 1012;
        public const int BTDS_SENSOR_ACCESS = 1014;
        public const int BTDS_DEVICE_PROTECTION = 1015;
        public const int BTDS_SINGLE_READY_LEFT = 1016;
        public const int BTDS_SINGLE_READY_RIGHT = 1017;

        /// <summary>
        /// Suspension tester operating states start at 2001. The status handler compares
        /// CurrentOperatingStatus against these to drive weight measurement and the motor flag.
        /// </summary>
        public const int STDS_ERROR = 2001;
        public const int STDS_WARNING = 2002;
        public const int STDS_STANDBY = 2003;
        public const int STDS_READY = 2004;
        public const int STDS_TEST_SUSPENSION_START = 2005;
        public const int STDS_MOTOR_ON_LEFT = 2006;
        public const int STDS_MOTOR_ON_RIGHT = 2007;
        public const int STDS_TEST_SUSPENSION = 2008;
        public const int STDS_TEST_END = 2009;
        public const int STDS_SENSOR_ACCESS = 2010;
        public const int STDS_OVERLOAD = 2011;
        public const int STDS_TEST_NOISE_START = 2012;
        public const int STDS_TEST_NOISE = 2013;

        public const int SSDS_ERROR = 3001;
        public const int SSDS_WARNING = 3002;
        public const int SSDS_STANDBY = 3003;
        public const int SSDS_TEST = 3004;
        public const int SSDS_TEST_END = 3005;
        public const int SSDS_AUTO_STANDBY = 3006;

        /// <summary>
        /// Error and warning numbers restart at 1 for each device, so a code has meaning only
        /// together with the device it came from.
        /// </summary>
        public const int BTE_BRAKE_FORCE_SENSOR_LEFT_CABLE_BREAK = 1;
        public const int BTE_BRAKE_FORCE_SENSOR_RIGHT_CABLE_BREAK = 2;
        public const int BTE_SLIP_ROLLER_SENSOR_LEFT_CABLE_BREAK = 3;
        public const int BTE_SLIP_ROLLER_SENSOR_RIGHT_CABLE_BREAK = 4;
        public const int BTE_SLIP_ROLLER_POS_SENSOR_LEFT_CABLE_BREAK = 5;
        public const int BTE_SLIP_ROLLER_POS_SENSOR_RIGHT_CABLE_BREAK = 6;
        public const int BTE_SLIP_ROLLER_LEFT_AMPLIFIER_DEFECTIVE = 7;
        public const int BTE_SLIP_ROLLER_RIGHT_AMPLIFIER_DEFECTIVE = 8;
        public const int BTE_SLIP_ROLLER_POS_LEFT_AMPLIFIER_DEFECTIVE = 9;
        public const int BTE_SLIP_ROLLER_POS_RIGHT_AMPLIFIER_DEFECTIVE = 10;
        public const int BTE_SLIP_ROLLER_SPRING_BROKEN = 11;
        public const int BTE_SLIP_ROLLER_SENSOR_LEFT_DEFECTIVE = 13;
        public const int BTE_SLIP_ROLLER_SENSOR_RIGHT_DEFECTIVE = 14;
        public const int BTE_CONFIG_MEMORY_WRITE_ERROR = 15;

        public const int BTW_VEHICLE_ON_ROLLER_SET = 1;
        public const int BTW_SCALES_SENSOR_FRONT_LEFT_CABLE_BREAK = 2;
        public const int BTW_SCALES_SENSOR_REAR_LEFT_CABLE_BREAK = 3;
        public const int BTW_SCALES_SENSOR_FRONT_RIGHT_CABLE_BREAK = 4;
        public const int BTW_SCALES_SENSOR_REAR_RIGHT_CABLE_BREAK = 5;
        public const int BTW_PEDAL_FORCE_SENSOR_CABLE_BREAK = 6;
        public const int BTW_BRAKE_FORCE_SENSOR_LEFT_HIGH_ZERO_POINT = 7;
        public const int BTW_BRAKE_FORCE_SENSOR_RIGHT_HIGH_ZERO_POINT = 8;
        public const int BTW_SCALES_SENSOR_FRONT_LEFT_HIGH_ZERO_POINT = 9;
        public const int BTW_SCALES_SENSOR_REAR_LEFT_HIGH_ZERO_POINT = 10;
        public const int BTW_SCALES_SENSOR_FRONT_RIGHT_HIGH_ZERO_POINT = 11;
        public const int BTW_SCALES_SENSOR_REAR_RIGHT_HIGH_ZERO_POINT = 12;
        public const int BTW_PEDAL_FORCE_SENSOR_HIGH_ZERO_POINT = 13;
        public const int BTW_SLIP_ROLLER_POSITION_DIFFERENT = 14;
        public const int BTW_STORE_MEASUREMENT_NOT_POSSIBLE = 15;
        public const int BTW_REVERSE_DIRECTION_NOT_SUPPORTED = 16;
        public const int BTW_ENGINE_BRAKE_OR_EXIT_ASSISTANCE_NOK = 17;

        public const int STE_SCALES_SENSOR_LEFT_CABLE_BREAK = 1;
        public const int STE_SCALES_SENSOR_RIGHT_CABLE_BREAK = 2;

        public const int STW_VEHICLE_ON_SUSPENSION_TESTER = 1;
        public const int STW_SCALES_SENSOR_LEFT_HIGH_ZERO_POINT = 2;
        public const int STW_SCALES_SENSOR_RIGHT_HIGH_ZERO_POINT = 3;
        public const int STW_MEASURED_VALUES_INVALID = 4;
        public const int STW_NO_VALID_DATA_AVAILABLE = 5;
        public const int STW_NO_VEHICLE_ON_SUSPENSION_TESTER = 6;
        public const int STW_MEASURED_VALUE_BUFFER_OVERFLOW = 10;
        public const int STW_POWER_BOX_TEMPERATURE_EXCEEDED = 11;
        public const int STW_TEMPERATURE_EXCEEDED_LEFT_MOTOR = 12;
        public const int STW_TEMPERATURE_EXCEEDED_RIGHT_MOTOR = 13;
        public const int STW_STORAGE_ERROR = 15;
        public const int STW_COMMUNICATION_ERROR_FREQUENCY_CONVERTER = 50;
        public const int STW_NO_VALID_BAUD_RATE_FREQUENCY_CONVERTER = 51;

        public const int SSE_TOE_SENSOR_CABLE_BREAK = 1;
        public const int SSE_TOE_SENSOR_AMPLIFIER_DEFECTIVE = 2;

        public const int SSW_TOE_SENSOR_INVALID_ZERO_POINT = 1;

        public const int OSE_INIT_LIBRARY_FAILED = 1;
        public const int OSE_INIT_FAILED = 2;
        public const int OSE_NO_CONNECTION_TO_BNET_CONVERTER = 3;
        public const int OSE_TYPE_OF_BNET_CONVERTER_FALSE = 4;
        public const int OSE_NO_CONNECTION_TO_FIELDBUS = 5;
        public const int OSE_USB_DISCONNECT = 6;
        public const int OSE_INTERNAL_ERROR = 7;
        public const int OSE_JUMBO_DLL_NOT_FOUND = 8;
        public const int OSE_BEISSBARTH_APPLICATIONS_NOT_INSTALLED = 9;
        public const int OSE_NO_CONFIGURATION_FILE_JUMBOREMOTEAPI = 10;
        public const int OSE_NO_TEST_PROGRAM_AVAILABLE = 11;

        public const int SID_SPEED_SLIP_ROLLER_LEFT = 1;
        public const int SID_SPEED_SLIP_ROLLER_RIGHT = 2;
        public const int SID_POSITION_SLIP_ROLLER_LEFT = 3;
        public const int SID_POSITION_SLIP_ROLLER_RIGHT = 4;
        public const int SID_WEIGHT_BRAKE_LEFT_FRONT = 5;
        public const int SID_WEIGHT_BRAKE_RIGHT_FRONT = 6;
        public const int SID_WEIGHT_BRAKE_LEFT_REAR = 7;
        public const int SID_WEIGHT_BRAKE_RIGHT_REAR = 8;
        public const int SID_WEIGHT_SUSPENSION_LEFT = 9;
        public const int SID_WEIGHT_SUSPENSION_RIGHT = 10;
        public const int SID_BRAKEFORCE_LEFT = 11;
        public const int SID_BRAKEFORCE_RIGHT = 12;
        public const int SID_PEDALFORCE = 13;
        public const int SID_SIDESLIP = 14;
        public const int SID_TEMPERATURE_SUSPENSION_LEFT = 15;
        public const int SID_TEMPERATURE_SUSPENSION_RIGHT = 16;
        public const int SID_SPEED_DRIVING_ROLLER_LEFT = 17;
        public const int SID_SPEED_DRIVING_ROLLER_RIGHT = 18;

        public const int SNUM_MAX_SENSORS = 14;
        public const int SNUM_BRAKE_TESTER = 14;
        public const int SNUM_SUSPENSION_TESTER = 5;

        /// <summary>
        /// Messages accepted in WndProc are offsets from WM_USER (0x400). For example,
        /// WM_BRT_Start_MESSAGE is 1024 + 100 = 1124. WM_GetData_MESSAGE (1128) is also the message
        /// this window sends to the handle stored at oDllHandle.
        /// </summary>
        public const int WM_USER = 0x400;
        public const int WM_BRT_Start_MESSAGE = WM_USER + 100;
        public const int WM_BRT_Start_Left_MESSAGE = WM_USER + 105;
        public const int WM_BRT_Start_Right_MESSAGE = WM_USER + 106;
        public const int WM_BRT_Start_4WD_Left_MESSAGE = WM_USER + 107;
        public const int WM_BRT_Start_4WD_Right_MESSAGE = WM_USER + 108;
        public const int WM_BRT_Stop_MESSAGE = WM_USER + 101;
        public const int WM_STL_Start_MESSAGE = WM_USER + 102;
        public const int WM_STR_Start_MESSAGE = WM_USER + 103;
        public const int WM_GetData_MESSAGE = WM_USER + 104;

        /// <summary>
        /// 17 is the Windows WM_QUERYENDSESSION message number. WndProc handles it like a click on
        /// the exit button.
        /// </summary>
        public const int WM_QUERYENDSESSION = 17;

        #endregion

        #region Native Imports

        /// <summary>
        /// Entry points of the native remote API library, called with the stdcall convention. Each
        /// one returns an int result code.
        /// </summary>
        [DllImport("JumboRemoteAPIur.dll", EntryPoint = "Connect", CallingConvention = CallingConvention.StdCall)]
        private static extern int Connect();

        [DllImport("JumboRemoteAPIur.dll", EntryPoint = "Disconnect", CallingConvention = CallingConvention.StdCall)]
        private static extern int Disconnect();

        /// <summary>
        /// The library calls the registered delegate back with device events. The JumboEventHandler
        /// field holds that delegate, so a managed reference exists while native code may still
        /// call it.
        /// </summary>
        [DllImport("JumboRemoteAPIur.dll", EntryPoint = "SetEventHandler", CallingConvention = CallingConvention.StdCall)]
        private static extern int SetEventHandler(TJumboEventHandler eventHandler);

        [DllImport("JumboRemoteAPIur.dll", EntryPoint = "GetConfiguration", CallingConvention = CallingConvention.StdCall)]
        private static extern int GetConfiguration(TConfiguration config);

        [DllImport("JumboRemoteAPIur.dll", EntryPoint = "GetEquipmentVersion", CallingConvention = CallingConvention.StdCall)]
        private static extern int GetEquipmentVersion(TEquipmentVersion equipmentVersion);

        /// <summary>
        /// IxdalinCommand always passes null for the argument pointer.
        /// </summary>
        [DllImport("JumboRemoteAPIur.dll", EntryPoint = "ExecuteCommand", CallingConvention = CallingConvention.StdCall)]
        private static extern int ExecuteCommand(int intCommandID, int intDeviceID, Pointer ptrArguments);

        /// <summary>
        /// The native side writes the query result directly into the caller's TDeviceStatus through
        /// the pointer.
        /// </summary>
        [DllImport("JumboRemoteAPIur.dll", EntryPoint = "ExecuteQuery", CallingConvention = CallingConvention.StdCall)]
        unsafe private static extern int ExecuteQuery(int intQueryID, int intDeviceID, Pointer ptrArguments, TDeviceStatus* ptrResult);

        /// <summary>
        /// Passing uint.MaxValue as hFile, the 32-bit INVALID_HANDLE_VALUE, makes Windows back the
        /// mapping with the paging file instead of a disk file.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFileMapping", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CreateFileMapping(uint hFile, uint lpFileMappingAttributes, MMFileProtection flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        [DllImport("kernel32.dll", EntryPoint = "OpenFileMapping", SetLastError = true)]
        private static extern IntPtr OpenFileMapping(MMFileAccess dwDesiredAccess, bool bInheritHandle, string lpName);

        [DllImport("kernel32.dll", EntryPoint = "MapViewOfFile", SetLastError = true)]
        private static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, MMFileAccess dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

        [DllImport("kernel32.dll", EntryPoint = "UnmapViewOfFile", SetLastError = true)]
        private static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        /// <summary>
        /// SendMessage does not return until the receiving window has processed the message.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        #endregion

        /// <summary>
        /// Holding the handler in a field keeps a managed reference to the delegate given to
        /// SetEventHandler.
        /// </summary>
        private event TJumboEventHandler JumboEventHandler;

        /// <summary>
        /// Every process that opens this name sees the same memory. MountMMFile opens the mapping
        /// if it already exists and creates it otherwise.
        /// </summary>
        private const string MapFileName = "GlobalIxdalinMapp";
        /// <summary>
        /// 88 bytes covers the highest slot written, oSulyBal at 80 plus four bytes.
        /// </summary>
        private uint MapFileSize = 88;
        /// <summary>
        /// Set by CloseApp or by the duplicate-instance check. Window_Closing lets a close proceed
        /// only while this is set, and LogTimer_Tick closes the window once it sees it.
        /// </summary>
        private Boolean CloseFlag = false;

        private IntPtr MapAddress = IntPtr.Zero;
        /// <summary>
        /// Last weight above zero from the suspension tester. It is kept so that a zero reading
        /// does not replace the published weight.
        /// </summary>
        private int utolsoErvenyesSulyBal = 0;
        private int utolsoErvenyesSulyJobb = 0;
        /// <summary>
        /// Set at the start of CloseApp so that StatusTimer_Tick stops starting new connections
        /// during shutdown.
        /// </summary>
        private Boolean ClosingInProgress = false;

        /// <summary>
        /// ValueBox is written by the event handler and read by LogTimer_Tick on the UI thread, so
        /// both take this lock.
        /// </summary>
        private object ValueBoxLock = new object();
        private string ValueBox = "";

        private IntPtr MapFileHandle = IntPtr.Zero;

        /// <summary>
        /// Set by every WriteMap call that gets past the unmapped check. The event handler sends
        /// one WM_GetData_MESSAGE per event while it is set, then clears it.
        /// </summary>
        private Boolean NewDataWrittenToMapFile = false;

        private System.Windows.Forms.Timer StatusTimer = null;
        /// <summary>
        /// App.TickCount at the last data event. LogTimer_Tick clears the value display once 300
        /// ticks have passed since then.
        /// </summary>
        private int LastValueBoxFill = App.TickCount;
        /// <summary>
        /// Operating status from the previous status event of any device. The handler uses it to
        /// recognise a STANDBY that directly follows TEST_END.
        /// </summary>
        private int lastStatus = 0;

        private System.Windows.Forms.NotifyIcon notifyIcon = null;

        /// <summary>
        /// Link state shared across threads. IxdalinConnect and IxdalinDisconnect set Connecting
        /// and Disconnecting, the event handler sets Connected or Disconnected, and
        /// StatusTimer_Tick starts a connect whenever it finds Disconnected. Disconnected must stay
        /// the first member, because the timer compares its int value with 0.
        /// </summary>
        private ConnectionStatus IxdalinStatus = ConnectionStatus.Disconnected;
        private enum ConnectionStatus {
            Disconnected,
            Connecting,
            Connected,
            Disconnecting
        };

        /// <summary>
        /// The log file is placed next to the executable and named after it; for App.exe the path
        /// is driver.App.log.txt in the same folder.
        /// </summary>
        private string ExePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        private string ExeName = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Log adds timestamped lines to LogStack from any thread under LoggerLock, and this
        /// timer's tick empties it on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer LogTimer = null;
        private object LoggerLock = new object();
        private List<string> LogStack = new List<string>();

        /// <summary>
        /// Builds the tray icon from an embedded resource, rotates the log file, and starts the two
        /// timers. Both are WinForms timers, so their Tick handlers run on the thread that created
        /// them.
        /// </summary>
        public WinMain() {

            InitializeComponent();

            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.Click += notifyIcon_Click;
            notifyIcon.Text = "Ixdalin-EldaTo Interface";
            notifyIcon.Icon = new System.Drawing.Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("RalsaRia.ixdalin.ico"));

            string LogFilePath = ExePath + "\\driver." + ExeName + ".log.txt";
            string OldLogFilePath = ExePath + "\\driver." + ExeName + ".log.old.txt";
            try {
                // When the log grows past 1,000,000 bytes it is copied over the .old file and then
                // emptied, so only one older copy is kept. Any exception, such as a missing log
                // file on the first run, is swallowed.
                if (new FileInfo(LogFilePath).Length > 1000000) {
                    File.Copy(LogFilePath, OldLogFilePath, true);
                    File.WriteAllText(LogFilePath, "");
                }
            } catch { }

            LogTimer = new System.Windows.Forms.Timer();
            LogTimer.Interval = 100;
            LogTimer.Tick += LogTimer_Tick;
            LogTimer.Start();

            StatusTimer = new System.Windows.Forms.Timer();
            StatusTimer.Interval = 1000;
            StatusTimer.Tick += StatusTimer_Tick;
            StatusTimer.Start();

            // A session end goes through Current_SessionEnding, which cancels it and starts the
            // normal shutdown.
            Application.Current.SessionEnding += Current_SessionEnding;

        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {

            // The stream is rewound before decoding, and the using block disposes it once
            // BitmapFrame.Create has read it.
            using (var iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RalsaRia.ixdalin.ico")) {
                iconStream.Seek(0, SeekOrigin.Begin);
                this.Icon = BitmapFrame.Create(iconStream);
            }

            // Counts running processes named galnenor or galnenor.vshost. A count above one means
            // another instance exists, so this one sets CloseFlag and closes before it shows a
            // tray icon, maps memory or connects.
            if (Process.GetProcessesByName("galnenor").Count() > 1 || Process.GetProcessesByName("galnenor.vshost").Count() > 1) {
                // Try to exit the second (or third... n-th) instance
                CloseFlag = true;
                this.Close(); // Shutdown...
                return;
            }

            // The tray icon is the way back to the window, because HideWindow and Window_Closing
            // leave it minimized.
            notifyIcon.Visible = true;
            
            // OpenApp can block for up to 30 seconds while connecting, so it runs on its own
            // thread and the UI stays responsive.
            StartProcessInThread(OpenApp);

        }

        private void notifyIcon_Click(object sender, EventArgs e) {
            ShowWindow();
        }

        /// <summary>
        /// Disabling the button stops a second click from starting another CloseApp thread.
        /// CloseApp waits up to ten seconds for the disconnect, so it runs off the UI thread.
        /// </summary>
        private void btnExit_Click(object sender, RoutedEventArgs e) {
            Log("Leállítás folyamatban.");
            btnExit.IsEnabled = false;

            StartProcessInThread(CloseApp);
        }

        /// <summary>
        /// A close proceeds only when CloseFlag is set. Otherwise the close is cancelled and the
        /// window minimized, so the title-bar close button leaves the interface running.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (CloseFlag)
                return;

            HideWindow();
            e.Cancel = true;
        }

        /// <summary>
        /// Showing and hiding only switch WindowState between Normal and Minimized.
        /// </summary>
        private void ShowWindow() {
            WindowState = WindowState.Normal;
        }

        private void HideWindow() {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Runs on a worker thread, and the order of its steps matters. The block is mapped first
        /// so that event writes have a target. The handler is registered before Connect so that the
        /// status events IxdalinConnect waits for can arrive. The window handle is published before
        /// connecting.
        /// </summary>
        unsafe private void OpenApp() {

            Log("========================================");
            Log("Ixdalin-EldaTo Interface elindult.");

            // On failure, CloseApp runs the same shutdown as the exit button. It sets CloseFlag,
            // so the log timer then closes the window.
            if (!MountMMFile()) {
                Log("Memóriafájl nem használható.");
                CloseApp();
                return;
            }

            JumboEventHandler += WinMain_JumboEventHandler;
            SetEventHandler(JumboEventHandler);
            Log("Eseménykezelő beállítva.");

            HwndSource Source = null;
            // PresentationSource must be read, and its hook added, on the UI thread, so both are
            // marshalled there through Invoke.
            Application.Current.Dispatcher.Invoke(new Action(() => { Source = PresentationSource.FromVisual(this) as HwndSource; Source.AddHook(WndProc); }));
            Log("Üzenetkezelő beállítva.");

            // Publishes this window's handle, narrowed to 32 bits by WriteMap, at offset 0. A
            // reader of the block can use it to send the WM_USER messages that WndProc handles.
            WriteMap(oHandle, Source.Handle);
            Log("Ablakleíró közzétéve.");

            IxdalinConnect();

        }

        /// <summary>
        /// ClosingInProgress is set first so the status timer does not reconnect during the
        /// disconnect wait. CloseFlag is set last so the log timer closes the window only after the
        /// block has been released.
        /// </summary>
        private void CloseApp() {

            ClosingInProgress = true;

            IxdalinDisconnect();

            UnmountMMFile();
            Log("Memóriafájl leválasztva.");

            CloseFlag = true;
            Log("Ixdalin-EldaTo Interface leáll.");

        }

        /// <summary>
        /// Turns away calls made while the link is connecting, disconnecting or already connected,
        /// and logs the reason. Only Disconnected goes on to call Connect.
        /// </summary>
        private void IxdalinConnect() {

            if (IxdalinStatus == ConnectionStatus.Connecting) {
                Log("Kapcsolódási kérelem elutasítva (kapcsolódás folyamatban).");
                return;
            }

            if (IxdalinStatus == ConnectionStatus.Disconnecting) {
                Log("Kapcsolódási kérelem elutasítva (szétkapcsolódás folyamatban).");
                return;
            }

            if (IxdalinStatus == ConnectionStatus.Connected) {
                Log("Kapcsolódási kérelem elutasítva (már kapcsolódva van).");
                return;
            }

            // Setting Connecting before the call makes StatusTimer_Tick, which only reacts to
            // Disconnected, leave this attempt alone while it is pending.
            IxdalinStatus = ConnectionStatus.Connecting;

            // A zero result only means the request was accepted. The outcome arrives later as a
            // status event that changes IxdalinStatus.
            int ResultCode = Connect();
            if (ResultCode == 0) {
                Log("Kapcsolódás folyamatban (~15 sec).");
                int TimeoutCounter = 0;
                // Waits in 100 ms steps for up to 300 steps, which is 30 seconds, while the event
                // handler changes IxdalinStatus.
                do {
                    System.Threading.Thread.Sleep(100);
                    TimeoutCounter++;
                } while (IxdalinStatus == ConnectionStatus.Connecting && TimeoutCounter < 300); // Max 30 sec

                // The attempt counts as failed if the event handler set Disconnected during the
                // wait or if all 300 steps passed without a change.
                if (IxdalinStatus != ConnectionStatus.Connected) {
                    Log("Kapcsolódás sikertelen.");
                } else {
                    Log("Kapcsolódás kész.");
                    // HideWindow sets WindowState, so it is invoked on the UI thread.
                    Application.Current.Dispatcher.Invoke(new Action(HideWindow));
                }
            } else {
                Log("Kapcsolódás hiba ({0}).", CallResultToString(ResultCode));
            }

            // A timeout or an error code leaves the link Disconnected, so the status timer tries
            // again.
            if (IxdalinStatus != ConnectionStatus.Connected) IxdalinStatus = ConnectionStatus.Disconnected;

        }

        private void IxdalinDisconnect() {

            // Setting Disconnecting first makes the timer and IxdalinConnect ignore this link
            // during the wait.
            IxdalinStatus = ConnectionStatus.Disconnecting;

            // As with Connect, a zero result only starts the disconnect. Completion comes from the
            // event handler reporting NOT_CONNECTED.
            int ResultCode = Disconnect();
            if (ResultCode == 0) {
                Log("Szétkapcsolódás folyamatban (~5 sec).");
                // Waits in 100 ms steps for up to 100 steps, which is 10 seconds, for the event
                // handler to set Disconnected.
                int TimeoutCounter = 0;
                do {
                    System.Threading.Thread.Sleep(100);
                    TimeoutCounter++;
                } while (IxdalinStatus == ConnectionStatus.Disconnecting && TimeoutCounter < 100); // Max 10 sec

                if (IxdalinStatus != ConnectionStatus.Disconnected) {
                    Log("Szétkapcsolódás sikertelen.");
                } else {
                    Log("Szétkapcsolódás kész.");
                }
            } else {
                Log("Szétkapcsolódás hiba ({0}).", CallResultToString(ResultCode));
            }

            // The state is forced to Disconnected even after a timeout or an error code.
            // StatusTimer_Tick can then start a new connection, unless ClosingInProgress is set.
            IxdalinStatus = ConnectionStatus.Disconnected;

        }

        /// <summary>
        /// Opens the named mapping if one exists, otherwise creates it, then maps a view over it.
        /// It returns false only when one of these calls throws. WriteMap skips all writes while
        /// MapAddress is zero, so a zero view address leads to no writes.
        /// </summary>
        private Boolean MountMMFile() {

            try {
                this.MapFileHandle = OpenFileMapping(MMFileAccess.FileMapAllAccess, false, MapFileName);
            } catch { return false; }

            if (this.MapFileHandle == IntPtr.Zero) {
                Log("Nem található memóriafájl.");
                try {
                    // Creates an 88-byte read-write mapping backed by the paging file. Windows
                    // zero-fills a new mapping, so all flags start as false.
                    this.MapFileHandle = CreateFileMapping(uint.MaxValue, 0, MMFileProtection.PageReadWrite, 0, MapFileSize, MapFileName);
                    Log("Memóriafájl létrehozva (HWND: " + this.MapFileHandle + ").");
                } catch { return false; }

            } else {
                Log("Memóriafájl már létezik (HWND: " + this.MapFileHandle + ").");
            }

            try {
                // Maps all 88 bytes from offset 0. MapAddress is the base that every WriteMap
                // offset is added to.
                this.MapAddress = MapViewOfFile(this.MapFileHandle, MMFileAccess.FileMapAllAccess, 0, 0, MapFileSize);
                Log("Memóriafájl nézet létrehozva (HWND: " + this.MapFileHandle + ").");
            } catch { return false; }

            return true;

        }

        private void UnmountMMFile() {
            UnmapViewOfFile(this.MapFileHandle);
        }

        /// <summary>
        /// Runs every 1000 ms on the UI thread. If the link is Connected but a live query shows the
        /// brake tester's NOT_CONNECTED bit, a disconnect starts on a worker thread. If the link is
        /// Disconnected and shutdown has not begun, a connect starts. The query itself runs on the
        /// UI thread.
        /// </summary>
        private void StatusTimer_Tick(object sender, EventArgs e) {

            if ((IxdalinStatus == ConnectionStatus.Connected) && ((GetDeviceStatus(DID_BRAKE_TESTER).CurrentDiagnosticStatus & DSID_NOT_CONNECTED) == DSID_NOT_CONNECTED)) {
                StartProcessInThread(IxdalinDisconnect);
            }

            // The cast compares against Disconnected, the enum's first member with value 0.
            if ((int)IxdalinStatus == 0 && !ClosingInProgress) {
                StartProcessInThread(IxdalinConnect);
            }
        }

        /// <summary>
        /// Sends a command without arguments and returns the native result code. Every caller in
        /// this class ignores that code.
        /// </summary>
        private int IxdalinCommand(int command, int device) {
            return ExecuteCommand(command, device, null);
        }

        /// <summary>
        /// Cancelling asks Windows to keep the session open. The window is then restored and the
        /// same shutdown as the exit button starts, which disconnects the link and releases the
        /// block.
        /// </summary>
        private void Current_SessionEnding(object sender, SessionEndingCancelEventArgs e) {
            e.Cancel = true; // Try to cancel the logout
            Log("Leállítási kérelem érkezett a rendszertől (" + e.ReasonSessionEnding + ").");
            notifyIcon_Click(this, new EventArgs());
            btnExit_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Receives every message sent to this window. Each start message acts only when a live
        /// status query shows the READY bit for that device; otherwise it is dropped without a log
        /// line. handled is never set and zero is returned, so messages also continue to the
        /// window's default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled) {

            switch (msg) {
                // Handled the same way as a session end: the window is restored and the exit
                // sequence starts.
                case WM_QUERYENDSESSION:                    
                    Log("Leállítási kérelem érkezett külső folyamattól.");
                    notifyIcon_Click(this, new EventArgs());
                    btnExit_Click(this, new RoutedEventArgs());
                    break;
                case WM_BRT_Start_MESSAGE:
                    // BRT start normál mód
                    if ((GetDeviceStatus(DID_BRAKE_TESTER).CurrentDiagnosticStatus & DSID_READY) == DSID_READY) {
                        Log("Fékpad indítás, mindkét oldal előre (normál).");
                        IxdalinCommand(CID_BRAKE_TEST_AXLE, DID_BRAKE_TESTER);
                    }
                    break;
                case WM_BRT_Start_4WD_Left_MESSAGE:
                    // BRT start 4WD Left
                    if ((GetDeviceStatus(DID_BRAKE_TESTER).CurrentDiagnosticStatus & DSID_READY) == DSID_READY) {
                        Log("Fékpad indítás, bal előre, jobb hátra (összkerekes).");
                        IxdalinCommand(CID_BRAKE_TEST_LEFT_4WD, DID_BRAKE_TESTER);
                    }
                    break;
                case WM_BRT_Start_4WD_Right_MESSAGE:
                    // BRT start 4WD Right
                    if ((GetDeviceStatus(DID_BRAKE_TESTER).CurrentDiagnosticStatus & DSID_READY) == DSID_READY) {
                        Log("Fékpad indítás, jobb előre, bal hátra (összkerekes).");
                        IxdalinCommand(CID_BRAKE_TEST_RIGHT_4WD, DID_BRAKE_TESTER);
                    }
                    break;
                case WM_BRT_Start_Left_MESSAGE:
                    // BRT start Left
                    if ((GetDeviceStatus(DID_BRAKE_TESTER).CurrentDiagnosticStatus & DSID_READY) == DSID_READY) {
                        Log("Fékpad indítás, csak bal előre (motorkerékpár).");
                        IxdalinCommand(CID_BRAKE_TEST_LEFT, DID_BRAKE_TESTER);
                    }
                    break;
                case WM_BRT_Start_Right_MESSAGE:
                    // BRT start Right
                    if ((GetDeviceStatus(DID_BRAKE_TESTER).CurrentDiagnosticStatus & DSID_READY) == DSID_READY) {
                        Log("Fékpad indítás, csak jobb előre (motorkerékpár).");
                        IxdalinCommand(CID_BRAKE_TEST_RIGHT, DID_BRAKE_TESTER);
                    }
                    break;
                // Stop is sent without any status check. Both started flags are cleared at once,
                // before the STANDBY or TEST_END status event that clears them as well.
                case WM_BRT_Stop_MESSAGE:
                    // BRT stop
                    Log("Fékpad leállítás."); 
                    IxdalinCommand(CID_STOP, DID_BRAKE_TESTER);
                    WriteMap(oElindultBal, false);
                    WriteMap(oElindultJobb, false);
                    break;
                case WM_STL_Start_MESSAGE:
                    // STL start
                    if ((GetDeviceStatus(DID_SUSPENSION_TESTER).CurrentDiagnosticStatus & DSID_READY) == DSID_READY) {
                        Log("Lengpad indítás bal oldal.");
                        IxdalinCommand(CID_SUSPENSION_TEST_SUSPENSION_LEFT, DID_SUSPENSION_TESTER);
                    }
                    break;
                case WM_STR_Start_MESSAGE:
                    // STR start
                    if ((GetDeviceStatus(DID_SUSPENSION_TESTER).CurrentDiagnosticStatus & DSID_READY) == DSID_READY) {
                        Log("Lengpad indítás jobb oldal.");
                        IxdalinCommand(CID_SUSPENSION_TEST_SUSPENSION_RIGHT, DID_SUSPENSION_TESTER);
                    }
                    break;
                // Accepted and ignored.
                case WM_GetData_MESSAGE:
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Queries the current status straight into a local struct. A negative return code sets
        /// DeviceId to -1, so callers can recognise a failed query.
        /// </summary>
        unsafe private TDeviceStatus GetDeviceStatus(int deviceID) {
            TDeviceStatus result;
            if (ExecuteQuery(QID_DEVICE_STATUS, deviceID, null, &result) < 0) {
                result.DeviceId = -1;
            }
            return result;
        }

        /// <summary>
        /// Callback invoked by the native library. The event is copied, then data events are
        /// unpacked into ValueBox and the map, and status events update IxdalinStatus, the map
        /// flags and follow-up commands. If any write happened, the handle at oDllHandle is
        /// notified at the end.
        /// </summary>
        unsafe private void WinMain_JumboEventHandler(TEventArgs* e) {

            // The event struct is copied once, and its Arguments pointer is only read within this
            // call.
            TEventArgs args = *e;

            Log("Device event received (Event ID: {0}, Device ID: {1}).", args.EventId, args.DeviceId);

            if (args.EventId == EID_DEVICE_DATA) {

                Log("Device data received (Device ID: {0}).", args.DeviceId);
                // The timestamp slot at offset 8 is refreshed on every data event, whichever
                // device sent it.
                WriteMap(oTimeStamp, App.TickCount);

                #region BRT Device Data

                if (args.DeviceId == DID_BRAKE_TESTER) {

                    Log("Brake tester data received.");

                    // Arguments points to native memory laid out as TBrakeData. PtrToStructure
                    // copies it into a managed struct.
                    IntPtr ptr = (IntPtr)args.Arguments;
                    TBrakeData brt =
                        (TBrakeData)Marshal.PtrToStructure(ptr, typeof(TBrakeData));

                    // Builds the display text under the lock, because LogTimer_Tick reads ValueBox
                    // at the same time.
                    lock (ValueBoxLock) {
                        ValueBox =
                            "Fékerő (bal): {0}\r\n" +
                            "Fékerő (jobb): {1}\r\n" +
                            "Pedálerő: {2}\r\n" +
                            "Súly (bal első): {3}\r\n" +
                            "Súly (jobb első): {4}\r\n" +
                            "Súly (bal hátsó): {5}\r\n" +
                            "Súly (jobb hátsó): {6}\r\n" +
                            "Forgásjel (bal): {7}\r\n" +
                            "Forgásjel (jobb): {8}\r\n" +
                            "Alapsúrlódás (bal): {9}\r\n" +
                            "Alapsúrlódás (jobb): {10}\r\n" +
                            "Szekvenciaszám: {11}\r\n" +
                            "Időbélyegző: {12}\r\n" +
                            "Megszakítási feltétel: {13}\r\n" +
                            "Összkerék-érzékelés: {14}\r\n" +
                            "Nagysebességű görgő (bal): {15}\r\n" +
                            "Nagysebességű görgő (jobb): {16}";
                        ValueBox = String.Format(
                            ValueBox,
                            brt.BrakeForceLeft,                 // 0
                            brt.BrakeForceRight,                // 1
                            brt.PedalForce,                     // 2
                            brt.WeightLeftFront,                // 3
                            brt.WeightRightFront,               // 4
                            brt.WeightLeftRear,                 // 5
                            brt.WeightRightRear,                // 6
                            brt.SpeedWheelLeft,                 // 7
                            brt.SpeedWheelRight,                // 8
                            brt.RollingResistanceLeft,          // 9
                            brt.RollingResistanceRight,         // 10
                            brt.SequenceCount,                  // 11
                            brt.TimeStamp,                      // 12
                            brt.TerminationCondition,           // 13
                            brt.Detect4wdStatus,                // 14
                            brt.SpeedDrivingRollerLeft,         // 15
                            brt.SpeedDrivingRollerRight         // 16
                            );
                    }

                    LastValueBoxFill = App.TickCount;

                    // Wheel speeds are divided by 500 before publishing, so a speed of 1500 is
                    // written as 3. When the quotient is not above zero, the fixed value 4090 is
                    // written instead.
                    if ((brt.SpeedWheelLeft / 500) > 0) {
                        WriteMap(oForgasjelBal, (int)(brt.SpeedWheelLeft / 500));
                    } else {
                        WriteMap(oForgasjelBal, (int)(4090));
                    }
                    if ((brt.SpeedWheelRight / 500) > 0) {
                        WriteMap(oForgasjelJobb, (int)(brt.SpeedWheelRight / 500));
                    } else {
                        WriteMap(oForgasjelJobb, (int)(4090));
                    }
                    // Pedal and brake forces are written as 8-byte doubles at offsets 32, 48 and
                    // 40.
                    WriteMap(oVezerloEro, (double)brt.PedalForce);
                    WriteMap(oFekeroBal, (double)brt.BrakeForceLeft);
                    WriteMap(oFekeroJobb, (double)brt.BrakeForceRight);

                }

                #endregion

                #region STR Device Data

                if (args.DeviceId == DID_SUSPENSION_TESTER) {

                    Log("Suspension tester data received.");

                    // Arguments here is read as TSuspensionData.
                    IntPtr ptr = (IntPtr)args.Arguments;
                    TSuspensionData str =
                        (TSuspensionData)Marshal.PtrToStructure(ptr, typeof(TSuspensionData));

                    lock (ValueBoxLock) {
                        ValueBox = 
                            "Lengpad mérési adatok:\r\n\r\n" +
                            "Rezonancia frekvencia (bal): {0}\r\n" +
                            "Rezonancia frekvencia (jobb): {1}\r\n" +
                            "Csillapítottság (bal): {2}\r\n" +
                            "Csillapítottság (jobb): {3}\r\n" +
                            "Talperő (bal): {4}\r\n" +
                            "Talperő (jobb): {5}\r\n" +
                            "Megszakítási feltétel: {6}\r\n" +
                            "Frekvencia: {7}";
                        ValueBox = String.Format(
                            ValueBox,
                            str.ResonanceFrequencyLeft,
                            str.ResonanceFrequencyRight,
                            str.RoadAdherenceLeft,
                            str.RoadAdherenceRight,
                            str.WeightLeft,
                            str.WeightRight,
                            str.TerminationCondition,
                            str.Frequency
                            );
                    }

                    LastValueBoxFill = App.TickCount;

                    WriteMap(oLengBal, (int)(str.RoadAdherenceLeft));
                    WriteMap(oLengJobb, (int)(str.RoadAdherenceRight));
                    // Only readings above zero replace the stored weight. A zero or negative
                    // reading republishes the last positive value.
                    if (str.WeightLeft > 0) {
                        utolsoErvenyesSulyBal = str.WeightLeft;
                    }
                    WriteMap(oSulyBal, utolsoErvenyesSulyBal);
                    if (str.WeightRight > 0) {
                        utolsoErvenyesSulyJobb = str.WeightRight;
                    }
                    WriteMap(oSulyJobb, utolsoErvenyesSulyJobb);

                    // When adherence is positive, the weight slot is overwritten with the weight
                    // scaled by adherence as a percentage: weight 400 and adherence 60 give 400 /
                    // 100.0 * 60 = 240. Convert.ToInt32 rounds to the nearest integer, with halves
                    // going to even. Both writes happen before the notification at the end of the
                    // handler.
                    if (str.RoadAdherenceLeft > 0) {
                        WriteMap(oSulyBal, Convert.ToInt32((utolsoErvenyesSulyBal / 100.0) * str.RoadAdherenceLeft));
                    }
                    if (str.RoadAdherenceRight > 0) {
                        WriteMap(oSulyJobb, Convert.ToInt32((utolsoErvenyesSulyJobb / 100.0) * str.RoadAdherenceRight));
                    }

                }

                #endregion

            }

            if (args.EventId == EID_DEVICE_STATUS) {

                Log("Device status received (Device ID: {0}).", args.DeviceId);

                IntPtr ptr = (IntPtr)args.Arguments;
                TDeviceStatus status =
                    (TDeviceStatus)Marshal.PtrToStructure(ptr, typeof(TDeviceStatus));

                // A mismatch is only logged. The status's own DeviceId drives everything below.
                if (status.DeviceId != args.DeviceId) {
                    Log("Eltérő DeviceID-k vannak a státuszban. Az args.DeviceID {0}, a data.DeviceID {1}.", args.DeviceId, status.DeviceId);
                } else {
                    Log("{0}: {1}, {2}",
                        DeviceIdToString(status.DeviceId),
                        StatusToString(status.CurrentDiagnosticStatus),
                        StatusToString(status.CurrentOperatingStatus)
                        );
                }

                // Only operating status 2002 (STDS_WARNING) triggers an acknowledgement, sent to
                // whichever device reported it. The brake tester's warning code 1002 does not
                // match.
                if (status.CurrentOperatingStatus == STDS_WARNING) {
                    IxdalinCommand(CID_ACK_WARNING, status.DeviceId);
                }

                Boolean dsConnected = ((status.CurrentDiagnosticStatus & DSID_CONNECTED) == DSID_CONNECTED);
                Boolean dsNotConnected = ((status.CurrentDiagnosticStatus & DSID_NOT_CONNECTED) == DSID_NOT_CONNECTED);

                // NOT_CONNECTED from the overall system or the brake tester sets the link to
                // Disconnected. That ends the wait in IxdalinDisconnect, or makes IxdalinConnect
                // report failure, and lets StatusTimer_Tick reconnect.
                if ((status.DeviceId == DID_OVERALL_SYSTEM || status.DeviceId == DID_BRAKE_TESTER) && dsNotConnected) {
                    IxdalinStatus = ConnectionStatus.Disconnected;
                }

                // Only the brake tester's CONNECTED flag marks the link as connected, which ends
                // the wait loop in IxdalinConnect.
                if (status.DeviceId == DID_BRAKE_TESTER && dsConnected) {
                    IxdalinStatus = ConnectionStatus.Connected;
                }

                #region BRT Device Status

                // Brake tester operating states are mirrored into the byte flags at offsets 17 to
                // 19.
                if (status.DeviceId == DID_BRAKE_TESTER) {

                    // STANDBY and TEST_END clear both started flags. Only STANDBY also clears
                    // oGorgoLenyomva.
                    if (status.CurrentOperatingStatus == BTDS_STANDBY || status.CurrentOperatingStatus == BTDS_TEST_END) {
                        WriteMap(oElindultBal, false);
                        WriteMap(oElindultJobb, false);
                        if (status.CurrentOperatingStatus == BTDS_STANDBY) {
                            WriteMap(oGorgoLenyomva, false);
                        }
                    }

                    // Any of the three ready states sets oGorgoLenyomva.
                    if (status.CurrentOperatingStatus == BTDS_READY || status.CurrentOperatingStatus == BTDS_SINGLE_READY_LEFT || status.CurrentOperatingStatus == BTDS_SINGLE_READY_RIGHT) {
                        WriteMap(oGorgoLenyomva, true);
                    }


                    // A forward or reverse motor state sets that side's started flag and leaves
                    // the other side's flag unchanged.
                    if (status.CurrentOperatingStatus == BTDS_MOTOR_ON_LEFT_FORWARD || status.CurrentOperatingStatus == BTDS_MOTOR_ON_LEFT_REVERSE) {
                        WriteMap(oElindultBal, true);
                    }

                    if (status.CurrentOperatingStatus == BTDS_MOTOR_ON_RIGHT_FORWARD || status.CurrentOperatingStatus == BTDS_MOTOR_ON_RIGHT_REVERSE) {
                        WriteMap(oElindultJobb, true);
                    }

                }

                #endregion

                #region STR Device Status

                if (status.DeviceId == DID_SUSPENSION_TESTER) {

                    // Every READY status sends a weight command to the suspension tester.
                    if (status.CurrentOperatingStatus == STDS_READY) {
                        Log("Lengpad súlymérés indítás.");
                        IxdalinCommand(CID_SUSPENSION_WEIGHT, DID_SUSPENSION_TESTER);
                    }

                    // STANDBY zeroes both weight slots unless the previous status was TEST_END.
                    // The results of a finished test therefore survive the standby that directly
                    // follows it.
                    if (status.CurrentOperatingStatus == STDS_STANDBY && lastStatus != STDS_TEST_END) {
                        WriteMap(oSulyBal, 0);
                        WriteMap(oSulyJobb, 0);
                    }

                    // oLengMotorStopp is false during the damping measurement and true while
                    // either motor is in a motor-on state.
                    if (status.CurrentOperatingStatus == STDS_TEST_SUSPENSION) {
                        WriteMap(oLengMotorStopp, false);
                    }

                    if (status.CurrentOperatingStatus == STDS_MOTOR_ON_LEFT || status.CurrentOperatingStatus == STDS_MOTOR_ON_RIGHT) {
                        WriteMap(oLengMotorStopp, true);
                    }

                }

                #endregion

                // Updated for status events from every device, so a brake tester status between
                // two suspension statuses also counts as the previous one.
                lastStatus = status.CurrentOperatingStatus;
            }

            // Sends only when a WriteMap call set the flag and the block is mapped. The target
            // handle is read from offset oDllHandle each time. SendMessage waits for the receiver
            // to process the message, so this callback blocks until then.
            if (NewDataWrittenToMapFile)
            if (MapAddress != IntPtr.Zero) {
                SendMessage(Marshal.ReadIntPtr(this.MapAddress, oDllHandle), WM_GetData_MESSAGE, 0, 0);
                NewDataWrittenToMapFile = false;
            }            

        }

        /// <summary>
        /// Writes value at byte offset field of the mapped block, with the width chosen by runtime
        /// type: Byte and Boolean take one byte, Int32, UInt32 and IntPtr four, Double eight. Other
        /// types write nothing but still set NewDataWrittenToMapFile. Callers must keep field plus
        /// the width within the 88 bytes. While the block is unmapped, it does nothing.
        /// </summary>
        private void WriteMap(int field, object value) {

            if (MapAddress == IntPtr.Zero) {
                return;
            }

            NewDataWrittenToMapFile = true;

            // For example, WriteMap(oElindultBal, true) writes the byte 1 at offset 17.
            if (value is Byte || value is Boolean) {
                byte valueToWrite = 0;
                if (value is Byte) valueToWrite = (Byte)value;
                if (value is Boolean) valueToWrite = (Boolean)value ? (Byte)1 : (Byte)0;
                Marshal.WriteByte(MapAddress, field, valueToWrite);
            }

            if (value is IntPtr || value is Int32 || value is UInt32) {
                int valueToWrite = 0;
                if (value is Int32) valueToWrite = (Int32)value;
                if (value is UInt32) valueToWrite = (Int32)value;
                // An IntPtr is narrowed to 32 bits, as for the window handle published at offset
                // 0.
                if (value is IntPtr) valueToWrite = ((IntPtr)value).ToInt32();
                Marshal.WriteInt32(MapAddress, field, valueToWrite);

            }

            if (value is Double) {
                // BitConverter returns the bytes in machine order, and they are copied one at a
                // time from field to field + 7.
                byte[] valueToWrite = BitConverter.GetBytes((Double)value);
                if (valueToWrite.Length == 8) {
                    for (int i = 0; i < 8; i++) Marshal.WriteByte(MapAddress, field + i, valueToWrite[i]);
                }
            }

        }

        /// <summary>
        /// New threads are foreground threads by default, so a running connect or close keeps the
        /// process alive until it finishes.
        /// </summary>
        private System.Threading.Thread StartProcessInThread(System.Threading.ThreadStart method) {
            var thread = new System.Threading.Thread(method);
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Runs every 100 ms on the UI thread. It flushes queued log lines, refreshes the value
        /// display, and performs the close requested through CloseFlag.
        /// </summary>
        private void LogTimer_Tick(object sender, EventArgs e) {

            string LogFilePath = ExePath + "\\driver." + ExeName + ".log.txt";

            // The whole queue is drained under the lock. Every line is appended to the file, but
            // added to the list box only while logging is checked there.
            lock (LoggerLock) {
                if (LogStack.Count() > 0) {
                    while (LogStack.Count() > 0) {
                        if (cbLoggingEnabled.IsChecked == true) lbLog.Items.Add(LogStack.First());
                        File.AppendAllText(LogFilePath, LogStack.First() + "\r\n");
                        LogStack.RemoveAt(0);
                    } // while
                    if (cbLoggingEnabled.IsChecked == true) svLog.ScrollToEnd();
                }
            }

            lock (ValueBoxLock) {
                // Values are shown only while fresh: more than 300 ticks after the last data event
                // the text box is emptied. Assignments are skipped when the text already matches.
                if (App.TickCount > LastValueBoxFill + 300) {
                    if (tbValues.Text != "") tbValues.Text = "";
                } else {
                    if (tbValues.Text != ValueBox) tbValues.Text = ValueBox;
                }
            }

            // The close happens here on the UI thread because CloseApp sets CloseFlag from a
            // worker thread. With the flag set, Window_Closing lets the close go through. The tray
            // icon is hidden first.
            if (CloseFlag) {
                notifyIcon.Visible = false;
                this.Close();
            }

        }

        /// <summary>
        /// Prefixes the local time, down to milliseconds, and queues the line. It can be called
        /// from any thread.
        /// </summary>
        private void Log(string Message) {

            lock (LoggerLock) {
                LogStack.Add(System.DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff") + ": " + Message);
            }

        }

        /// <summary>
        /// Message is used as a composite format string, so literal braces in it must be doubled.
        /// </summary>
        private void Log(string Message, params object[] Args) {
            Log(string.Format(Message, Args));
        }

        private void btnClearLog_Click(object sender, RoutedEventArgs e) {
            lbLog.Items.Clear();
        }

        /// <summary>
        /// Codes outside the three known ones give "CallResultDictionaryError".
        /// </summary>
        private string CallResultToString(int CallResult) {

            string Result = "CallResultDictionaryError";
            switch (CallResult) {
                case E_NONE:            Result = "OK"; break;
                case E_WRONG_STATE:     Result = "Hibás állapot"; break;
                case E_EMERGENCY:       Result = "Belső (ismeretlen) hiba"; break;
            }

            return Result;

        }

        /// <summary>
        /// Unknown device identifiers give "DeviceIdDictionaryError".
        /// </summary>
        private string DeviceIdToString(int DeviceId) {

            string Result = "DeviceIdDictionaryError";
            switch (DeviceId) {
                case DID_OVERALL_SYSTEM:        Result = "Teljes rendszer"; break;
                case DID_BRAKE_TESTER:          Result = "Fékpad"; break;
                case DID_SUSPENSION_TESTER:     Result = "Lengpad"; break;
                case DID_SIDESLIP_TESTER:       Result = "Csúszólap"; break;
            }

            return Result;

        }

        /// <summary>
        /// Unknown event identifiers give "EventIdDictionaryError".
        /// </summary>
        private string EventIdToString(int EventId) {

            string Result = "EventIdDictionaryError";
            switch (EventId) {
                case EID_DEVICE_STATUS:         Result = "Eszköz státusz"; break;
                case EID_DEVICE_DATA:           Result = "Eszköz adat"; break;
                case EID_SENSOR_DATA:           Result = "Szenzor adat"; break;
            }

            return Result;

        }

        /// <summary>
        /// Brake and suspension commands can share a text, since the device is not part of the
        /// lookup. Unknown commands give "CommandDictionaryError".
        /// </summary>
        private string CommandToString(int Command) {

            string Result = "CommandDictionaryError";
            switch (Command) {
                case CID_STOP:                          Result = "Leállítás"; break;
                case CID_ACK_WARNING:                   Result = "Figyelmeztetés nyugtázása"; break;
                case CID_START_SENSOR_ACCESS:           Result = "Kalibráló üzemmód indítása"; break;
                case CID_BRAKE_TEST_AXLE:               Result = "Pad indítás (normál)"; break;
                case CID_BRAKE_TEST_AXLE_STOP_4WD_VEHICLE:  Result = "Pad leállítás (4WD) "; break;
                case CID_BRAKE_TEST_LEFT:               Result = "Pad indítás (bal)"; break;
                case CID_BRAKE_TEST_RIGHT:              Result = "Pad indítás (jobb)"; break;
                case CID_BRAKE_TEST_LEFT_4WD:           Result = "Pad indítás (bal előre - 4WD)"; break;
                case CID_BRAKE_TEST_RIGHT_4WD:          Result = "Pad indítás (jobb előre - 4WD)"; break;
                case CID_BRAKE_WEIGHT:                  Result = "Súly mérés"; break;
                case CID_BRAKE_LIFT_UP:                 Result = "Emelő fel"; break;
                case CID_SUSPENSION_TEST_SUSPENSION_LEFT:   Result = "Pad indítás (bal)"; break;
                case CID_SUSPENSION_TEST_SUSPENSION_RIGHT:  Result = "Pad indítás (jobb)"; break;
                case CID_SUSPENSION_WEIGHT:             Result = "Súly mérés"; break;
                case CID_SUSPENSION_TEST_NOISE_LEFT:    Result = "Pad indítás (bal - kopogás teszt)"; break;
                case CID_SUSPENSION_TEST_NOISE_RIGHT:   Result = "Pad indítás (jobb - kopogás teszt)"; break;
                case CID_SUSPENSION_FREQUENCY_UP:       Result = "Frekvencia növelése (kopogás teszt)"; break;
                case CID_SUSPENSION_FREQUENCY_DOWN:     Result = "Frekvencia csökkentése (kopogás teszt)"; break;
            }

            return Result;

        }

        /// <summary>
        /// Values from 1 to 255 are treated as diagnostic bit sets and joined with " + " from the
        /// lowest bit up, so 10 becomes "Kapcsolódva + Kész". Bits 64 and 128 have no entry and
        /// appear as "StatusDictionaryError" in the joined text. Other values, including 0, are
        /// looked up whole.
        /// </summary>
        private string StatusToString(int Status) {

            string Host = "";

            if (Status > 0 && Status < 256) {
                for (int i = 0; i < 8; i++) {
                    // Math.Pow(2, i) gives the masks 1, 2, 4 up to 128 for i from 0 to 7.
                    int p = Status & (int)Math.Pow(2, i);
                    string item = "";
                    if (p > 0) {
                        item = StatusToStringInner(p);
                        if (Host == "") {
                            Host = item;
                        } else {
                            Host = Host + " + " + item;
                        }
                    }
                }
                return Host;
            } else {
                return StatusToStringInner(Status);
            }

        }

        /// <summary>
        /// Looks up one operating state or one diagnostic bit. The brake and suspension tester
        /// ranges never overlap, so a single switch covers both. int.MinValue stands for no status,
        /// and anything unknown gives "StatusDictionaryError".
        /// </summary>
        private string StatusToStringInner(int Status) {

            string Result = "StatusDictionaryError";
            switch (Status) {
                case BTDS_READY:            Result = "Készenlét (jármű áll a padban)"; break;
                case BTDS_TEST_START:       Result = "Mérés indul"; break;
                case BTDS_MOTOR_ON_LEFT_FORWARD:    Result = "Bal görgő előre forog"; break;
                case BTDS_MOTOR_ON_RIGHT_FORWARD:   Result = "Jobb görgő előre forog"; break;
                case BTDS_MOTOR_ON_LEFT_REVERSE:    Result = "Bal görgő hátra forog"; break;
                case BTDS_MOTOR_ON_RIGHT_REVERSE:   Result = "Jobb görgő hátra forog"; break;
                case BTDS_TEST:             Result = "Mérés folyamatban"; break;
                case BTDS_TEST_END:         Result = "Mérés vége"; break;
                case BTDS_SENSOR_ACCESS:    Result = "Szenzor kiolvasás"; break;
                case BTDS_DEVICE_PROTECTION:    Result = "Pad indítás visszahajtáskor (elektronika védelem)"; break;
                case BTDS_SINGLE_READY_LEFT:    Result = "Készenlét (jármű áll a bal oldali padban)"; break;
                case BTDS_SINGLE_READY_RIGHT:   Result = "Készenlét (jármű áll a jobb oldali padban)"; break;
                case BTDS_STANDBY:                      Result = "Várakozás (nem áll jármű a padban)"; break;
                case BTDS_ERROR:                        Result = "Hiba"; break;
                case BTDS_WARNING:                      Result = "Figyelmeztetés"; break;
                case STDS_ERROR:                        Result = "Hiba"; break;
                case STDS_WARNING:                      Result = "Figyelmeztetés"; break;
                case STDS_STANDBY:                      Result = "Várakozás (nem áll jármű a padon)"; break;
                case STDS_READY:                        Result = "Készenlét (jármű áll a padon)"; break;
                case STDS_TEST_SUSPENSION_START:        Result = "Mérés indul"; break;
                case STDS_MOTOR_ON_LEFT:                Result = "Bal oldali motor elindítva"; break;
                case STDS_MOTOR_ON_RIGHT:               Result = "Jobb oldali motor elindítva"; break;
                case STDS_TEST_SUSPENSION:              Result = "Csillapítottság mérése"; break;
                case STDS_TEST_END:                     Result = "Mérés vége"; break;
                case STDS_SENSOR_ACCESS:                Result = "Szenzor kiolvasás"; break;
                case STDS_OVERLOAD:                     Result = "Pad túlterhelt"; break;
                case STDS_TEST_NOISE_START:             Result = "Kopogás teszt indul"; break;
                case STDS_TEST_NOISE:                   Result = "Kopogás mérése"; break;
                case DSID_NOT_CONNECTED:                Result = "Nincs kapcsolódva"; break;
                case DSID_CONNECTED:                    Result = "Kapcsolódva"; break;
                case DSID_BUSY:                         Result = "Foglalt"; break;
                case DSID_READY:                        Result = "Kész"; break;
                case DSID_TESTING:                      Result = "Mérésben"; break;
                case DSID_ERROR:                        Result = "Hiba"; break;
                case int.MinValue:                      Result = "Nincs státusz"; break;
            }

            return Result;

        }

    }

}
