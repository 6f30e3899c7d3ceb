/*
 * Rf3 LCD fonts, ordered from small to large. None is 0.
 */
namespace EldaTo.Devices
{
    public enum Rf3LcdFont
    {
		None,

		Small5 = 100,
		Small5Hun8 = 200,
		Medium8 = 300,
		Medium8Bold = 400,
		Medium9Hun12 = 500,
		Medium9Hun12Bold = 600,
		Large20Hun24 = 700
    }
}
