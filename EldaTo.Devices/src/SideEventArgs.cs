/*
 * Handler signature for side events. It takes the sender and the event arguments.
 */
namespace EldaTo.Devices
{
    public delegate void SideEventHandler(object sender, SideEventArgs e);
}
