/*
 * Handler signature for pedal power readings. It takes the sender and the event arguments.
 */
namespace EldaTo.Devices
{
    public delegate void PedalPowerDataReceivedEventHandler(object sender, PedalPowerDataReceivedEventArgs e);
}
