/*
 * Selects a starts-with match or a contains match. None is 0, meaning no check is chosen.
 */
namespace EldaTo.Devices
{
	public enum PatternCheck
	{
		None,

		StartsWith = 100,
		Contains = 200
	}
}
