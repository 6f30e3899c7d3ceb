/*
 * Byte codes for the radio link. RFCommand lists operation codes 0x00 to 0x18, which cover
 * addressing, system info, reset and beep, flash access, slave lists, LCD drawing, and reading
 * buttons, values and parameters. RFButton lists the key codes a button read can carry.
 */
namespace EldaTo.Hardware.Drivers;

public enum RFCommand
{
    None = 0x00,
    SetAddress = 0x01,
    SysInfo = 0x02,
    SetChannel = 0x03,
    Reset = 0x04,
    Beep = 0x05,
    FlashCrc = 0x06,
    FlashRead = 0x07,
    FlashWrite = 0x08,
    GetSlaves = 0x09,
    SetSlaves = 0x0A,
    LcdRefresh = 0x0B,
    LcdClear = 0x0C,
    LcdPutPixel = 0x0D,
    LcdLine = 0x0E,
    LcdBar = 0x0F,
    LcdRectangle = 0x10,
    LcdOutText = 0x11,
    LcdOutTextBar = 0x12,
    LcdPutBmp = 0x13,
    GetButton = 0x14,
    GetValue = 0x15,
    GetParams = 0x16,
    SetOffset = 0x17,
    SetMultiplier = 0x18,
}

public enum RFButton
{
    None = 0x00,
    UpArrow = 0x01,
    DownArrow = 0x02,
    LeftArrow = 0x03,
    RightArrow = 0x04,
    OK = 0x05,
    Cancel = 0x06,
    Enter = 0x07,
    Power = 0x08
}
