/*
 * Names the performance driver libraries. null_dll is 0, the default value.
 */
namespace EldaTo.Devices
{
    public enum PerfomanceDll
    {
        null_dll = 0,
        fekDll_dll = 100,
        ixdalinFekDll_dll = 200,
        mahaFekDll_dll = 300,
    }
}
