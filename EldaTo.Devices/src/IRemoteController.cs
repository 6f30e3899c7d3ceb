/*
 * Contract for a remote controller that callers enable or disable. It reports status changes and
 * button presses through events.
 */
using System.Threading.Tasks;

namespace EldaTo.Devices
{
	public interface IRemoteController
	{
		bool IsSupported { get; }
		Task EnableAsync();
		Task DisableAsync();
		DeviceStatus Status { get; }
		event DeviceStatusChangedEventHandler StatusChanged;
		event RemoteControllerButtonPressedEventHandler ButtonPressed;
	}
}
