// Stand-in for the EldaToManager service-manager program: the logger a plug-in may be given; T is the level type.
namespace EldaToManager
{
    public interface ILogger<T>
    {
    }

    public class NullLogger<T> : ILogger<T>
    {
    }

    public enum LogLevel { Trace, Debug, Information, Warning, Error, Critical, None }
}
