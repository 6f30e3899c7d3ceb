/*
 * Wheel sensor state: released or pressed. None is 0, meaning unknown or unset.
 */
namespace EldaTo.Devices
{
	public enum WheelSensorStatus
	{
		None,

		Released = 100,
		Pressed = 200
	}
}
