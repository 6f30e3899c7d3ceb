/*
 * Internal programming steps in rising order: disabled, program mode sent, packet sent, then CRC
 * sent.
 */
namespace EldaTo.Devices
{
    enum Rf3ProgrammingState
    {
        Disabled = 0,
        ProgramModeSent = 100,
        PacketSent = 200,
        CrcSent = 300
    }
}
