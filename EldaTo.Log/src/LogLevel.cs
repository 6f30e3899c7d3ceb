/*
 * Log levels; C# numbers them in order: Error is 0, Debug is 3.
 */
namespace EldaTo.Log
{
    public enum LogLevel
    {
        Error,
        Application,
        Service,
        Debug,
    }
}
