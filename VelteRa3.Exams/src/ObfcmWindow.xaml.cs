/*
 * Reads a VIN and a set of numeric totals from a vehicle through a serial adapter and shows them
 * in bound dependency properties. Start launches MainCycle on a background thread. MainCycle opens
 * the port and starts an asynchronous read loop that appends incoming bytes to a shared fifo. It
 * then runs Connect, SearchProtocol and ReadAllData, each of which dispatches to adapter-specific
 * code chosen by the ObfcmObdType given to the constructor. Every exchange is a PortWrite, which
 * empties the port buffers and fifo, followed by a PortRead, which sleeps a fixed time and takes
 * whatever the fifo holds. Results reach the UI only through Dispatcher.BeginInvoke, and after a
 * full success an ObfcmMeasure is built there and Save is shown.
 */
using EldaTo;
using EldaTo.Hardware;
using EldaTo.Visual;
using System;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Serialization.Json;
using System.Windows.Threading;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Interaction logic for ObfcmWindow.xaml
    /// </summary>
    public partial class ObfcmWindow : Window
    {
        /// <summary>
        /// Result of the last run. It is null until ReadAllData succeeds or btnTeszt_Click loads a
        /// file, and Start and Window_Closing reset it to null. So it is still set after the window
        /// closes only when Save closed it.
        /// </summary>
        public ObfcmMeasure measure = null;
        /// <summary>
        /// When false, Log returns at once and WriteLog is never raised.
        /// </summary>
        private bool logEnabled = false;
        /// <summary>
        /// Selects the adapter dialect in Connect, SearchProtocol and ReadAllData. None makes all
        /// three return false, so a run stops at the connect stage.
        /// </summary>
        private ObfcmObdType obd = ObfcmObdType.None;

        /// <summary>
        /// Tags a log entry. None writes the text as one line; In and Out write a hex dump with an
        /// RX or TX prefix plus a printable-character line beneath it.
        /// </summary>
        private enum Direction
        {
            None,
            In,
            Out,
        } 
        /// <summary>
        /// Raised by Log with one line, or two for port traffic, and only while logEnabled is true.
        /// Handlers run on whichever thread called Log, which is MainCycle's thread for most
        /// messages.
        /// </summary>
        public event EventHandler<TextEventArgs> WriteLog = null;

        #region DP connStatus
        /// <summary>
        /// The three status strings are set from MainCycle through the dispatcher: a progress text
        /// when a stage begins, "OK" when it passes and "Hiba!" when it fails. Start clears them to
        /// null.
        /// </summary>
        public string connStatus
        {
            get { return (string)this.GetValue(connStatusProperty); }
            set { this.SetValue(connStatusProperty, value); }
        }
        public static readonly DependencyProperty connStatusProperty =
            DependencyProperty.Register("connStatus", typeof(string), typeof(ObfcmWindow), new UIPropertyMetadata(null));
        #endregion
        #region DP protStatus
        public string protStatus
        {
            get { return (string)this.GetValue(protStatusProperty); }
            set { this.SetValue(protStatusProperty, value); }
        }
        public static readonly DependencyProperty protStatusProperty =
            DependencyProperty.Register("protStatus", typeof(string), typeof(ObfcmWindow), new UIPropertyMetadata(null));
        #endregion
        #region DP dataStatus
        public string dataStatus
        {
            get { return (string)this.GetValue(dataStatusProperty); }
            set { this.SetValue(dataStatusProperty, value); }
        }
        public static readonly DependencyProperty dataStatusProperty =
            DependencyProperty.Register("dataStatus", typeof(string), typeof(ObfcmWindow), new UIPropertyMetadata(null));
        #endregion
        #region DP time
        /// <summary>
        /// Stamp of the readout, queued by ReadAllData before any query is sent. MainCycle reads
        /// time.Value when building the measure, which works because that dispatcher call is queued
        /// after the one that sets it.
        /// </summary>
        public DateTime? time
        {
            get { return (DateTime?)this.GetValue(TimeProperty); }
            set { this.SetValue(TimeProperty, value); }
        }
        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register("time", typeof(DateTime?), typeof(ObfcmWindow), new UIPropertyMetadata(null));
        #endregion
        #region DP vin
        /// <summary>
        /// Set by either reader to the first 17 characters of the decoded reply to its first query.
        /// </summary>
        public string vin
        {
            get { return (string)this.GetValue(vinProperty); }
            set { this.SetValue(vinProperty, value); }
        }
        public static readonly DependencyProperty vinProperty =
            DependencyProperty.Register("vin", typeof(string), typeof(ObfcmWindow), new UIPropertyMetadata(null));
        #endregion
        #region DP kmSum
        /// <summary>
        /// The numeric defaults are written as 0.0 because a dependency property default must match
        /// the registered type exactly; an int 0 would be rejected at registration.
        /// </summary>
        public double kmSum
        {
            get { return (double)this.GetValue(kmSumProperty); }
            set { this.SetValue(kmSumProperty, value); }
        }
        public static readonly DependencyProperty kmSumProperty =
            DependencyProperty.Register("kmSum", typeof(double), typeof(ObfcmWindow), new UIPropertyMetadata(0.0));
        #endregion
        #region DP literSum
        public double literSum
        {
            get { return (double)this.GetValue(literSumProperty); }
            set { this.SetValue(literSumProperty, value); }
        }
        public static readonly DependencyProperty literSumProperty =
            DependencyProperty.Register("literSum", typeof(double), typeof(ObfcmWindow), new UIPropertyMetadata(0.0));
        #endregion
        #region DP kmDischargeEngineOff
        public double kmDischargeEngineOff
        {
            get { return (double)this.GetValue(kmDischargeEngineOffProperty); }
            set { this.SetValue(kmDischargeEngineOffProperty, value); }
        }
        public static readonly DependencyProperty kmDischargeEngineOffProperty =
            DependencyProperty.Register("kmDischargeEngineOff", typeof(double), typeof(ObfcmWindow), new UIPropertyMetadata(0.0));
        #endregion
        #region DP kmDischargeEngineOn
        public double kmDischargeEngineOn
        {
            get { return (double)this.GetValue(kmDischargeEngineOnProperty); }
            set { this.SetValue(kmDischargeEngineOnProperty, value); }
        }
        public static readonly DependencyProperty kmDischargeEngineOnProperty =
            DependencyProperty.Register("kmDischargeEngineOn", typeof(double), typeof(ObfcmWindow), new UIPropertyMetadata(0.0));
        #endregion
        #region DP literDischarge
        public double literDischarge
        {
            get { return (double)this.GetValue(literDischargeProperty); }
            set { this.SetValue(literDischargeProperty, value); }
        }
        public static readonly DependencyProperty literDischargeProperty =
            DependencyProperty.Register("literDischarge", typeof(double), typeof(ObfcmWindow), new UIPropertyMetadata(0.0));
        #endregion
        #region DP kmCharge
        public double kmCharge
        {
            get { return (double)this.GetValue(kmChargeProperty); }
            set { this.SetValue(kmChargeProperty, value); }
        }
        public static readonly DependencyProperty kmChargeProperty =
            DependencyProperty.Register("kmCharge", typeof(double), typeof(ObfcmWindow), new UIPropertyMetadata(0.0));
        #endregion
        #region DP literCharge
        public double literCharge
        {
            get { return (double)this.GetValue(literChargeProperty); }
            set { this.SetValue(literChargeProperty, value); }
        }
        public static readonly DependencyProperty literChargeProperty =
            DependencyProperty.Register("literCharge", typeof(double), typeof(ObfcmWindow), new UIPropertyMetadata(0.0));
        #endregion
        #region DP kWhSum
        public double kWhSum
        {
            get { return (double)this.GetValue(kWhSumProperty); }
            set { this.SetValue(kWhSumProperty, value); }
        }
        public static readonly DependencyProperty kWhSumProperty =
            DependencyProperty.Register("kWhSum", typeof(double), typeof(ObfcmWindow), new UIPropertyMetadata(0.0));
        #endregion

        /// <summary>
        /// Guards fifo between the read callback, which appends to it, and PortWrite and PortRead
        /// on MainCycle's thread, which clear and drain it.
        /// </summary>
        Object fifoLock = new Object();
        /// <summary>
        /// Configured by the constructor, opened by MainCycle and closed through StartPortClose.
        /// </summary>
        SerialPort port = new SerialPort();
        /// <summary>
        /// Bytes received since the last PortWrite. PortWrite clears it so that PortRead returns
        /// only the reply to the latest command.
        /// </summary>
        List<byte> fifo = new List<byte>();
        /// <summary>
        /// ISO-8859-1 maps each byte 0–255 to the char with the same code and back. That keeps
        /// commands built with (char) values, the checksums, and the character offsets used by
        /// CapelecExtractData and Str4ToDouble unchanged through the string round trip.
        /// </summary>
        Encoding ExtendedASCII = Encoding.GetEncoding("iso-8859-1");
        /// <summary>
        /// Size of the buffer each asynchronous read fills. A longer reply arrives over several
        /// callbacks, all appended to fifo.
        /// </summary>
        int blockLimit = 1024;
        /// <summary>
        /// readThread runs PortReadCycle and mainThread runs MainCycle. Both are background
        /// threads, and Window_Closing aborts both if they are not already aborted.
        /// </summary>
        Thread readThread, mainThread;

        /// <summary>
        /// Only stores the settings; nothing touches the port until Start.
        /// </summary>
        public ObfcmWindow(ObfcmObdType obd, string port, int baud, bool logEnabled = false)
        {
            InitializeComponent();
            this.obd = obd;
            this.port.PortName = port;
            this.port.BaudRate = baud;
            this.logEnabled = logEnabled;
        }

        /// <summary>
        /// Resets every result and status before a run, so nothing from a previous run can end up
        /// in the next measure. It also disables Start until MainCycle re-enables it and hides Save
        /// until the new run succeeds.
        /// </summary>
        void Start()
        {
            btnStart.IsEnabled = false;
            btnSave.Visibility = Visibility.Hidden;
            measure = null;
            fifo.Clear();
            dataStatus = vin = protStatus = connStatus = null;
            time = null;
            kmSum = literSum = kmDischargeEngineOn = kmDischargeEngineOff = literDischarge = kmCharge = literCharge = kWhSum = 0;

            // Serial exchanges block with Thread.Sleep for up to 8 s each, so they run off the UI
            // thread. As a background thread it does not keep the process alive.
            mainThread = new Thread(MainCycle) { IsBackground = true };
            mainThread.Start();
        }

        /// <summary>
        /// Stages run in a fixed order: open port, start reader, connect, find protocol, read data.
        /// Each stage runs only if the previous one returned true, and its outcome is posted to the
        /// matching status property.
        /// </summary>
        void MainCycle()
        {
            try
            {
                // Dependency properties belong to the UI thread, so every UI update from here goes
                // through BeginInvoke. Queued calls run in order, which keeps the later
                // measure-building lambda behind the value updates.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { connStatus = "Nyit..."; }));
                Log(DateTime.Now, "================================================================================");
                Log(DateTime.Now, "Opening port " + port.PortName + " @ " + port.BaudRate + " for " + obd + " OBD reader...");
                port.Open();
                // The reader must be running before Connect sends its first command, or the
                // replies would never reach fifo.
                readThread = new Thread(PortReadCycle) { IsBackground = true };
                readThread.Start();

                if (Connect())
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { connStatus = "OK"; }));
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { protStatus = "Keres..."; }));

                    if (SearchProtocol())
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => { protStatus = "OK"; }));
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => { dataStatus = "Olvas..."; }));

                        if (ReadAllData())
                        {
                            // Built on the UI thread because it reads the dependency properties.
                            // The BeginInvoke calls queued earlier by ReadAllData have already set
                            // them by the time this one runs.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                dataStatus = "OK";
                                btnSave.Visibility = Visibility.Visible;
                                measure = new ObfcmMeasure()
                                {
                                    time = time.Value,
                                    vin = vin,
                                    kmSum = kmSum,
                                    literSum = literSum,
                                    kmDischargeEngineOn = kmDischargeEngineOn,
                                    kmDischargeEngineOff = kmDischargeEngineOff,
                                    literDischarge = literDischarge,
                                    kmCharge = kmCharge,
                                    literCharge = literCharge,
                                    kWhSum = kWhSum
                                };
                            }));
                        }
                        else
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => { dataStatus = "Hiba!"; }));
                        }
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => { protStatus = "Hiba!"; }));
                    }
                    Thread.Sleep(999);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { connStatus = "Hiba!"; }));
                }
                // The reader is stopped before the port is closed.
                if (readThread != null)
                {
                    readThread.Abort();
                    readThread.Join();
                }
                if (port != null && port.IsOpen)
                {
                    StartPortClose();
                }
                Log(DateTime.Now, "Port closed.");
                // Only a connection status of "OK" is changed to the closed text, so a failure
                // status stays visible.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { if (connStatus == "OK") { connStatus = "Lezárva."; } }));
            }
            catch
            {
                // Any exception in the sequence, including a failed Open, lands here. The port is
                // closed if it is open, and the connection status shows the failure.
                if (port != null && port.IsOpen) { StartPortClose(); }
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { connStatus = "Hiba!"; Log(DateTime.Now, "Unable to open the port."); }));
            }
            // Reached on every path, so Start is usable again after success, failure or an
            // exception.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { btnStart.IsEnabled = true; }));
        }

        /// <summary>
        /// Routes to the adapter-specific connect step. None and unknown values return false, which
        /// MainCycle treats as a failed stage.
        /// </summary>
        bool Connect()
        {
            switch(obd)
            {
                case ObfcmObdType.None: return false;
                case ObfcmObdType.Cap4220: return Cap4220Connect();
                case ObfcmObdType.Cap4250: return Cap4250Connect();
                case ObfcmObdType.EldaTo: return EldaToConnect();
                default: return false;
            }
        }

        bool SearchProtocol()
        {
            switch(obd)
            {
                case ObfcmObdType.None: return false;
                case ObfcmObdType.Cap4220: return Cap4220SearchProtocol();
                case ObfcmObdType.Cap4250: return Cap4250SearchProtocol();
                case ObfcmObdType.EldaTo: return EldaToSearchProtocol();
                default: return false;
            }
        }

        /// <summary>
        /// time is queued before any query so that it precedes the value updates on the dispatcher.
        /// Cap4220 and Cap4250 differ only in connect and protocol search; both read through
        /// CapelecReadAllData.
        /// </summary>
        bool ReadAllData()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { time = DateTime.Now; }));
            switch(obd)
            {
                case ObfcmObdType.None: return false;
                case ObfcmObdType.Cap4220:
                case ObfcmObdType.Cap4250: return CapelecReadAllData();
                case ObfcmObdType.EldaTo: return EldaToReadAllData();
                default: return false;
            }
        }

        /// <summary>
        /// Sends framed FT 0 and FS and discards their replies, then sends FT 1. It accepts the
        /// adapter if that reply, or the reply to one more FS, contains either model string. Each
        /// PortRead(500) is a fixed half-second wait, not a timeout, and a null reply fails the
        /// test.
        /// </summary>
        bool Cap4220Connect()
        {
            PortWrite(CapelecAddCrc(StrToBytes("FT" + (char)0)));
            PortRead(500);
            PortWrite(CapelecAddCrc(StrToBytes("FS")));
            PortRead(500);
            PortWrite(CapelecAddCrc(StrToBytes("FT" + (char)1)));
            string a;
            if ((a = BytesToStr(PortRead(500))) != null && (a.Contains("CAP4200") || a.Contains("CAP4220"))) { return true; }
            PortWrite(CapelecAddCrc(StrToBytes("FS")));
            if ((a = BytesToStr(PortRead(500))) != null && (a.Contains("CAP4200") || a.Contains("CAP4220"))) { return true; }
            return false;
        }

        /// <summary>
        /// Sends FR and waits a full 8 s. A reply containing RUN succeeds, ERR allows one retry,
        /// and anything else, including no reply, fails.
        /// </summary>
        bool Cap4220SearchProtocol()
        {
            PortWrite(CapelecAddCrc(StrToBytes("FR")));
            string r;
            if ((r = BytesToStr(PortRead(8000))) != null && r.Contains("RUN")) { return true; }
            else if (r != null && r.Contains("ERR"))
            {
                PortWrite(CapelecAddCrc(StrToBytes("FR")));
                if ((r = BytesToStr(PortRead(8000))) != null && r.Contains("RUN")) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Sends FS and discards the reply, then accepts the adapter if the reply to FD contains
        /// either model number.
        /// </summary>
        bool Cap4250Connect()
        {
            PortWrite(CapelecAddCrc(StrToBytes("FS")));
            PortRead(500);
            PortWrite(CapelecAddCrc(StrToBytes("FD")));
            string a;
            if ((a = BytesToStr(PortRead(500))) != null && (a.Contains("4250") || a.Contains("4350"))) { return true; }
            return false;
        }

        /// <summary>
        /// Sends FH with 0x80 to start, then polls with FH 0 and a 3 s wait. A 4-character reply
        /// whose third character has bit 0 clear ends the loop: a non-zero value there means found,
        /// while zero restarts once with FH 0x80 and keeps polling. Other lengths, bit 0 set, or no
        /// reply just repeat the poll. Example: third char 0x02 returns true; 0x00 restarts once,
        /// and 0x00 again returns false.
        /// </summary>
        bool Cap4250SearchProtocol()
        {
            bool found = false;
            bool alreadyrepeated = false;
            PortWrite(CapelecAddCrc(StrToBytes("FH" + (char)0x80)));
            PortRead(100);
            bool notfound = false;
            do
            {
                PortWrite(CapelecAddCrc(StrToBytes("FH" + (char)0)));
                string r = BytesToStr(PortRead(3000));
                if (r != null && r.Length == 4 && (r[2] & 1) == 0)
                {
                    notfound = true;
                    if ((r[2]) > 0) { found = true; }
                    else if (!alreadyrepeated)
                    {
                        alreadyrepeated = true;
                        notfound = false;
                        PortWrite(CapelecAddCrc(StrToBytes("FH" + (char)0x80)));
                        PortRead(100);
                    }
                }
            } while(!notfound);
            return found;
        }

        /// <summary>
        /// Each query is Z, 9 and a sub-code byte. A reply counts only if it starts with ZI, has a
        /// non-zero record count at index 2 and a valid trailing checksum, and decodes into the
        /// expected number of fields. The VIN reply and the reply to sub-code 23 are required. The
        /// three later queries fill their values only when they decode, leaving 0 otherwise.
        /// </summary>
        bool CapelecReadAllData()
        {
            bool found = false;
            PortWrite(CapelecAddCrc(StrToBytes("Z" + (char)9 + (char)2)));
            byte[] caprsp_vin = PortRead(2000);
            string s_vin;
            if ((s_vin = BytesToStr(caprsp_vin)) != null && s_vin.Length > 2 && s_vin.StartsWith("ZI") && s_vin[2] > 0 && CapelecCheckCrc(caprsp_vin))
            {
                string[] decoded_vin;
                if ((decoded_vin = CapelecExtractData(s_vin)) != null && decoded_vin.Length == 5)
                {
                    // Five 4-character fields give 20 characters, of which the first 17 are kept.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { vin = String.Concat(decoded_vin).Substring(0, 17); }));
                    PortWrite(CapelecAddCrc(StrToBytes("Z" + (char)9 + (char)23)));
                    byte[] caprsp0 = PortRead(2000);
                    string s0;
                    if ((s0 = BytesToStr(caprsp0)) != null && s0.Length > 2 && s0.StartsWith("ZI") && s0[2] > 0 && CapelecCheckCrc(caprsp0))
                    {
                        string[] decoded0;
                        if ((decoded0 = CapelecExtractData(s0)) != null && decoded0.Length == 4)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                // Fields 1 and 3 carry the values, with one and two implied
                                // decimals; fields 0 and 2 are ignored.
                                kmSum = Str4ToDouble(decoded0[1], 1);
                                literSum = Str4ToDouble(decoded0[3], 2);
                            }));
                            // Only this first totals query decides success; the later queries can
                            // fail without changing the result.
                            found = true;
                            PortWrite(CapelecAddCrc(StrToBytes("Z" + (char)9 + (char)26)));
                            byte[] caprsp1 = PortRead(2000);
                            string s1;
                            if ((s1 = BytesToStr(caprsp1)) != null && s1.Length > 2 && s1.StartsWith("ZI") && s1[2] > 0 && CapelecCheckCrc(caprsp1))
                            {
                                string[] decoded1;
                                if ((decoded1 = CapelecExtractData(s1)) != null && decoded1.Length == 6)
                                {
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        kmDischargeEngineOff = Str4ToDouble(decoded1[1], 1);
                                        kmDischargeEngineOn = Str4ToDouble(decoded1[3], 1);
                                        kmCharge = Str4ToDouble(decoded1[5], 1);
                                    }));
                                }
                                PortWrite(CapelecAddCrc(StrToBytes("Z" + (char)9 + (char)27)));
                                byte[] caprsp2 = PortRead(2000);
                                string s2;
                                if ((s2 = BytesToStr(caprsp2)) != null && s2.Length > 2 && s2.StartsWith("ZI") && s2[2] > 0 && CapelecCheckCrc(caprsp2))
                                {
                                    string[] decoded2;
                                    if ((decoded2 = CapelecExtractData(s2)) != null && decoded2.Length == 4)
                                    {
                                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            literDischarge = Str4ToDouble(decoded2[1], 2);
                                            literCharge = Str4ToDouble(decoded2[3], 2);
                                        }));
                                    }
                                }
                                PortWrite(CapelecAddCrc(StrToBytes("Z" + (char)9 + (char)28)));
                                byte[] caprsp3 = PortRead(2000);
                                string s3;
                                if ((s3 = BytesToStr(caprsp3)) != null && s3.Length > 2 && s3.StartsWith("ZI") && s3[2] > 0 && CapelecCheckCrc(caprsp3))
                                {
                                    string[] decoded3;
                                    if ((decoded3 = CapelecExtractData(s3)) != null && decoded3.Length == 6)
                                    {
                                        Application.Current.Dispatcher.BeginInvoke(new Action(() => { kWhSum = Str4ToDouble(decoded3[1], 1); }));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Sent on every path, including after a failed first query.
            PortWrite(CapelecAddCrc(StrToBytes("FS")));
            PortRead(100);
            return found;
        }

        /// <summary>
        /// raw[2] is the record count n. The length must be 3 header characters, n records of 7 and
        /// a checksum: n*7+4. Record i starts at 3+7i; its first char is a type, its third a
        /// 1-based slot number, and its last four the data. Only records whose type matches the
        /// first record's are stored. The list grows to the highest slot, and null is returned if
        /// any slot stays empty. Example: n=2 needs length 18; filling slots 1 and 2 returns two
        /// strings.
        /// </summary>
        string[] CapelecExtractData(string raw)
        {
            int ln = raw[2];
            List<string> decoded = new List<string>();
            if (raw.Length == ln * 7 + 4)
            {
                byte type = (byte)raw[3];
                for (int i = 0; i < ln; i++)
                {
                    int po = i * 7 + 3;
                    int pos = raw[po + 2];
                    while(decoded.Count < pos) { decoded.Add(null); }
                    if (raw[po] == type) { decoded[pos - 1] = raw.Substring(po + 3, 4); }
                }
                bool nonull = true;
                foreach(string a in decoded) { if (a == null) { nonull = false; } }
                if (nonull) { return decoded.ToArray(); }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Appends the low 8 bits of the byte sum. Example: "FS" is 0x46+0x53=0x99, so 0x99 is
        /// appended. Array.Resize returns a new array, so the caller's array is not the one
        /// returned.
        /// </summary>
        byte[] CapelecAddCrc(byte[] data)
        {
            Int32 len = data.Length;
            Int32 cs = 0;
            foreach (byte a in data)
            {
                cs += a;
            }
            Array.Resize(ref data, len + 1);
            data[len] = (byte)(cs & 0xFF);
            return data;
        }

        /// <summary>
        /// Recomputes that sum over all bytes but the last and compares its low 8 bits with the
        /// last byte.
        /// </summary>
        bool CapelecCheckCrc(byte[] data)
        {
            Int32 cs = 0;
            for (int c = 0; c < data.Length - 1; c++)
            {
                cs += data[c];
            }
            if (data[data.Length - 1] == (byte)(cs & 0xFF)) { return true; }
            return false;
        }

        /// <summary>
        /// The handshake has three steps. The ATZ reply must contain ELM327, and the STSN reply
        /// must yield a 12-digit serial through EldaToExtractSn. Only then is AT@2 sent, and its
        /// reply is checked as described at that step. Any missing or wrong reply returns false.
        /// </summary>
        bool EldaToConnect()
        {
            PortWrite(EldaToAddCrc(StrToBytes("ATZ")));
            string r;
            if ((r = BytesToStr(PortRead(2000))) != null && r.Contains("ELM327"))
            {
                PortWrite(EldaToAddCrc(StrToBytes("STSN")));
                if ((r = BytesToStr(PortRead(1000))) != null && r.StartsWith("STSN"))
                {
                    string sn;
                    if ((sn = EldaToExtractSn(r)) != null)
                    {
                        string password = EldaToCalcPassword(sn);
                        PortWrite(EldaToAddCrc(StrToBytes("AT@2")));
                        // The device passes only if its AT@2 reply carries the same 12 digits that
                        // EldaToCalcPassword derives from its serial number.
                        if ((r = BytesToStr(PortRead(1000))) != null && r.StartsWith("AT@2") && EldaToExtractSn(r) == password) { return true; }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends 01 05 and waits 6 s; a reply containing 41 05 counts as success.
        /// </summary>
        bool EldaToSearchProtocol()
        {
            PortWrite(EldaToAddCrc(StrToBytes("01 05")));
            string r;
            if ((r = BytesToStr(PortRead(6000))) != null && r.Contains("41 05")) { return true; }
            return false;
        }

        /// <summary>
        /// Follows the same chain as CapelecReadAllData, but with text replies. Each reply must
        /// echo the command, must not contain NO DATA, and must end with '&gt;' as checked by
        /// EldaToCheckCrc. The decoded length selects 4-character values at fixed offsets. The
        /// first two replies are required, and ATZ is sent at the end on every path.
        /// </summary>
        bool EldaToReadAllData()
        {
            bool found = false;
            PortWrite(EldaToAddCrc(StrToBytes("09 02")));
            byte[] rsp_vin = PortRead(2000);
            string s_vin;
            if ((s_vin = BytesToStr(rsp_vin)) != null && s_vin.Length > 5 && s_vin.StartsWith("09 02") && !s_vin.Contains("NO DATA") && EldaToCheckCrc(rsp_vin))
            {
                string decoded_vin;
                if ((decoded_vin = EldaToExtractData(s_vin)) != null && decoded_vin.Length >= 17)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { vin = decoded_vin.Substring(0, 17); }));
                    PortWrite(EldaToAddCrc(StrToBytes("09 17")));
                    byte[] rsp0 = PortRead(2000);
                    string s0;
                    if ((s0 = BytesToStr(rsp0)) != null && s0.Length > 5 && s0.StartsWith("09 17") && !s0.Contains("NO DATA") && EldaToCheckCrc(rsp0))
                    {
                        string decoded0;
                        if ((decoded0 = EldaToExtractData(s0)) != null && decoded0.Length == 16)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                // Of 16 decoded characters, the 4 at offsets 4 and 12 are used,
                                // each read as a 32-bit value by Str4ToDouble.
                                kmSum = Str4ToDouble(decoded0.Substring(4, 4), 1);
                                literSum = Str4ToDouble(decoded0.Substring(12, 4), 2);
                            }));
                            found = true;
                            PortWrite(EldaToAddCrc(StrToBytes("09 1A")));
                            byte[] rsp1 = PortRead(2000);
                            string s1;
                            if ((s1 = BytesToStr(rsp1)) != null && s1.Length > 5 && s1.StartsWith("09 1A") && !s1.Contains("NO DATA") && EldaToCheckCrc(rsp1))
                            {
                                string decoded1;
                                if ((decoded1 = EldaToExtractData(s1)) != null && decoded1.Length == 24)
                                {
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        // Of 24 decoded characters, the 4 at offsets 4, 12 and 20
                                        // are used.
                                        kmDischargeEngineOff = Str4ToDouble(decoded1.Substring(4, 4), 1);
                                        kmDischargeEngineOn = Str4ToDouble(decoded1.Substring(12, 4), 1);
                                        kmCharge = Str4ToDouble(decoded1.Substring(20, 4), 1);
                                    }));
                                }
                                PortWrite(EldaToAddCrc(StrToBytes("09 1B")));
                                byte[] rsp2 = PortRead(2000);
                                string s2;
                                if ((s2 = BytesToStr(rsp2)) != null && s2.Length > 5 && s2.StartsWith("09 1B") && !s2.Contains("NO DATA") && EldaToCheckCrc(rsp2))
                                {
                                    string decoded2;
                                    if ((decoded2 = EldaToExtractData(s2)) != null && decoded2.Length == 16)
                                    {
                                        Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                            literDischarge = Str4ToDouble(decoded2.Substring(4, 4), 2);
                                            literCharge = Str4ToDouble(decoded2.Substring(12, 4), 2);
                                        }));
                                    }
                                }
                                PortWrite(EldaToAddCrc(StrToBytes("09 1C")));
                                byte[] rsp3 = PortRead(2000);
                                string s3;
                                if ((s3 = BytesToStr(rsp3)) != null && s3.Length > 5 && s3.StartsWith("09 1C") && !s3.Contains("NO DATA") && EldaToCheckCrc(rsp3))
                                {
                                    string decoded3;
                                    if ((decoded3 = EldaToExtractData(s3)) != null && decoded3.Length == 24)
                                    {
                                        // Only the last 4 of the 24 characters are used here.
                                        Application.Current.Dispatcher.BeginInvoke(new Action(() => { kWhSum = Str4ToDouble(decoded3.Substring(20, 4), 1); }));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            PortWrite(EldaToAddCrc(StrToBytes("ATZ")));
            PortRead(100);
            return found;
        }

        string EldaToExtractData(string raw)
        {
            string[] lines = raw.Split('\r');
            if (lines.Length < 3 || lines[1].Length < 3) { return null; }
            int len;
            if (!int.TryParse(lines[1].Substring(0, 3), System.Globalization.NumberStyles.HexNumber, null, out len)) { return null; }
            // The 3 subtracted here are the 3 bytes skipped by Substring(3, len) below.
            len -= 3;
            string hex = "";
            for (int l = 2; l < lines.Length; l++)
            {
                if (lines[l].Length > 3 && lines[l].Contains(":"))
                {
                    string d = lines[l].Substring(lines[l].IndexOf(":") + 1);
                    while(d.StartsWith(" ")) { d = d.Substring(1); }
                    hex = hex + d;
                }
            }
            if (hex == "") { return null; }
            string[] hd = hex.Trim().Split(' ');
            byte[] bd = new byte[hd.Length];
            for (int i = 0; i < hd.Length; i++) { bd[i] = Convert.ToByte(hd[i], 16); }
            return ExtendedASCII.GetString(bd).Substring(3, len);
        }

        /// <summary>
        /// Appends a carriage return (13) as the command terminator; no checksum is added.
        /// </summary>
        byte[] EldaToAddCrc(byte[] data)
        {
            Int32 len = data.Length;
            Array.Resize(ref data, len + 1);
            data[len] = (byte)13;
            return data;
        }

        /// <summary>
        /// A complete reply ends with '&gt;' (62). A reply cut short by the fixed read wait fails
        /// this test.
        /// </summary>
        bool EldaToCheckCrc(byte[] data)
        {
            if (data[data.Length - 1] == (byte)62) { return true; }
            return false;
        }

        /// <summary>
        /// Takes the 12 characters after the first 5 and returns them only if all are decimal
        /// digits. Input of 18 characters or fewer gives null. The same extraction is applied to
        /// the AT@2 reply for the comparison.
        /// </summary>
        String EldaToExtractSn(String data)
        {
            String snch = "0123456789";
            if (data != null && data.Length > 18)
            {
                String sn = data.Substring(5, 12);
                foreach (char c in sn)
                {
                    if (!snch.Contains(c.ToString())) { return null; }
                }
                return sn;
            }
            return null;
        }

        /// <summary>
        /// Reorders the 12 digits into the order 9,8,5,10,1,11,6,4,0,7,3,2 and passes them to
        /// EldaToShift. The start position is (d10+d11)/20*12, rounded. Example: digits 5 and 9
        /// give 14/20*12 = 8.4, so shifting starts at index 8. The sum is at most 18, giving 10.8,
        /// which rounds to 11, so the start stays in 0..11. Anything other than 12 digits returns
        /// null.
        /// </summary>
        String EldaToCalcPassword(String sn)
        {
            long result;
            String pw = null;
            if (sn != null && sn.Length == 12 && long.TryParse(sn, out result))
            {
                Int32 shiftwith = (Int32)Math.Round((double.Parse(sn.Substring(10, 1)) + double.Parse(sn.Substring(11, 1))) / 20 * 12);
                pw = EldaToShift(sn[9].ToString() + sn[8].ToString() + sn[5].ToString() + sn[10].ToString() + sn[1].ToString() + sn[11].ToString() + sn[6].ToString() + sn[4].ToString() + sn[0].ToString() + sn[7].ToString() + sn[3].ToString() + sn[2].ToString(), shiftwith);
            }
            return pw;
        }

        /// <summary>
        /// Walks all 12 positions once, starting at shiftStartPos and wrapping after 11. Table
        /// entry i raises the digit at position (start+i) mod 12 by that amount modulo 10, kept
        /// within ASCII '0'..'9' by subtracting 10 above 57. Example: '8' (56) raised by 7 reaches
        /// 63 and becomes 53, '5'.
        /// </summary>
        String EldaToShift(String s, Int32 shiftStartPos)
        {
            byte[] shift = new byte[] { 2, 7, 3, 8, 1, 4, 0, 7, 5, 9, 6, 3 };
            byte[] data = System.Text.Encoding.ASCII.GetBytes(s);
            for (int i = 0; i < 12; i++)
            {
                for (int j = 0; j < shift[i]; j++) { data[shiftStartPos]++; }
                if (data[shiftStartPos] > 57) { data[shiftStartPos] -= 10; }
                shiftStartPos++;
                if (shiftStartPos > 11) { shiftStartPos = 0; }
            }
            return System.Text.Encoding.ASCII.GetString(data);
        }

        /// <summary>
        /// Discarding both port buffers and clearing fifo first means the next PortRead cannot see
        /// leftovers from an earlier command. Exceptions are swallowed, so a failed write shows up
        /// only as a missing or wrong reply.
        /// </summary>
        void PortWrite(byte[] data)
        {
            try
            {
                port.DiscardOutBuffer();
                port.DiscardInBuffer();
                lock (fifoLock) { fifo.Clear(); }
                port.Write(data, 0, data.Length);
                Log(DateTime.Now, ExtendedASCII.GetString(data), Direction.Out);
            }
            catch { }
        }

        /// <summary>
        /// Sleeps the full wait and then takes everything collected, so the wait is all the time a
        /// reply gets. Bytes arriving later are cleared by the next PortWrite. Returns null when
        /// nothing arrived or on error, and callers test for that through BytesToStr.
        /// </summary>
        byte[] PortRead(int waitMillisec = 0)
        {
            try
            {
                if (waitMillisec > 0) { Thread.Sleep(waitMillisec); }
                if (fifo.Count > 0)
                {
                    lock (fifoLock)
                    {
                        byte[] read = fifo.ToArray();
                        fifo.Clear();
                        Log(DateTime.Now, ExtendedASCII.GetString(read), Direction.In);
                        return read;
                    }
                }
                return null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Only starts the first asynchronous read and returns. Each completion callback copies the
        /// received bytes into fifo under the lock, then starts the next read while the port is
        /// open. Once the port closes, EndRead or BeginRead throws, the exception is swallowed, and
        /// the chain ends.
        /// </summary>
        void PortReadCycle()
        {
            byte[] buffer = new byte[blockLimit];
            // Declared as null first so the delegate can refer to itself from inside its own
            // callback.
            Action kickoffRead = null;
            kickoffRead = delegate ()
            {
                port.BaseStream.BeginRead(buffer, 0, buffer.Length, delegate (IAsyncResult ar)
                {
                    try
                    {
                        int actualLength = port.BaseStream.EndRead(ar);
                        byte[] received = new byte[actualLength];
                        Buffer.BlockCopy(buffer, 0, received, 0, actualLength);
                        lock (fifoLock)
                        {
                            fifo.AddRange(received);
                        }
                    }
                    catch { }
                    if (port != null && port.IsOpen) { try { kickoffRead(); } catch { } }
                }, null);
            };
            if (port != null && port.IsOpen) { kickoffRead(); }
        }

        string BytesToStr(byte[] data)
        {
            if (data != null) { return ExtendedASCII.GetString(data); }
            return null;
        }

        byte[] StrToBytes(string data)
        {
            if (data != null) { return ExtendedASCII.GetBytes(data); }
            return null;
        }

        /// <summary>
        /// Reverses the four bytes and reads them with BitConverter, which on a little-endian
        /// machine treats the characters as a big-endian signed 32-bit integer; the result is
        /// divided by 10^decimals. Example: bytes 00 00 30 39 give 12345, which with decimals 1 is
        /// 1234.5. Anything other than exactly 4 characters gives 0.
        /// </summary>
        double Str4ToDouble(string data, int decimals)
        {
            if (data == null || data.Length != 4) { return 0; }
            byte[] ceil = StrToBytes(data);
            Array.Reverse(ceil);
            return (double)BitConverter.ToInt32(ceil, 0) / Math.Pow(10, decimals);
        }

        /// <summary>
        /// Each character becomes two uppercase hex digits separated by single spaces: "FS" gives
        /// "46 53". Convert.ToByte fits because ExtendedASCII yields only chars up to 255.
        /// </summary>
        string StringToHex(string str)
        {
            string result = "";
            foreach (char c in str)
            {
                result = result + (result == "" ? "" : " ") + Convert.ToByte(c).ToString("X2");
            }
            return result;
        }

        /// <summary>
        /// Puts each printable character (32..126) under the second digit of its hex pair from
        /// StringToHex, and a space for others: "FS" gives " F  S".
        /// </summary>
        string StringToHexSubtitle(string str)
        {
            string result = "";
            foreach (char c in str)
            {
                result = result + (result == "" ? " " : "  ") + (c > 31 && c < 127 ? c.ToString() : " ");
            }
            return result;
        }

        /// <summary>
        /// Closing runs on its own background thread, so the caller carries on without waiting for
        /// Close. A failure to start that thread is ignored.
        /// </summary>
        void StartPortClose()
        {
            try { new Thread(new ThreadStart(PortClose)) { IsBackground = true }.Start(); }
            catch { }
        }

        void PortClose()
        {
            port.Close();
        }

        /// <summary>
        /// Entries without a direction are one timestamped line. Port traffic gives two lines: the
        /// hex dump and, padded with spaces so it lines up beneath it, the printable characters.
        /// </summary>
        void Log(DateTime time, string message, Direction direction = Direction.None)
        {
            if(!logEnabled) { return; }
            if (direction == Direction.None) { if (WriteLog != null) { WriteLog(this, new TextEventArgs(new string[] { time.ToString("yyyy.MM.dd HH:mm:ss,fff") + ":     " + message })); } }
            else
            {
                string dir = "RX: ";
                if (direction == Direction.Out) { dir = "TX: "; }
                string[] x = new string[] { time.ToString("yyyy.MM.dd HH:mm:ss,fff") + ": " + dir + StringToHex(message), "                             " + StringToHexSubtitle(message) };
                if (WriteLog != null) { WriteLog(this, new TextEventArgs(x)); }
            }
        }

        /// <summary>
        /// Any close other than through Save lands here. The measure is cleared so the result is
        /// discarded, both threads are aborted and joined unless already aborted, and the port is
        /// closed if still open.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            measure = null;
            if (readThread != null && readThread.ThreadState != ThreadState.Aborted)
            {
                readThread.Abort();
                readThread.Join();
            }
            if (mainThread != null && mainThread.ThreadState != ThreadState.Aborted)
            {
                mainThread.Abort();
                mainThread.Join();
            }
            if (port != null && port.IsOpen) { StartPortClose(); }
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Unhooking Window_Closing first keeps measure set and skips the thread aborts when the
        /// window closes.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Closing -= Window_Closing;
            Close();
        }

        /// <summary>
        /// Deserializes a chosen file as JSON into ObfcmMeasure and puts it on the clipboard. It
        /// then makes it the current measure and shows Save, so the save path works without any
        /// port exchange.
        /// </summary>
        private void btnTeszt_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.DefaultExt = "dat";
            ofd.Multiselect=false;
            if(ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string txt = File.ReadAllText(ofd.FileName);
                MemoryStream stream = new MemoryStream();
                byte[] di = Encoding.UTF8.GetBytes(txt);
                stream.Write(di, 0, di.Length);
                stream.Position = 0;
                DataContractJsonSerializer ser = new DataContractJsonSerializer(new ObfcmMeasure().GetType());
                ObfcmMeasure test = (ObfcmMeasure)ser.ReadObject(stream);
                System.Windows.Forms.Clipboard.SetDataObject(test);
                measure = test;
                btnSave.Visibility = Visibility.Visible;
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes through Window_Closing, so any measure is discarded.
            if(e.Key == System.Windows.Input.Key.Escape) { Close(); }
        }
    }
}
