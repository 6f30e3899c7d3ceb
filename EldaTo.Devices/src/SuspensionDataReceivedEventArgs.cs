/*
 * Handler signature for suspension data. IWeightTester also uses it for weight data.
 */
namespace EldaTo.Devices
{
	public delegate void SuspensionDataReceivedEventHandler(object sender, SuspensionDataReceivedEventArgs e);
}
