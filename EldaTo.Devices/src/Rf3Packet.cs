/*
 * Describes one radio packet to send, with a process-wide counter handing out packet IDs so
 * answers can be matched back to requests.
 */
namespace EldaTo.Devices
{
    class Rf3Packet
    {
        static public byte NextPacketId;

        public int ResendCounter;
        public bool DropAfterSend;
        public Rf3DeviceType DeviceType;
        public byte SenderId;
        public byte ReceiverId;
        public byte PacketId;
        public Rf3Command Command;
        public byte[] Data = new byte[0];

        public Rf3Packet(Rf3DeviceType deviceType, byte receiverId, Rf3Command command, byte[] data, bool dropAfterSend = false, bool withoutPacketId = false)
        {
            DeviceType = deviceType;
            ReceiverId = receiverId;
            Command = command;
            Data = data is null ? new byte[0] : data;
            DropAfterSend = dropAfterSend;
            // IDs wrap from 255 to 0; withoutPacketId gives 0 without advancing the counter.
            PacketId = (byte)(withoutPacketId ? 0 : NextPacketId++);
        }
    }
}
