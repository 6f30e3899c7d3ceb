/*
 * Turns a serial port into a packet stream for device classes built on it. After InitPort sets the
 * port up, ConnectAsync opens it and starts two background threads: PortReadWorker chains
 * asynchronous reads that append raw bytes to RxByteFifo, and PacketReadWorker cuts those bytes
 * into packets and queues them in RxPacketFifo. The framing comes from a subclass's
 * GetFirstPacket, or else from StartChar, StopChar and PacketSize. The Talk methods write a
 * request and poll RxPacketFifo until a matching packet arrives or a deadline passes, and
 * CloseAsync stops both threads and resets the statistics. Static helpers list COM port names,
 * using WMI to tell wired ports from Bluetooth ports.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Management;
using System.Threading.Tasks;
using EldaTo.Toolbox;
using EldaTo.Log;

namespace EldaTo.Devices
{
    /// <summary>
    /// Serial device
    /// </summary>
    public class SerialDevice : Device
    {
        /// <summary>
        /// Backing fields for the notifying properties below; each is written only through
        /// SetAndNotify in its property setter.
        /// </summary>
        private string _ComPort;
        private TrafficLogMode _ReceivedDataLogMode;
        private int _ByteBufferLoad;
        private int _PacketBufferLoad;
        private int _DataFrequency;

        /// <summary>
        /// Serial port
        /// </summary>
        protected readonly SerialPort Port;

        /// <summary>
        /// Start character for receiving packages
        /// </summary>
        protected char? StartChar;

        /// <summary>
        /// Stop character for receiving packages
        /// </summary>
        protected char? StopChar;

        /// <summary>
        /// Package size for receiving packages
        /// </summary>
        protected byte PacketSize;

        /// <summary>
        /// Serial thread
        /// </summary>
        private Thread SerialThread;

        /// <summary>
        /// Packet thread
        /// </summary>
        private Thread PacketThread;

        /// <summary>
        /// Packet processing switch
        /// </summary>
        private bool PacketProcessing;

        /// <summary>
        /// Packet frequency (Hz)
        /// </summary>
        public int DataFrequency
        {
            get => _DataFrequency;
            // Written only by UpdateBufferLoad and CloseAsync. It holds the median-filtered count
            // of counted packets seen in the last second.
            private set => SetAndNotify<int>(ref value, ref _DataFrequency, nameof(DataFrequency));
        }

        /// <summary>
        /// Packet frequency queue
        /// </summary>
        private Queue<int> dataFrequencyQueue = new Queue<int>();

        /// <summary>
        /// Median filter to filter "jittery" packet frequency
        /// </summary>
        private MedianFilter MedianFilterDataFrequency;

        /// <summary>
        /// Byte array that is used as filter for packet frequency calculation
        /// </summary>
        protected byte[] DataFrequencyPacketFilterStartsWith;

        /// <summary>
        /// Port name with interface type (e. g. USB, BT, ...)
        /// </summary>
        public string ComPort { get => _ComPort; set => SetAndNotify(ref value, ref _ComPort); }

        /// <summary>
        /// Traffic log mode
        /// </summary>
        public TrafficLogMode ReceivedDataLogMode
        {
            get => _ReceivedDataLogMode;
            // Both worker threads read this. ReceivedBytes logs every raw chunk in the read
            // callback, AllPackets logs every cut packet in PacketReadWorker, and any other mode
            // logs neither.
            set => SetAndNotify<TrafficLogMode>(ref value, ref _ReceivedDataLogMode, nameof(ReceivedDataLogMode));
        }

        /// <summary>
        /// Received byte fifo from port read to packet processor
        /// </summary>
        protected readonly List<byte> RxByteFifo = new List<byte>();

        /// <summary>
        /// Received byte fifo Lock object
        /// </summary>
        protected readonly object RxByteFifoLock = new object();

        /// <summary>
        /// Received byte fifo size
        /// </summary>
        protected readonly int RxByteFifoSize = 1000;

        /// <summary>
        /// Current byte fifo load (0 .. 100 %)
        /// </summary>
        public int ByteBufferLoad { get => _ByteBufferLoad; private set => SetAndNotify(ref value, ref _ByteBufferLoad); }

        /// <summary>
        /// Received packages fifo from packet processor to command
        /// </summary>
        protected readonly List<byte[]> RxPacketFifo = new List<byte[]>();

        /// <summary>
        /// Received packages fifo Lock object
        /// </summary>
        protected readonly object RxPacketFifoLock = new object();

        /// <summary>
        /// Received packages fifo size
        /// </summary>
        protected readonly int RxPacketFifoSize = 100;

        /// <summary>
        /// Current packet fifo load (0 .. 100 %)
        /// </summary>
        public int PacketBufferLoad { get => _PacketBufferLoad; private set => SetAndNotify(ref value, ref _PacketBufferLoad); }

        /// <summary>
        /// Constructor
        /// </summary>
        public SerialDevice(): base()
        {
            Name = nameof(SerialDevice);
            Port = new SerialPort();
            // Ten samples, each the one-second packet count at an update. The filter starts full
            // of zeros, so after three updates of 20 the sorted stack still has zeros at positions
            // four and five, and DataFrequency reads 0 until six updates have arrived.
            MedianFilterDataFrequency = new MedianFilter(10);
            ReceivedDataLogMode = TrafficLogMode.AllPackets;
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="PortName">Port name</param>
        public SerialDevice(string PortName) : this()
        {
            // The chained this() call runs first, so Port exists before InitPort uses it. The bool
            // result is not checked, so an empty name leaves the port's settings unchanged.
            InitPort(PortName);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="PortName">Port name</param>
        /// <param name="BaudRate">Baud rate</param>
        public SerialDevice(string PortName, int BaudRate) : this()
        {
            InitPort(PortName, BaudRate);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="PortName">Port name</param>
        /// <param name="BaudRate">Baud rate</param>
        /// <param name="Parity">Parity</param>
        /// <param name="DataBits">Data bits</param>
        /// <param name="StopBits">Stop bits</param>
        public SerialDevice(string PortName, int BaudRate, Parity Parity, int DataBits, StopBits StopBits) : this()
        {
            InitPort(PortName, BaudRate, Parity, DataBits, StopBits);
        }

        /// <summary>
        /// Init serial port
        /// </summary>
        /// <param name="PortName">Port name</param>
        /// <returns>TRUE if initialized</returns>
        public virtual bool InitPort(string PortName)
        {
            // The defaults are 9600 baud, no parity, 8 data bits and one stop bit.
            return InitPort(PortName, (int)Baud.b9600, Parity.None, 8, StopBits.One);
        }

        /// <summary>
        /// Init serial port
        /// </summary>
        /// <param name="PortName">Port name</param>
        /// <param name="BaudRate">Baud rate</param>
        /// <returns>TRUE if initialized</returns>
        public virtual bool InitPort(string PortName, int BaudRate)
        {
            return InitPort(PortName, BaudRate, Parity.None, 8, StopBits.One);
        }

        /// <summary>
        /// Init serial port
        /// </summary>
        /// <param name="PortName">Port name</param>
        /// <param name="BaudRate">Baud rate</param>
        /// <param name="Parity">Parity</param>
        /// <param name="DataBits">Data bits</param>
        /// <param name="StopBits">Stop bits</param>
        /// <returns>TRUE if initialized</returns>
        public virtual bool InitPort(string PortName, int BaudRate, Parity Parity, int DataBits, StopBits StopBits)
        {
            // An open port is never reconfigured; the call returns false and changes nothing.
            if (Port == null || Port.IsOpen)
            {
                return false;
            }

            if (String.IsNullOrEmpty(PortName))
            {
                return false;
            }

            // The SerialPort setters can throw on values they reject. Any exception gives false,
            // but the settings assigned before it stay applied: if BaudRate throws, the new
            // PortName is already set.
            try
            {
                Port.PortName = PortName;                                                   // Port
                Port.BaudRate = BaudRate;                                                       // Baudrate
                Port.Parity = Parity;                                                           // Parity
                Port.DataBits = DataBits;                                                       // Databits
                Port.StopBits = StopBits;                                                       // StopBits
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Connect to device
        /// </summary>
        public async override Task ConnectAsync()
        {
            // Steps run in order: open the port and start the threads, ask the subclass whether
            // the device answers, then let the base class finish. A failure at either step goes
            // through DisconnectAsync, which also stops threads that were already started.
            ConnectionStatus = ConnectionStatus.Connecting;

            if (await OpenAsync())
            {
                if (await CheckConnectionAsync())
                {
                    await base.ConnectAsync();
                }
                else
                {
                    await DisconnectAsync();
                }
            }
            else
            {
                await DisconnectAsync();
            }
        }

        /// <summary>
        /// Disconnect from device
        /// </summary>
        public async override Task DisconnectAsync()
        {
            // The port and its threads are shut down before the base class handles its part of the
            // disconnect.
            await CloseAsync();
            await base.DisconnectAsync();
        }

        #region alle wo die COM-Port suche nutzen

        /// <summary>
        /// Get serial port names
        /// Does additional search for outgoing available bluetooth serial ports to get all available ports
        /// because "SerialPort.GetPortNames" does only give incomming available ports
        /// </summary>
        /// <returns>Port name list</returns>
        public static async Task<List<string>> GetSerialPortNamesAsync(SerialPortMedium medium = SerialPortMedium.All)
        {
            // The WMI queries block, so the whole search runs on a pool thread.
            return await Task.Run<List<string>>(() =>
            {
                // Incoming available ports (all)
                List<int> allIncomingPorts = GetPortNumbers(SerialPort.GetPortNames());

                // Get bluetooth ports
                List<int> allBluetoothPorts = GetPortNumbers(GetBluetoothSerialPorts(false));

                // Ports that are no bluetooth ports are wire ports / usb ports
                List<int> wirePorts = allIncomingPorts.Except(allBluetoothPorts).ToList();

                // Outgoing available bluetooth ports
                List<int> bluetoothPorts = GetPortNumbers(GetBluetoothSerialPorts(true));

                // Worked example: the system reports COM1, COM3 and COM5, and all Bluetooth ports
                // are COM5 and COM6. Wire ports are then COM1 and COM3, and if only COM6 is linked
                // to a device, All yields COM1, COM3 and COM6.
                if (medium == SerialPortMedium.Wire)
                {
                    return GetPortNames(wirePorts);
                }
                else if (medium == SerialPortMedium.Bluetooth)
                {
                    return GetPortNames(bluetoothPorts);
                }
                else
                {
                    List<int> ports = wirePorts.Union(bluetoothPorts).ToList();
                    ports.Sort();
                    return GetPortNames(ports);
                }
            });
        }

        /// <summary>
        /// Keeps only names that start with COM in any letter case and have more than three
        /// characters. It parses the leading digits after COM, so "com12x" gives 12, while "COMx"
        /// leaves an empty string and is skipped.
        /// </summary>
        internal static List<int> GetPortNumbers(string[] portNames)
        {
            List<int> result = new List<int>();
            foreach (string str in portNames)
            {
                if (str.ToUpper().StartsWith("COM") && (str.Length > 3))
                {
                    string portNum = str.ToUpper().Substring(3);
                    int i = 0;
                    while (i < portNum.Length)
                    {
                        // The character is compared as a code point against the range for the
                        // digits 0 to 9. Remove(i) cuts everything from the first non-digit, which
                        // also ends the loop.
                        if ((Convert.ToInt16(portNum[i]) >= 0x30 && Convert.ToInt16(portNum[i]) <= 0x39)) //0..9
                        {
                            i++;
                        }
                        else
                        {
                            portNum = portNum.Remove(i);
                        }
                    }

                    if (portNum != "")
                    {
                        try
                        {
                            // A number too large for int throws and is silently skipped.
                            // Duplicates are added only once.
                            int portNumber = Convert.ToInt32(portNum);
                            if (!result.Contains(portNumber))
                            {
                                result.Add(portNumber);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // The result is always ascending and free of duplicates, which is what lets the Except
            // and Union calls above combine lists cleanly.
            result.Sort();
            return result;
        }

        internal static List<int> GetPortNumbers(List<string> portNames)
        {
            return GetPortNumbers(portNames.ToArray());
        }

        /// <summary>
        /// Turns numbers back into names, so 7 becomes "COM7", in the order given.
        /// </summary>
        internal static List<string> GetPortNames(List<int> portNumbers)
        {
            List<string> result = new List<string>();
            foreach (int port in portNumbers)
            {
                result.Add("COM" + port.ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns the text after the last underscore. With no underscore, LastIndexOf gives -1,
        /// the start becomes 0, and the whole string is returned.
        /// </summary>
        internal static string ExtractBluetoothMacAddress(string pnpDeviceID)
        {
            int lastIndexOfUnderscore = pnpDeviceID.LastIndexOf('_') + 1;
            return pnpDeviceID.Substring(lastIndexOfUnderscore);
        }

        /// <summary>
        /// Returns the text between the last '&amp;' and the last '_'. For "X&amp;ABC_1", the start
        /// is 1+1=2 and the length is 5-2=3, which gives "ABC".
        /// </summary>
        internal static string ExtractBluetoothDeviceAddress(string pnpDeviceID)
        {
            int lastIndexOfAmpersand = pnpDeviceID.LastIndexOf('&') + 1;
            int lastIndexOfUnderscore = pnpDeviceID.LastIndexOf('_') - lastIndexOfAmpersand;
            return pnpDeviceID.Substring(lastIndexOfAmpersand, lastIndexOfUnderscore);
        }

        /// <summary>
        /// Returns the text inside the first pair of parentheses, so "Link (COM7)" gives "COM7".
        /// </summary>
        internal static string GetBetween(string name)
        {
            int nStart = name.IndexOf('(');
            int nEnd = name.IndexOf(')');
            return name.Substring(nStart + 1, nEnd - nStart - 1);
        }

        internal static List<string> GetBluetoothSerialPorts(bool outgoingOnly)
        {
            // Find serial bluetooth ports (outgoing only: linked to an available bluetooth device)
            List<string> foundSerialBluetoothPorts = new List<string>();
            // One WMI query fetches two kinds of Win32_PnPEntity. The first are Ports-class
            // entries whose name contains COM and whose device ID contains BTHENUM. The second are
            // Bluetooth-class entries whose device ID contains BTHENUM followed by a literal
            // backslash and DEV.
            ManagementObjectCollection pnpEntities = new ManagementObjectSearcher("SELECT PNPClass, PNPDeviceID, Name, HardwareID FROM Win32_PnPEntity WHERE (Name LIKE '%COM%' AND PNPDeviceID LIKE '%BTHENUM%' AND PNPClass = 'Ports') OR (PNPClass = 'Bluetooth' AND PNPDeviceID LIKE '%BTHENUM\\\\DEV%')").Get();

            List<ManagementObject> btCOMs = new List<ManagementObject>();
            List<ManagementObject> btDevices = new List<ManagementObject>();
            foreach (ManagementObject device in pnpEntities)
            {
                // PNPClass splits the result set into Bluetooth devices and their COM port
                // entries.
                if (device["PNPClass"].ToString() == "Bluetooth")
                {
                    btDevices.Add(device);
                }
                else if (device["PNPClass"].ToString() == "Ports")
                {
                    btCOMs.Add(device);
                }
            }

            // In outgoing mode a COM port is kept only when its ID segment between the last '&'
            // and '_' equals the text after the last '_' in some Bluetooth device's ID. A port
            // matching several devices is added once per match; GetPortNumbers later removes the
            // duplicates.
            if (outgoingOnly)
            {
                foreach (ManagementObject btDevice in btDevices)
                {
                    foreach (ManagementObject btCOM in btCOMs)
                    {
                        string pnpDeviceID = btCOM["PNPDeviceID"].ToString();
                        string mac1 = ExtractBluetoothMacAddress(btDevice["PNPDeviceID"].ToString());
                        string mac2 = ExtractBluetoothDeviceAddress(pnpDeviceID);
                        if (mac1 == mac2)
                        {
                            foundSerialBluetoothPorts.Add(GetBetween(btCOM["Name"].ToString()));
                        }
                    }
                }
            }
            else
            {
                // Otherwise every Bluetooth COM entry is listed, whether or not a device is
                // linked.
                foreach (ManagementObject btCOM in btCOMs)
                {
                    foundSerialBluetoothPorts.Add(GetBetween(btCOM["Name"].ToString()));
                }
            }

            return foundSerialBluetoothPorts;
        }
        #endregion

        /// <summary>
        /// Descendants may override CheckConnection to implement function call to check availability.
        /// </summary>
        /// <returns>TRUE if device is available</returns>
        protected async virtual Task<bool> CheckConnectionAsync()
        {
            // The default always reports the device as reachable, so ConnectAsync succeeds
            // whenever the port opens.
            await Task.CompletedTask;
            return true;
        }

        #region Serial port StartUp/ShutDown
        /// <summary>
        /// StartUp serial connection
        /// </summary>
        /// <returns>TRUE if activated</returns>
        protected async Task<bool> OpenAsync()
        {
            // The port's setup must already be done; this method only opens the port and starts
            // the workers.
            if (Port == null)
            {
                return false;
            }

            if (Port.IsOpen)
            {
                // An already open port returns true without starting a second pair of threads.
                return true;
            }

            try
            {
                // Clear buffers
                RxByteFifo.Clear();
                // Both FIFOs are emptied before the threads start, so no packet from an earlier
                // session is handed to TalkBytesAsync.
                RxPacketFifo.Clear();

                await Util.RunActionAsync(() =>
                {
                    Port.Open();
                    // Bytes left in the driver's buffers are discarded right after opening, so the
                    // first packet is built from fresh input only.
                    Port.DiscardInBuffer();
                    Port.DiscardOutBuffer();
                });

                Log.Log.Add("Serial port {0} opened @ {1} baud.", Port.PortName, Port.BaudRate, $"{nameof(LogLabel)}.{Name}");

                SerialThread = new Thread(PortReadWorker) { IsBackground = true };
                SerialThread.Start();

                // The flag must be true before PacketThread starts, because PacketReadWorker's
                // loop exits as soon as it reads false.
                PacketProcessing = true;
                PacketThread = new Thread(PacketReadWorker) { IsBackground = true };
                PacketThread.Start();

                // A short pause before reporting success lets both threads get going.
                await Task.Delay(50);
                return true;
            }
            catch
            {
                // Any exception from opening or starting the threads is logged as a warning, and
                // the method returns false.
                Log.Log.Add("Cannot open serial port {0} @ {1} baud.", Port.PortName, Port.BaudRate, $"{nameof(LogLabel)}.{Name}", LogLabel.Warning);
            }

            return false;
        }

        /// <summary>
        /// Shutdown serial connection
        /// </summary>
        protected async Task CloseAsync()
        {
            if (Port == null || !Port.IsOpen)
            {
                return;
            }

            // Port.Close runs on its own background thread, so a port that hangs or throws while
            // closing cannot block or fail CloseAsync.
            new Thread(() =>
            {
                // In case of a broken port it may cause an exception to call closeport()
                try
                {
                    Port.Close();
                }
                catch
                {
                }
            })
            { IsBackground = true }.Start();

            // Clearing the flag lets PacketReadWorker leave its loop on its own; the 50 ms pause
            // gives it time to do so.
            PacketProcessing = false;
            await Task.Delay(50);

            // Wait for threads terminated
            if ((PacketThread != null) && (PacketThread.ThreadState != ThreadState.Aborted && PacketThread.ThreadState != ThreadState.Stopped))
            {
                // A packet thread still running is aborted, then polled in a busy loop for at most
                // about 99 ms of TickCount. The forced stop is logged either way.
                PacketThread.Abort();
                int stamp = Environment.TickCount;
                do
                {
                }
                while ((PacketThread.ThreadState != ThreadState.Aborted) && (PacketThread.ThreadState != ThreadState.Stopped) && (Environment.TickCount < stamp + 99)) ;

                Log.Log.Add($"Packet processor thread stopped by force.", $"{nameof(LogLabel)}.{Name}");
            }

            // PortReadWorker returns right after issuing its first BeginRead, so this thread has
            // normally stopped by now. The read chain itself ends in the callback once the port
            // reports closed.
            if ((SerialThread != null) && (SerialThread.ThreadState != ThreadState.Aborted && SerialThread.ThreadState != ThreadState.Stopped))
            {
                SerialThread.Abort();
                int stamp = Environment.TickCount;
                do
                {
                }
                while ((SerialThread.ThreadState != ThreadState.Aborted) && (SerialThread.ThreadState != ThreadState.Stopped) && (Environment.TickCount < stamp + 99)) ;

                Log.Log.Add($"Port reader thread stopped by force.", $"{nameof(LogLabel)}.{Name}");
            }

            dataFrequencyQueue.Clear();
            // The statistics drop to 0 so the displayed frequency and load do not keep the last
            // session's values.
            DataFrequency = ByteBufferLoad = PacketBufferLoad = 0;
        }
        #endregion

        /// <summary>
        /// Talk serial interface parameters
        /// </summary>
        protected class TalkParams
        {
            /// <summary>
            /// Pattern check mode
            /// </summary>
            public PatternCheck patternCheck = PatternCheck.StartsWith;

            /// <summary>
            /// Timeout in ms (to wait for answer)
            /// (TalkBytesAsync, TalkStringAsync, TalkAsync)
            /// </summary>
            public int timeout;

            /// <summary>
            /// Labels for logging
            /// </summary>
            public string[] labels;

            /// <summary>
            /// Message to write on serial interface as byte array
            /// </summary>
            public byte[] messageBytes;

            /// <summary>
            /// Message to write on serial interface as string (converted to messageBytes in TalkStringAsync)
            /// </summary>
            public string messageString;

            /// <summary>
            /// Forces a clear of unmatching bytes in rx fifo
            /// </summary>
            public bool dropNotMatching;

            /// <summary>
            /// Pattern of byte array to wait for as answer (checked by patternCheck)
            /// </summary>
            public byte[] answerPatternBytes;

            /// <summary>
            /// Pattern of string to wait for as answer (converted to answerPatternBytes in TalkStringAsync)
            /// </summary>
            public string answerPatternString;
        }

        #region Talk methods
        /// <summary>
        /// Send and/or receive serial bytes exchange
        /// </summary>
        /// <param name="param">Talk parameters</param>
        /// <returns>Answer packet or null</returns>
        protected async Task<byte[]> TalkBytesAsync(TalkParams param)
        {
            // TX
            if (param.messageBytes != null && param.messageBytes.Length > 0)
            {
                // Write errors are swallowed; the receive phase still runs and simply times out if
                // no answer comes.
                try
                {
                    Log.Log.Add(param.messageBytes, LogLabel.DataOut, param.labels, $"{nameof(LogLabel)}.{Name}");

                    // Any bytes still waiting to be sent are dropped, so only this message goes
                    // out.
                    Port.DiscardOutBuffer();
                    Port.Write(param.messageBytes, 0, param.messageBytes.Length);
                }
                catch
                {
                }
            }

            // No RX
            if (param.timeout < 1)
            {
                // A timeout below 1 means write only, and null is returned at once.
                return null;
            }

            // Answer pattern ok
            if (param.answerPatternBytes != null && param.answerPatternBytes.Length == 0)
            {
                // An empty pattern is treated like no pattern, so any packet is accepted as the
                // answer.
                param.answerPatternBytes = null;
            }

            // RX
            param.timeout += Environment.TickCount;
            // param.timeout now holds an absolute TickCount deadline. For example, timeout 500 at
            // tick 10000 polls until tick 10500, and the caller's TalkParams is changed as a
            // result.
            while (Environment.TickCount <= param.timeout)
            {
                if (RxPacketFifo.Count > 0)
                {
                    byte[] answer = null;

                    if (param.answerPatternBytes == null)
                    {
                        // With no pattern, the oldest queued packet is the answer.
                        answer = RxPacketFifo.First();
                    }
                    else
                    {
                        // Any exception during the scan, such as the list changing while it is
                        // enumerated, leaves answer as it was at that point, and the loop polls
                        // again.
                        try
                        {
                            foreach (byte[] rxPacket in RxPacketFifo)
                            {
                                if (rxPacket != null)
                                {
                                    bool match = true;
                                    // A packet shorter than the pattern can never match.
                                    if (rxPacket.Length < param.answerPatternBytes.Length)
                                    {
                                        match = false;
                                    }
                                    else
                                    {
                                        switch (param.patternCheck)
                                        {
                                            // Prefix match: pattern {0x02,0x41} matches
                                            // {0x02,0x41,0x33} but not {0x41,0x02}.
                                            case PatternCheck.StartsWith:
                                                for (int i = 0; i < param.answerPatternBytes.Length; i++)
                                                {
                                                    if (rxPacket[i] != param.answerPatternBytes[i])
                                                    {
                                                        match = false;
                                                        break;
                                                    }
                                                }
                                                break;

                                            case PatternCheck.Contains:
                                                // Anywhere match: the packet counts when the Pos
                                                // extension returns a non-negative position for the
                                                // pattern.
                                                match = rxPacket.Pos(param.answerPatternBytes) >= 0;
                                                break;

                                            default:
                                                // Any other PatternCheck value never matches.
                                                match = false;
                                                break;
                                        }
                                    }

                                    if (match)
                                    {
                                        answer = rxPacket;
                                        break;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Drop not matching packets (hard reset in rx fifo)
                    if (param.dropNotMatching && RxPacketFifo.Count > 0)
                    {
                        // A drop is logged only when something besides the answer is lost, that
                        // is, when nothing matched or other packets were queued too.
                        if (answer == null || RxPacketFifo.Count > 1)
                        {
                            Log.Log.Add("Not matching dropped.", LogLabel.Info);
                        }

                        lock (RxPacketFifoLock)
                        {
                            // The whole FIFO is cleared, including the answer itself, which is why
                            // no Remove is needed below in this mode.
                            RxPacketFifo.Clear();
                        }
                    }

                    if (answer != null)
                    {
                        if (!param.dropNotMatching)
                        {
                            lock (RxPacketFifoLock)
                            {
                                // Only the matched packet leaves the queue; earlier non-matching
                                // packets stay for later calls.
                                RxPacketFifo.Remove(answer);
                            }
                        }

                        return answer;
                    }
                }
                else
                {
                    // Across looping only
                    await Task.Delay(1);
                }
            }

            // Timeout
            return null;
        }

        /// <summary>
        /// Send and/or receive serial message ExtendedASCII exchange
        /// </summary>
        /// <param name="param">Talk parameters</param>
        /// <returns>Answer or null</returns>
        protected async Task<string> TalkStringAsync(TalkParams param)
        {
            // A null param gets the defaults, whose timeout of 0 means write only.
            if (param == null) { param = new TalkParams(); }

            // No RX
            if (param.timeout < 1)
            {
                param.answerPatternBytes = null;
                // Clearing the pattern string makes the conversion below yield a null pattern when
                // no answer is awaited.
                param.answerPatternString = null;
            }

            // Both byte fields are always rebuilt from the string fields, so bytes set by the
            // caller are replaced. A null or empty string gives null, which skips the write or the
            // pattern.
            param.messageBytes = !String.IsNullOrEmpty(param.messageString) ? Util.ExtendedASCII.GetBytes(param.messageString) : null;
            param.answerPatternBytes = !String.IsNullOrEmpty(param.answerPatternString) ? Util.ExtendedASCII.GetBytes(param.answerPatternString) : null;

            byte[] answer = await TalkBytesAsync(param);
            // An empty packet is reported as no answer, like a timeout.
            if (answer == null || answer.Length == 0)
            {
                return null;
            }
            else
            {
                // Each byte becomes one character through the ExtendedASCII encoding, which is
                // also used to build the request.
                return Util.ExtendedASCII.GetString(answer);
            }
        }

        /// <summary>
        /// Send serial message bytes
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>Answer or null</returns>
        protected async Task<byte[]> TalkAsync(byte[] message)
        {
            // The timeout stays 0, so this overload only writes and always returns null.
            TalkParams param = new TalkParams()
            {
                messageBytes = message,
            };

            return await TalkBytesAsync(param);
        }

        /// <summary>
        /// Talk string
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>Answer or null</returns>
        protected async Task<string> TalkAsync(string message)
        {
            // As above, the timeout is 0, so the string is only sent and the result is always
            // null.
            TalkParams param = new TalkParams()
            {
                messageString = message
            };

            return await TalkStringAsync(param);
        }
        #endregion

        /// <summary>
        /// Get smallest valid packet from fifo
        /// </summary>
        /// <returns>The packet or null</returns>
        protected virtual byte[] GetFirstPacket()
        {
            // This hook lets subclasses do their own framing on the packet thread. Null falls back
            // to start/stop/size framing, and an empty array means no packet this pass. It is
            // called without RxByteFifoLock held, while the read callback may append under that
            // lock.
            return null;
        }

        /// <summary>
        /// Starts a chain of asynchronous reads and returns. Each callback stores its bytes and
        /// then issues the next BeginRead, so the chain lives until the port closes, not inside
        /// this thread.
        /// </summary>
        private void PortReadWorker()
        {
            Log.Log.Add("Port reader thread started.", $"{nameof(LogLabel)}.{Name}");

            // Only one read is outstanding at a time, so this single buffer is reused by every
            // read in the chain.
            byte[] buffer = new byte[RxByteFifoSize];
            void ReadCallback(IAsyncResult ar)
            {
                try
                {
                    // EndRead throws once the port has closed. The exception is swallowed, and the
                    // IsOpen check below then ends the chain.
                    int length = Port.BaseStream.EndRead(ar);
                    byte[] data = new byte[length];
                    Buffer.BlockCopy(buffer, 0, data, 0, length);

                    lock (RxByteFifoLock)
                    {
                        // Bytes are appended under the lock that PacketReadWorker takes when it
                        // removes bytes.
                        RxByteFifo.AddRange(data);
                    }

                    if (ReceivedDataLogMode == TrafficLogMode.ReceivedBytes)
                    {
                        Log.Log.Add(data, LogLabel.DataIn, $"{nameof(LogLabel)}.{Name}");
                    }
                }
                catch
                {
                }

                if (Port != null && Port.IsOpen)
                {
                    try
                    {
                        // A failure to start the next read ends the chain without a log entry.
                        Port.BaseStream.BeginRead(buffer, 0, buffer.Length, ReadCallback, null);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    Log.Log.Add("Port reader thread stopped smoothly.", $"{nameof(LogLabel)}.{Name}");
                }
            }

            if (Port != null && Port.IsOpen)
            {
                // The first read is issued here; every later read is issued from ReadCallback.
                Port.BaseStream.BeginRead(buffer, 0, buffer.Length, ReadCallback, null);
            }
            else
            {
                Log.Log.Add("Port reader thread stopped smoothly.", $"{nameof(LogLabel)}.{Name}");
            }
        }

        private void PacketReadWorker()
        {
            // int.MinValue makes the first formed packet update the statistics at once.
            int lastBufferLoadUpdate = int.MinValue;
            Log.Log.Add("Packet processor thread started.", $"{nameof(LogLabel)}.{Name}");

            while (PacketProcessing)
            {
                // The loop polls with 1 ms sleeps instead of waiting on a signal from the reader.
                if (RxByteFifo.Count > 0)
                {
                    try
                    {
                        // Packet from packet class
                        byte[] newPacket = GetFirstPacket();

                        // Packet from bytes
                        if (newPacket == null)
                        {
                            // StartChar and StopChar
                            if (!StartChar.HasValue || RxByteFifo.First() == (byte)StartChar.Value)
                            {
                                // int.MinValue marks that no stop character is configured, which
                                // is distinct from IndexOf's -1 for one that has not arrived yet.
                                int stopCharIndex = int.MinValue;
                                if (StopChar != null)
                                {
                                    stopCharIndex = RxByteFifo.IndexOf((byte)StopChar.Value);
                                }
                                // The whole FIFO becomes one packet when no stop character is set
                                // or when the first stop character is the last byte. For example,
                                // {S,a,b,E} gives one packet of four bytes.
                                if (StopChar == null || stopCharIndex == RxByteFifo.Count - 1)
                                {
                                    lock (RxByteFifoLock)
                                    {
                                        newPacket = RxByteFifo.ToArray();
                                        RxByteFifo.Clear();
                                    }
                                }
                                else if (stopCharIndex >= 0)
                                {
                                    // With a stop character inside the buffer, the packet runs up
                                    // to and including the first one. {S,a,E,S,b} gives {S,a,E}
                                    // and leaves {S,b}; if none has arrived, nothing is cut and
                                    // more bytes are awaited.
                                    newPacket = RxByteFifo.GetRange(0, stopCharIndex + 1).ToArray();
                                    lock (RxByteFifoLock)
                                    {
                                        RxByteFifo.RemoveRange(0, stopCharIndex + 1);
                                    }
                                }
                            }
                            else
                            {
                                // When the first byte is not the start character, leading bytes
                                // are discarded up to the next start character, so {x,y,S,a}
                                // becomes {S,a}. With no start character anywhere, everything is
                                // dropped.
                                int startCharIndex = RxByteFifo.IndexOf((byte)StartChar.Value);
                                if (startCharIndex < 0)
                                {
                                    lock (RxByteFifoLock)
                                    {
                                        RxByteFifo.Clear();
                                    }
                                }
                                else
                                {
                                    lock (RxByteFifoLock)
                                    {
                                        RxByteFifo.RemoveRange(0, startCharIndex);
                                    }
                                }
                            }

                            // Fixed packet size
                            if (PacketSize > 0 && RxByteFifo.Count >= PacketSize)
                            {
                                // Fixed-size framing takes the first PacketSize bytes once enough
                                // have queued. PacketSize 8 with 11 bytes queued takes 8 and
                                // leaves 3.
                                newPacket = RxByteFifo.GetRange(0, PacketSize).ToArray();
                                lock (RxByteFifoLock)
                                {
                                    RxByteFifo.RemoveRange(0, PacketSize);
                                }
                            }
                        }
                        else if (newPacket.Length == 0)
                        {
                            // An empty packet from GetFirstPacket counts as no packet.
                            newPacket = null;
                        }

                        // Add packet
                        if (newPacket != null)
                        {
                            lock (RxPacketFifoLock)
                            {
                                // Use queue mode meaning error packets at fifo limit
                                // are to be replaced by new packets.
                                if (RxPacketFifo.Count == RxPacketFifoSize)
                                {
                                    // At capacity the oldest packet is dropped, so the newest
                                    // input wins.
                                    RxPacketFifo.RemoveAt(0);
                                }
                                else if (RxPacketFifo.Count > RxPacketFifoSize)
                                {
                                    // Above capacity the list is trimmed so the count ends at the
                                    // limit after adding. With 103 queued and a limit of 100, 4
                                    // are removed, leaving 99, and the add brings it to 100.
                                    RxPacketFifo.RemoveRange(0, RxPacketFifo.Count - RxPacketFifoSize + 1);
                                }

                                RxPacketFifo.Add(newPacket);
                            }

                            if (ReceivedDataLogMode == TrafficLogMode.AllPackets)
                            {
                                Log.Log.Add(newPacket, LogLabel.DataIn, $"{nameof(LogLabel)}.{Name}");
                            }

                            // Calculate new packet frequency
                            if (DataFrequencyPacketFilterStartsWith == null || newPacket.Pos(DataFrequencyPacketFilterStartsWith) >= 0)
                            {
                                // This is a sliding one-second window. Ticks older than now minus
                                // 1000 are dequeued, so Count is the number of counted packets in
                                // the last second. When the filter bytes are set, only packets
                                // containing them somewhere are counted.
                                int now = Environment.TickCount;
                                dataFrequencyQueue.Enqueue(Environment.TickCount);
                                while (dataFrequencyQueue.Count > 0 && dataFrequencyQueue.Peek() < now - 1000)
                                {
                                    dataFrequencyQueue.Dequeue();
                                }
                            }

                            // Called only after a packet is formed; the method itself limits how
                            // often the values change.
                            UpdateBufferLoad(ref lastBufferLoadUpdate);
                        }
                        else
                        {
                            // A pass that formed no packet sleeps, so partial input does not make
                            // the loop spin.
                            Thread.Sleep(1);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception is logged, and the loop keeps running.
                        Log.Log.Add(e);
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }

            // Reached only after CloseAsync clears PacketProcessing, not when the thread is
            // aborted.
            Log.Log.Add("Packet processor thread stopped smoothly.", $"{nameof(LogLabel)}.{Name}");
        }

        /// <summary>
        /// Refreshes the statistics at most every 100 ms. The second condition handles TickCount
        /// wrapping to a negative value, which would otherwise stall updates for a long time.
        /// </summary>
        private void UpdateBufferLoad(ref int lastBufferLoadUpdate)
        {
            if (Environment.TickCount > lastBufferLoadUpdate + 100 || Environment.TickCount < lastBufferLoadUpdate)
            {
                // The current one-second count goes through the median filter, so one burst or gap
                // barely moves DataFrequency.
                DataFrequency = (int)MedianFilterDataFrequency.Filtered(dataFrequencyQueue.Count);
                // Loads are percentages of capacity: 25 queued packets of 100 give 25, and 250
                // queued bytes of 1000 give 25.
                PacketBufferLoad = (int)((float)RxPacketFifo.Count / RxPacketFifoSize * 100f);
                ByteBufferLoad = (int)((float)RxByteFifo.Count / RxByteFifoSize * 100f);
                lastBufferLoadUpdate = Environment.TickCount;
            }
        }
    }
}
