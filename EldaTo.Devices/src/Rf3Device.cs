/*
 * Keeps the host-side state of one radio device: an outgoing packet queue paced for resends, a
 * keep-alive timer that marks the device inactive after 3 s without IamAlive, measurement and
 * button values parsed from answer packets, and a firmware upload state machine. Callers queue
 * packets with AddPacket and a send loop pulls them with GetSendablePacket, while answers come
 * back through PacketAnswerReceived and the Command...Processor methods. Programming runs as a
 * chain: a reset into program mode, then 32-byte page writes acknowledged one at a time, then a
 * size-and-CRC packet, then a reset back to normal mode. Each of these goes out through the send
 * delegate, and programmingTimer drives the retries and timeouts between them.
 */
using System;
using System.Collections.Generic;
using EldaTo.Log;
using EldaTo.Toolbox;

namespace EldaTo.Devices
{
    class Rf3Device
    {
        /// <summary>
        /// Upper bound on queued packets; AddPacket refuses further packets once the queue holds
        /// this many.
        /// </summary>
        private const int packetFifoMaxLength = 100;
        private readonly Rf3SendDelegate send;
        private readonly string logLabel;
        private readonly System.Timers.Timer keepAliveTimer;
        private readonly System.Timers.Timer programmingTimer;

        // Programming
        private Rf3ProgrammingState programmingState;
        /// <summary>
        /// Firmware image being uploaded; page n covers bytes n*32 to n*32+31.
        /// </summary>
        private byte[] programmingBuffer;
        /// <summary>
        /// Packet ID of the last reset, page or CRC packet sent, compared against the ID of
        /// flash-write answers.
        /// </summary>
        private byte programmingPacketId;
        private uint programmingCurrentPageNo;
        /// <summary>
        /// Zero-based index of the final page, so the page count is this value plus one.
        /// </summary>
        private uint programmingLastPageNo;
        /// <summary>
        /// Consecutive page failures or timeouts; cleared after each acknowledged page, and more
        /// than 10 abandons the upload with a reset to normal mode.
        /// </summary>
        private byte programmingRetryCounter;

        // Common
        public Rf3DeviceType Type { get; private set; }
        public Rf3Mode Mode { get; private set; }
        public byte Id { get; private set; }
        public bool Active { get; private set; }
        public float MeasureData { get; private set; }
        public float MeasureRawData { get; private set; }
        public float MeasureOffset { get; private set; }
        public float MeasureMultiplier { get; private set; }
        public Rf3Button Button;
        public int SoftwareVersion;
        public int PacketsWaiting { get { lock (packetFifoLock) return packetFifo.Count; } }

        private readonly List<Rf3Packet> packetFifo = new List<Rf3Packet>();
        private readonly object packetFifoLock = new object();
        /// <summary>
        /// Earliest tick at which GetSendablePacket may hand out the next packet; it moves 50 ms
        /// ahead on each hand-out and is pulled back to now when an answer arrives.
        /// </summary>
        private int packetSendTickCount = Rf3Util.TickCount;

        public Rf3Device(Rf3DeviceType type, byte id, Rf3SendDelegate send, string logLabel)
        {
            Type = type;
            Id = id;
            Active = false;
            Mode = Rf3Mode.Unknown; // It is important that packets are only processed after mode is retrieved.
            this.send = send;
            this.logLabel = logLabel;
            // System.Timers.Timer repeats by default; IamAlive restarts it, so it only fires after
            // 3000 ms without a sign of life, and its handler calls IamDead.
            keepAliveTimer = new System.Timers.Timer { Interval = 3000 };
            keepAliveTimer.Elapsed += keepAliveTimer_Elapsed;
            keepAliveTimer.Start();
            // Started after every programming packet; on expiry the handler resends or gives up
            // depending on programmingState.
            programmingTimer = new System.Timers.Timer { Interval = 1000 };
            programmingTimer.Elapsed += new System.Timers.ElapsedEventHandler(programmingTimer_Elapsed);
        }

        /// <summary>
        /// Returns false for null, when the queue is full, or when the device is inactive and
        /// something is already queued, so an inactive device holds at most one packet.
        /// </summary>
        public bool AddPacket(Rf3Packet packet)
        {
            if (packet is null)
                return false;
            lock (packetFifoLock)
            {
                if (packetFifo.Count >= packetFifoMaxLength || (!Active && packetFifo.Count > 0))
                    return false;
                packetFifo.Add(packet);
            }
            return true;
        }

