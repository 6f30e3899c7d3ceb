/*
 * Bridges up to ten WiFi pressure meters and another Windows process: the meters send JSON-like
 * UDP packets on port 55055, and the other process shares the named memory mapping
 * GlobalEldaToWiFiMap and exchanges window messages with this window. At startup a worker thread
 * mounts or creates the 92-byte mapping, starts the UDP listener on its own thread, hooks WndProc
 * into this window and publishes the window handle at offset oHandle. Each reading received is
 * written into its slot's offsets and announced with WM_GetDataWiFi_MESSAGE, sent to the handle
 * stored at oDllHandle. Incoming ON/OFF messages become cmd_MEASURE or cmd_IDLE packets sent back
 * to the device's last-seen address. A 100 ms UI timer derives device status from packet timing,
 * shows queued log lines and the visible-device list, and closes the window once the shutdown path
 * has set CloseFlag.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Application = System.Windows.Application;

namespace EldaToWiFiInterface
{
    /// <summary>
    /// WinMain.xaml kódmögötti logikája
    /// </summary>
    public partial class WinMain : Window
    {
        /// <summary>Mérés felület kezelse üzenet küldés</summary>
        public const int WM_USER = 0x0400;
        /// <summary>
        /// Standard Windows message that asks a window whether the session may end; WndProc answers
        /// it by starting the same shutdown as the Exit button.
        /// </summary>
        public const int WM_QUERYENDSESSION = 0x11;
        /// <summary>
        /// Private message numbers agreed with the other process: WM_USER is 0x0400 (1024), so
        /// ALL_OFF is 1124, the ON messages for slots 1 to 10 are 1125 to 1134, and the OFF
        /// messages are 1135 to 1144.
        /// </summary>
        public const int WM_WiFi_pressure_ALL_OFF_MESSAGE = WM_USER + 100;
        public const int WM_WiFi_pressure_1_ON_MESSAGE = WM_USER + 101;
        public const int WM_WiFi_pressure_2_ON_MESSAGE = WM_USER + 102;
        public const int WM_WiFi_pressure_3_ON_MESSAGE = WM_USER + 103;
        public const int WM_WiFi_pressure_4_ON_MESSAGE = WM_USER + 104;
        public const int WM_WiFi_pressure_5_ON_MESSAGE = WM_USER + 105;
        public const int WM_WiFi_pressure_6_ON_MESSAGE = WM_USER + 106;
        public const int WM_WiFi_pressure_7_ON_MESSAGE = WM_USER + 107;
        public const int WM_WiFi_pressure_8_ON_MESSAGE = WM_USER + 108;
        public const int WM_WiFi_pressure_9_ON_MESSAGE = WM_USER + 109;
        public const int WM_WiFi_pressure_10_ON_MESSAGE = WM_USER + 110;
        public const int WM_WiFi_pressure_1_OFF_MESSAGE = WM_USER + 111;
        public const int WM_WiFi_pressure_2_OFF_MESSAGE = WM_USER + 112;
        public const int WM_WiFi_pressure_3_OFF_MESSAGE = WM_USER + 113;
        public const int WM_WiFi_pressure_4_OFF_MESSAGE = WM_USER + 114;
        public const int WM_WiFi_pressure_5_OFF_MESSAGE = WM_USER + 115;
        public const int WM_WiFi_pressure_6_OFF_MESSAGE = WM_USER + 116;
        public const int WM_WiFi_pressure_7_OFF_MESSAGE = WM_USER + 117;
        public const int WM_WiFi_pressure_8_OFF_MESSAGE = WM_USER + 118;
        public const int WM_WiFi_pressure_9_OFF_MESSAGE = WM_USER + 119;
        public const int WM_WiFi_pressure_10_OFF_MESSAGE = WM_USER + 120;
        /// <summary>
        /// Sent, not received: 1145 tells the window whose handle sits at oDllHandle that a new
        /// reading has been written into the mapping.
        /// </summary>
        public const int WM_GetDataWiFi_MESSAGE = WM_USER + 121;

        // memóriafájl
        private const string MapFileName = "GlobalEldaToWiFiMap";

        /// <summary>Memóriafájl kezdő pozíciója</summary>
        public const int oHandle = 0;
        /// <summary>
        /// Each field is 4 bytes wide. oDllHandle is 4 and oTimeStamp is 8. oNyomas1 is 12 and
        /// oFeszko1 is 16, and each later slot adds 8, so oNyomas10 is 84 and oFeszko10 is 88.
        /// </summary>
        public const int oDllHandle = oHandle + 4;
        public const int oTimeStamp = oDllHandle + 4;
        public const int oNyomas1 = oTimeStamp + 4;
        public const int oFeszko1 = oNyomas1 + 4;
        public const int oNyomas2 = oFeszko1 + 4;
        public const int oFeszko2 = oNyomas2 + 4;
        public const int oNyomas3 = oFeszko2 + 4;
        public const int oFeszko3 = oNyomas3 + 4;
        public const int oNyomas4 = oFeszko3 + 4;
        public const int oFeszko4 = oNyomas4 + 4;
        public const int oNyomas5 = oFeszko4 + 4;
        public const int oFeszko5 = oNyomas5 + 4;
        public const int oNyomas6 = oFeszko5 + 4;
        public const int oFeszko6 = oNyomas6 + 4;
        public const int oNyomas7 = oFeszko6 + 4;
        public const int oFeszko7 = oNyomas7 + 4;
        public const int oNyomas8 = oFeszko7 + 4;
        public const int oFeszko8 = oNyomas8 + 4;
        public const int oNyomas9 = oFeszko8 + 4;
        public const int oFeszko9 = oNyomas9 + 4;
        public const int oNyomas10 = oFeszko9 + 4;
        public const int oFeszko10 = oNyomas10 + 4;
        /// <summary>
        /// Set by CloseApp to end the Listen loop on its thread.
        /// </summary>
        private bool UdpDone = false;
        private string ValueBox = "";
        /// <summary>
        /// When true, Window_Closing lets the window really close instead of minimizing it;
        /// LogTimer_Tick calls Close once it sees the flag.
        /// </summary>
        private bool CloseFlag = false;
        private UdpClient Listener = null;
        /// <summary>
        /// Shared by every UdpLog call, including calls from several short-lived background threads
        /// at once.
        /// </summary>
        private static UdpClient udp = new UdpClient();
        /// <summary>
        /// Indexed by slot number 1 to 10, so element 0 is unused. It records which slots this
        /// program last told to measure, not what the devices report.
        /// </summary>
        private bool[] InMeasure = new bool[11];
        /// <summary>
        /// Start of the mapped view; WriteMap and Listen do nothing with the mapping while this is
        /// zero.
        /// </summary>
        private IntPtr MapAddress = IntPtr.Zero;
        private object ValueBoxLock = new object();
        private IntPtr MapFileHandle = IntPtr.Zero;
        private object VisibleDevicesLock = new object();
        private object DevicesLock = new object();
        private int LastValueBoxFill = App.TickCount;
        private System.Windows.Forms.NotifyIcon NotifyIcon = null;
        /// <summary>
        /// Identifier to the time of its last packet, including devices not assigned to any slot;
        /// guarded by VisibleDevicesLock.
        /// </summary>
        private Dictionary<string, DateTime> VisibleDevices = new Dictionary<string, DateTime>();
        private string ExePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Identifier to slot data. Both the listener thread and the UI touch this, and AddDevice
        /// keeps each identifier and each slot number unique.
        /// </summary>
        private Dictionary<string, PressureMeter> Devices = new Dictionary<string, PressureMeter>();
        private string ExeName = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// 23 fields of 4 bytes each: the three header fields plus ten oNyomas/oFeszko pairs,
        /// ending at oFeszko10 + 4 = 92.
        /// </summary>
        private uint MapFileSize = 92;
        /// <summary>
        /// Set by the listener after a valid packet and cleared by the next timer tick, which shows
        /// the packet indicator for that one tick.
        /// </summary>
        private bool flash = false;
        private object LoggerLock = new object();
        private System.Windows.Forms.Timer LogTimer = null;
        /// <summary>
        /// Log lines queued from any thread under LoggerLock and moved into the list box on the UI
        /// thread by LogTimer_Tick.
        /// </summary>
        private List<string> LogStack = new List<string>();

        public WinMain()
        {
            // LoadIni must follow InitializeComponent because it writes the identifiers into the
            // tbDevNId text boxes.
            InitializeComponent();

            LoadIni();

            NotifyIcon = new System.Windows.Forms.NotifyIcon();
            NotifyIcon.Click += this.notifyIcon_Click;
            NotifyIcon.Text = "EldaTo WiFi Interface";
            NotifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(GetResourceUri(Assembly.GetExecutingAssembly(), "wifi.ico")).Stream);

            LogTimer = new System.Windows.Forms.Timer();
            // 100 ms drives the status checks, log display and visible-device list, and it bounds
            // how long shutdown waits after CloseFlag is set.
            LogTimer.Interval = 100;
            LogTimer.Tick += this.LogTimer_Tick;
            LogTimer.Start();

            // Session end is routed into the app's own shutdown sequence; see
            // Current_SessionEnding.
            Application.Current.SessionEnding += this.Current_SessionEnding;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) 
        {
            // The window icon and the tray icon come from the same embedded wifi.ico resource.
            using (Stream myBitmap = Application.GetResourceStream(GetResourceUri(Assembly.GetExecutingAssembly(), "wifi.ico")).Stream)
            {
                myBitmap.Seek(0, SeekOrigin.Begin);
                Icon = System.Windows.Media.Imaging.BitmapFrame.Create(myBitmap);
            }

            // More than one process with this name means another instance already runs. Setting
            // CloseFlag first keeps Window_Closing from turning the close into a minimize.
            if (Process.GetProcessesByName("eldatowifi").Count() > 1 || Process.GetProcessesByName("eldatowifi.vshost").Count() > 1)
            {
                CloseFlag = true;
                Close();
            }
            else 
            {
                NotifyIcon.Visible = true;

                // OpenApp runs off the UI thread and uses the Dispatcher wherever it touches the
                // window.
                StartProcessInThread(new ThreadStart(OpenApp));

                SetValueBox();
            }
        }

        /// <summary>
        /// Builds a relative resource URI of the form "/AssemblyName;component/wifi.ico" for
        /// Application.GetResourceStream.
        /// </summary>
        private Uri GetResourceUri(Assembly asm, string resourceName)
        {
            Uri u = null;
            string asmName = new AssemblyName(asm.FullName).Name;
            u = new Uri(string.Format("/{0};component/{1}", asmName, resourceName), UriKind.Relative);
            return u;
        }

        private void LoadIni()
        {
            // The slot assignments live next to the executable in "driver.<exe name>.ini", with
            // sections PressureMeter1 to PressureMeter10, each holding an Identifier key.
            string deviceKey = this.ExePath + "\\driver." + this.ExeName + ".ini";
            IniFile ini = new IniFile(deviceKey);
            Devices.Clear();

            for (int n = 1; n <= 10; n++)
            {
                PressureMeter device = new PressureMeter();
                device.Number = n;
                // "error" is the default for a missing key, so slots without an identifier, or
                // with an empty one, stay unassigned.
                string value = ini.IniReadValue("PressureMeter" + n.ToString(), "Identifier", "error");
                if (value!="error" && value != "")
                {
                    // Backdating the last data by 30 s makes the first timer tick classify the
                    // device as Disabled (4 s or older) until packets arrive.
                    device.LastDataTime = DateTime.Now.AddSeconds(-30);
                    AddDevice(value, device);
                    FindTextBox(device.Number).Text = value;
                }
            }
        }

        /// <summary>
        /// Rebuilds Devices from the text boxes, rewrites the device INI and makes sure the parent
        /// folder's VelteRa3.ini has per-slot Multiplier and ZeroLevel keys. Any exception is
        /// caught and only logged.
        /// </summary>
        private void SaveIni()
        {
            try
            {
                string deviceKey = this.ExePath + "\\driver." + this.ExeName + ".ini";
                // VelteRa3.ini is looked up one folder above the executable.
                string appKey = this.ExePath + "\\..\\VelteRa3.ini";
                // The device INI is deleted first, so only the slots filled in now end up in it.
                File.Delete(deviceKey);
                IniFile ini = new IniFile(deviceKey);
                IniFile appIni = new IniFile(appKey);

                lock (DevicesLock)
                {
                // The new PressureMeter objects hold no IP address or readings, so Send returns
                // false for a device until its next packet arrives. Two boxes with the same
                // identifier make Add throw; the catch then logs failure, and Devices keeps only
                // the entries added before it.
                Devices.Clear();

                for (int n = 1; n <= 10; n++)
                {
                    string value = FindTextBox(n).Text.Trim();
                    if (!string.IsNullOrEmpty(value))
                    {
                        PressureMeter device = new PressureMeter();
                        device.Number = n;
                        Devices.Add(value, device);
                        }
                }
                }

                // The second pass writes the file entries from the rebuilt Devices, slot by slot.
                for (int n = 1; n <= 10; n++)
                {
                    PressureMeter device = GetDevice(n);
                    if (device == null)
                    {
                        // Unassigned slots get null written for their Multiplier and ZeroLevel
                        // keys in the application INI.
                        appIni.IniWriteValue("WiFiPressureMeter", "Multiplier" + n.ToString(), null);
                        appIni.IniWriteValue("WiFiPressureMeter", "ZeroLevel" + n.ToString(), null);
                        continue;
                    }

                    ini.IniWriteValue("PressureMeter" + n.ToString(), "Identifier", GetDeviceId(n));

                    // "nope" marks a missing key. Only missing keys get the defaults "1,5" and
                    // "100", so values already set in VelteRa3.ini are kept.
                    if (appIni.IniReadValue("WiFiPressureMeter", "Multiplier" + n.ToString(), "nope")=="nope")  appIni.IniWriteValue("WiFiPressureMeter", "Multiplier" + n.ToString(), "1,5");
                    if (appIni.IniReadValue("WiFiPressureMeter", "ZeroLevel" + n.ToString(), "nope") == "nope") appIni.IniWriteValue("WiFiPressureMeter", "ZeroLevel" + n.ToString(), "100");
                }

                Log("Konfig mentés sikeres.");
            }
            catch
            {
                Log("Konfig mentés sikertelen.");
            }
        }

        /// <summary>
        /// Removes any entry with the same identifier and any entry holding the same slot number
        /// before adding. Re-assigning identifier X to slot 3 therefore drops both X's old slot and
        /// slot 3's old identifier.
        /// </summary>
        private void AddDevice(string Id,PressureMeter Device)
        {
            if (Devices == null) Devices = new Dictionary<string, PressureMeter>();
            while (GetDevice(Id) != null) RemoveDevice(Id);
            while (GetDevice(Device.Number) != null) RemoveDevice(GetDevice(Device.Number));
            Devices.Add(Id, Device);
        }

        private void RemoveDevice(PressureMeter Device)
        {
            if (Devices == null) return;
            if (Device == null) return;
            // Finds the key by matching the stored object, because callers may only have the
            // PressureMeter and not its identifier.
            if (Devices.ContainsValue(Device)) Devices.Remove(Devices.Single(x => x.Value == Device).Key);
        }

        private void RemoveDevice(string Id)
        {
            RemoveDevice(GetDevice(Id));
        }

        private void RemoveDevice(int Number)
        {
            RemoveDevice(GetDevice(Number));
        }

        private PressureMeter GetDevice(string Id)
        {
            if (Devices != null && Devices.ContainsKey(Id)) return Devices[Id]; else return null;
        }

        private PressureMeter GetDevice(int Number)
        {
            if (Devices == null) return null;
            PressureMeter dev = null;
            // Linear scan over all entries; slot numbers are unique, so at most one entry matches.
            // Returns null when the slot is empty.
            foreach (string s in Devices.Keys) if (Devices[s].Number == Number) dev = Devices[s];
            return dev;
        }

        /// <summary>
        /// Reverse lookup from slot number to identifier; returns null for an empty slot, which
        /// makes Send return false.
        /// </summary>
        private string GetDeviceId(int Number)
        {
            PressureMeter dev = GetDevice(Number);
            if (dev != null) return Devices.Single(x => x.Value == dev).Key; else return null;
        }

        private void notifyIcon_Click(object sender, EventArgs e)
        {
            ShowWindow();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Log("Leállítás folyamatban.");
            // Disabling the button stops a second shutdown from starting while CloseApp runs on
            // its worker thread.
            btnExit.IsEnabled = false;
            StartProcessInThread(new ThreadStart(CloseApp));
        }

        /// <summary>
        /// Closing the window normally only minimizes it, so the app keeps running in the tray. A
        /// real close happens only after CloseFlag is set.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (CloseFlag) return;
            HideWindow();
            e.Cancel = true;
        }

        private void ShowWindow()
        {
            WindowState = WindowState.Normal;
        }

        private void HideWindow()
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Startup sequence on a worker thread: the mapping first, then the UDP listener, then the
        /// message hook, then publishing the handle. If either of the first two steps fails, the
        /// app shuts down before the other process can find this window.
        /// </summary>
        private void OpenApp()
        {
            Log("----------------------------------------");
            // The short pause keeps the separator line ahead of the start message in the queue.
            Thread.Sleep(50);
            Log("EldaTo WiFi Interface elindult.");

            if (!MountMMFile())
            {
                Log("Memóriafájl nem használható.");
                CloseApp();
                return;
            }

            if (!UdpConnect())
            {
                Log("Hálózati végpont figyelő nem nyitható meg.");
                CloseApp();
                return;
            }

            HwndSource source = null;
            // The HwndSource must be fetched and hooked on the UI thread, so this blocks until the
            // Dispatcher has run it.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                source = PresentationSource.FromVisual(this) as HwndSource;
                source.AddHook(WndProc);
            }));

            Log("Üzenetkezelő beállítva.");

            // Stores the window handle at offset 0 so the other process knows where to send its
            // ON/OFF messages.
            WriteMap(oHandle, source.Handle);
            Log("Ablakleíró közzétéve.");

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                HideWindow();
            }));
        }

        private void CloseApp()
        {
            // UdpDone is set before the listener is closed, so the Listen loop stops polling the
            // socket.
            UdpDone = true;
            UdpDisconnect();
            UnmountMMFile();
            Log("Memóriafájl leválasztva.");
            Log("EldaTo WiFi Interface leáll.");

            CloseFlag = true;
        }

        /// <summary>
        /// Opens the named mapping if another process has already created it, otherwise creates it.
        /// Then maps a 92-byte read/write view into MapAddress. Returns false only when one of the
        /// calls throws.
        /// </summary>
        private bool MountMMFile()
        {
            try 
            {
                MapFileHandle = OpenFileMapping(MMFileAccess.FileMapAllAccess, false, MapFileName);
            }
            catch
            {
                return false;
            }

            // OpenFileMapping reports a missing mapping by returning a null handle, not by
            // throwing.
            if (MapFileHandle == IntPtr.Zero)
            {
                Log("Nem található memóriafájl.");
                try
                {
                    // Passing 0xFFFFFFFF as the file handle makes Windows back the mapping with
                    // the paging file instead of a disk file. The size is split into high (0) and
                    // low (92) words.
                    MapFileHandle = CreateFileMapping(0xFFFFFFFF, 0x00, MMFileProtection.PageReadWrite, 0x00, MapFileSize, MapFileName);
                    Log("Memóriafájl létrehozva (HWND: " + MapFileHandle.ToString() + ").");
                }
                catch
                {
                    return false;
                }
            }
            else Log("Memóriafájl már létezik (HWND: " + MapFileHandle.ToString() + ").");

            try
            {
                MapAddress = MapViewOfFile(MapFileHandle, MMFileAccess.FileMapAllAccess, 0, 0, MapFileSize);
                Log("Memóriafájl nézet létrehozva (HWND: " + MapFileHandle.ToString() + ").");
            }
            catch
            {
                return false;
            }

            return true;
        }

        private void UnmountMMFile()
        {
            UnmapViewOfFile(MapFileHandle);
        }

        private bool UdpConnect()
        {
            try
            {
                // Binds port 55055 on all local interfaces. It throws if the port is already
                // taken, and then startup stops.
                Listener = new UdpClient(55055);
                StartProcessInThread(new ThreadStart(Listen));
                Log("Hálózati végpont figyelő megnyitva.");
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void UdpDisconnect()
        {
            if (Listener!=null)
            {
                Listener.Close();
                Log("Hálózati végpont figyelő lezárva.");
            }
        }

        /// <summary>
        /// Polling receive loop on its own thread. It waits 1 ms when no datagram is queued. For
        /// each valid packet it updates the device record, writes the reading into the mapping and
        /// notifies the other process, and it records every identifier it sees.
        /// </summary>
        private void Listen()
        {
            // Receive overwrites this endpoint with the sender's address. That address is stored
            // as the device IP and used later by Send.
            IPEndPoint iep = new IPEndPoint(IPAddress.Any, 55055);

            while (!UdpDone)
            {
                if (Listener != null && Listener.Available>0)
                {
                    byte[] data = Listener.Receive(ref iep);

                    string packet = Encoding.ASCII.GetString(data, 0, data.Length);

                    // Id is an out parameter, so it keeps a value set before a parse failure. Such
                    // a packet still marks the device as visible below, even though it is not
                    // treated as a reading.
                    if (ProcessUdpPacket(packet, out string Id, out int Counter, out double Pressure, out double Voltage))
                    {
                        // Set for any valid packet, even one from an identifier not assigned to a
                        // slot.
                        flash = true;
                        PressureMeter dev = null;
                        lock (DevicesLock)
                        {
                        if (Devices.ContainsKey(Id))
                        {
                            Devices[Id].PacketID = Counter;
                            Devices[Id].PressureAD = Pressure;
                            // The displayed voltage is scaled: BAT 3.7 is shown as 3.478. The
                            // mapping gets the unscaled value in millivolts: 3.7 becomes 3700.
                            Devices[Id].Voltage = Voltage*0.94;
                            Devices[Id].IP = iep.Address;

                            // Keeping the previous arrival time lets LogTimer_Tick measure the gap
                            // between the last two packets.
                            Devices[Id].PenultDataTime = Devices[Id].LastDataTime;
                            Devices[Id].LastDataTime = DateTime.Now;
                        }
                        dev = GetDevice(Id);
                        }

                        if (dev != null)
                        {
                            // Both values are truncated to int: PRES 512.9 is stored as 512 at
                            // oNyomasN, and BAT 3.9 is stored as 3900 at oFeszkoN.
                            switch (dev.Number)
                            {
                                case 1:
                                    WriteMap(oNyomas1, (int)Pressure);
                                    WriteMap(oFeszko1, (int)(Voltage * 1000.0));
                                    break;
                                case 2:
                                    WriteMap(oNyomas2, (int)Pressure);
                                    WriteMap(oFeszko2, (int)(Voltage * 1000.0));
                                    break;
                                case 3:
                                    WriteMap(oNyomas3, (int)Pressure);
                                    WriteMap(oFeszko3, (int)(Voltage * 1000.0));
                                    break;
                                case 4:
                                    WriteMap(oNyomas4, (int)Pressure);
                                    WriteMap(oFeszko4, (int)(Voltage * 1000.0));
                                    break;
                                case 5:
                                    WriteMap(oNyomas5, (int)Pressure);
                                    WriteMap(oFeszko5, (int)(Voltage * 1000.0));
                                    break;
                                case 6:
                                    WriteMap(oNyomas6, (int)Pressure);
                                    WriteMap(oFeszko6, (int)(Voltage * 1000.0));
                                    break;
                                case 7:
                                    WriteMap(oNyomas7, (int)Pressure);
                                    WriteMap(oFeszko7, (int)(Voltage * 1000.0));
                                    break;
                                case 8:
                                    WriteMap(oNyomas8, (int)Pressure);
                                    WriteMap(oFeszko8, (int)(Voltage * 1000.0));
                                    break;
                                case 9:
                                    WriteMap(oNyomas9, (int)Pressure);
                                    WriteMap(oFeszko9, (int)(Voltage * 1000.0));
                                    break;
                                case 10:
                                    WriteMap(oNyomas10, (int)Pressure);
                                    WriteMap(oFeszko10, (int)(Voltage * 1000.0));
                                    break;
                            }

                            // SendMessage waits until the target window has handled the message.
                            // This class never writes oDllHandle; it reads whatever handle is
                            // stored there.
                            if (MapAddress != IntPtr.Zero) SendMessage(Marshal.ReadIntPtr(MapAddress, oDllHandle), WM_GetDataWiFi_MESSAGE, 0, 0);
                        }
                    }      
                    
                    if (Id != null) lock (VisibleDevicesLock) 
                    {
                        bool exist = false;
                        // Exact, case-sensitive comparison of identifiers.
                        foreach (string s in VisibleDevices.Keys) if (s == Id) exist = true;

                        if (exist) VisibleDevices[Id] = DateTime.Now;
                        else VisibleDevices.Add(Id, DateTime.Now);
                    }
                }
                else Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Parses a flat JSON-like object by trimming the braces, splitting on commas and then on
        /// colons. Example: {"ID":"A1","Counter":7,"PRES":512.3,"BAT":3.9} gives Id A1, Counter 7,
        /// Pressure 512.3 and Voltage 3.9. Missing keys leave -1. The result is true only when an
        /// ID was found and no field threw.
        /// </summary>
        private bool ProcessUdpPacket(string packet, out string Id, out int Counter, out double Pressure, out double Voltage)
        {
            Id = null;
            Counter = -1;
            Pressure = -1;
            Voltage = -1;

            try
            {
                // Values cannot contain commas or colons, because those characters split the text
                // before any value is read.
                packet = packet.Trim(' ', '{', '}');
                string[] arr = packet.Split(',');

                foreach (string arr2 in arr)
                {
                    string[] pair = arr2.Split(':');
                    if (pair[0].Trim(' ', '"') == "ID") Id = pair[1].Trim(' ', '"');
                    if (pair[0].Trim(' ', '"') == "Counter") Counter = int.Parse(pair[1].Trim(' ', '"'));
                    // The decimal point is parsed with the invariant culture, so a
                    // Hungarian-culture system does not read "512.3" as 5123.
                    if (pair[0].Trim(' ', '"') == "PRES") Pressure = double.Parse(pair[1].Trim(' ', '"').Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    if (pair[0].Trim(' ', '"') == "BAT") Voltage = double.Parse(pair[1].Trim(' ', '"').Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                }

                return Id != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the text shown in tbValues, three lines per device, under ValueBoxLock so
        /// LogTimer_Tick copies a finished string.
        /// </summary>
        private void SetValueBox()
        {
            lock (ValueBoxLock)
            {
                ValueBox = "";
                foreach (string Id in Devices.Keys)
                {
                    ValueBox += $"Num: {Devices[Id].Number}, Id: {Id}, Stat: {Devices[Id].Status.ToString()}\r\n";
                    ValueBox += $"Count: {Devices[Id].PacketID}, Pres: {Devices[Id].PressureAD}, Volt: {Devices[Id].Voltage}\r\n";
                    ValueBox += $"IP address: {Devices[Id].IP?.ToString()}\r\nLast data: {Devices[Id].LastDataTime.ToString()}\r\n\r\n";
                }

                LastValueBoxFill = App.TickCount;
            }
        }

        /// <summary>
        /// Sends a one-field JSON command to the device's last-seen address on port 55055. Any
        /// command other than Disable or MeasureMode is sent as cmd_IDLE. Returns false for a null
        /// or unknown identifier, a device with no address yet, or a socket error.
        /// </summary>
        private bool Send(string Id, DeviceCommand Command)
        {
            if (Id == null) return false;
            if (!Devices.ContainsKey(Id)) return false;
            
            IPAddress DeviceIP = Devices[Id].IP;
            if (DeviceIP == null) return false;

            try
            {
                string command = "{\"CMD\":\"cmd_IDLE\"}";
                if (Command == DeviceCommand.Disable) command = "{\"CMD\":\"cmd_OFF\"}";
                if (Command == DeviceCommand.MeasureMode) command = "{\"CMD\":\"cmd_MEASURE\"}";

                Socket sendersock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                byte[] sendbuf = Encoding.ASCII.GetBytes(command);
                IPEndPoint ep = new IPEndPoint(DeviceIP, 55055);

                sendersock.SendTo(sendbuf, ep);

                return true;
            }
            catch
            {
                return false;
            }
        }

        private void Current_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // Cancelling the session end keeps the app alive long enough to run its own shutdown,
            // which starts from the Exit button handler.
            e.Cancel = true;
                Log("Leállítási kérelem érkezett a rendszertől (" + e.ReasonSessionEnding.ToString() + ").");
                notifyIcon_Click(this, new EventArgs());
                btnExit_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Message hook for the other process's commands. handled is left false, so WPF's normal
        /// processing also sees every message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_QUERYENDSESSION:
                    Log("Leállítási kérelem érkezett külső folyamattól.");
                    notifyIcon_Click(this, new EventArgs());
                    btnExit_Click(this, new RoutedEventArgs());
                    break;

                case WM_WiFi_pressure_ALL_OFF_MESSAGE:
                    int num = 0;
                    // Only slots flagged in InMeasure are sent to idle.
                    for (num = 1; num<=10; num++) if (InMeasure[num])
                    {
                            Log("Nyomástávadó #" + num.ToString() + " mérésből készenlétbe küldve.");
                            Send(GetDeviceId(num), DeviceCommand.IdleMode);
                            InMeasure[num] = false;
                    }
                    break;

                case WM_WiFi_pressure_1_ON_MESSAGE:
                case WM_WiFi_pressure_2_ON_MESSAGE:
                case WM_WiFi_pressure_3_ON_MESSAGE:
                case WM_WiFi_pressure_4_ON_MESSAGE:
                case WM_WiFi_pressure_5_ON_MESSAGE:
                case WM_WiFi_pressure_6_ON_MESSAGE:
                case WM_WiFi_pressure_7_ON_MESSAGE:
                case WM_WiFi_pressure_8_ON_MESSAGE:
                case WM_WiFi_pressure_9_ON_MESSAGE:
                case WM_WiFi_pressure_10_ON_MESSAGE:
                    num = 0;
                    // Maps the message back to its slot: WM_USER + 101 is slot 1 and WM_USER + 110
                    // is slot 10.
                    switch (msg)
                    {
                        case WM_WiFi_pressure_1_ON_MESSAGE:
                            num = 1;
                            break;
                        case WM_WiFi_pressure_2_ON_MESSAGE:
                            num = 2;
                            break;
                        case WM_WiFi_pressure_3_ON_MESSAGE:
                            num = 3;
                            break;
                        case WM_WiFi_pressure_4_ON_MESSAGE:
                            num = 4;
                            break;
                        case WM_WiFi_pressure_5_ON_MESSAGE:
                            num = 5;
                            break;
                        case WM_WiFi_pressure_6_ON_MESSAGE:
                            num = 6;
                            break;
                        case WM_WiFi_pressure_7_ON_MESSAGE:
                            num = 7;
                            break;
                        case WM_WiFi_pressure_8_ON_MESSAGE:
                            num = 8;
                            break;
                        case WM_WiFi_pressure_9_ON_MESSAGE:
                            num = 9;
                            break;
                        case WM_WiFi_pressure_10_ON_MESSAGE:
                            num = 10;
                            break;
                    }

                    // A repeated ON message for a slot already flagged sends nothing. The flag is
                    // set whether Send succeeded or not.
                    if (num > 0 && !InMeasure[num])
                    {
                        Log("Nyomástávadó #" + num.ToString() + " mérésbe küldve.");
                        Send(GetDeviceId(num),DeviceCommand.MeasureMode);
                        InMeasure[num] = true;
                    }

                    break;

                case WM_WiFi_pressure_1_OFF_MESSAGE:
                case WM_WiFi_pressure_2_OFF_MESSAGE:
                case WM_WiFi_pressure_3_OFF_MESSAGE:
                case WM_WiFi_pressure_4_OFF_MESSAGE:
                case WM_WiFi_pressure_5_OFF_MESSAGE:
                case WM_WiFi_pressure_6_OFF_MESSAGE:
                case WM_WiFi_pressure_7_OFF_MESSAGE:
                case WM_WiFi_pressure_8_OFF_MESSAGE:
                case WM_WiFi_pressure_9_OFF_MESSAGE:
                case WM_WiFi_pressure_10_OFF_MESSAGE:
                    num = 0;
                    switch (msg)
                    {
                        case WM_WiFi_pressure_1_OFF_MESSAGE:
                            num = 1;
                            break;
                        case WM_WiFi_pressure_2_OFF_MESSAGE:
                            num = 2;
                            break;
                        case WM_WiFi_pressure_3_OFF_MESSAGE:
                            num = 3;
                            break;
                        case WM_WiFi_pressure_4_OFF_MESSAGE:
                            num = 4;
                            break;
                        case WM_WiFi_pressure_5_OFF_MESSAGE:
                            num = 5;
                            break;
                        case WM_WiFi_pressure_6_OFF_MESSAGE:
                            num = 6;
                            break;
                        case WM_WiFi_pressure_7_OFF_MESSAGE:
                            num = 7;
                            break;
                        case WM_WiFi_pressure_8_OFF_MESSAGE:
                            num = 8;
                            break;
                        case WM_WiFi_pressure_9_OFF_MESSAGE:
                            num = 9;
                            break;
                        case WM_WiFi_pressure_10_OFF_MESSAGE:
                            num = 10;
                            break;
                    }

                    // An OFF message only acts on a slot this program put into measurement.
                    if (num > 0 && InMeasure[num])
                    {
                        Log("Nyomástávadó #" + num.ToString() + " mérésből készenlétbe küldve.");
                        Send(GetDeviceId(num), DeviceCommand.IdleMode);
                        InMeasure[num] = false;
                    }

                    break;
            }
            return IntPtr.Zero;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveIni();
        }

        private TextBox FindTextBox(int Number)
        {
           // Relies on the XAML naming pattern tbDev1Id to tbDev10Id. A slot number outside that
           // range gives null.
           return (TextBox)this.FindName("tbDev" + Number.ToString() + "Id");
        }

        /// <summary>
        /// Writes a boxed value at a byte offset in the shared view, sized by its type: byte or
        /// bool as 1 byte, int, uint or IntPtr as 4 bytes, and double as 8 bytes. Other types are
        /// ignored. Without a mapped view it does nothing.
        /// </summary>
        private void WriteMap(int field, object value) 
        {
            if (MapAddress == IntPtr.Zero) return;

            if (value is byte || value is bool)
            {
                byte v = 0x00;
                if (value is byte) v = (byte)value;
                if (value is bool) v = ((bool)value) ? (byte)0x01 : (byte)0x00;
                Marshal.WriteByte(MapAddress, field, v);
            }

            if (value is IntPtr || value is int || value is uint)
            {
                int v = 0;
                if (value is int) v = (int)value;
                // uint is stored with the same bits, so 0xFFFFFFFF is stored as -1.
                if (value is uint) v = unchecked((int)(uint)value);
                if (value is IntPtr) v = ((IntPtr)value).ToInt32();
                Marshal.WriteInt32(MapAddress, field, v);
            }

            if (value is double)
            {
                var data = BitConverter.GetBytes((double)value);

                if (data.Length == 8)
                {
                    for (int c = 0; c < 8; c++)
                        Marshal.WriteByte(MapAddress, field + c, data[c]);
                }
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "CreateFileMapping", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr CreateFileMapping(uint hFile, uint lpFileMappingAttributes, MMFileProtection flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        [DllImport("kernel32.dll", EntryPoint = "OpenFileMapping", SetLastError = true)]
        private static extern IntPtr OpenFileMapping(MMFileAccess dwDesiredAccess, bool bInheritHandle, string lpName);

        [DllImport("kernel32.dll", EntryPoint = "MapViewOfFile", SetLastError = true)]
        private static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, MMFileAccess dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

        [DllImport("kernel32.dll", EntryPoint = "UnmapViewOfFile", SetLastError = true)]
        private static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        private Thread StartProcessInThread(ThreadStart method)
        {
            Thread thread = new Thread(method);
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Runs on the UI thread every 100 ms. It reclassifies each device from packet timing, logs
        /// status changes, flashes the packet indicator, moves queued log lines into the list box,
        /// refreshes the value and visible-device displays, and finally closes the window once
        /// CloseFlag is set.
        /// </summary>
        private void LogTimer_Tick(object sender, EventArgs e)
        {
            foreach (PressureMeter device in Devices.Values)
            {
                DeviceStatus status = device.Status;

                // Both times are rounded to whole seconds. A last packet 2.4 s ago gives 2, which
                // is Idle. Measure needs both the age of the last packet and the gap before it to
                // round to 0, so packets must arrive about every half second or faster.
                double seconds = Convert.ToInt32((DateTime.Now-device.LastDataTime).TotalSeconds);
                double laspacket = Convert.ToInt32((device.LastDataTime - device.PenultDataTime).TotalSeconds);

                // 4 s or more without data means Disabled, even when the device is only out of
                // range.
                device.Status = DeviceStatus.Disabled;
                if (seconds < 4) device.Status = DeviceStatus.Idle;
                if (seconds<1 && laspacket < 1) device.Status = DeviceStatus.Measure;

                if (device.Status != status)
                {
                    switch (device.Status)
                    {
                        case DeviceStatus.Disabled:
                            Log("Nyomástávadó #" + device.Number.ToString() + " kikapcsolt.");
                            // Readings are zeroed so the value display does not keep showing the
                            // last numbers of a silent device.
                            device.PressureAD = 0;
                            device.Voltage = 0;
                            break;

                        case DeviceStatus.Measure:
                            Log("Nyomástávadó #" + device.Number.ToString() + " mérésbe lépett.");
                            break;

                        case DeviceStatus.Idle:
                            Log("Nyomástávadó #" + device.Number.ToString() + " készenlétbe állt.");
                            break;
                    }
                }
            }

            if (flash)
            {
                ellPacketReveived.Visibility = Visibility.Visible;
                flash = false;
            }
            else ellPacketReveived.Visibility = Visibility.Hidden;

            lock (LoggerLock)
            {
                if (LogStack.Count>0)
                {
                    while (LogStack.Count > 0)
                    {
                        // When logging is unchecked, queued lines are still removed and so are
                        // discarded.
                        if (cbLoggingEnabled.IsChecked == true) lbLog.Items.Add(LogStack.First());
                        LogStack.RemoveAt(0);
                    }

                    if (cbLoggingEnabled.IsChecked == true) svLog.ScrollToEnd();
                }
            }

            SetValueBox();

            lock (ValueBoxLock)
            {
                if (tbValues.Text != ValueBox) tbValues.Text = ValueBox;
            }

            lock (VisibleDevicesLock)
            {
                int n = 0;

                // Identifiers silent for more than 4 s are dropped. The index only advances when
                // nothing was removed, because removing shifts the later entries down.
                while (n < VisibleDevices.Count)
                    if (VisibleDevices.ElementAt(n).Value < DateTime.Now.AddSeconds(-4)) VisibleDevices.Remove(VisibleDevices.ElementAt(n).Key);
                    else n++;

                n = 0;
                // Entries whose identifier has left VisibleDevices are removed from the list box,
                // and the new identifiers are then added.
                while (n < lbVisibleDevices.Items.Count)
                    if (!VisibleDevices.ContainsKey(((TextBlock)lbVisibleDevices.Items[n]).Text)) lbVisibleDevices.Items.RemoveAt(n);
                    else n++;

                foreach (string Id in VisibleDevices.Keys)
                {
                    bool exist = false;
                    foreach (TextBlock Item in lbVisibleDevices.Items) if (Item.Text == Id) exist = true;
                    
                    if (!exist)
                    {
                        TextBlock tb = new TextBlock();
                        tb.Text = Id;
                        // Each new entry can be dragged out of the list; see tbMouseMove.
                        tb.MouseMove += this.tbMouseMove;
                        lbVisibleDevices.Items.Add(tb);
                    }
                }
            }

            // The tray icon is hidden before closing so it does not stay behind in the
            // notification area.
            if (this.CloseFlag)
            {
                NotifyIcon.Visible = false;
                Close();
            }
        }

        private void tbMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            if (tb != null)
            {
                // Dragging with the left button held starts a copy drag that carries the
                // identifier text.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed) DragDrop.DoDragDrop(tb, tb.Text, System.Windows.DragDropEffects.Copy);
            }
            lbVisibleDevices.SelectedItem = sender;
        }

        /// <summary>
        /// Safe to call from any thread: the line is queued under LoggerLock for the UI, and it is
        /// also sent to the local UDP log receiver.
        /// </summary>
        private void Log(string Message)
        {
            lock (LoggerLock)
            {
                LogStack.Add(DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff") + ": " + Message);
            }

            UdpLog(Message, "EldaTo|WiFi pressure");
        }

        private void Log(string Message, params object[] Args)
        {
            Log(string.Format(Message, Args));
        }

        private static Encoding ExtendedASCII = Encoding.GetEncoding("iso-8859-1");
        private static IPEndPoint ipSend = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 10257);

        public static void UdpLog(string message, string labels = null)
        {
            string t = "\"Time\":\"" + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff") + "\"";

            // Labels split on '|': "EldaTo|WiFi pressure" becomes ,"Labels":["EldaTo","WiFi
            // pressure"].
            if (labels != null && !string.IsNullOrWhiteSpace(labels))
            {
                string[] label = labels.Split('|');
                labels = "";
                foreach (var item in label)
                {
                    if (labels != "") labels += ",";
                    labels += "\"" + item.Trim() + "\"";
                }
                labels = ",\"Labels\":[" + labels + "]";
            }
            else labels = "";

            // Backslashes are escaped first so the backslashes added for quotes and line breaks
            // are not doubled again.
            message = ",\"Message\":\"" + message.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + "\"";

            // ISO-8859-1 has no ő or ű, so the encoder replaces such characters.
            byte[] packet = ExtendedASCII.GetBytes("text{" + t + labels + message + "}");

            Thread logsend = new Thread(() =>
            {
                udp.Send(packet, packet.Length, ipSend);
            })
            { IsBackground = true };

            logsend.Start();
        }

        private void btnClearLog_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the shown lines. Lines still queued in LogStack appear on the next tick.
            lbLog.Items.Clear();
        }
    }
}
