/*
 * Names the RPM driver libraries. null_dll is 0, the default value.
 */
namespace EldaTo.Devices
{
    public enum RpmDll
    {
        null_dll = 0,
        mctcNet1RpmDll_dll = 100,
        mgtDll_dll = 200,
        texaRpmDll_dll = 300
    }
}
