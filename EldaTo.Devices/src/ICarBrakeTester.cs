/*
 * Contract for a car brake tester with left and right rollers and wheel sensors. Callers enable
 * it, start it in a chosen mode, stop it, or switch it to braking. Status, roller, sensor and
 * brake data arrive through events. Two flags tell whether reverse running and braking are
 * offered.
 */
using System.Threading.Tasks;

namespace EldaTo.Devices
{
	public interface ICarBrakeTester
	{
		bool IsSupported { get; }
		bool IsReverseSupported { get; }
		bool IsBrakingSupported { get; }
		Task EnableAsync();
		Task DisableAsync();
		DeviceStatus Status { get; }
		RotationStatus RollerStatusLeft { get; }
		RotationStatus RollerStatusRight { get; }
		WheelSensorStatus WheelSensorStatusLeft { get; }
		WheelSensorStatus WheelSensorStatusRight { get; }
		Task StartAsync(BrakeTesterStartMode startMode);
		Task StopAsync();
		Task BrakingAsync();
		event DeviceStatusChangedEventHandler StatusChanged;
		event RotationStatusChangedEventHandler RollerStatusChanged;
		event WheelSensorStatusChangedEventHandler WheelSensorStatusChanged;
		event BrakeDataReceivedEventHandler BrakeDataReceived;
	}
}
