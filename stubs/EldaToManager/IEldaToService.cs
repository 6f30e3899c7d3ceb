// Stand-in for the EldaToManager service-manager program (outside this repository): the plug-in interface it loads services by.
namespace EldaToManager
{
    public interface IEldaToService
    {
        string Name { get; }
        string Description { get; }
        string Status { get; }
        bool IsRunning { get; }
        void Start();
        void Stop();
    }
}