        /// <summary>
        /// Returns the queue head, or null when the queue is empty or the 50 ms spacing has not
        /// passed. The head stays queued until its third hand-out: the first call sets
        /// ResendCounter to 1, the second sets it to 2 and flags DropAfterSend, the third removes
        /// and returns it. A packet created with dropAfterSend is removed on its first hand-out,
        /// and an answer via PacketAnswerReceived removes it sooner.
        /// </summary>
        public Rf3Packet GetSendablePacket()
        {
            lock (packetFifoLock)
            {
                if (packetFifo.Count == 0 || packetSendTickCount > Rf3Util.TickCount)
                    return null;

                Rf3Packet packet = packetFifo[0];
                packetSendTickCount = Rf3Util.TickCount + 50;

                if (packet.DropAfterSend)
                    packetFifo.Remove(packet);
                else if (++packet.ResendCounter >= 2)
                    packet.DropAfterSend = true;

                return packet;
            }
        }

        /// <summary>
        /// Drops every queued packet with this ID, duplicates included, and clears the send delay
        /// so the next packet can go out at once.
        /// </summary>
        public void PacketAnswerReceived(byte packetId)
        {
            lock (packetFifoLock)
            {
                packetFifo.RemoveAll(p => p.PacketId == packetId);
                packetSendTickCount = Rf3Util.TickCount;
            }
        }

        public void IamAlive()
        {
            // Stop followed by Start restarts the 3000 ms countdown.
            keepAliveTimer.Stop();
            keepAliveTimer.Start();
            Active = true;
        }

        /// <summary>
        /// Called by the keep-alive timer as well as directly; clearing the queue discards any
        /// pending resends.
        /// </summary>
        public void IamDead()
        {
            keepAliveTimer.Stop();
            Active = false;
            lock (packetFifoLock)
                packetFifo.Clear();
        }

        /// <summary>
        /// Ignored unless the device is active, its mode is known and no upload is running. The
        /// last page index comes from the length: 100 bytes gives 100/32 = 3 with remainder 4, so
        /// pages 0 to 3 with a partial last page; 64 bytes gives 2 with no remainder, decremented
        /// to 1. A device already in program mode gets page 0 at once; otherwise a reset into
        /// program mode is sent, and CommandResetProcessor sends page 0 when it is acknowledged.
        /// </summary>
        public void ProgrammingStart(byte[] binFile)
        {
            if (!Active || Mode == Rf3Mode.Unknown || programmingState != Rf3ProgrammingState.Disabled)
                return;

            if (binFile is null || binFile.Length == 0)
            {
                Log.Log.Add("Programming not possible, the firmware is empty.", LogLabel.Error, logLabel);
                return;
            }

            programmingTimer.Stop();
            programmingRetryCounter = 0;
            programmingBuffer = binFile;
            programmingCurrentPageNo = 0;
            programmingLastPageNo = (uint)(programmingBuffer.Length / 32);
            if (programmingBuffer.Length % 32 == 0)
                programmingLastPageNo--;

            switch (Mode)
            {
                case Rf3Mode.Program:
                    {
                        programmingCurrentPageNo = 0;
                        SendPagePacket(programmingCurrentPageNo);
                        break;
                    }
                default:
                    {
                        SendResetPacket(Rf3Mode.Program);
                        break;
                    }
            }
        }

        /// <summary>
        /// Only the first data byte is used; see ByteToButton for the accepted values.
        /// </summary>
        public void CommandGetButtonProcessor(Rf3Packet packet)
        {
            if (packet is null || packet.Data.Length < 1)
                return;
            Button = Rf3Util.ByteToButton(packet.Data[0]);
        }

        public void CommandGetValueProcessor(Rf3Packet packet)
        {
            if (packet is null || packet.Data.Length < 4)
                return;
            MeasureData = Rf3Util.GetSingle(packet.Data, 0);
        }

        /// <summary>
        /// Layout after a skipped first byte: raw value as uint at 1, measured float at 5, offset
        /// as uint at 9, multiplier float at 13, so 17 bytes are needed. The uint values are stored
        /// converted to float.
        /// </summary>
        public void CommandGetParamsProcessor(Rf3Packet packet)
        {
            if (packet is null || packet.Data.Length < 17)
                return;
            MeasureRawData = Rf3Util.GetUInt32(packet.Data, 1);
            MeasureData = Rf3Util.GetSingle(packet.Data, 5);
            MeasureOffset = Rf3Util.GetUInt32(packet.Data, 9);
            MeasureMultiplier = Rf3Util.GetSingle(packet.Data, 13);
        }

