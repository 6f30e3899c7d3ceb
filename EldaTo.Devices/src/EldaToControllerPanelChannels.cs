/*
 * Picks a controller panel channel pair. None is 0, which means unset.
 */
namespace EldaTo.Devices
{
    public enum EldaToControllerPanelChannels
    {
		None,

		ChannelPair01 = 100,
		ChannelPair23 = 200,
		ChannelPair45 = 400,
		ChannelPair67 = 600,
    }
}
