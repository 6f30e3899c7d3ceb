/*
 * Gives the zoom setting three values: Off, On and Auto.
 */
namespace VelteRa.Exams.Visual
{
    public enum ZoomMode
    {
        Off,
        On,
        Auto
    }
}
