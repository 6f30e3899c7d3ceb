/*
 * Takes one sample per call and returns that sample's filtered value.
 */
namespace EldaTo.Devices
{
	public interface IButterworthFilter
	{
		double Filtered(double value);
	}
}
