/*
 * Drives a serial device that speaks a text protocol. Enable probes it with VER at the configured
 * rate, then at 38400, and moves firmware with major version 3 or higher to 57600 before calling
 * the overridable SetMesAndStart. Incoming packets reach PveDriver_PacketReceived, which either
 * completes a pending Talk or handles VER, counts ME packets to estimate the frame rate, polls
 * OE() every 500 ms and DIN() every 100 ms, and decodes button states from DIN replies. Talk
 * blocks while it polls a field that the handler sets, so answers arrive only if the event is
 * raised on another thread during the wait.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Threading;

using EldaTo.Log;

namespace EldaTo.Hardware.Drivers
{
    #region Drivers.PveDriver
    public class PveDriver : SerialDriver {

        public XmlNode Config { get; set; }
        public Version Version { get; private set; }
        public string SerialNo { get; private set; }
        public int DataFrequency { get; private set; }

        public bool X2;

        protected const byte channelPedalPower = 8;
        protected const byte channelAirPressure = 9;
        protected const byte channelSlipCar = 0;
        protected const byte channelSlipTruck = 1;
        protected const byte channelSuspension = 2;

        // Bitmasks for buttons connected to digital input
        protected const byte bitMaskButtonNext = 16;
        protected const byte bitMaskButtonBack = 32;
        protected const byte bitMaskButtonStartStop = 64;
        protected const byte bitMaskButtonSlip = 128;

        // Bitmasks for brakemower wheelsensors
        protected const byte bitMaskWheelSensorCarLeft = 2;
        protected const byte bitMaskWheelSensorCarRight = 1;
        protected const byte bitMaskWheelSensorTruckLeft = 8;
        protected const byte bitMaskWheelSensorTruckRight = 4;
        /// <summary>
        /// Bike sensors use the same bits as the truck sensors, 8 and 4.
        /// </summary>
        protected const byte bitMaskWheelSensorBikeLeft = 8;
        protected const byte bitMaskWheelSensorBikeRight = 4;

        public bool FilteringEnabled = true;
        protected bool FiltersAreActive;

        protected DinData DinData;

        // Queue of multiframe timestamps to calculate hardware dataframequency
        private const int dataFrequencyQueueSize = 3000;
        /// <summary>
        /// Holds boxed long App.TickCount stamps of ME packets; despite the constant's name, 3000
        /// is a time window in milliseconds, not a count.
        /// </summary>
        private Queue dataFrequencyQueue = new Queue();

        // Timermethod for connection start
        private System.Windows.Forms.Timer verTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// App.TickCount values at the last OE() and DIN() sends; both start at 0, so the first
        /// packets trigger both polls.
        /// </summary>
        private int LastOeTick;
        private int LastDinTick;

        public PveDriver() : base() {
            this.Version = null;
            // Gives a VER reply 250 ms to arrive before verTimer_Tick checks Version.
            verTimer.Interval = 250;
            verTimer.Tick += new EventHandler(verTimer_Tick);
            this.PacketReceived += new PacketReceivedEventHandler(PveDriver_PacketReceived);
        }

        /// <summary>
        /// Stops itself on each tick and restarts only when it has sent a new VER. With no reply it
        /// retries once at 57600 and disables if that fails; with a reply at another rate it moves
        /// firmware 3 or higher to 57600 and checks again, otherwise it starts at the current rate.
        /// </summary>
        private void verTimer_Tick(object sender, EventArgs e) {
            this.verTimer.Stop();
            Log.Log.Add("Check for VER answer."); 
            if (Version == null) {                      // Still no VER answer
                if (Port.BaudRate == 57600) {           // Only one try left
                    Disable();
                }                 
                else {                                  // More try's left
                    Close();
                    // Version is cleared before sending VER, so the next tick can tell whether a
                    // new reply was parsed by the packet handler.
                    Version = null;
                    Port.BaudRate = 57600;
                    Open();
                    Send("VER");
                    verTimer.Start();
                }
            }                   
            else {                                      // VER found
                if (Port.BaudRate == 57600) {           // Finished at 57.6K (i.e. V3.x)
                    SetMesAndStart();
                }
                else {                                  // Found PEV with higher baudrate
                    if (Version.Major >= 3) {           // PEV is V3.x -> has to change baudrate
                        Send("BAU(57600)");             // Set other driver object to 57600 ...
                        // The 50 ms pause lies between sending BAU and closing the port at the old
                        // rate; the device is then queried again at 57600 to confirm the switch.
                        Thread.Sleep(50);
                        Close();
                        Version = null;
                        Port.BaudRate = 57600;
                        Open();
                        Send("VER");                    // ... to check this action.
                        verTimer.Start();
                    }                 
                    else {                              // PEV V2.x found -> could not change the baudrate -> start driver at 38.4K
                        SetMesAndStart();
                    }
                }
            }
        }

        /// <summary>
        /// Valid when the last three characters, read as hex, equal the byte sum of all earlier
        /// character codes, wrapping at 256; for example "AB083" passes because 65 + 66 = 131 =
        /// 0x83. Packets under 4 characters, PTI packets, and unparsable checksums return false.
        /// </summary>
        public bool CRCOK(string Packet) {
            bool Result = false;
            if ((Packet.Length < 4) || Packet.StartsWith("PTI")) {
                return Result;
            }
            byte sum = 0;
            for (int i = 0; i < Packet.Length - 3; i++) {
                sum += Convert.ToByte(Packet[i]);
            }
            try {
                Result = (sum == Int32.Parse(Packet.Substring(Packet.Length - 3, 3), System.Globalization.NumberStyles.AllowHexSpecifier));
            }
            catch {
            }
            return Result;
        }

        /// <summary>
        /// Declared with new, so it hides SerialDriver.Enable: a call through a base-class
        /// reference skips this probing.
        /// </summary>
        public new void Enable() {
            if (this.IsEnabled) {
                return;
            }
            base.Enable();
            // First try to talk the PEV according to the port speed configured
            string Answer = Talk("VER", "VER", 100);
            if (Answer != null) {
                // The characters at index 4 and 6 become Major and Minor; a non-digit there makes
                // Convert.ToInt32 throw.
                Version = new Version(Convert.ToInt32(Answer.Substring(4, 1)), Convert.ToInt32(Answer.Substring(6, 1)));
                Log.Log.Add("Version is {0}.{1}", Version.Major, Version.Minor);
                // Substring(11, 9) needs at least 20 characters, hence the length check; a serial
                // number starting with "?" is stored as null.
                if ((Version.Major >= 3) && (Answer.Length > 19)) {     // New firmware with serialno, may change baudrate
                    SerialNo = Answer.Substring(11, 9);
                    if (SerialNo.StartsWith("?")) {
                        SerialNo = null;
                    }
                    else {
                        Log.Log.Add("SerialNo is " + SerialNo);
                    }
                }
                SetMesAndStart();
            }
            else {
                // Didn't get an answer, maybe the PEV has the wrong baudrade (other than 38400)
                Close();
                Version = null;
                Port.BaudRate = 38400;
                Open();
                Answer = Talk("VER", "VER", 100);
                if (Answer == null) {
                    Disable();
                    return;
                }
                Version = new Version(Convert.ToInt32(Answer.Substring(4, 1)), Convert.ToInt32(Answer.Substring(6, 1)));
                Log.Log.Add("Version is {0}.{1}", Version.Major, Version.Minor);
                if ((Version.Major >= 3) && (Answer.Length > 19)) {     // New firmware, may change baudrate
                    this.SerialNo = Answer.Substring(11, 9);
                    if (SerialNo.StartsWith("?")) {
                        SerialNo = null;
                    }
                    else {
                        Log.Log.Add("SerialNo is " + SerialNo);
                    }
                }
                // Firmware 3 or higher is told to switch to 57600, the port is reopened at that
                // rate, and only a VER reply there lets startup go on.
                if (Version.Major >= 3) {
                    Send("BAU(57600)");     // Set other driver object to 57600 ...
                    Thread.Sleep(50);
                    Close();
                    Version = null;
                    Port.BaudRate = 57600;
                    Open();
                    Answer = Talk("VER", "VER", 100);
                    if (Answer == null) {
                        Disable();
                        return;
                    }
                }
                SetMesAndStart();
            }
        }

        /// <summary>
        /// Sets Me-Acquisitionrate, OE and DIN frequency and starts driver
        /// </summary>
        protected virtual void SetMesAndStart() {
        }

        /// <summary>
        /// Returns 0 for empty or unparsable input, so a real zero cannot be told apart from an
        /// error.
        /// </summary>
        protected int HexStrToInt(string HexStr) {
            int Value = 0;
            try {
                Value = Int32.Parse(HexStr, System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            catch {
            }
            return Value;
        }

        /// <summary>
        /// Gives uppercase hex left-padded with zeros: (5, 2) gives "05" and (0x1A, 2) gives "1A",
        /// but (0x1FF, 2) gives "0" because too long a result is replaced.
        /// </summary>
        protected string IntToHexStr(int Value, int Digits) {
            string Str = "0";
            if (Digits < 1) {
                return Str;
            }
            try {
                Str = Value.ToString("X");
            }
            catch {
            }
            if (Str.Length > Digits) {
                return "0";
            }
            while (Str.Length < Digits) {
                Str = "0" + Str;
            }
            return Str;
        }

        /// <summary>
        /// Character i sets bit i of the first byte for i below 8, or bit i - 8 of the second byte
        /// otherwise; "1000000000000001" sends "DOU(01,80)". Strings of any other length are
        /// ignored.
        /// </summary>
        protected void SendRelaySequence(string RelayStr) {
            // Provides low level transfer of relay states
            // RelayStr contains 16 characters (0/1) for relays 16 to 1 
            if (RelayStr.Length != 16) return;
            byte ControlVector1 = 0;                                // Relays 1 to 8
            byte ControlVector2 = 0;                                // Relays 9 to 16
            for (int i = 0; i < 16; i++) {
                if (RelayStr[i] == '1') {
                    if (i < 8) {
                        ControlVector1 += Convert.ToByte(Math.Pow(2, i));
                    }
                    else {
                        ControlVector2 += Convert.ToByte(Math.Pow(2, i - 8));
                    }
                }
            }
            string message = "DOU(" + IntToHexStr(ControlVector1, 2) + "," + IntToHexStr(ControlVector2, 2) + ")";
            Send(message);
        }

        /// <summary>
        /// Returns packets per second over the last 3 seconds: 150 stamps in the window give 150 /
        /// 3 = 50.
        /// </summary>
        private int CalculateDataFrequency() {
            long Now = App.TickCount;
            dataFrequencyQueue.Enqueue(Now);
            // The stamp just added is never older than the cutoff, so the loop cannot empty the
            // queue and Peek never runs on an empty queue.
            while ((Int64)(dataFrequencyQueue.Peek()) < (Now - PveDriver.dataFrequencyQueueSize)) {
                dataFrequencyQueue.Dequeue();
            }
            return Convert.ToInt32(Math.Round(dataFrequencyQueue.Count / (PveDriver.dataFrequencyQueueSize / 1000f)));
        }

        private void PveDriver_PacketReceived(object sender, PacketReceivedEventArgs e) {

            // While Talk waits, every packet stops here; only one matching the pattern is kept,
            // and VER, ME, and DIN handling is skipped.
            if (TalkAnswerPattern != null) {
                if (e.Packet.StartsWith(TalkAnswerPattern)) {
                    this.TalkAnswer = e.Packet;
                }
                return;
            }
            if (e.Packet.StartsWith("VER")) {
                this.Version = new Version(Convert.ToInt32(e.Packet.Substring(4, 1)), Convert.ToInt32(e.Packet.Substring(6, 1)));
                Log.Log.Add("Version is {0}.{1}", Version.Major, Version.Minor);
                if ((Version.Major >= 3) && (e.Packet.Length > 19)) {
                    this.SerialNo = e.Packet.Substring(11, 9);
                    if (SerialNo.StartsWith("?")) {
                        SerialNo = null;
                    }
                    else {
                        Log.Log.Add("SerialNo is {0}", SerialNo);
                    }
                }
                return;
            }
            if (e.Packet.StartsWith("ME")) {
                this.DataFrequency = this.CalculateDataFrequency();
            }

            // If the tick counter has gone backwards, for example after wrapping, the stamp is
            // pulled down so the interval restarts instead of stalling.
            if (App.TickCount < this.LastOeTick) {
                this.LastOeTick = App.TickCount;
            }
            // Instances of PveTrackTesterDriver or its subclasses never send OE() polls.
            if (((object)this) is PveTrackTesterDriver == false) {
                if (App.TickCount >= LastOeTick + 500) {
                    Send("OE()");
                    this.LastOeTick = App.TickCount;
                }
            }

            if (App.TickCount < this.LastDinTick) {
                this.LastDinTick = App.TickCount;
            }
            if (App.TickCount > this.LastDinTick + 100) {
                Send("DIN()");
                this.LastDinTick = App.TickCount;
            }

            // The three hex characters after "DIN" hold the input byte, and buttons are active
            // low: 0xEF clears only bit 16, so only Next reads as pressed.
            if (e.Packet.StartsWith("DIN") && this.CRCOK(e.Packet)) {
                // Each valid DIN packet replaces DinData with a new object rather than updating
                // the old one.
                this.DinData = new DinData();
                byte DigitalInputData = Convert.ToByte(this.HexStrToInt(e.Packet.Substring(3, 3)));
                this.DinData.ButtonBackPressed = (DigitalInputData & bitMaskButtonBack) == 0;
                this.DinData.ButtonNextPressed = (DigitalInputData & bitMaskButtonNext) == 0;
                this.DinData.ButtonStartStopPressed = (DigitalInputData & bitMaskButtonStartStop) == 0;
                this.DinData.ButtonSlipPressed = (DigitalInputData & bitMaskButtonSlip) == 0;
            }
        }

        string TalkAnswerPattern = null;
        string TalkAnswer = null;
        /// <summary>
        /// Sets the pattern before sending, so a fast reply is not missed, then polls every
        /// millisecond until an answer arrives or the timeout in milliseconds runs out; it returns
        /// null on timeout. Clearing both fields afterwards lets the packet handler resume normal
        /// processing.
        /// </summary>
        private string Talk(string message, string answerPattern, int timeout) {
            string Answer = null;
            this.TalkAnswer = null;
            this.TalkAnswerPattern = answerPattern;
            Send(message);
            int TimeCounter = App.TickCount + timeout;
            while (true) {
                if (this.TalkAnswer != null) {
                    Answer = this.TalkAnswer;
                    break;
                }
                if (App.TickCount >= TimeCounter) {
                    break;
                }
                Thread.Sleep(1);
            }
            this.TalkAnswer = null;
            this.TalkAnswerPattern = null;
            return Answer;
        }
    }

    #endregion

    #region EventArgs.RelaysChanged
    /// <summary>
    /// Carries a RelaysChangedData instance to handlers of relay-change events.
    /// </summary>
    public class RelaysChangedEventArgs : EventArgs {
        public RelaysChangedData RelaysChangedData;

        public RelaysChangedEventArgs(RelaysChangedData RelaysChangedData) {
            this.RelaysChangedData = RelaysChangedData;
        }
    }
    #endregion

} //namespace
