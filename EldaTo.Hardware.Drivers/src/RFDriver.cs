/*
 * Drives an RF master module over a serial port and the slave devices paired with it. Outgoing
 * requests are wrapped in RFPacket objects and queued on an RFDevice. The queue is the Master, a
 * known slave, or the catch-all Shadow. A 5-tick timer drains one packet per tick, round-robin,
 * into a framed string. A 100-tick timer queues periodic polls: SysInfo, slave list, measured
 * values and buttons. Replies come back through PacketReceived and are decoded and routed to the
 * matching RFDevice, updating measurements and the slave lists. Enable must run first: it probes
 * serial ports until the Master answers, and Disable stops all timers and forgets the slaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using EldaTo.Log;

namespace EldaTo.Hardware.Drivers
{
    /// <summary>
    /// The three System.Timers timers raise their Elapsed handlers on thread-pool threads. Those
    /// handlers share Slaves, InstalledSlaves and the mode flags with the receive handler and the
    /// public methods.
    /// </summary>
    public class RFDriver : SerialDriver
    {
        #region Private constants
        /// <summary>
        /// Limit on command byte plus data, so a packet carries at most 36 data bytes; Send rejects
        /// anything longer and DirectSend pads to it when DataPartFixed is set.
        /// </summary>
        private const byte DataPartSize = 37; // Max 3 bytes for header + 37 bytes = 40 byte
        #endregion



        #region Private fields
        /// <summary>
        /// Combined type-and-ID bytes exactly as the Master reported them in its last GetSlaves
        /// reply; InstallSlave and UninstallSlave derive the new slave table from this list.
        /// </summary>
        private List<Byte> InstalledSlaves = new List<byte>();
        /// <summary>
        /// One RFDevice per entry of InstalledSlaves, rebuilt from scratch on every GetSlaves
        /// reply, in the order the Master listed them; "first remote controller" means first in
        /// this order.
        /// </summary>
        private List<RFDevice> Slaves = new List<RFDevice>();
        /// <summary>
        /// Catch-all queue for packets whose target is not a known slave (or that are forced to
        /// it); Send marks such packets DropAfterSend.
        /// </summary>
        private RFDevice Shadow;
        private RFDevice Master;

        /// <summary>
        /// Poll timer: drives activityTimer_Tick, which paces SysInfo, GetSlaves, measurement and
        /// button requests.
        /// </summary>
        private System.Timers.Timer activityTimer = new System.Timers.Timer(100);
        /// <summary>
        /// Retry timer: while the Master is not active, each tick calls Enable again to reprobe the
        /// ports.
        /// </summary>
        private System.Timers.Timer searchMasterTimer = new System.Timers.Timer(500);
        /// <summary>
        /// Send timer: each tick transmits at most one queued packet, so this interval bounds the
        /// outgoing packet rate.
        /// </summary>
        private System.Timers.Timer packetStackTimer = new System.Timers.Timer(5);
        private List<string> availablePorts = new List<string>();
        /// <summary>
        /// Round-robin cursor for packetSendTimer_Elapsed: -2 means Shadow, -1 Master, 0 and up
        /// index Slaves. The initial 99 is clamped there, so the first scan starts at Shadow.
        /// </summary>
        private int PacketSendLastDeviceIndex = 99;
        /// <summary>
        /// When true, outgoing data parts are zero-padded to DataPartSize and Enable initializes
        /// the port with a different last argument.
        /// </summary>
        private bool DataPartFixed; // For debug purpose false
        private bool PedalPowerActive;
        private bool AirPressureActive;
        /// <summary>
        /// Set by Disable and checked inside Enable's port-probe loop, so a Disable arriving during
        /// probing ends the loop and keeps the timers from being restarted.
        /// </summary>
        private bool DisableFlagEnabled;
        
        
        /// <summary>
        /// Counts poll ticks from 1 to 10; on the tenth it resets to 0, which also tells the rest
        /// of that tick that a SysInfo round has just been queued.
        /// </summary>
        private int GetSysinfoCycleCount;

        /// <summary>
        /// Toggled every poll tick so button state is requested only on every second tick.
        /// </summary>
        private bool GetButtonFlag;

        /// <summary>
        /// Timestamps of recent measurement updates, oldest first, used as a sliding one-second
        /// window by CalcMeasureFrequency.
        /// </summary>
        private List<int> MeasureFrequencyStack = new List<int>();
        #endregion

        #region Public fields
        /// <summary>
        /// ID of the air pressure meter to poll and to accept values from; only meters with this ID
        /// update the AirPressure properties.
        /// </summary>
        public byte ActiveAirPressureMeterID;
        #endregion

        #region Public events
        /// <summary>
        /// Raised from the receive handler only for the first active remote controller and only
        /// when its decoded button is not None.
        /// </summary>
        public event ButtonPressedEventHandler ButtonPressed;
        #endregion

        #region Private methods
        /// <summary>
        /// Does nothing once the Master is active; otherwise Enable runs, and because the search
        /// timer is already running, Enable takes its probing branch rather than just arming the
        /// timer.
        /// </summary>
        private void searchMasterTimer_Elapsed(object sender, EventArgs e)
        {
            if (!Master.Active)
            {
                Enable();
            }
        }

        /// <summary>
        /// Queues this tick's traffic; nothing is transmitted here, the packets wait in their
        /// device queues until packetSendTimer_Elapsed picks them up.
        /// </summary>
        private void activityTimer_Tick(object sender, EventArgs e)
        {
            Shadow.IamAlive();

            // With a 100-tick interval, the SysInfo round below happens on one tick in ten: the
            // counter goes 1..9, then reaches 10, runs the block and drops to 0.
            GetSysinfoCycleCount++;
            if (GetSysinfoCycleCount > 9)
            {
                GetSysinfoCycleCount = 0;

                // Master status first, then the slave list only while none is known, then one
                // SysInfo per installed slave byte, decoded back into type and ID for addressing.
                Send(new RFPacket(RFDeviceType.Master, 0, RFCommand.SysInfo, null));
                if (InstalledSlaves.Count == 0)
                {
                    Send(new RFPacket(RFDeviceType.Master, 0, RFCommand.GetSlaves, null));    
                }
                
                foreach (var ID in InstalledSlaves)
                {
                    Send(new RFPacket(RFUtil.ByteToDeviceType(ID), RFUtil.ByteToID(ID), RFCommand.SysInfo, null));
                }
            }

            //Measure value & config values
            RFDevice mRF = null;
            // Pedal power and air pressure are mutually exclusive (the Enable methods switch each
            // other off), so at most one device is polled for values per tick.
            if (PedalPowerActive)
            {
                mRF = GetFirstRemoteController();
            }
            else if (AirPressureActive)
            {
                mRF =
                    GetRFDeviceFromSlavesByTypeAndID(
                        RFDeviceType.AirPressureMeter, ActiveAirPressureMeterID);
            }
            if (mRF != null)
            {
                // The value is requested every tick; the heavier GetParams request is added only
                // on the tick where the SysInfo round just ran.
                Send(new RFPacket(mRF.Type, mRF.ID, RFCommand.GetValue, null));

                // Ha a GetSysinfoCycleCount == 0, akkor még a fenti if-be beleléptünk,
                // tehát most kérjünk le még paramétereket, mert most volt egy sysinfo kérés.
                // Ezt próbálom meg optimalizálni, hogy egy kicsit kevesebb legyen a forgalom.
                if (GetSysinfoCycleCount == 0)
                {
                    Send(new RFPacket(mRF.Type, mRF.ID, RFCommand.GetParams, null));
                }
            }

            //Button
            GetButtonFlag = !GetButtonFlag;
            // The flag flips each tick, so button polling runs every second tick and only targets
            // the first active remote controller.
            if (GetButtonFlag)
            {
                RFDevice mRF2 = GetFirstRemoteController();
                if (mRF2 != null)
                {
                    Send(new RFPacket(mRF2.Type, mRF2.ID, RFCommand.GetButton, null));    
                }
            }
        }

        /// <summary>
        /// Stops its own timer while it works and restarts it at the end, so a new tick is not
        /// raised in the middle of a scan.
        /// </summary>
        private void packetSendTimer_Elapsed(object sender, EventArgs e)
        {
            // Ez a timer végig lefut, és kiküldi a packeteket.
            packetStackTimer.Stop();
            RFPacket mPacket = null;
            // The scan ends after at most one full lap back to this index. With two slaves and the
            // cursor at 99, this is 1; the loop then visits -2 (Shadow), -1 (Master), 0, 1 and
            // stops.
            int LastDeviceIndex = Math.Min(this.PacketSendLastDeviceIndex, Slaves.Count - 1);
            
            // Advances the cursor before reading, so the next tick starts with the source after
            // the one just served and no queue can starve the others.
            do
            {
                this.PacketSendLastDeviceIndex++;
                if(this.PacketSendLastDeviceIndex > Slaves.Count - 1)
                {
                    // Wrap-around goes to Shadow (-2), then Master (-1), then slaves from 0; with
                    // no slaves the lap is just Shadow and Master.
                    this.PacketSendLastDeviceIndex = -2;
                }
                if (PacketSendLastDeviceIndex == -2)
                {
                    mPacket = Shadow.GetSendablePacket();
                }
                else if (PacketSendLastDeviceIndex < 0)
                {
                    mPacket = Master.GetSendablePacket();
                }
                else
                {
                    try
                    {
                        // Any exception from reaching the slave is swallowed; mPacket stays null
                        // and the scan moves on to the next source.
                        mPacket = Slaves[PacketSendLastDeviceIndex].GetSendablePacket();
                    }
                    catch { }
                }
            } while (mPacket == null && PacketSendLastDeviceIndex != LastDeviceIndex);

            // At most one packet goes out per tick, even when several queues hold packets.
            if (mPacket != null)
            {
                this.DirectSend(mPacket);
            }

            packetStackTimer.Start();
        }

        /// <summary>
        /// The header holds the combined type/ID address byte, the data-part length and the packet
        /// ID. The data part is the command byte followed by the data. For two data bytes, the
        /// header length byte is 3 and the whole string is 6 chars, or 40 when DataPartFixed pads
        /// it. Each byte travels as one char.
        /// </summary>
        private void DirectSend(RFPacket packet)
        {
            //Build packet

            //header part
            string HeaderPart = new string(new char[] {
                        (char) RFUtil.DeviceTypeAndIDtoByte(packet.DeviceType, packet.ReceiverID), 
                        (char) (packet.Data.Length + 1), 
                        (char) packet.PacketID});

            //data part...
            string DataPart = ((char)RFUtil.CommandToByte(packet.Command)).ToString()
                                + new string(RFUtil.ByteArrayToCharArray(packet.Data));

            //...fix length
            if(DataPartFixed)
            {
                // Pads with NUL chars up to 37, so the header's length byte still carries the
                // unpadded size while the string on the wire is always 40 chars.
                while (DataPart.Length < DataPartSize)
                {
                    DataPart = DataPart + "\0";
                }
            }

            //Send packet
            // Ezt a below-t azért raktam bele try-catch-be, mert amikor az RFDriver-es dolgokkal próbálkoztam
            // akkor  volt, hogy  ez System.InvalidOperationException-t dobott, mondván, hogy a COM port el van
            // havarálva, mintha valaki kihúzta volna. Ráadásul egy kék képernyőt is röfögött ki, erről készítettem
            // screen dumpot is. Ezt próbálom meg kivédeni most.
            string PacketMessage = HeaderPart + DataPart;

            // Any exception from the port write is caught here, so a packet that fails to go out
            // is not retried by this method.
            try
            {
                Send(PacketMessage);
            }
            catch { }
        }

        /// <summary>
        /// Only validates and queues; transmission happens later in packetSendTimer_Elapsed.
        /// Returns false for a null packet, oversized data, or a queue that refuses the packet.
        /// </summary>
        private bool Send(RFPacket packet, bool ForceToShadow)
        {
            if (packet == null)
            {
                return false;
            }
            // Replaces missing data on the caller's packet object itself, so later code can rely
            // on Data.Length.
            if (packet.Data == null)
            {
                packet.Data = new byte[0];
            }
            // The command byte counts toward the limit, so 36 data bytes pass and 37 are rejected.
            if (packet.Data.Length + 1 > DataPartSize)
            {
                return false;
            }

            bool success = true;
            // Master-typed packets go to the Master queue unless forced. Others go to the slave
            // whose type and ID match the receiver; with no such slave, or when forced, they fall
            // through to Shadow.
            if (packet.DeviceType == RFDeviceType.Master && !ForceToShadow)
            {
                //Master command
                if (!Master.AddPacket(packet))
                {
                    success = false;
                }
            }
            else
            {
                // Normal slave commad
                RFDevice mRF = null;
                if (!ForceToShadow)
                {
                    mRF = GetRFDeviceFromSlavesByTypeAndID(packet.DeviceType, packet.ReceiverID);
                }
                if (mRF != null)
                {
                    if (!mRF.AddPacket(packet))
                    {
                        success = false;
                    }
                }
                else
                {
                    // Packets for unknown or forced addresses are flagged so Shadow does not keep
                    // them after sending.
                    packet.DropAfterSend = true;
                    if (!Shadow.AddPacket(packet))
                    {
                        success = false;
                    }
                }
            }
            return success;
        }

        private bool Send(RFPacket packet)
        {
            return Send(packet, false);
        }

        /// <summary>
        /// Returns null for any malformed input: wrong overall size, a length field that disagrees
        /// with the actual size, or an exception while parsing. Otherwise it returns a packet
        /// filled from byte 0 (type and sender ID), byte 1 (length), byte 2 (packet ID), byte 3
        /// (command) and the rest (data).
        /// </summary>
        private RFPacket DecodePacket(string Packet)
        {
            //Creating blank packet
            var p = new RFPacket(RFDeviceType.Unknown, 0xf, RFCommand.None, null, false, true);

            //Init error variable
            string DecodingError = "";

            // Have to introduced a limit, because in some cases not a valid sysinfo packet 
            // got into the decoding section. Maybe I should update the sutff getting the packet
            // and discard the too long ones.
            try
            {
                // Bounds match what DirectSend produces: 3 header bytes plus at most DataPartSize
                // (37) bytes.
                if (Packet.Length >= 3 && Packet.Length <= 40)
                {
                    byte[] mPacket = RFUtil.CharArrayToByteArray(Packet.ToCharArray());
                    // Step 1. Check the device address...
                    p.DeviceType = RFUtil.ByteToDeviceType(mPacket[0]);
                    p.SenderID = RFUtil.ByteToID(mPacket[0]);
                    // Received packets are addressed to this host, so the receiver is fixed at 0
                    // and the sender ID comes from the address byte.
                    p.ReceiverID = 0;
                    // Step 2. Read the length
                    byte Length = mPacket[1];
                    // Step 3. Read packet ID
                    p.PacketID = mPacket[2];
                    // Step 4. Checking length...
                    if (Length + 3 == Packet.Length)
                    {
                        // Yeah!
                        // Step 5. Read command
                        p.Command = RFUtil.ByteToCommand(mPacket[3]);
                        // Step 6. Read data
                        Length = (byte)(Length - 1);
                        // The length field covers command plus data, hence the decrement. A 7-char
                        // packet with length field 4 yields command at index 3 and 3 data bytes
                        // from index 4. A 3-char packet with length 0 passes the size check but
                        // throws on index 3, and the catch below turns that into null.
                        p.Data = RFUtil.GetByteArrayFromByteArray(
                                    mPacket,
                                    4,
                                    Length);
                    }
                    else
                    {
                        //Nope!
                        DecodingError = "the data length field (" + Length.ToString() + " bytes) and the real data length ("
                            + (Packet.Length - 3).ToString() + " bytes) doesn't match.";
                    }
                }
                else
                {
                    // The packet size is not valid, drop
                    DecodingError = "the packet size (" + Packet.Length.ToString() + " bytes) is not valid (it must be between 3 and "
                                        + 40.ToString() + " bytes).";
                }
            }
            catch (Exception ex)
            {
                // Any non-empty error text, including this fallback when the exception message is
                // empty, makes the method return null.
                DecodingError = ex.Message;
                if (DecodingError == "")
                {
                    DecodingError = "exception during packet decoding.";
                }
            }

            //Executing error handling
            if (DecodingError != "")
            {
                return null;
            }

            //Returning with decoded packet
            return p;
        }

        /// <summary>
        /// Decodes, finds the replying RFDevice, lets it settle the outstanding request matching
        /// the packet ID, dispatches on the command, and finally marks the device and the Master
        /// alive. Undecodable packets are dropped silently.
        /// </summary>
        private void RFDriver_PacketReceived(Object sender, PacketReceivedEventArgs e)
        {
            RFPacket mPacket = DecodePacket(e.Packet);
            if (mPacket == null)
            {
                return;
            }

            //Object assigment after packet decoding
            RFDevice mRF = null;
            if (mPacket.DeviceType == RFDeviceType.Master)
            {
                mRF = Master;
            }
            else
            {
                mRF = GetRFDeviceFromSlavesByTypeAndID(mPacket.DeviceType, mPacket.SenderID);
            }
            if (mRF != null)
            {
                // Passes the reply's packet ID to the device even for commands the switch below
                // ignores.
                mRF.PacketAnswerReceived(mPacket.PacketID);
            }

            //Processing...
            switch (mPacket.Command)
            {
                // Reads the version from the second data byte, but only when at least three data
                // bytes arrived.
                case RFCommand.SysInfo:
                    //Fill out the software version numbers
                    if (mRF != null && mPacket.Data.Length > 2)
                    {
                        mRF.SoftwareVersion = mPacket.Data[1];
                    }
                    break;
                // Both lists are rebuilt from the reply rather than merged. Previous RFDevice
                // objects and their state are discarded, and a reply with no data leaves no
                // slaves.
                case RFCommand.GetSlaves:
                    //Clearing the lists
                    InstalledSlaves.Clear();
                    Slaves.Clear();
                    //Process the returned device list
                    if (mPacket.Data != null)
                    {
                        foreach (Byte item in mPacket.Data)
                        {
                            // 0xff entries are the padding InstallSlave and UninstallSlave add to
                            // fill the table to 16, so they are skipped.
                            if (item != 0xff)
                            {
                                InstalledSlaves.Add(item);
                                // Each new slave gets the Send method, the same one the
                                // constructor hands to Master and Shadow.
                                AddRFDeviceToSlaves(new RFDevice(RFUtil.ByteToDeviceType(item), RFUtil.ByteToID(item), Send));
                            }
                        }
                    }
                    break;
                case RFCommand.GetButton:
                    if (mRF != null)
                    {
                        mRF.CommandGetButtonProcessor(mPacket);
                        // Buttons on any remote controller other than the first active one are
                        // decoded but never reported.
                        if (mRF.Button != RFButton.None && mRF == GetFirstRemoteController() && ButtonPressed != null)
                        {
                            ButtonPressed(this, new ButtonPressedEventArgs(mRF.Button));
                        }
                    }
                    break;
                case RFCommand.GetValue:
                    if (mRF != null)
                    {
                        mRF.CommandGetValueProcessor(mPacket);
                        //Assigment the measure data
                        MeasureDataProcessor(mRF);
                    }
                    break;
                case RFCommand.GetParams:
                    if (mRF != null)
                    {
                        mRF.CommandGetParamsProcessor(mPacket);
                        MeasureDataProcessor(mRF);
                    }
                    break;
                case RFCommand.Reset:
                    if (mRF != null)
                    {
                        mRF.CommandResetProcessor(mPacket);
                    }
                    break;
                case RFCommand.FlashWrite:
                    if (mRF != null)
                    {
                        mRF.CommandFlashWriteProcessor(mPacket);
                    }
                    break;
                case RFCommand.FlashCrc:
                    if (mRF != null)
                    {
                        mRF.CommandFlashCRCProcessor(mPacket);
                    }
                    break;
                case RFCommand.SetChannel:
                    break;
                case RFCommand.Beep:
                    break;
                case RFCommand.FlashRead:
                    break;
            }

            //This device is alive!!
            if (mRF != null)
            {
                mRF.IamAlive();
                // A reply from a slave also counts as a sign of life for the Master; a Master
                // reply is not counted twice.
                if (Master != mRF)
                {
                    Master.IamAlive();
                }
            }
        }

        /// <summary>
        /// Returns the first slave, in the Master's listing order, that is active and is either
        /// remote controller type, or null; every LCD call, button poll and pedal-power reading
        /// uses this device.
        /// </summary>
        private RFDevice GetFirstRemoteController()
        {
            RFDevice mRF = null;

            foreach (RFDevice item in Slaves)
            {
                if (item.Active)
                {
                    if (item.Type == RFDeviceType.RemoteController || item.Type == RFDeviceType.RemoteControllerWithDisplay)
                    {
                        mRF = item;
                        break;
                    }
                }
            }

            return mRF;
        }

        /// <summary>
        /// Matches on ID alone, ignoring type, so if two types share an ID the one listed first is
        /// returned.
        /// </summary>
        private RFDevice GetRFDeviceFromSlavesByID(Byte DeviceID)
        {
            RFDevice mRF = null;

            foreach(RFDevice item in Slaves)
            {
                if(item.ID == DeviceID)
                {
                    mRF = item;
                    break;
                }
            }

            return mRF;
        }

        private RFDevice GetRFDeviceFromSlavesByTypeAndID(RFDeviceType DeviceType, Byte DeviceID)
        {
            RFDevice mRF = null;

            foreach (RFDevice item in Slaves)
            {
                if (item.Type == DeviceType && item.ID == DeviceID)
                {
                    mRF = item;
                    break;
                }
            }

            return mRF;
        }

        /// <summary>
        /// Adds only if Contains does not already find the device; returns whether it was added.
        /// </summary>
        private bool AddRFDeviceToSlaves(RFDevice device)
        {
            bool Success = false;
            
            if(!Slaves.Contains(device))
            {
                Slaves.Add(device);
                Success = true;
            }
            
            return Success;
        }

        private bool RemoveRFDeviceFromSlaves(RFDevice device)
        {
            bool Success = false;

            if(Slaves.Contains(device))
            {
                Slaves.Remove(device);
                Success = true;
            }

            return Success;
        }

        /// <summary>
        /// Copies a device's latest readings into the public properties, but only for the device
        /// currently selected for that measurement; readings from any other slave are ignored.
        /// </summary>
        private void MeasureDataProcessor(RFDevice device)
        {
            if (!Slaves.Contains(device))
            {
                return;
            }
            switch (device.Type)
            {
                case RFDeviceType.RemoteController:
                case RFDeviceType.RemoteControllerWithDisplay:
                    if (device != GetFirstRemoteController())
                    {
                        return;
                    }
                    // Pedal power is rounded to a whole number and the multiplier to 4 decimals.
                    this.PedalPower = (double)Math.Round(device.MeasureData, 0);
                    this.PedalPowerRaw = device.MeasureRawData;
                    this.PedalPowerOffset = device.MeasureOffset;
                    this.PedalPowerMultiplier = (double) Math.Round(device.MeasureMultiplier, 4);
                    CalcMeasureFrequency();
                    break;
                case RFDeviceType.AirPressureMeter:
                    if (device.ID != ActiveAirPressureMeterID)
                    {
                        return;
                    }
                    // The meter's value is divided by 100 and rounded to two decimals, e.g. a
                    // MeasureData of 10132 becomes 101.32.
                    this.AirPressure = Math.Round((double)(device.MeasureData / (float)100), 2);
                    this.AirPressureRaw = device.MeasureRawData;
                    this.AirPressureOffset = device.MeasureOffset;
                    this.AirPressureMultiplier = (double)Math.Round(device.MeasureMultiplier, 4);
                    CalcMeasureFrequency();
                    break;
            }
        }

        /// <summary>
        /// Counts updates within the last 1000 ticks of App.TickCount, including this one, and
        /// publishes the count as MeasureFrequency. Skipped entirely when neither measurement is
        /// active.
        /// </summary>
        private void CalcMeasureFrequency()
        {
            if (!PedalPowerActive && !AirPressureActive)
            {
                return;
            }

            int ticks = App.TickCount;
            if (MeasureFrequencyStack.Count > 0)
            {
                // Drops entries older than ticks - 1000. With stored 100, 400, 900 and ticks 1300,
                // the cutoff is 300: 100 goes, 400 and 900 stay, 1300 is added, and the frequency
                // becomes 3.
                while (MeasureFrequencyStack.Count > 0 && MeasureFrequencyStack[0] < (ticks-1000))
                {
                    MeasureFrequencyStack.RemoveAt(0);
                }
            }
            MeasureFrequencyStack.Add(ticks);
            // The list holds only recent entries, so its size is the rate.
            this.MeasureFrequency = (uint)MeasureFrequencyStack.Count;
        }
        #endregion

        #region Public properties
        public uint MeasureFrequency { get; private set; }
        public double PedalPower { get; private set; }
        public double PedalPowerRaw { get; private set; }
        public double PedalPowerOffset { get; private set; }
        public double PedalPowerMultiplier { get; private set; }
        public bool IsPedalPowerEnabled { get { return PedalPowerActive; } }
        public double AirPressure { get; private set; }
        public double AirPressureRaw { get; private set; }
        public double AirPressureOffset { get; private set; }
        public double AirPressureMultiplier { get; private set; }
        public bool IsAirPressureEnabled { get { return AirPressureActive; } }
        public uint MeasureFrequencySetting = 40;
        public string ManualComPort = "";

        /// <summary>
        /// Mirrors Master.Active, which the receive handler refreshes through IamAlive on every
        /// matched reply.
        /// </summary>
        public bool MasterPresent
        {
            get 
            {
                if (!Master.Active) return false; 
                return true;
            }
        }

        /// <summary>
        /// IDs only, without type bytes, of active slaves of either remote controller type.
        /// </summary>
        public List<Byte> RemoteControllers
        {
            get
            {
                List<Byte> rcs = new List<byte>();

                foreach (RFDevice item in Slaves)
                {
                    if (item.Active)
                    {
                        if (item.Type == RFDeviceType.RemoteController || 
                            item.Type == RFDeviceType.RemoteControllerWithDisplay)
                        {
                            rcs.Add(item.ID);
                        }
                    }
                }
                return rcs;
            }
        }
        public List<Byte> AirPressureMeters
        {
            get
            {
                List<Byte> rcs = new List<byte>();

                foreach (RFDevice item in Slaves)
                {
                    if (item.Active)
                    {
                        if (item.Type == RFDeviceType.AirPressureMeter)
                        {
                            rcs.Add(item.ID);
                        }
                    }
                }
                return rcs;
            }
        }

        /// <summary>
        /// IDs of active slaves of any type other than the two remote controller types and air
        /// pressure meters.
        /// </summary>
        public List<Byte> UnknownDevices
        {
            get
            {
                List <Byte> rcs = new List<byte>();

                foreach (RFDevice item in Slaves)
                {
                    if (item.Active)
                    {
                        if (!(item.Type == RFDeviceType.RemoteController ||
                            item.Type == RFDeviceType.RemoteControllerWithDisplay ||
                            item.Type == RFDeviceType.AirPressureMeter))
                        {
                            rcs.Add(item.ID);
                        }
                    }
                }
                return rcs;
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the driver's list through it.
        /// </summary>
        public List<Byte> InstalledDevices
        {
            get
            {
                return InstalledSlaves.ToList();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Ennek a Driver-nek az Enable-ja egy kissé bővitett valtozata az alap megoldásnak...
        /// Az a baj, hog ez az RF modul CDC-t valósít meg, és a tényleges USB kommunikációra a
        /// Windows egy plusz USB CDC driert pakol be, amiről nem derül ki, hogy van-e valakinél
        /// vagy sem, ezért πrobálgatás útján, hogy próbálkozunk a nyitásokkal... 
        /// </summary>
        public void Enable()
        {
            // Returns at once when the base port is already open. A first call with the search
            // timer stopped only starts the send and search timers. The actual probing runs on the
            // next search tick, when this branch finds the timer running.
            if (IsEnabled)
            {
                return;
            }

            // A küldést is elindítjuk
            packetStackTimer.Start();
            
            DisableFlagEnabled = false;

            MeasureFrequency = 0;

            // Starting the send timer above matters: the probe below relies on it to transmit the
            // queued SysInfo packets while this method sleeps.
            if (!searchMasterTimer.Enabled)
            {
                searchMasterTimer.Start();
            }
            else
            {
                // Stop search timer, since we will handle it right now
                searchMasterTimer.Stop();

                // Amikor Spec van, abban a driver fix meretu packet-el dolgozik, ahhoz be kell alitsuk...
                if (DataPartFixed)
                {
                    // The two calls differ only in their last argument, chosen by DataPartFixed;
                    // the port name is left empty and set per candidate below.
                    Initialize("", 921600, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One, '{', '}', 42);
                }
                else
                {
                    Initialize("", 921600, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One, '{', '}', 0);
                }

                //Check port config...
                string[] ports;
                // A non-blank ManualComPort restricts probing to that one port; otherwise every
                // port name the system reports is tried.
                if (string.IsNullOrWhiteSpace(ManualComPort))
                {
                    ports = System.IO.Ports.SerialPort.GetPortNames();
                }
                else
                {
                    ports = new string[] { ManualComPort };
                }
                // ... and walk through its list
                foreach (string item in ports)
                {
                    // For each candidate port, the base port is reopened on it, two SysInfo
                    // requests are queued on the Master about 100 ticks apart, and the port is
                    // closed again.
                    if (item != null)
                    {
                        // Ha a megadott portra sikerül felcsatlakozni, majd SysInfo parancsra
                        // max 200msen belül válasz jön, akkor passzolgatunk tovább, és elkezdjük a polt...
                        // Kell detachelni, majd úgy becsatlakozni, tehát WorkThreadben lévő flaget
                        // ne járjuk...
                        base.Disable();
                        // The base port is closed first so the name change applies to a fresh
                        // open.
                        Port.PortName = item;
                        if (base.Enable())
                        {
                            // Tehát felcsatlakoztunk, de megtörtént a kommunikáció...?
                            Master.AddPacket(new RFPacket(
                                RFDeviceType.Master,
                                0,
                                RFCommand.SysInfo,
                                null, 
                                true));
                            // Let's wait a little bit...
                            System.Threading.Thread.Sleep(100);
                            Master.AddPacket(new RFPacket(
                                RFDeviceType.Master,
                                0,
                                RFCommand.SysInfo,
                                null, 
                                true));
                            // ...a little bit more!
                            System.Threading.Thread.Sleep(100);
                            base.Disable();

                            // Stops at the first port after which the Master is active, or as soon
                            // as Disable has been called during the probe.
                            if (Master.Active || DisableFlagEnabled)
                            {
                                break;
                            }
                        }
                    }
                }

                // mXMaster-t kell tesztelni, amennyiben még mindig false, akkor indítjuk vissza a timert...
                if (!DisableFlagEnabled)
                {
                    // The port is left closed after probing, so it is reopened only when a Master
                    // answered on the last port tried. Otherwise both timers still restart and the
                    // search timer retries every 500 ticks.
                    if (Master.Active)
                    {
                        // Restart normal operation...
                        base.Enable();
                    }
                    searchMasterTimer.Start();
                    activityTimer.Start();
                }
            }
        }

        /// <summary>
        /// RF driver Dispose alternative
        /// </summary>
        public void Disable()
        {
            // Already fully stopped when the base port is closed and all three timers are off.
            if (!IsEnabled && !searchMasterTimer.Enabled && !packetStackTimer.Enabled && !activityTimer.Enabled)
            {
                return;
            }

            // Set before anything else so a probe loop running in Enable sees it and stops.
            DisableFlagEnabled = true;

            MeasureFrequency = 0;

            //Stopping timers,etc.
            packetStackTimer.Stop();
            searchMasterTimer.Stop();
            activityTimer.Stop();
            base.Disable();

            // Marks the Master dead so MasterPresent reads false and a later Enable searches
            // again.
            Master.IamDead();

            // Clearing slaves list
            Slaves.Clear();
            InstalledSlaves.Clear();
        }

        public void InstallSlave(RFDeviceType DeviceType, Byte DeviceID)
        {
            // The Master's slave table has 16 entries, so nothing is added once 16 are installed.
            if (InstalledSlaves.Count > 15)
            {
                return;
            }
            Byte mID = RFUtil.DeviceTypeAndIDtoByte(DeviceType, DeviceID);
            if (!InstalledSlaves.Contains(mID))
            {
                var mNewSlaves = InstalledSlaves.ToList();
                mNewSlaves.Add(mID);
                // The table is always sent full: current entries, the new one, then 0xff padding
                // to 16 bytes (17 with the command, within the 37 limit).
                while (mNewSlaves.Count < 16)
                {
                    mNewSlaves.Add(0xff);
                }

                // The local lists are not changed here. The GetSlaves request queued right after
                // makes the Master's reply rebuild them through the receive handler.
                Send(new RFPacket(
                    RFDeviceType.Master,
                    0,
                    RFCommand.SetSlaves,
                    mNewSlaves.ToArray()
                    ));

                Send(new RFPacket(
                    RFDeviceType.Master,
                    0,
                    RFCommand.GetSlaves,
                    null
                    ));
            }
        }

        public void UninstallSlave(RFDeviceType DeviceType, Byte DeviceID)
        {
            Byte mID = RFUtil.DeviceTypeAndIDtoByte(DeviceType, DeviceID);
            if (InstalledSlaves.Contains(mID))
            {
                // Rebuilds the table without the removed byte and pads it to 16 with 0xff, then
                // sends SetSlaves and GetSlaves the same way InstallSlave does.
                List<byte> mNewSlaves = new List<byte>();
                foreach(var slave in InstalledSlaves)
                {
                    if (slave != mID)
                    {
                        mNewSlaves.Add(slave);
                    }
                }

                while (mNewSlaves.Count < 16)
                {
                    mNewSlaves.Add(0xff);
                }

                Send(new RFPacket(
                    RFDeviceType.Master,
                    0,
                    RFCommand.SetSlaves,
                    mNewSlaves.ToArray()
                    ));

                Send(new RFPacket(
                    RFDeviceType.Master,
                    0,
                    RFCommand.GetSlaves,
                    null
                    ));
            }
        }

        public void SetSlaveTypeAndID(RFDeviceType OldDeviceType, Byte OldDeviceID, RFDeviceType NewDeviceType, Byte NewDeviceID)
        {
            // The SetAddress packet is addressed to the old type and ID and forced onto the Shadow
            // queue. It is queued whether or not that address is among the known slaves, and
            // marked DropAfterSend.
            Send(new RFPacket(OldDeviceType, OldDeviceID,
                            RFCommand.SetAddress, new Byte[] {
                                RFUtil.DeviceTypeAndIDtoByte(NewDeviceType, NewDeviceID)
                            }, true),
                            true);
        }

        public void EnablePedalPower()
        {
            if (!IsEnabled)
            {
                return;
            }
            // Turning pedal power on turns air pressure off, so the poll tick never requests both.
            DisableAirPressure();
            PedalPowerActive = true;
        }
        public void DisablePedalPower()
        {
            MeasureFrequency = 0;
            PedalPowerActive = false;
        }

        public void EnableAirPressure()
        {
            if (!IsEnabled)
            {
                return;
            }
            DisablePedalPower();
            AirPressureActive = true;
        }
        public void DisableAirPressure()
        {
            MeasureFrequency = 0;
            AirPressureActive = false;
        }

        /// <summary>
        /// Returns false when there is no active remote controller. True only means the request was
        /// queued for one; the float is packed into 4 bytes at offset 0.
        /// </summary>
        public bool SetPedalPowerMultiplier(float multiplier)
        {
            RFDevice rf = GetFirstRemoteController();
            if (rf == null)
            {
                return false;
            }
            byte[] mData = new Byte[4];
            RFUtil.SetSingleInByteArray(multiplier, mData, 0);
            Send(new RFPacket(rf.Type, rf.ID, RFCommand.SetMultiplier, mData));
            
            return true;
        }
        public bool SetAirPressureMultiplier(float multiplier, byte AirPressureMeterID)
        {
            RFDevice rf =
                GetRFDeviceFromSlavesByTypeAndID(
                RFDeviceType.AirPressureMeter, AirPressureMeterID);
            
            if (rf == null)
            {
                return false;
            }

            // The air pressure variant prefixes the float with 0x01, so its data is 5 bytes with
            // the float at offset 1.
            var mData = new byte[5];
            mData[0] = 0x01;
            RFUtil.SetSingleInByteArray(multiplier, mData, 1);
            Send(new RFPacket(rf.Type, rf.ID, RFCommand.SetMultiplier, mData));

            return true;
        }

        // MDO3 programming from ComTester.
        public void Programming(RFDeviceType DeviceType, Byte DeviceID, Byte[] Program)
        {
            RFDevice mRF = null;

            // Device ID 0 or the Master's own ID selects the Master whatever DeviceType says;
            // otherwise the slave must match both type and ID.
            if (Master != null)
            {
                if (DeviceID == Master.ID || DeviceID == 0)
                {
                    RFUtil.Log("Programming target is Master.");
                    mRF = Master;
                }
            }
            if (mRF == null)
            {
                mRF = GetRFDeviceFromSlavesByTypeAndID(DeviceType, DeviceID);
            }

            if (mRF == null) 
            {
                RFUtil.Log("Programming not possible, device (" + DeviceID.ToString() + ") is not connected!");
                return;
            }
            RFUtil.Log("Programming target ID is " + DeviceID.ToString() + ".");
            mRF.ProgrammingStart(Program);
        }

        public void LcdRefresh()
        {
            RFDevice rf = GetFirstRemoteController();
            if (rf != null)
            {
                Send(new RFPacket(rf.Type, rf.ID, RFCommand.LcdRefresh, null));
            }
        }
        public void LcdClear(bool Refresh)
        {
            RFDevice rf = GetFirstRemoteController();
            if (rf != null)
            {
                Send(new RFPacket(rf.Type, rf.ID, RFCommand.LcdClear, new Byte[] {
                    RFUtil.LcdRefreshToByte(Refresh),
                    2 // RF_LCD_CLEAR_DRAWING_PAGE
                }));
            }
        }
        public void LcdClear()
        {
            LcdClear(false);
        }
        public void LcdPixel(byte X, byte Y, RFLcdColor Color, bool Refresh)
        {
            RFDevice rf = GetFirstRemoteController();
            if (rf != null)
            {
                Send(new RFPacket(rf.Type, rf.ID, RFCommand.LcdPutPixel, new Byte[] {
                    RFUtil.LcdRefreshToByte(Refresh),
                    X,
                    Y,
                    RFUtil.LcdColorToByte(Color)
                }));
            }
        }
        public void LcdPixel(byte X, byte Y, RFLcdColor Color)
        {
            LcdPixel(X, Y, Color, false);
        }
        public void LcdLine(byte X1, byte Y1, byte X2, byte Y2, RFLcdColor Color, bool Refresh)
        {
            RFDevice rf = GetFirstRemoteController();
            if (rf != null)
            {
                Byte[] data = new Byte[6];
                data[0] = RFUtil.LcdRefreshToByte(Refresh);
                data[1] = X1;
                data[2] = Y1;
                data[3] = X2;
                data[4] = Y2;
                data[5] = RFUtil.LcdColorToByte(Color);
                Send(new RFPacket(rf.Type, rf.ID,
                    RFCommand.LcdLine, data));
            }
        }
        public void LcdLine(byte X1, byte Y1, byte X2, byte Y2, RFLcdColor Color)
        {
            LcdLine(X1, Y1, X2, Y2, Color, false);
        }
        public void LcdBar(byte X1, byte Y1, byte X2, byte Y2, RFLcdColor BorderColor, RFLcdColor FillColor, bool Refresh)
        {
            RFDevice rf = GetFirstRemoteController();
            if (rf != null)
            {
                Byte[] data = new Byte[8];
                data[0] = RFUtil.LcdRefreshToByte(Refresh);
                data[1] = 1; //RF_LCD_FILLED=1
                data[2] = X1;
                data[3] = Y1;
                data[4] = X2;
                data[5] = Y2;
                data[6] = RFUtil.LcdColorToByte(BorderColor);
                data[7] = RFUtil.LcdColorToByte(FillColor);
                Send(new RFPacket(rf.Type, rf.ID, RFCommand.LcdBar, data));
            }
        }
        public void LcdBar(byte X1, byte Y1, byte X2, byte Y2, RFLcdColor BorderColor, RFLcdColor FillColor)
        {
            LcdBar(X1, Y1, X2, Y2, BorderColor, FillColor, false);
        }
        public void LcdRectangle(byte X1, byte Y1, byte X2, byte Y2, RFLcdColor Color, bool Refresh)
        {
            RFDevice rf = GetFirstRemoteController();
            if (rf != null)
            {
                Byte[] data = new Byte[8];
                data[0] = RFUtil.LcdRefreshToByte(Refresh);
                data[1] = 0; //RF_LCD_NOT_FILLED=0
                data[2] = X1;
                data[3] = Y1;
                data[4] = X2;
                data[5] = Y2;
                data[6] = RFUtil.LcdColorToByte(Color);
                data[7] = RFUtil.LcdColorToByte(Color); //nincs filled, FillColor param ignored, but needed
                Send(new RFPacket(rf.Type, rf.ID, RFCommand.LcdRectangle, data));
            }
        }
        public void LcdRectangle(byte X1, byte Y1, byte X2, byte Y2, RFLcdColor Color)
        {
            LcdRectangle(X1, Y1, X2, Y2, Color, false);
        }
        public void LcdText(byte X, byte Y, RFLcdFont Font, string Text, bool Refresh)
        {
            RFDevice rf = GetFirstRemoteController();
            if (rf != null)
            {
                // 31 chars plus the added NUL make 32. With the 4 leading bytes that is 36 data
                // bytes, exactly the most Send accepts. Each char is cast to a byte, so only its
                // low 8 bits are sent.
                if (Text.Length > 31)
                {
                    Text = Text.Substring(0, 31);
                }
                Text = Text + '\0';
                Byte[] data = new Byte[4 + Text.Length];
                data[0] = RFUtil.LcdRefreshToByte(Refresh);
                data[1] = X;
                data[2] = Y;
                data[3] = RFUtil.LcdFontToByte(Font);
                for (int i = 0; i < Text.Length; i++)
                {
                    data[i + 4] = (byte)(Text[i]);
                }
                Send(new RFPacket(rf.Type, rf.ID, RFCommand.LcdOutText, data));
            }
        }
        public void LcdText(byte X, byte Y, RFLcdFont Font, string Text)
        {
            LcdText(X, Y, Font, Text, false);
        }
        public void LcdTextBar(byte X, byte Y, byte X2, RFLcdFont Font, RFLcdAlign Align, string Text, bool Refresh)
        {
            RFDevice rf = GetFirstRemoteController();
            if (rf != null)
            {
                // 29 chars plus NUL make 30. With 6 leading bytes that is 36 data bytes, again the
                // largest size Send accepts.
                if (Text.Length > 29)
                {
                    Text = Text.Substring(0, 29);
                }
                Text = Text + '\0';
                Byte[] data = new Byte[6 + Text.Length];
                data[0] = RFUtil.LcdRefreshToByte(Refresh);
                data[1] = X;
                data[2] = Y;
                data[3] = X2;
                data[4] = RFUtil.LcdAlignToByte(Align);
                data[5] = RFUtil.LcdFontToByte(Font);
                for (int i = 0; i < Text.Length; i++)
                {
                    data[i + 6] = (byte)(Text[i]);
                }
                Send(new RFPacket(rf.Type, rf.ID, RFCommand.LcdOutTextBar, data));
            }
        }
        public void LcdTextBar(byte X, byte Y, byte X2, RFLcdFont Font, RFLcdAlign Align, string Text)
        {
            LcdTextBar(X, Y, X2, Font, Align, Text, false);
        }

        public int GetWaitingPackets(byte DeviceID)
        {
            int packets = 0;
            RFDevice item = null;
            // ID 0 means the Master; any other ID is looked up among slaves by ID alone, and an
            // unknown ID yields 0.
            if (DeviceID == 0)
            {
                if (Master != null)
                {
                    item = Master;
                }
                else
                {
                    item = null;
                }
            }
            else
            {
                item = GetRFDeviceFromSlavesByID(DeviceID);
            }
            if (item != null)
            {
                packets = item.PacketsWaiting;
            }
            return packets;
        }

        public int GetSoftwareVersion(byte DeviceID)
        {
            int ver = 0;
            RFDevice item = null;
            if (DeviceID == 0)
            {
                if (Master != null)
                {
                    item = Master;
                }
                else
                {
                    item = null;
                }
            }
            else
            {
                item = GetRFDeviceFromSlavesByID(DeviceID);
            }
            if (item != null)
            {
                ver = item.SoftwareVersion;
            }
            return ver;
        }
        #endregion

        public RFDriver()
        {
            // The packet ID counter is static, so constructing a driver restarts numbering for
            // every RFPacket created afterwards.
            RFPacket.NextPacketID = 0;
            DataPartFixed = false; // For debug purpose is FALSE

            PedalPower = 0;
            AirPressure = 0;
            MeasureFrequency = 0;

            // Wires the base class's receive event and the three timers to their handlers; none of
            // the timers run until Enable starts them.
            PacketReceived += new PacketReceivedEventHandler(RFDriver_PacketReceived);
            this.activityTimer.Elapsed += new System.Timers.ElapsedEventHandler(activityTimer_Tick);
            this.searchMasterTimer.Elapsed += new System.Timers.ElapsedEventHandler(searchMasterTimer_Elapsed);
            this.packetStackTimer.Elapsed += new System.Timers.ElapsedEventHandler(packetSendTimer_Elapsed);

            //Alapból létrehozunk egy általános készüléket, és azt hozzárendeljük a mwXMaster...
            Master = new RFDevice(RFDeviceType.Master, 0, Send);
            // Master is type Master with ID 0, which is what Programming, GetWaitingPackets and
            // GetSoftwareVersion treat ID 0 as. Shadow uses type Unknown with ID 15.
            Shadow = new RFDevice(RFDeviceType.Unknown, 15, Send);
        }

        /// <summary>
        /// Expects one char before the three-byte header, so the length byte sits at index 2. A
        /// frame is length + 5 chars and must end with '}' at index length + 4. E.g. length 3 needs
        /// 8 chars and the first 8 are returned. Shorter input yields an empty string. An oversized
        /// length or a wrong closing char yields the text "drop entire packet".
        /// </summary>
        protected override string GetCompletePacket(string packet)
        {
            string DeviceReply = "";
            //Framing packet
            if (packet.Length > 5)
            {
                // Datapart length
                byte nPacketLen = System.Convert.ToByte(packet[2]);
                // Datapart must be smaller than 37
                if (nPacketLen > DataPartSize)
                {
                    DeviceReply = "drop entire packet";
                }
                    // If data part exist
                else if (packet.Length >= (nPacketLen + 5))
                {
                    // Check last byte
                    if (packet[nPacketLen + 4] != '}')
                    {
                        DeviceReply = "drop entire packet";
                    }
                    else
                    {
                        // Get first nPacketLen + 5 chars
                        DeviceReply = packet.Substring(0, nPacketLen + 5);
                    }
                }
            }
            return DeviceReply;
        }
    }
}
