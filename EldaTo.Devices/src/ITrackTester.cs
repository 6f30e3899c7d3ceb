/*
 * Contract for a track tester that callers enable or disable. It reports status changes and track
 * data through events.
 */
using System.Threading.Tasks;

namespace EldaTo.Devices
{
	public interface ITrackTester
	{
		bool IsSupported { get; }
		Task EnableAsync();
		Task DisableAsync();
		DeviceStatus Status { get; }
		event DeviceStatusChangedEventHandler StatusChanged;
		event TrackDataReceivedEventHandler TrackDataReceived;
	}
}
