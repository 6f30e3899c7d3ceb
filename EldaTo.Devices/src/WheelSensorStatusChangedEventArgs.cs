/*
 * Handler signature for wheel sensor status changes. It takes the sender and the event arguments.
 */
namespace EldaTo.Devices
{
	public delegate void WheelSensorStatusChangedEventHandler(object sender, WheelSensorStatusChangedEventArgs e);
}
