/*
 * Contract for a weight tester. IntegratedInto gives the bench type it sits in, and its readings
 * arrive through a suspension data event type.
 */
using System.Threading.Tasks;

namespace EldaTo.Devices
{
	public interface IWeightTester
	{
		bool IsSupported {get;}
		Task EnableAsync();
		Task DisableAsync();
		DeviceStatus Status {get;}
		BrakeBenchType IntegratedInto {get;}
		event DeviceStatusChangedEventHandler StatusChanged;
		event SuspensionDataReceivedEventHandler WeightDataReceived;
	}
}
