/*
 * Internal callback that sends one Rf3Packet and returns a bool.
 */
namespace EldaTo.Devices
{
    internal delegate bool Rf3SendDelegate(Rf3Packet packet);
}
