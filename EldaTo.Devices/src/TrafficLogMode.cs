/*
 * Chooses how much traffic gets logged. None is 0, meaning no mode is chosen.
 */
namespace EldaTo.Devices
{
	public enum TrafficLogMode
	{
		None,

		EasyPackets = 100,
		AllPackets = 200,
		ReceivedBytes = 300
	}
}
