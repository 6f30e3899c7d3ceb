/*
 * Two enums; first members Left and Semmi equal zero, the default.
 */
namespace EldaTo.Hardware.Drivers
{
    public enum Sides
    {
        Left,
        Right
    }

    public enum Oldal
    {
        Semmi,
        Bal,
        Kozep,
        Jobb
    }


}
