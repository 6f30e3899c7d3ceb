/*
 * Picks relay or inverter drive for a controller panel. None is 0, which means unset.
 */
namespace EldaTo.Devices
{
    public enum EldaToControllerPanelDriveMode
    {
        None,

        Relay = 100,
        Inverter = 200
    }
}
