/*
 * Rf3 LCD text alignment: left, center or right. None is 0.
 */
namespace EldaTo.Devices
{
    public enum Rf3LcdAlign
    {
        None,

        Left = 100,
        Center = 200,
        Right = 300
    }
}
