/*
 * Names the OBD driver libraries. null_dll is 0, the default value, and the other members step up
 * by 100, from 100 to 1100.
 */
namespace EldaTo.Devices
{
    public enum ObdDll
    {
        null_dll = 0,
        demoOBDdll_dll = 100,
        autoComOBDdll_dll = 200,
        ixdalinCdcOBDdll_dll = 300,
        capOBDdll_dll = 400,
        cap4220OBDdll_dll = 500,
        cap4250OBDdll_dll = 600,
        elm327OBDdll_dll = 700,
        fastOBDdll_dll = 800,
        junkOBDdll_dll = 900,
        motorsOBDdll_dll = 1000,
        texaOBDdll_dll = 1100,
    }
}
