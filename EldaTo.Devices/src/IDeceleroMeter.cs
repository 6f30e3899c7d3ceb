/*
 * Lists the stored measurement ids, then fetches one measurement's deceleration data by id.
 */
using System.Threading.Tasks;

namespace EldaTo.Devices
{
	public interface IDeceleroMeter
	{
		bool IsSupported { get; }
		Task<string[]> GetMeasureIdsAsync();
		Task<DecelerationData> GetMeasureAsync(string measureId);
	}
}
