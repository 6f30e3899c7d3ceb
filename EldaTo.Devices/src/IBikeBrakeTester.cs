/*
 * Contract for a bike brake tester with one roller and one wheel sensor. Callers enable it, start
 * it in a chosen mode, stop it, or switch it to braking. Status, roller and sensor changes and
 * brake data arrive through events. IsBrakingSupported tells whether braking is offered.
 */
using System.Threading.Tasks;

namespace EldaTo.Devices
{
	public interface IBikeBrakeTester
	{
		bool IsSupported { get; }
		bool IsBrakingSupported { get; }
		Task EnableAsync();
		Task DisableAsync();
		DeviceStatus Status { get; }
		RotationStatus RollerStatus { get; }
		WheelSensorStatus WheelSensorStatus { get; }
		Task StartAsync(BrakeTesterStartMode startMode);
		Task StopAsync();
		Task BrakingAsync();
		event DeviceStatusChangedEventHandler StatusChanged;
		event RotationStatusChangedEventHandler RollerStatusChanged;
		event WheelSensorStatusChangedEventHandler WheelSensorStatusChanged;
		event BrakeDataReceivedEventHandler BrakeDataReceived;
	}
}
