/*
 * Signature for events that hand one string to subscribers through StringEventArgs.
 */
namespace VelteRa3
{
    public delegate void StringEventHandler(object sender, StringEventArgs e);
}
