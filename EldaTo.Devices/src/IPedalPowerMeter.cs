/*
 * Contract for a pedal power meter. Callers enable or disable it and switch numbered units on or
 * off, one at a time or all at once. Status changes and readings arrive through events.
 */
using System.Threading.Tasks;

namespace EldaTo.Devices
{
	public interface IPedalPowerMeter
	{
		bool IsSupported { get; }
		Task EnableAsync();
		Task DisableAsync();
		DeviceStatus Status { get; }
		Task ActivateAsync(int number);
		Task InactivateAsync(int number);
		Task InactivateAllAsync();
		event DeviceStatusChangedEventHandler StatusChanged;
		event PedalPowerDataReceivedEventHandler PedalPowerDataReceived;
	}
}
