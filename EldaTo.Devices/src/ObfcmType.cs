/*
 * Lists the device kinds for ObfcmType. None is 0, meaning no kind is chosen.
 */
namespace EldaTo.Devices
{
	public enum ObfcmType
	{
		None,

		EldaToOBD = 100,
		CapelecCAP4220orOlder = 200,
		CapelecCAP4250orNewer = 300,
		TexaRc3 = 400,
		IxdalinEsiTronic = 500
	}
}
