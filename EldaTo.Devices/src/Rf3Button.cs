/*
 * Internal Rf3 button set. Unlike RemoteControllerButton, it has Ok, Cancel and Enter and has no
 * function keys.
 */
namespace EldaTo.Devices
{
    enum Rf3Button
    {
        None,

        Up = 100,
        Down = 200,
        Left = 300,
        Right = 400,
        Ok = 500,
        Cancel = 600,
        Enter = 700,
        Power = 800,
    }
}
