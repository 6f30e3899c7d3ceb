/*
 * Handler signature for remote controller button presses. It takes the sender and the event
 * arguments.
 */
namespace EldaTo.Devices
{
    public delegate void RemoteControllerButtonPressedEventHandler(object sender, RemoteControllerButtonPressedEventArgs e);
}
