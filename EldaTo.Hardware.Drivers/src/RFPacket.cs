/*
 * Codes for the radio link. RFDeviceType gives a name to every value from 0x00 to 0x0F and keeps
 * 0x05 to 0x0F as Unused entries. RFMode, RFLcdAlign, RFLcdColor and RFLcdFont give the mode, text
 * alignment, pixel colour and font codes.
 */
namespace EldaTo.Hardware.Drivers;

public enum RFDeviceType
{
    Unknown = 0x00,
    Master = 0x01,
    RemoteController = 0x02,
    RemoteControllerWithDisplay = 0x03,
    AirPressureMeter = 0x04,
    Unused4 = 0x05,
    Unused5 = 0x06,
    Unused6 = 0x07,
    Unused7 = 0x08,
    Unused8 = 0x09,
    Unused9 = 0x0A,
    UnusedA = 0x0B,
    UnusedB = 0x0C,
    UnusedC = 0x0D,
    UnusedD = 0x0E,
    UnusedE = 0x0F
}

public enum RFMode
{
    Normal = 0x00,
    Program = 0x01,
    Unknown = 0x02
}

public enum RFLcdAlign
{
    Left = 0x00,
    Center = 0x01,
    Right = 0x02
}

public enum RFLcdColor
{
    Black = 0x00,
    White = 0x01
}

public enum RFLcdFont
{
    Small5 = 0x00,
    Small5hun8 = 0x01,
    Medium8 = 0x02,
    Medium8bold = 0x03,
    Medium9hun12 = 0x04,
    Medium9hun12bold = 0x05,
    Large20hun24 = 0x06
}
