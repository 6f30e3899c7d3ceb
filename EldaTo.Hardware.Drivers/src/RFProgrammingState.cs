/*
 * Programming progress states: disabled, program mode sent, packet sent, CRC sent.
 */
namespace EldaTo.Hardware.Drivers;

public enum RFProgrammingState
{
    Disabled,
    ProgramModeSent,
    PacketSent,
    CRCsent
}
