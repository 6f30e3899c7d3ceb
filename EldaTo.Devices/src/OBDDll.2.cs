/*
 * Declares two enums, OBDDll and OBFCMType, whose members are numbered in steps of 100, with zero
 * as the default value of each.
 */
namespace EldaTo.Devices
{
    /// <summary>
    /// OBD interface.
    /// </summary>
    public enum OBDDll
    {
        /// <summary>
        /// An OBDDll field that is never assigned holds zero, so it reads as null_dll.
        /// </summary>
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

    public enum OBFCMType
    {
        /// <summary>
        /// An OBFCMType that is never assigned reads as None.
        /// </summary>
        None = 0,
        EldaToOBD = 100,
        CapelecCAP4220orOlder = 200,
        CapelecCAP4250orNewer = 300,
    }
}
