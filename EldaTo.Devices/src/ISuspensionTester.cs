/*
 * Contract for a suspension tester with left and right motors. Callers start it for one side, stop
 * it, and read each motor's status. Status, motor changes and suspension data arrive through
 * events.
 */
using EldaTo.Toolbox;
using System.Threading.Tasks;

namespace EldaTo.Devices
{
	public interface ISuspensionTester
	{
		bool IsSupported { get; }
		Task EnableAsync();
		Task DisableAsync();
		DeviceStatus Status { get; }
		RotationStatus MotorStatusLeft { get; }
		RotationStatus MotorStatusRight { get; }
		Task StartAsync(Side side);
		Task StopAsync();
		event DeviceStatusChangedEventHandler StatusChanged;
		event RotationStatusChangedEventHandler MotorStatusChanged;
		event SuspensionDataReceivedEventHandler SuspensionDataReceived;
	}
}
