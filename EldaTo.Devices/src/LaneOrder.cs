/*
 * Chooses whether the brake tester or the suspension tester comes first in the lane. None is 0.
 */
namespace EldaTo.Devices
{
	public enum LaneOrder
	{
		None,

		BrakeTesterFirst = 100,
		SuspensionTesterFirst = 200,
	}
}
