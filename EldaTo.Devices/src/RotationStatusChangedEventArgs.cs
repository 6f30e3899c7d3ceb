/*
 * Handler signature for rotation status changes. It takes the sender and the event arguments.
 */
namespace EldaTo.Devices
{
	public delegate void RotationStatusChangedEventHandler(object sender, RotationStatusChangedEventArgs e);
}
