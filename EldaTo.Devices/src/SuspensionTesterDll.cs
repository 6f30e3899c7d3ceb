/*
 * Names the suspension tester driver libraries. null_dll is 0, the default value.
 */
namespace EldaTo.Devices
{
    public enum SuspensionTesterDll
    {
        null_dll = 0,
        lengDll_dll = 100,
        ixdalinLengDll_dll = 200,
    }
}