        /// <summary>
        /// First data byte 0x00 means the requested mode switch failed and any other value means it
        /// succeeded; which switch was requested is read from programmingState.
        /// </summary>
        public void CommandResetProcessor(Rf3Packet packet)
        {
            if (packet is null || packet.Data.Length < 1)
                return;

            if (packet.Data[0] == 0x00)
            {
                switch (programmingState)
                {
                    case Rf3ProgrammingState.Disabled:          { Log.Log.Add("Switch to normal mode failed.", LogLabel.Error, logLabel); break; }
                    case Rf3ProgrammingState.ProgramModeSent:   { Log.Log.Add("Switch to bootloader mode (programming mode) failed.", LogLabel.Error, logLabel); break; }
                    default:                                    { Log.Log.Add("Unexpected mode switch received.", LogLabel.Warning, logLabel); break; }
                }
            }
            else
            {
                switch (programmingState)
                {
                    case Rf3ProgrammingState.Disabled:
                        {
                            programmingTimer.Stop();
                            // Only this acknowledgement sets Mode to Normal, and while Mode is
                            // Unknown ProgrammingStart does nothing.
                            Mode = Rf3Mode.Normal;
                            Log.Log.Add("Switch to normal mode OK.", logLabel);
                            break;
                        }
                    // The bootloader accepted the switch, so the upload begins with page 0.
                    case Rf3ProgrammingState.ProgramModeSent:
                        {
                            Mode = Rf3Mode.Program;
                            Log.Log.Add("Switch to bootloader mode (programming mode) OK.", logLabel);
                            programmingCurrentPageNo = 0;
                            SendPagePacket(programmingCurrentPageNo);
                            break;
                        }
                    default:                                    { Log.Log.Add("Unexpected mode switch received.", LogLabel.Warning, logLabel); break; }
                }
            }
        }

        /// <summary>
        /// Handles the device's answer to a page write, and only while a page is outstanding.
        /// Status 0x01 with the page packet's ID advances: after the last page the CRC packet
        /// follows, otherwise the next page. An answer with another ID is logged and the timer
        /// restarted so a timeout still triggers a resend. Any other status resends the same page
        /// until the retry count passes 10.
        /// </summary>
        public void CommandFlashWriteProcessor(Rf3Packet packet)
        {
            if (packet is null || packet.Data.Length < 1)
                return;

            if (programmingState != Rf3ProgrammingState.PacketSent)
                return;

            programmingTimer.Stop();
            if (packet.Data[0] == 0x01)
            {
                if (packet.PacketId == programmingPacketId)
                {
                    Log.Log.Add("Sent programming page {0}/{1} OK.", programmingCurrentPageNo, programmingLastPageNo, logLabel);
                    programmingRetryCounter = 0;
                    if (programmingCurrentPageNo == programmingLastPageNo)
                        SendCrcPacket();
                    else
                    {
                        programmingCurrentPageNo++;
                        SendPagePacket(programmingCurrentPageNo);
                    }
                }
                else
                {
                    Log.Log.Add("Flash write with unknown packet ID received.", LogLabel.Warning, logLabel);
                    programmingTimer.Start();
                }
            }
            else
            {
                Log.Log.Add("Sent programming page {0}/{1} error.", programmingCurrentPageNo, programmingLastPageNo, LogLabel.Error, logLabel);
                if (++programmingRetryCounter > 10)
                    SendResetPacket(Rf3Mode.Normal);
                else
                    SendPagePacket(programmingCurrentPageNo);
            }
        }

        /// <summary>
        /// Whether the CRC matched or not, the device is reset to normal mode, which also ends
        /// programming.
        /// </summary>
        public void CommandFlashCrcProcessor(Rf3Packet packet)
        {
            if (packet is null || packet.Data.Length < 1)
                return;

            if (packet.Data[0] == 0x00)
                Log.Log.Add("Programming CRC error.", LogLabel.Error, logLabel);
            else
                Log.Log.Add("Programming CRC OK.", logLabel);

            SendResetPacket(Rf3Mode.Normal);
        }

