namespace EldaToWiFiInterface
{
    /// <summary>
    /// State of a transducer judged from its packet rate; Disabled is the default of a new device.
    /// </summary>
    public enum DeviceStatus
    {
        Disabled,
        Idle,
        Measure
    }
}
