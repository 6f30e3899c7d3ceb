/*
 * Drives a radio master unit over a serial port and, through it, slave devices that are addressed
 * by a combined type/id byte. While connected, two background threads run: the transmitter queues
 * periodic SysInfo, GetSlaves, GetParams, GetValue and GetButton requests into per-device queues
 * and writes at most one framed packet every 5 ms, taking the queues in round-robin order; the
 * receiver takes frames from RxPacketFifo, decodes them and updates the matching device, the
 * measurement properties and the events. The slave lists are rebuilt only from the master's
 * GetSlaves answers, and they are shared between threads under slavesLock. A one-shot timer
 * retries the connection every 500 ms for as long as a connection is wanted, and a master that
 * stops answering forces a disconnect followed by a reconnect. Pedal power and air pressure
 * measuring exclude each other: enabling one disables the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EldaTo.Log;
using EldaTo.Toolbox;

namespace EldaTo.Devices
{
    /// <summary>
    /// Exposes the radio master both as a remote controller and as a pedal power meter, and adds
    /// air pressure measuring and LCD drawing on the first active remote controller.
    /// </summary>
    public class EldaToMaster3 : SerialDevice, IRemoteController, IPedalPowerMeter
    {
        /// <summary>
        /// Neither Supported flag is ever set to true by this class; the matching Enable methods do
        /// nothing while the flag is false.
        /// </summary>
        private bool _RemoteControllerSupported;
        public bool RemoteControllerSupported { get => _RemoteControllerSupported; set => SetAndNotify(ref value, ref this._RemoteControllerSupported); }

        private bool _PedalPowerMeterSupported;
        public bool PedalPowerMeterSupported { get => _PedalPowerMeterSupported; set => SetAndNotify(ref value, ref this._PedalPowerMeterSupported); }

        /// <summary>
        /// The pedal and air pressure values below have private setters and change only in
        /// MeasureDataProcessor, or are zeroed when measuring is enabled.
        /// </summary>
        private double _PedalPower;
        public double PedalPower { get => _PedalPower; private set => SetAndNotify(ref value, ref this._PedalPower); }

        private double _PedalPowerRaw;
        public double PedalPowerRaw { get => _PedalPowerRaw; private set => SetAndNotify(ref value, ref this._PedalPowerRaw); }

        private double _PedalPowerOffset;
        public double PedalPowerOffset { get => _PedalPowerOffset; private set => SetAndNotify(ref value, ref this._PedalPowerOffset); }

        private double _PedalPowerMultiplier;
        public double PedalPowerMultiplier { get => _PedalPowerMultiplier; private set => SetAndNotify(ref value, ref this._PedalPowerMultiplier); }

        /// <summary>
        /// True in both StandBy and Enabled, so it is true before the first measurement has
        /// arrived.
        /// </summary>
        public bool IsPedalPowerEnabled => PedalPowerStatus != DeviceStatus.Disabled;

        private double _AirPressure;
        public double AirPressure { get => _AirPressure; private set => SetAndNotify(ref value, ref this._AirPressure); }

        private double _AirPressureRaw;
        public double AirPressureRaw { get => _AirPressureRaw; private set => SetAndNotify(ref value, ref this._AirPressureRaw); }

        private double _AirPressureOffset;
        public double AirPressureOffset { get => _AirPressureOffset; private set => SetAndNotify(ref value, ref this._AirPressureOffset); }

        private double _AirPressureMultiplier;
        public double AirPressureMultiplier { get => _AirPressureMultiplier; private set => SetAndNotify(ref value, ref this._AirPressureMultiplier); }

        /// <summary>
        /// Selects the only air pressure meter that GetMeasuringDevice polls and whose replies
        /// MeasureDataProcessor accepts; replies from any other meter id are ignored.
        /// </summary>
        private byte _ActiveAirPressureMeterId;
        public byte ActiveAirPressureMeterId { get => _ActiveAirPressureMeterId; set => SetAndNotify(ref value, ref this._ActiveAirPressureMeterId); }

        public bool IsAirPressureEnabled => AirPressureStatus != DeviceStatus.Disabled;

        public DeviceStatus AirPressureMeterStatus => AirPressureStatus;

        /// <summary>
        /// Number of measurement replies received within the last sysInfoPeriod (1000 ms), so it is
        /// effectively replies per second; it is computed in CalcMeasureFrequency.
        /// </summary>
        private int _MeasureFrequency;
        public int MeasureFrequency { get => _MeasureFrequency; private set => SetAndNotify(ref value, ref this._MeasureFrequency); }

        /// <summary>
        /// Polling interval in ms for GetValue requests; the transmitter never polls faster than
        /// packetSendPeriod, even when this is set to 0 or a negative value.
        /// </summary>
        private int _MeasureFrequencySetting;
        public int MeasureFrequencySetting { get => _MeasureFrequencySetting; set => SetAndNotify(ref value, ref this._MeasureFrequencySetting); }

        /// <summary>
        /// Raw combined type/id bytes as last reported by the master; InstallSlave and
        /// UninstallSlave never change this list directly.
        /// </summary>
        readonly List<byte> InstalledSlaves = new List<byte>();
        /// <summary>
        /// Holds one Rf3Device per entry in InstalledSlaves, in the same order; both lists are
        /// rebuilt together in RefreshSlaves and emptied together in ClearSlaves.
        /// </summary>
        readonly List<Rf3Device> Slaves = new List<Rf3Device>();
        readonly object slavesLock = new object();
        /// <summary>
        /// Device object for the master itself (type Master, id 0), which owns the master's send
        /// queue and its alive state.
        /// </summary>
        readonly Rf3Device Master;
        /// <summary>
        /// Catch-all queue: packets for addresses that match no known slave, and packets sent with
        /// toShadow, go here and are marked DropAfterSend.
        /// </summary>
        readonly Rf3Device Shadow;

        /// <summary>
        /// Both threads loop until ConnectionStatus becomes Disconnected, and
        /// DisconnectInternalAsync aborts them if they are still running.
        /// </summary>
        Thread ReceiveThread;
        Thread TransmitThread;

        /// <summary>
        /// Upper limit of the frame length byte, which counts the command byte plus the data, so a
        /// packet carries at most 36 data bytes.
        /// </summary>
        const int dataPartSize = 37;
        /// <summary>
        /// Counts the address, length and packet id bytes that follow the start char and come
        /// before the command byte.
        /// </summary>
        const int headerSize = 3;
        /// <summary>
        /// One frame per 5 ms limits the transmitter to about 200 written packets per second across
        /// all device queues together.
        /// </summary>
        const int packetSendPeriod = 5; //in ms
        const int activityPeriod = 100; //in ms
        const int sysInfoPeriod = 1000; //in ms
        const int getButtonPeriod = 200; //in ms
        const int masterCheckPeriod = 500; //in ms

        /// <summary>
        /// Records whether the caller wants a connection; the reconnect logic checks it, because
        /// other threads read it.
        /// </summary>
        volatile bool shouldBeConnected;
        /// <summary>
        /// One-shot timer: ScheduleReconnect has to restart it after every attempt, and it is only
        /// started while the port is disconnected.
        /// </summary>
        readonly System.Timers.Timer reconnectTimer = new System.Timers.Timer(masterCheckPeriod) { AutoReset = false };

        /// <summary>
        /// Arrival ticks of the measurement replies, used to compute MeasureFrequency as a sliding
        /// one-second count.
        /// </summary>
        readonly Queue<int> measureFrequencyQueue = new Queue<int>();
        readonly object measureFrequencyLock = new object();

        /// <summary>
        /// These status fields are passed by ref to SetDeviceStatus, so they are plain fields
        /// rather than properties.
        /// </summary>
        DeviceStatus AirPressureStatus;
        DeviceStatus StatusRemote;
        DeviceStatus PedalPowerStatus;

        /// <summary>
        /// Round-robin cursor for GetNextSendablePacket: -2 means Shadow, -1 means Master, and 0 or
        /// more indexes into Slaves.
        /// </summary>
        int packetSendLastDeviceIndex = -2;

        //============================================================================================

        public EldaToMaster3()
        {
            Name = "str:EldaToMaster3";
            ComPort = "COM1";

            RemoteControllerSupported = false;
            PedalPowerMeterSupported = false;

            ActiveAirPressureMeterId = 0;

            // Polling starts at one GetValue per 100 ms, which is about 10 measurements per
            // second.
            MeasureFrequencySetting = activityPeriod;

            StatusRemote = DeviceStatus.Disabled;
            PedalPowerStatus = DeviceStatus.Disabled;
            AirPressureStatus = DeviceStatus.Disabled;

            StartChar = '{';
            StopChar = '}';

            reconnectTimer.Elapsed += reconnectTimer_Elapsed;

            // Resets the packet id counter shared by all Rf3Packet instances before the two fixed
            // devices are created.
            Rf3Packet.NextPacketId = 0;
            // Both fixed devices get SendPacket as their send callback, so packets they generate
            // themselves are routed the same way as external ones.
            Master = new Rf3Device(Rf3DeviceType.Master, 0, SendPacket, "LogLabel." + Name);
            Shadow = new Rf3Device(Rf3DeviceType.Unknown, 15, SendPacket, "LogLabel." + Name);
        }

        /// <summary>
        /// Sets the intent flag before trying, so that a failed first attempt is followed by
        /// timer-driven retries through ScheduleReconnect.
        /// </summary>
        public override async Task ConnectAsync()
        {
            shouldBeConnected = true;
            await ConnectInternalAsync();
            ScheduleReconnect();
        }

        /// <summary>
        /// Clears the intent and stops the timer before disconnecting, so that a pending reconnect
        /// cannot reopen the port afterwards.
        /// </summary>
        public override async Task DisconnectAsync()
        {
            shouldBeConnected = false;
            reconnectTimer.Stop();
            await DisconnectInternalAsync();
        }

        /// <summary>
        /// Does nothing unless the port is fully Disconnected, which protects against starting a
        /// second pair of worker threads.
        /// </summary>
        async Task ConnectInternalAsync()
        {
            if (ConnectionStatus != ConnectionStatus.Disconnected)
                return;

            // Opens the port at 921600 baud, 8 data bits, no parity and one stop bit.
            InitPort(ComPort, 921600, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);

            await base.ConnectAsync();
            if (ConnectionStatus == ConnectionStatus.Connected)
            {
                // The worker threads start only when the base connect ends in Connected, and they
                // exit on their own once the status returns to Disconnected.
                ReceiveThread = new Thread(ReceiverWorker)
                {
                    IsBackground = true
                };
                ReceiveThread.Start();

                TransmitThread = new Thread(TransmitterWorker)
                {
                    IsBackground = true
                };
                TransmitThread.Start();
            }
        }

        /// <summary>
        /// Safe to call in any state: the feature shutdown runs only when connected, but the thread
        /// cleanup, the frequency reset and the slave clearing always run.
        /// </summary>
        async Task DisconnectInternalAsync()
        {
            if (ConnectionStatus == ConnectionStatus.Connected)
            {
                // Disconnecting keeps both worker loops running, because they only stop at
                // Disconnected, while the features below are switched off and their status events
                // fire.
                ConnectionStatus = ConnectionStatus.Disconnecting;

                await ((IRemoteController)this).DisableAsync();
                await ((IPedalPowerMeter)this).DisableAsync();
                await DisableAirPressureAsync();
            }

            // After the base disconnect the status is expected to be Disconnected, which lets the
            // worker loops exit by themselves before the forced abort below.
            await base.DisconnectAsync();
            await Task.Delay(50); // wait until the threads try to operate with the mutexes and grab it

            // killing the receive thread from main thread
            if (ReceiveThread != null &&
                ReceiveThread.ThreadState != ThreadState.Aborted &&
                ReceiveThread.ThreadState != ThreadState.Stopped)
            {
                // Aborts the thread, then busy-waits up to about 99 ms of TickCount for it to
                // reach Aborted or Stopped, and logs the forced stop either way.
                ReceiveThread.Abort();
                int tickCount = Environment.TickCount;
                while (ReceiveThread.ThreadState != ThreadState.Aborted &&
                    ReceiveThread.ThreadState != ThreadState.Stopped &&
                    Environment.TickCount < tickCount + 99) ;
                Log.Log.Add("Receive thread stopped by force.", "LogLabel." + Name);
            }

            // killing the transmit thread from main thread
            if (TransmitThread != null &&
                TransmitThread.ThreadState != ThreadState.Aborted &&
                TransmitThread.ThreadState != ThreadState.Stopped)
            {
                TransmitThread.Abort();
                int tickCount = Environment.TickCount;
                while (TransmitThread.ThreadState != ThreadState.Aborted &&
                    TransmitThread.ThreadState != ThreadState.Stopped &&
                    Environment.TickCount < tickCount + 99) ;
                Log.Log.Add("Transmit thread stopped by force.", "LogLabel." + Name);
            }

            // Clears the measured frequency, marks the master dead and disposes all slaves, so a
            // later connect starts from an empty slave list.
            ResetMeasureFrequency();
            Master.IamDead();
            ClearSlaves();
        }

        /// <summary>
        /// Started without being awaited by the receiver thread when the master goes silent; it
        /// disconnects, then queues a retry if a connection is still wanted.
        /// </summary>
        async Task MasterLostAsync()
        {
            await DisconnectInternalAsync();
            ScheduleReconnect();
        }

        /// <summary>
        /// The timer starts only when a connection is wanted and the port is idle, which keeps
        /// retries from overlapping with a live or changing connection.
        /// </summary>
        void ScheduleReconnect()
        {
            if (shouldBeConnected && ConnectionStatus == ConnectionStatus.Disconnected)
                reconnectTimer.Start();
        }

        /// <summary>
        /// An async void timer handler, so exceptions from the connect attempt are logged here
        /// rather than thrown on the timer thread.
        /// </summary>
        async void reconnectTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!shouldBeConnected || ConnectionStatus != ConnectionStatus.Disconnected)
                return;

            try { await ConnectInternalAsync(); }
            catch (Exception ex) { Log.Log.Add(ex, "LogLabel." + Name); }

            // If DisconnectAsync ran during the attempt but the attempt still connected, the
            // connection is closed again; otherwise the next retry is scheduled, and
            // ScheduleReconnect ignores it when already connected.
            if (shouldBeConnected == false && ConnectionStatus == ConnectionStatus.Connected)
                await DisconnectInternalAsync();
            else
                ScheduleReconnect();
        }

        /// <summary>
        /// Probes every wired serial port in turn and keeps the first one on which
        /// ConnectInternalAsync reaches Connected; when none is found, the original ComPort is
        /// restored.
        /// </summary>
        public override async Task<bool> OneClickSetupAsync()
        {
            bool success = false;
            string tmpPortName = ComPort;

            // DisconnectAsync also clears shouldBeConnected, so the method always ends
            // disconnected with no reconnect pending, even when it succeeds.
            await DisconnectAsync();
            await base.OneClickSetupAsync();

            var ports = await GetSerialPortNamesAsync(SerialPortMedium.Wire);
            foreach (var p in ports)
            {
                ComPort = p;
                await ConnectInternalAsync();
                // Each candidate port is closed right after the test, so only ComPort remembers
                // which one was found.
                bool found = ConnectionStatus == ConnectionStatus.Connected;
                await DisconnectInternalAsync();

                if (found)
                {
                    success = true;
                    break;
                }
            }

            if (!success)
                ComPort = tmpPortName;

            return success;
        }

        /// <summary>
        /// Works only while connected and disabled; it switches pedal power off first, zeroes the
        /// old readings and moves to StandBy, and the first accepted meter reply turns it into
        /// Enabled.
        /// </summary>
        public async Task EnableAirPressureAsync()
        {
            if (ConnectionStatus == ConnectionStatus.Connected && AirPressureStatus == DeviceStatus.Disabled)
            {
                // Turning pedal power off is required, because GetMeasuringDevice prefers the
                // remote controller whenever pedal power is not Disabled.
                await ((IPedalPowerMeter)this).DisableAsync();
                AirPressure = AirPressureRaw = AirPressureOffset = AirPressureMultiplier = 0;
                ResetMeasureFrequency();
                AirPressureStatus = DeviceStatus.StandBy;
            }
        }

        /// <summary>
        /// Changes a plain field without raising any status event; it also runs during
        /// DisconnectInternalAsync.
        /// </summary>
        public async Task DisableAirPressureAsync()
        {
            if (AirPressureStatus != DeviceStatus.Disabled)
            {
                AirPressureStatus = DeviceStatus.Disabled;
                ResetMeasureFrequency();
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Sends the master a full slave table with the new entry added; the local lists change
        /// only when the master's GetSlaves reply comes back through RefreshSlaves.
        /// </summary>
        public void InstallSlave(Rf3DeviceType deviceType, byte deviceId)
        {
            byte devId = Rf3Util.DeviceTypeAndIdToByte(deviceType, deviceId);
            List<byte> installedSlavesCopy;
            lock (slavesLock)
            {
                // At most 16 entries are allowed: with 15 installed the new one makes 16, and with
                // 16 the call returns. A duplicate address is also ignored.
                if (InstalledSlaves.Count > 15 || InstalledSlaves.Contains(devId))
                    return;

                // The copy is made under the lock, and SendSlaveList pads it outside the lock, so
                // the shared list is never changed here.
                installedSlavesCopy = InstalledSlaves.ToList();
            }

            installedSlavesCopy.Add(devId);
            SendSlaveList(installedSlavesCopy);
        }

        /// <summary>
        /// Sends the table without the given address, and does nothing if it is not installed; as
        /// with InstallSlave, the local lists update only from the master's reply.
        /// </summary>
        public void UninstallSlave(Rf3DeviceType deviceType, byte deviceId)
        {
            byte devId = Rf3Util.DeviceTypeAndIdToByte(deviceType, deviceId);
            List<byte> installedSlavesCopy;
            lock (slavesLock)
            {
                if (!InstalledSlaves.Contains(devId))
                    return;

                installedSlavesCopy = InstalledSlaves.Where(isb => isb != devId).ToList();
            }

            SendSlaveList(installedSlavesCopy);
        }

        /// <summary>
        /// Sends SetAddress to the device at its old address, with the new combined type/id byte as
        /// the single parameter, and always routes it through the Shadow queue.
        /// </summary>
        public void SetSlaveTypeAndId(Rf3DeviceType oldDeviceType, byte oldDeviceId,
            Rf3DeviceType newDeviceType, byte newDeviceId)
        {
            byte[] param = { Rf3Util.DeviceTypeAndIdToByte(newDeviceType, newDeviceId) };

            // toShadow skips the slave lookup, so the packet goes out even when the old address is
            // not in Slaves.
            SendPacket(new Rf3Packet(
                oldDeviceType, oldDeviceId, Rf3Command.SetAddress, param,
                true, false),
                toShadow: true);
        }

        /// <summary>
        /// The three lists below return device ids of active slaves only, not the combined bytes;
        /// UnknownDevices holds every active slave that is neither a remote controller nor an air
        /// pressure meter.
        /// </summary>
        public List<byte> RemoteControllers =>
            GetActiveSlaveIds(IsRemoteController);
        
        public List<byte> AirPressureMeters =>
            GetActiveSlaveIds((Rf3Device dev) => dev.Type == Rf3DeviceType.AirPressureMeter);

        public List<byte> UnknownDevices =>
            GetActiveSlaveIds((Rf3Device dev) =>
                !IsRemoteController(dev) &&
                dev.Type != Rf3DeviceType.AirPressureMeter);

        /// <summary>
        /// Unlike the id lists, this returns the raw combined type/id bytes, including slaves that
        /// are not active.
        /// </summary>
        public List<byte> InstalledDevices
        {
            get
            {
                lock (slavesLock)
                {
                    return InstalledSlaves.ToList();
                }
            }
        }

        public bool MasterPresent => Master.Active;

        /// <summary>
        /// Encodes the float into 4 bytes with Rf3Util.SetSingle and queues SetMultiplier to the
        /// first active remote controller; it returns false only when none exists, not when sending
        /// fails.
        /// </summary>
        public bool SetPedalPowerMultiplier(float multiplier)
        {
            Rf3Device remote = GetFirstRemoteController();
            if (remote == null)
                return false;

            byte[] param = new byte[4];

            Rf3Util.SetSingle(multiplier, param, 0);

            SendPacket(new Rf3Packet(
                remote.Type, remote.Id, Rf3Command.SetMultiplier, param,
                false, false));

            return true;
        }

        /// <summary>
        /// Looks the meter up by type and id among installed slaves, whether active or not, and
        /// sends a 5-byte parameter: the byte 1 followed by the float at offset 1.
        /// </summary>
        public bool SetAirPressureMultiplier(float multiplier, byte airPressureMeterId)
        {
            Rf3Device meter = GetSlaveByTypeAndId(Rf3DeviceType.AirPressureMeter, airPressureMeterId);
            if (meter == null)
                return false;

            byte[] param = new byte[5];

            param[0] = 1;
            Rf3Util.SetSingle(multiplier, param, 1);

            SendPacket(new Rf3Packet(
                meter.Type, meter.Id, Rf3Command.SetMultiplier, param,
                false, false));

            return true;
        }

        /// <summary>
        /// A device id of 0, or the master's own id, always targets the master, whatever deviceType
        /// says; any other id must match an installed slave by both type and id.
        /// </summary>
        public void StartProgramming(Rf3DeviceType deviceType, byte deviceId, byte[] program)
        {
            Rf3Device dev;

            if (deviceId == Master.Id || deviceId == 0)
            {
                Log.Log.Add("Programming target is Master.", "LogLabel." + Name);
                dev = Master;
            }
            else
                dev = GetSlaveByTypeAndId(deviceType, deviceId);

            if (dev == null)
            {
                Log.Log.Add("Programming not possible, device ({0}) is not connected!", deviceId, LogLabel.Error, "LogLabel." + Name);
                return;
            }

            Log.Log.Add("Programming target ID is {0}.", deviceId, "LogLabel." + Name);
            dev.ProgrammingStart(program);
        }

        /// <summary>
        /// All the LCD methods below target only the first active remote controller and return
        /// silently when there is none; refresh is encoded by Rf3Util.LcdRefreshToByte into
        /// param[0].
        /// </summary>
        public void LcdRefresh()
        {
            Rf3Device device = GetFirstRemoteController();
            if (device != null)
                SendPacket(new Rf3Packet(device.Type, device.Id,
                    Rf3Command.LcdRefresh, null,
                    false, false));
        }

        /// <summary>
        /// param[1] is sent as the fixed value 2.
        /// </summary>
        public void LcdClear(bool refresh = false)
        {
            Rf3Device device = GetFirstRemoteController();
            if (device != null)
            {
                byte[] param = new byte[2];
                param[0] = Rf3Util.LcdRefreshToByte(refresh);
                param[1] = 2;
                SendPacket(new Rf3Packet(device.Type, device.Id,
                    Rf3Command.LcdClear, param,
                    false, false));
            }
        }

        public void LcdPixel(byte x, byte y, Rf3LcdColor color, bool refresh = false)
        {
            Rf3Device device = GetFirstRemoteController();
            if (device != null)
            {
                byte[] param = new byte[4];
                param[0] = Rf3Util.LcdRefreshToByte(refresh);
                param[1] = x;
                param[2] = y;
                param[3] = Rf3Util.LcdColorToByte(color);
                SendPacket(new Rf3Packet(device.Type, device.Id,
                    Rf3Command.LcdPutPixel, param,
                    false, false));
            }
        }

        public void LcdLine(byte x1, byte y1, byte x2, byte y2, Rf3LcdColor color, bool refresh = false)
        {
            Rf3Device device = GetFirstRemoteController();
            if (device != null)
            {
                byte[] param = new byte[6];
                param[0] = Rf3Util.LcdRefreshToByte(refresh);
                param[1] = x1;
                param[2] = y1;
                param[3] = x2;
                param[4] = y2;
                param[5] = Rf3Util.LcdColorToByte(color);
                SendPacket(new Rf3Packet(device.Type, device.Id,
                    Rf3Command.LcdLine, param,
                    false, false));
            }
        }

        /// <summary>
        /// LcdBar and LcdRectangle share one 8-byte layout: refresh, fill type, two corners, border
        /// color, fill color; LcdRectangle sends its single color in both color slots.
        /// </summary>
        public void LcdBar(byte x1, byte y1, byte x2, byte y2, Rf3LcdColor borderColor, Rf3LcdColor fillColor, bool refresh = false)
        {
            Rf3Device device = GetFirstRemoteController();
            if (device != null)
            {
                byte[] param = new byte[8];
                param[0] = Rf3Util.LcdRefreshToByte(refresh);
                param[1] = 1; // type fill
                param[2] = x1;
                param[3] = y1;
                param[4] = x2;
                param[5] = y2;
                param[6] = Rf3Util.LcdColorToByte(borderColor);
                param[7] = Rf3Util.LcdColorToByte(fillColor);
                SendPacket(new Rf3Packet(device.Type, device.Id,
                    Rf3Command.LcdBar, param,
                    false, false));
            }
        }

        public void LcdRectangle(byte x1, byte y1, byte x2, byte y2, Rf3LcdColor color, bool refresh = false)
        {
            Rf3Device device = GetFirstRemoteController();
            if (device != null)
            {
                byte[] param = new byte[8];
                param[0] = Rf3Util.LcdRefreshToByte(refresh);
                param[1] = 0; // type no fill
                param[2] = x1;
                param[3] = y1;
                param[4] = x2;
                param[5] = y2;
                param[6] = Rf3Util.LcdColorToByte(color);
                param[7] = Rf3Util.LcdColorToByte(color);
                SendPacket(new Rf3Packet(device.Type, device.Id,
                    Rf3Command.LcdRectangle, param,
                    false, false));
            }
        }

        /// <summary>
        /// Null becomes an empty string; the text is cut to 31 characters and given a terminating
        /// NUL.
        /// </summary>
        public void LcdText(byte x, byte y, Rf3LcdFont font, string text, bool refresh = false)
        {
            Rf3Device device = GetFirstRemoteController();
            if (device != null)
            {
                if (text == null)
                    text = "";

                // With the 31-character limit the terminated text is 32 characters, so the 4-byte
                // header plus text gives 36 bytes, exactly the most SendPacket accepts.
                if (text.Length > 31)
                    text = text.Substring(0, 31);

                text += "\0";

                // The buffer is sized from the character count, one byte per character of the
                // terminated text.
                byte[] param = new byte[4 + text.Length];
                param[0] = Rf3Util.LcdRefreshToByte(refresh);
                param[1] = x;
                param[2] = y;
                param[3] = Rf3Util.LcdFontToByte(font);

                Rf3Util.SetBytes(Util.ExtendedASCII.GetBytes(text), param, 4);

                SendPacket(new Rf3Packet(device.Type, device.Id,
                    Rf3Command.LcdOutText, param,
                    false, false));
            }
        }

        /// <summary>
        /// Same as LcdText, but with an extra x2 bound and an alignment byte, which makes the
        /// header 6 bytes long.
        /// </summary>
        public void LcdTextBar(byte x, byte y, byte x2, Rf3LcdFont font, Rf3LcdAlign align, string text, bool refresh = false)
        {
            Rf3Device device = GetFirstRemoteController();
            if (device != null)
            {
                if (text == null)
                    text = "";

                // 29 characters plus NUL make 30, and the 6-byte header plus 30 gives 36, the
                // largest data part that SendPacket accepts.
                if (text.Length > 29) //max 31
                    text = text.Substring(0, 29);

                text += "\0";

                byte[] param = new byte[6 + text.Length];
                param[0] = Rf3Util.LcdRefreshToByte(refresh);
                param[1] = x;
                param[2] = y;
                param[3] = x2;
                param[4] = Rf3Util.LcdAlignToByte(align);
                param[5] = Rf3Util.LcdFontToByte(font);

                Rf3Util.SetBytes(Util.ExtendedASCII.GetBytes(text), param, 6);

                SendPacket(new Rf3Packet(device.Type, device.Id,
                    Rf3Command.LcdOutTextBar, param,
                    false, false));
            }
        }

        /// <summary>
        /// Id 0 means the master; any other id is matched by id alone, so the first slave with that
        /// id is used whatever its type. Unknown ids give 0.
        /// </summary>
        public int GetWaitingPackets(byte deviceId)
        {
            Rf3Device device = deviceId == 0 ? Master : GetSlaveById(deviceId);
            if (device == null)
                return 0;
            return device.PacketsWaiting;
        }

        /// <summary>
        /// Uses the same lookup as GetWaitingPackets; the value is filled from SysInfo replies in
        /// ProcessPacket and is 0 for unknown ids.
        /// </summary>
        public int GetSoftwareVersion(byte deviceId)
        {
            Rf3Device device = deviceId == 0 ? Master : GetSlaveById(deviceId);
            if (device == null)
                return 0;
            return device.SoftwareVersion;
        }

        /// <summary>
        /// Makes up to two direct request/answer exchanges, each with a 150 ms timeout, bypassing
        /// the send queues; the first reply that matches the start char plus the master address
        /// counts as success.
        /// </summary>
        protected override async Task<bool> CheckConnectionAsync()
        {
            for (int i = 0; i < 2; i++)
            {
                var p = new TalkParams();
                p.timeout = 150;
                p.messageBytes = BuildPacketBytes(new Rf3Packet(Rf3DeviceType.Master, 0, Rf3Command.SysInfo, null, true, false));
                p.answerPatternBytes = new byte[] { (byte)StartChar.Value, Rf3Util.DeviceTypeAndIdToByte(Rf3DeviceType.Master, 0) };
                p.dropNotMatching = true;

                byte[] r = await TalkBytesAsync(p);
                if (r != null)
                {
                    // The answer is processed normally, so it also refreshes the master's alive
                    // state and software version before the workers start.
                    ProcessPacket(r);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Cuts one complete frame off the front of RxByteFifo. Framing is: start char, address,
        /// length (command plus data), packet id, command, data, stop char, which is length + 5
        /// bytes in total.
        /// </summary>
        protected override byte[] GetFirstPacket()
        {
            lock (RxByteFifoLock)
            {
                // Bytes before the first start char are discarded; if the buffer has no start char
                // at all, it is emptied.
                int start = RxByteFifo.IndexOf((byte)StartChar.Value);
                if (start < 0)
                {
                    RxByteFifo.Clear();
                    return new byte[0]; /* return value means: abort, no more processing */
                }

                if (start > 0)
                    RxByteFifo.RemoveRange(0, start);

                // At least 6 bytes (start plus 5) must be present before the length byte at index
                // 2 is read; shorter input stays buffered until more bytes arrive.
                if (RxByteFifo.Count < headerSize + 3)
                    return new byte[0]; /* return value means: abort, no more processing */

                // A length outside 1 to 37 means this start char did not begin a real frame, so
                // only that byte is dropped and the next call resynchronises on the next start
                // char.
                int dataLen = RxByteFifo[2];
                if (dataLen < 1 || dataLen > dataPartSize)
                {
                    RxByteFifo.RemoveAt(0);
                    return new byte[0]; /* return value means: abort, no more processing */
                }

                // Example: a bare SysInfo reply has length 1, giving packetLen = 1 + 3 + 2 = 6, so
                // the stop char is expected at index 5.
                int packetLen = dataLen + headerSize + 2;
                if (RxByteFifo.Count < packetLen)
                    return new byte[0]; /* return value means: abort, no more processing */

                // A wrong byte where the stop char should be also drops only the leading start
                // char; the frame bytes stay in the buffer and are searched again.
                if (RxByteFifo[packetLen - 1] != (byte)StopChar.Value)
                {
                    RxByteFifo.RemoveAt(0);
                    return new byte[0]; /* return value means: abort, no more processing */
                }

                byte[] ret = RxByteFifo.GetRange(0, packetLen).ToArray();
                RxByteFifo.RemoveRange(0, packetLen);

                return ret;
            }
        }

        //============================================================================================

        void ReceiverWorker()
        {
            Log.Log.Add("Receiver thread started.", "LogLabel." + Name);

            // Starting from int.MinValue makes the first master check due on the first pass.
            int tMasterCheck = int.MinValue;

            while (ConnectionStatus != ConnectionStatus.Disconnected)
            {
                int tick = Rf3Util.TickCount;

                // If the stored time is ahead of the current tick, it is pulled back, so that the
                // check does not stall until the counter catches up again.
                if (tMasterCheck > tick) tMasterCheck = tick;
                if (tick >= tMasterCheck + masterCheckPeriod)
                {
                    tMasterCheck = tick;

                    // Master.Active is kept up by IamAlive calls in ProcessPacket; once it lapses
                    // while connected, a reconnect is started without waiting for it, and the loop
                    // keeps running until the status leaves Connected.
                    if (ConnectionStatus == ConnectionStatus.Connected &&
                        Master.Active == false)
                    {
                        Log.Log.Add("The radio master is not responding, reconnecting.", LogLabel.Warning, "LogLabel." + Name);
                        _ = MasterLostAsync();
                    }
                }

                // The count is read here without the lock and checked again under it; null entries
                // at the head are skipped before one packet is taken.
                if (RxPacketFifo.Count > 0)
                {
                    try
                    {
                        byte[] rxdata = null;
                        lock (RxPacketFifoLock)
                        {
                            while (RxPacketFifo.Count > 0 && RxPacketFifo.First() == null)
                                RxPacketFifo.RemoveAt(0);

                            if (RxPacketFifo.Count > 0)
                            {
                                rxdata = RxPacketFifo.First();
                                RxPacketFifo.RemoveAt(0);
                            }
                        }

                        if (rxdata != null)
                        {
                            // Exceptions from decoding or from the device handlers are logged per
                            // packet, so one bad packet does not end the receiver thread.
                            ProcessPacket(rxdata);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Log.Add(e, "LogLabel." + Name);
                    }
                }
                else
                {
                    // Sleeps only when nothing is queued, so a backlog of packets is drained
                    // without pauses.
                    Thread.Sleep(1);
                }
            }
            Log.Log.Add("Receiver thread stopped smoothly.", "LogLabel." + Name);
        }

        void TransmitterWorker()
        {
            Log.Log.Add("Transmitter thread started.", "LogLabel." + Name);

            // Each schedule starts at int.MinValue, so on the first pass all periodic requests are
            // due at once.
            int tMaster = int.MinValue;
            int tSysInfo = int.MinValue;
            int tButton = int.MinValue;
            int tMeasure = int.MinValue;
            int tSend = int.MinValue;

            while (ConnectionStatus != ConnectionStatus.Disconnected)
            {
                int tick = Rf3Util.TickCount;

                // Pulls back any stored time that is ahead of the current tick, so that no
                // schedule freezes when the tick source drops below it.
                if (tMaster > tick) tMaster = tick;
                if (tSysInfo > tick) tSysInfo = tick;
                if (tButton > tick) tButton = tick;
                if (tMeasure > tick) tMeasure = tick;
                if (tSend > tick) tSend = tick;

                // Keeps the Shadow device alive every 100 ms; it never receives packets in
                // ProcessPacket, which looks senders up only among Master and Slaves.
                if (tick >= tMaster + activityPeriod)
                {
                    tMaster = tick;
                    Shadow.IamAlive();
                }

                // Once a second: SysInfo to the master and to every installed slave, GetSlaves
                // while the table is still empty, and GetParams to the current measuring device.
                if (tick >= tSysInfo + sysInfoPeriod)
                {
                    tSysInfo = tick;

                    SendPacket(new Rf3Packet(Rf3DeviceType.Master, 0, Rf3Command.SysInfo, null, false, false));

                    List<byte> installedSlavesCopy;
                    lock (slavesLock)
                    {
                        installedSlavesCopy = InstalledSlaves.ToList();
                    }

                    // Asking for GetSlaves only while the table is empty lets a fresh connection
                    // learn its slaves, after which RefreshSlaves fills the list.
                    if (installedSlavesCopy.Count == 0)
                        SendPacket(new Rf3Packet(Rf3DeviceType.Master, 0, Rf3Command.GetSlaves, null, false, false));

                    foreach (byte isb in installedSlavesCopy)
                    {
                        SendPacket(new Rf3Packet(
                            Rf3Util.ByteToDeviceType(isb),
                            Rf3Util.ByteToId(isb),
                            Rf3Command.SysInfo,
                            null,
                            false, false));
                    }

                    Rf3Device measureDevice = GetMeasuringDevice();
                    if (measureDevice != null)
                        SendPacket(new Rf3Packet(
                            measureDevice.Type,
                            measureDevice.Id,
                            Rf3Command.GetParams,
                            null,
                            false, false));
                }

                // With MeasureFrequencySetting at 100 this polls ten times per second; a setting
                // below 5 is raised to packetSendPeriod.
                if (tick >= tMeasure + Math.Max(MeasureFrequencySetting, packetSendPeriod))
                {
                    tMeasure = tick;
                    Rf3Device device = GetMeasuringDevice();
                    if (device != null)
                    {
                        SendPacket(new Rf3Packet(
                            device.Type,
                            device.Id,
                            Rf3Command.GetValue,
                            null,
                            false, false));
                    }
                }

                // The button is polled every 200 ms, but only on the first active remote
                // controller.
                if (tick >= tButton + getButtonPeriod)
                {
                    tButton = tick;
                    Rf3Device device = GetFirstRemoteController();
                    if (device != null)
                    {
                        SendPacket(new Rf3Packet(
                            device.Type,
                            device.Id,
                            Rf3Command.GetButton,
                            null,
                            false, false));
                    }
                }

                // This is the only place frames are written during normal running: one packet per
                // 5 ms from whichever queue is next in the rotation.
                if (tick >= tSend + packetSendPeriod)
                {
                    tSend = tick;
                    Rf3Packet packet = GetNextSendablePacket();
                    if (packet != null)
                        WritePacketToPort(packet);
                }

                Thread.Sleep(1);
            }

            Log.Log.Add("Transmitter thread stopped smoothly.", "LogLabel." + Name);
        }

        /// <summary>
        /// Walks the rotation Shadow, Master, slave 0 to n-1 and returns the first queued packet;
        /// the loop runs n + 2 times, so each queue is tried once per call.
        /// </summary>
        Rf3Packet GetNextSendablePacket()
        {
            List<Rf3Device> slavesCopy;
            lock (slavesLock)
            {
                slavesCopy = Slaves.ToList();
            }
            for (int loopCount = 0; loopCount < slavesCopy.Count + 2; loopCount++)
            {
                Rf3Packet packet;

                // The cursor persists between calls, so the next call starts after the device that
                // was last served. Example with 2 slaves: cursor 1 increments to 2, which exceeds
                // 1, so it wraps to -2 (Shadow).
                if (++packetSendLastDeviceIndex > slavesCopy.Count - 1)
                    packetSendLastDeviceIndex = -2;

                if (packetSendLastDeviceIndex == -2)
                    packet = Shadow.GetSendablePacket();
                else if (packetSendLastDeviceIndex == -1)
                    packet = Master.GetSendablePacket();
                else
                    packet = slavesCopy[packetSendLastDeviceIndex].GetSendablePacket();

                if (packet != null)
                    return packet;
            }

            return null;
        }

        bool SendPacket(Rf3Packet packet) { return SendPacket(packet, false); }
        /// <summary>
        /// Routes a packet to a queue: master-typed packets go to Master unless toShadow is set, a
        /// known slave address goes to that slave, and everything else goes to Shadow with
        /// DropAfterSend set.
        /// </summary>
        bool SendPacket(Rf3Packet packet, bool toShadow)
        {
            // Null data is replaced by an empty array, so BuildPacketBytes and the queues always
            // see a non-null Data.
            if (packet == null)
                return false;

            if (packet.Data == null)
                packet.Data = new byte[0];

            // The command byte shares the data part, so 36 data bytes plus the command give 37,
            // which is the largest length that is accepted.
            if (packet.Data.Length + 1 > dataPartSize)
                return false;

            if (packet.DeviceType == Rf3DeviceType.Master && toShadow == false)
            {
                if (Master.AddPacket(packet) == false)
                {
                    Log.Log.Add("Tx failed. Master packet stack overflow. Packet dropped.", LogLabel.Warning, "LogLabel." + Name);
                    return false;
                }

                return true;
            }

            // The slave lookup needs both type and ReceiverId to match; a packet for an
            // uninstalled address falls through to Shadow.
            Rf3Device device = toShadow ? null : GetSlaveByTypeAndId(packet.DeviceType, packet.ReceiverId);
            if (device != null)
            {
                if (device.AddPacket(packet) == false)
                {
                    Log.Log.Add("Tx failed. Device #{0} packet stack overflow. Packet dropped.", device.Id, LogLabel.Warning, "LogLabel." + Name);
                    return false;
                }

                return true;
            }

            // Shadow-routed packets are marked DropAfterSend, and that flag is passed on to the
            // queue.
            packet.DropAfterSend = true;
            if (Shadow.AddPacket(packet) == false)
            {
                Log.Log.Add("Tx failed. Shadow device packet stack overflow. Packet dropped.", LogLabel.Warning, "LogLabel." + Name);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the wire frame for one packet. Example with no data: start, address, 1, packet
        /// id, command, stop, which is 6 bytes.
        /// </summary>
        byte[] BuildPacketBytes(Rf3Packet packet)
        {
            byte[] data = packet.Data ?? new byte[0];
            byte[] bytes = new byte[data.Length + headerSize + 3];

            bytes[0] = (byte)StartChar.Value;

            bytes[1] = Rf3Util.DeviceTypeAndIdToByte(packet.DeviceType, packet.ReceiverId);
            // The length byte counts the command byte plus the data, matching what GetFirstPacket
            // and DecodePacket expect.
            bytes[2] = (byte)(data.Length + 1);
            bytes[3] = packet.PacketId;

            bytes[4] = Rf3Util.CommandToByte(packet.Command);
            Rf3Util.SetBytes(data, bytes, 5);

            bytes[bytes.Length - 1] = (byte)StopChar.Value;

            return bytes;
        }

        /// <summary>
        /// Writes nothing when the port is missing or closed; write errors are logged and not
        /// rethrown, so the transmitter loop keeps running.
        /// </summary>
        void WritePacketToPort(Rf3Packet packet)
        {
            byte[] bytes = BuildPacketBytes(packet);

            try
            {
                if (Port == null || Port.IsOpen == false)
                    return;

                Log.Log.Add(bytes, LogLabel.Tx, "LogLabel." + Name);

                Port.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Log.Log.Add(ex, "LogLabel." + Name);
            }
        }

        /// <summary>
        /// Decodes a framed reply into a packet whose SenderId comes from the address byte and
        /// whose ReceiverId is 0; any error, including an exception, is logged and returns null.
        /// </summary>
        Rf3Packet DecodePacket(byte[] bytes)
        {
            Rf3Packet ret = new Rf3Packet(Rf3DeviceType.Unknown, 15, Rf3Command.None, null, false, true);
            string error = "";

            try
            {
                // Without start and stop the layout is: address, length, packet id, command, then
                // length - 1 data bytes.
                byte[] packet = Rf3Util.GetBytes(bytes, 1, bytes.Length - 2); //packet = bytes without start/stop chars
                // The limits 3 and 40 match the frame rules: 40 is a length byte of 37 plus the 3
                // leading bytes.
                if (packet.Length >= 3 && packet.Length <= 40)
                {
                    ret.DeviceType = Rf3Util.ByteToDeviceType(packet[0]);
                    ret.SenderId = Rf3Util.ByteToId(packet[0]);
                    ret.ReceiverId = 0;

                    byte dataLen = packet[1];
                    ret.PacketId = packet[2];

                    // Example: a reply with 2 data bytes has length 3 and an inner length of 6, so
                    // 3 + 3 == 6 and the data is taken from index 4.
                    if (dataLen + 3 == packet.Length)
                    {
                        ret.Command = Rf3Util.ByteToCommand(packet[3]);
                        ret.Data = Rf3Util.GetBytes(packet, 4, dataLen - 1);
                    }
                    else
                        error = $"the data length field ({dataLen} bytes) and the real data length ({packet.Length - 3} bytes) doesn't match.";
                }
                else
                    error = $"the packet size ({packet.Length} bytes) is not valid (it must be between {3} and {40} bytes).";
            }
            catch (Exception ex)
            {
                // An exception, for example from indexing a too-short packet, becomes the log
                // message, and the packet is dropped.
                error = String.IsNullOrEmpty(ex.Message) ? "exception during packet decoding." : ex.Message;
            }

            if (error != "")
            {
                Log.Log.Add("Packet dropped, " + error, LogLabel.Error, "LogLabel." + Name);
                return null;
            }

            return ret;
        }

        /// <summary>
        /// Handles one decoded reply: it acknowledges the packet id on the sending device,
        /// dispatches by command, then marks the device and the master alive.
        /// </summary>
        void ProcessPacket(byte[] bytes)
        {
            Rf3Packet packet = DecodePacket(bytes);
            if (packet == null)
                return;

            // Any master-typed sender maps to Master whatever its id; slaves need both type and id
            // to match an installed device.
            Rf3Device device = packet.DeviceType == Rf3DeviceType.Master ? Master : GetSlaveByTypeAndId(packet.DeviceType, packet.SenderId);
            // A reply from an unknown slave still proves that the radio link works, so only the
            // master is marked alive.
            if (device == null)
            {
                Master.IamAlive();
                return;
            }

            device.PacketAnswerReceived(packet.PacketId);

            switch (packet.Command)
            {
                // Data[1] is read only when there are more than 2 data bytes, and it becomes the
                // device's SoftwareVersion.
                case Rf3Command.SysInfo: if (packet.Data.Length > 2) device.SoftwareVersion = packet.Data[1]; break;
                // A GetSlaves reply replaces the whole local slave table.
                case Rf3Command.GetSlaves: RefreshSlaves(packet.Data); break;
                case Rf3Command.GetButton: device.CommandGetButtonProcessor(packet); ButtonProcessor(device); break;
                case Rf3Command.GetValue: device.CommandGetValueProcessor(packet); MeasureDataProcessor(device); break;
                case Rf3Command.GetParams: device.CommandGetParamsProcessor(packet); MeasureDataProcessor(device); break;
                case Rf3Command.Reset: device.CommandResetProcessor(packet); break;
                case Rf3Command.FlashWrite: device.CommandFlashWriteProcessor(packet); break;
                case Rf3Command.FlashCrc: device.CommandFlashCrcProcessor(packet); break;
            }

            // Any processed reply from a slave also keeps the master alive, since it came through
            // the master.
            device.IamAlive();

            if (Master != device)
                Master.IamAlive();
        }

        /// <summary>
        /// Pads the table to 16 entries with 0xFF, sends SetSlaves, then requests GetSlaves so that
        /// the local lists reflect what the master stored.
        /// </summary>
        void SendSlaveList(List<byte> slaveBytes)
        {
            // 16 padded entries plus the command byte give 17, well under the 37-byte limit.
            while (slaveBytes.Count < 16)
                slaveBytes.Add(0xFF);

            SendPacket(new Rf3Packet(
                Rf3DeviceType.Master, 0, Rf3Command.SetSlaves, slaveBytes.ToArray(), false, false));

            SendPacket(new Rf3Packet(
                Rf3DeviceType.Master, 0, Rf3Command.GetSlaves, null, false, false));
        }

        /// <summary>
        /// Disposes and drops every existing slave first, so devices that are still installed come
        /// back as new objects with fresh state.
        /// </summary>
        void RefreshSlaves(byte[] slaveBytes)
        {
            ClearSlaves();

            if (slaveBytes == null)
                return;

            lock (slavesLock)
            {
                foreach (byte slaveByte in slaveBytes)
                {
                    // 0xFF entries are skipped as empty slots, so the padding sent by
                    // SendSlaveList never turns into a device.
                    if (slaveByte != 0xFF)
                    {
                        InstalledSlaves.Add(slaveByte);
                        Slaves.Add(new Rf3Device(
                            Rf3Util.ByteToDeviceType(slaveByte),
                            Rf3Util.ByteToId(slaveByte),
                            SendPacket,
                            "LogLabel." + Name));
                    }
                }
            }
        }

        void ClearSlaves()
        {
            lock (slavesLock)
            {
                foreach (var slave in Slaves)
                    slave.Dispose();

                Slaves.Clear();
                InstalledSlaves.Clear();
                // The cursor is reset together with the list, so the rotation never indexes past
                // the new, shorter Slaves list.
                packetSendLastDeviceIndex = -2;
            }
        }

        static bool IsRemoteController(Rf3Device dev) =>
            dev.Type == Rf3DeviceType.RemoteController || dev.Type == Rf3DeviceType.RemoteControllerWithDisplay;

        /// <summary>
        /// Evaluated under slavesLock and copied with ToList, so callers get a snapshot that later
        /// table changes cannot alter.
        /// </summary>
        List<byte> GetActiveSlaveIds(Func<Rf3Device, bool> predicate)
        {
            lock (slavesLock)
            {
                return Slaves
                    .Where(dev => dev.Active && predicate(dev))
                    .Select(dev => dev.Id).ToList();
            }
        }

        /// <summary>
        /// The first active remote controller in table order is the one used for LCD output,
        /// buttons and pedal power; other remote controllers are ignored.
        /// </summary>
        Rf3Device GetFirstRemoteController()
        {
            lock (slavesLock)
            {
                return Slaves.FirstOrDefault(dev => dev.Active && IsRemoteController(dev));
            }
        }

        /// <summary>
        /// Pedal power takes priority; otherwise the air pressure meter with
        /// ActiveAirPressureMeterId is chosen, and it may be inactive. Null means nothing is
        /// polled.
        /// </summary>
        Rf3Device GetMeasuringDevice()
        {
            if (PedalPowerStatus != DeviceStatus.Disabled)
                return GetFirstRemoteController();

            if (AirPressureStatus != DeviceStatus.Disabled)
                return GetSlaveByTypeAndId(Rf3DeviceType.AirPressureMeter, ActiveAirPressureMeterId);

            return null;
        }

        /// <summary>
        /// Matches by id alone; when two slaves of different types share an id, the first one in
        /// the table wins.
        /// </summary>
        Rf3Device GetSlaveById(byte deviceId)
        {
            lock (slavesLock)
            {
                return Slaves.FirstOrDefault(dev => dev.Id == deviceId);
            }
        }

        Rf3Device GetSlaveByTypeAndId(Rf3DeviceType deviceType, byte deviceId)
        {
            lock (slavesLock)
            {
                return Slaves.FirstOrDefault(dev => dev.Type == deviceType && dev.Id == deviceId);
            }
        }

        /// <summary>
        /// Button replies count only from the first active remote controller; the first such reply
        /// moves the remote from StandBy to Enabled.
        /// </summary>
        void ButtonProcessor(Rf3Device device)
        {
            if (device != GetFirstRemoteController())
                return;

            if (StatusRemote == DeviceStatus.StandBy)
                SetDeviceStatus(ref StatusRemote, this.RemoteControllerStatusChanged, DeviceStatus.Enabled);

            if (StatusRemote != DeviceStatus.Enabled ||
                device.Button == Rf3Button.None)
                return;

            // Button values that map to None are not reported, so the event fires only for
            // recognised buttons.
            var btn = Rf3Util.ButtonToRemoteControllerButton(device.Button);
            if (btn != RemoteControllerButton.None)
                RemoteButtonPressed?.Invoke(this,
                    new RemoteControllerButtonPressedEventArgs(btn));
        }

        void MeasureDataProcessor(Rf3Device device)
        {
            // Environment.TickCount time-stamps both the pedal data event and the frequency queue.
            int tick = Environment.TickCount;

            switch (device.Type)
            {
                case Rf3DeviceType.RemoteController:
                case Rf3DeviceType.RemoteControllerWithDisplay:
                    // Pedal data is accepted only from the first active remote controller and only
                    // while pedal power is not Disabled; the first accepted reply raises the
                    // StandBy to Enabled status change.
                    if (PedalPowerStatus == DeviceStatus.Disabled ||
                        device != GetFirstRemoteController())
                        return;

                    if (PedalPowerStatus == DeviceStatus.StandBy)
                        SetDeviceStatus(ref PedalPowerStatus, PedalPowerMeterStatusChanged, DeviceStatus.Enabled);

                    // Power is rounded to a whole number and the multiplier to 4 decimals; the
                    // event carries both the power and the raw value converted to int.
                    PedalPower = Math.Round((double)device.MeasureData);
                    PedalPowerRaw = device.MeasureRawData;
                    PedalPowerOffset = device.MeasureOffset;
                    PedalPowerMultiplier = Math.Round(device.MeasureMultiplier, 4);

                    CalcMeasureFrequency(tick);

                    PedalDataReceived?.Invoke(this,
                        new PedalPowerDataReceivedEventArgs(0,
                            new PedalPowerData(tick,
                                Convert.ToInt32(PedalPower),
                                Convert.ToInt32(PedalPowerRaw))));
                    break;

                case Rf3DeviceType.AirPressureMeter:
                    // Only the meter whose id equals ActiveAirPressureMeterId is accepted; StandBy
                    // becomes Enabled silently, since air pressure has no status event.
                    if (AirPressureStatus == DeviceStatus.Disabled ||
                       device.Id != ActiveAirPressureMeterId)
                        return;

                    if (AirPressureStatus == DeviceStatus.StandBy)
                        AirPressureStatus = DeviceStatus.Enabled;

                    // The value is scaled down by 100 and rounded to 2 decimals; for example, a
                    // MeasureData of 10153 gives an AirPressure of 101.53.
                    AirPressure = Math.Round((double)(device.MeasureData / 100f), 2);
                    AirPressureRaw = device.MeasureRawData;
                    AirPressureOffset = device.MeasureOffset;
                    AirPressureMultiplier = Math.Round(device.MeasureMultiplier, 4);

                    CalcMeasureFrequency(tick);
                    break;
            }
        }

        /// <summary>
        /// Adds the reply tick, removes ticks older than 1000 ms and publishes the count. Example:
        /// replies at 0, 100, ..., 1000 ms keep all 11 entries at tick 1000, because 0 is not less
        /// than 0.
        /// </summary>
        void CalcMeasureFrequency(int tick)
        {
            lock (measureFrequencyLock)
            {
                measureFrequencyQueue.Enqueue(tick);
                while (measureFrequencyQueue.Count > 0 && measureFrequencyQueue.Peek() < tick - sysInfoPeriod)
                    measureFrequencyQueue.Dequeue();

                MeasureFrequency = measureFrequencyQueue.Count;
            }
        }

        /// <summary>
        /// Called on every status change of either measurement, so the rate never mixes replies
        /// from pedal power and from air pressure.
        /// </summary>
        void ResetMeasureFrequency()
        {
            lock (measureFrequencyLock)
            {
                measureFrequencyQueue.Clear();
                MeasureFrequency = 0;
            }
        }

        #region IRemoteController
        bool IRemoteController.IsSupported => RemoteControllerSupported;

        DeviceStatus IRemoteController.Status => StatusRemote;

        /// <summary>
        /// Moves to StandBy only while connected, disabled and supported; ButtonProcessor makes the
        /// switch to Enabled.
        /// </summary>
        async Task IRemoteController.EnableAsync()
        {
            if (ConnectionStatus == ConnectionStatus.Connected &&
                StatusRemote == DeviceStatus.Disabled &&
                RemoteControllerSupported)
                SetDeviceStatus(ref StatusRemote, this.RemoteControllerStatusChanged, DeviceStatus.StandBy);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Called during disconnect, so subscribers receive a Disabled status change whenever a
        /// connected device is closed.
        /// </summary>
        async Task IRemoteController.DisableAsync()
        {
            if (StatusRemote != DeviceStatus.Disabled)
                SetDeviceStatus(ref StatusRemote, this.RemoteControllerStatusChanged, DeviceStatus.Disabled);

            await Task.CompletedTask;
        }

        /// <summary>
        /// The private events back the interface events by explicit add/remove, so this class can
        /// raise them directly.
        /// </summary>
        private event DeviceStatusChangedEventHandler RemoteControllerStatusChanged;
        event DeviceStatusChangedEventHandler IRemoteController.StatusChanged
        {
            add { RemoteControllerStatusChanged += value; }
            remove { RemoteControllerStatusChanged -= value; }
        }

        private event RemoteControllerButtonPressedEventHandler RemoteButtonPressed;
        event RemoteControllerButtonPressedEventHandler IRemoteController.ButtonPressed
        {
            add { RemoteButtonPressed += value; }
            remove { RemoteButtonPressed -= value; }
        }
        #endregion

        #region IPedalPowerMeter
        bool IPedalPowerMeter.IsSupported => PedalPowerMeterSupported;

        DeviceStatus IPedalPowerMeter.Status => PedalPowerStatus;

        /// <summary>
        /// Works only while connected, disabled and supported: it turns air pressure off, zeroes
        /// the old readings, resets the rate and raises the change to StandBy.
        /// </summary>
        async Task IPedalPowerMeter.EnableAsync()
        {
            if (ConnectionStatus == ConnectionStatus.Connected &&
                PedalPowerStatus == DeviceStatus.Disabled &&
                PedalPowerMeterSupported)
            {
                // Air pressure must be off first, or GetMeasuringDevice and MeasureDataProcessor
                // would split polling between the two modes.
                await DisableAirPressureAsync();
                PedalPower = PedalPowerRaw = PedalPowerOffset = PedalPowerMultiplier = 0;
                ResetMeasureFrequency();
                SetDeviceStatus(ref PedalPowerStatus, this.PedalPowerMeterStatusChanged, DeviceStatus.StandBy);
            }
        }

        /// <summary>
        /// Resets the measured rate after the status change, so MeasureFrequency reads 0 until
        /// measuring is enabled again.
        /// </summary>
        async Task IPedalPowerMeter.DisableAsync()
        {
            if (PedalPowerStatus != DeviceStatus.Disabled)
            {
                SetDeviceStatus(ref PedalPowerStatus, this.PedalPowerMeterStatusChanged, DeviceStatus.Disabled);
                ResetMeasureFrequency();
            }

            await Task.CompletedTask;
        }

        async Task IPedalPowerMeter.ActivateAsync(int number)
        {
            await Task.CompletedTask;
        }

        async Task IPedalPowerMeter.InactivateAsync(int number)
        {
            await Task.CompletedTask;
        }

        async Task IPedalPowerMeter.InactivateAllAsync()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Raised through SetDeviceStatus by the pedal Enable and Disable methods and by the first
        /// accepted pedal measurement.
        /// </summary>
        private event DeviceStatusChangedEventHandler PedalPowerMeterStatusChanged;
        event DeviceStatusChangedEventHandler IPedalPowerMeter.StatusChanged
        {
            add { PedalPowerMeterStatusChanged += value; }
            remove { PedalPowerMeterStatusChanged -= value; }
        }

        /// <summary>
        /// Raised from MeasureDataProcessor on the receiver thread, once per accepted pedal
        /// measurement.
        /// </summary>
        private event PedalPowerDataReceivedEventHandler PedalDataReceived;
        event PedalPowerDataReceivedEventHandler IPedalPowerMeter.PedalPowerDataReceived
        {
            add { PedalDataReceived += value; }
            remove { PedalDataReceived -= value; }
        }
        #endregion
    }
}