        /// <summary>
        /// IamDead runs first so the queue is emptied and the keep-alive timer stopped. Removing a
        /// handler with a new delegate works because delegates compare by target and method.
        /// Exceptions during teardown are swallowed.
        /// </summary>
        public void Dispose()
        {
            IamDead();
            try
            {
                keepAliveTimer.Elapsed -= new System.Timers.ElapsedEventHandler(keepAliveTimer_Elapsed);
                keepAliveTimer.Dispose();
                programmingTimer.Stop();
                programmingTimer.Elapsed -= new System.Timers.ElapsedEventHandler(programmingTimer_Elapsed);
                programmingTimer.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Sets programmingState before sending so the answer processor and the timeout handler
        /// know which switch was requested; resetting to Normal also marks programming as finished.
        /// </summary>
        private void SendResetPacket(Rf3Mode mode)
        {
            if (mode == Rf3Mode.Normal)
            {
                programmingState = Rf3ProgrammingState.Disabled;
                Log.Log.Add("Switch to normal mode.", logLabel);
            }
            else
            {
                programmingState = Rf3ProgrammingState.ProgramModeSent;
                Log.Log.Add("Switch to bootloader mode (programming mode).", logLabel);
            }

            Rf3Packet packet = new Rf3Packet(Type, Id, Rf3Command.Reset, new byte[] { Rf3Util.ModeToByte(mode) });
            programmingPacketId = packet.PacketId;
            send(packet);
            programmingTimer.Start();
        }

        /// <summary>
        /// Builds a 36-byte payload: page number in the first 4 bytes, then 32 firmware bytes, with
        /// unused bytes left at 0xFF. For a 100-byte image, page 3 copies bytes 96 to 99 into
        /// positions 4 to 7 and the other 28 data bytes stay 0xFF.
        /// </summary>
        private void SendPagePacket(uint pageNo)
        {
            byte[] data = new byte[36];
            for (int i = 0; i < 36; i++)
                data[i] = 0xff;
            int length = 32;
            if (pageNo == programmingLastPageNo && programmingBuffer.Length % 32 > 0)
                length = programmingBuffer.Length % 32;
            for (int i = 0; i < length; i++)
                data[i + 4] = programmingBuffer[(int)((pageNo * 32) + i)];
            Rf3Util.SetUInt32(pageNo, data, 0);
            Rf3Packet packet = new Rf3Packet(Type, Id, Rf3Command.FlashWrite, data);
            Log.Log.Add("Send programming page {0}/{1}.", programmingCurrentPageNo, programmingLastPageNo, logLabel);
            programmingState = Rf3ProgrammingState.PacketSent;
            programmingPacketId = packet.PacketId;
            send(packet);
            programmingTimer.Start();
        }

        /// <summary>
        /// Payload is the image length in bytes 0 to 3 and the 16-bit CalcCrc result in bytes 4 and
        /// 5, covering the whole image.
        /// </summary>
        private void SendCrcPacket()
        {
            byte[] data = new byte[6];
            uint size = (uint)programmingBuffer.Length;
            Rf3Util.SetUInt32(size, data, 0);
            ushort crc = Rf3Util.CalcCrc(programmingBuffer);
            Rf3Util.SetUInt16(crc, data, 4);
            Rf3Packet packet = new Rf3Packet(Type, Id, Rf3Command.FlashCrc, data);
            Log.Log.Add("Send CRC after programming. Size is {0}, CRC is {1}.", size, crc, logLabel);
            programmingState = Rf3ProgrammingState.CrcSent;
            programmingPacketId = packet.PacketId;
            send(packet);
            programmingTimer.Start();
        }

        private void keepAliveTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            IamDead();
        }

        private void programmingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped first so it cannot fire again while a resend is being set up; each Send
            // method starts it anew.
            programmingTimer.Stop();
            switch (programmingState)
            {
                // No answer to a reset leaves the device's mode unknown, and ProgrammingStart does
                // nothing while it is.
                case Rf3ProgrammingState.Disabled:
                case Rf3ProgrammingState.ProgramModeSent:
                    Mode = Rf3Mode.Unknown;
                    break;
                // A missing page answer counts as a failure, just like an error reply.
                case Rf3ProgrammingState.PacketSent:
                    if (++programmingRetryCounter > 10)
                        SendResetPacket(Rf3Mode.Normal);
                    else
                        SendPagePacket(programmingCurrentPageNo);
                    break;
                // No CRC answer: give up and return the device to normal mode.
                case Rf3ProgrammingState.CrcSent:
                    SendResetPacket(Rf3Mode.Normal);
                    break;
            }
        }
    }
}
