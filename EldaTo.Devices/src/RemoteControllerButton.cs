/*
 * Remote controller buttons. Arrow and action keys step by 100, function keys by 1000, and Power
 * is 9000.
 */
namespace EldaTo.Devices
{
    public enum RemoteControllerButton
    {
        None,

        Up = 100,
        Down = 200,
        Left = 300,
        Right = 400,
        Start = 500,
        Accept = 600,
        Discard = 700,
        F1 = 1000,
        F2 = 2000,
        F3 = 3000,
        Power = 9000,
    }
}
