/*
 * Rf3 LCD drawing colour: black or white. None is 0, meaning unset.
 */
namespace EldaTo.Devices
{
    public enum Rf3LcdColor
    {
        None,

        Black = 100,
        White = 200
    }
}
