/*
 * Roller or motor rotation states from stopped through braking. None is 0.
 */
namespace EldaTo.Devices
{
	public enum RotationStatus
	{
		None,

		Stopped = 100,
		Starting = 200,
		Rotating = 300,
		Stopping = 400,
		Braking = 500
	}
}
