namespace EldaToWiFiInterface
{
    /// <summary>
    /// Command sent to a transducer over UDP (cmd_IDLE, cmd_MEASURE, cmd_OFF).
    /// </summary>
    public enum DeviceCommand
    {
        IdleMode,
        MeasureMode,
        Disable
    }
}
