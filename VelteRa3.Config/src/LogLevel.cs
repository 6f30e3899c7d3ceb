namespace VelteRa3.Config
{
    /// <summary>
    /// Defines log levels
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Values are explicit, so reordering members keeps their numbers unchanged.
        /// </summary>
        Error = 0,
        Application = 1,
        Debug = 2
    }
}
