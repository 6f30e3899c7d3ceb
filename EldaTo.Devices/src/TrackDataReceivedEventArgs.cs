/*
 * Handler signature for track data. It takes the sender and the event arguments.
 */
namespace EldaTo.Devices
{
	public delegate void TrackDataReceivedEventHandler(object sender, TrackDataReceivedEventArgs e);
}
