/*
 * Serial port medium: all, wire or Bluetooth. None is 0, meaning unset.
 */
namespace EldaTo.Devices
{
    public enum SerialPortMedium
    {
        None,

        All = 100,
        Wire = 200,
        Bluetooth = 300
    }
}
