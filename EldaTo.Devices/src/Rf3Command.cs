/*
 * Internal Rf3 command set. It covers addressing, system info, channel, reset and beep, flash CRC,
 * read and write, and slave lists. It also covers LCD drawing, and reading buttons, values and
 * parameters or setting offset and multiplier.
 */
namespace EldaTo.Devices
{
    enum Rf3Command
    {
		None,

		SetAddress = 100,
		SysInfo = 200,
		SetChannel = 300,
		Reset = 400,
		Beep = 500,
		FlashCrc = 600,
		FlashRead = 700,
		FlashWrite = 800,
		GetSlaves = 900,
		SetSlaves = 1000,
		LcdRefresh = 1100,
		LcdClear = 1200,
		LcdPutPixel = 1300,
		LcdLine = 1400,
		LcdBar = 1500,
		LcdRectangle = 1600,
		LcdOutText = 1700,
		LcdOutTextBar = 1800,
		LcdPutBmp = 1900,
		GetButton = 2000,
		GetValue = 2100,
		GetParams = 2200,
		SetOffset = 2300,
		SetMultiplier = 2400,
    }
}
