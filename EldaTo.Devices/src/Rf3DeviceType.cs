/*
 * Rf3 device kinds. Unknown is 0, and the values from 500 to 1500 are unnamed Unused slots.
 */
namespace EldaTo.Devices
{
    public enum Rf3DeviceType
    {
		Unknown,

		Master = 100,
		RemoteController = 200,
		RemoteControllerWithDisplay = 300,
		AirPressureMeter = 400,
		Unused4 = 500,
		Unused5 = 600,
		Unused6 = 700,
		Unused7 = 800,
		Unused8 = 900,
		Unused9 = 1000,
		UnusedA = 1100,
		UnusedB = 1200,
		UnusedC = 1300,
		UnusedD = 1400,
		UnusedE = 1500
    }
}
