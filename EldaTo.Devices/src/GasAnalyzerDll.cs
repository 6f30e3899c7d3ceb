namespace EldaTo.Devices
{
    /// <summary>
    /// Gas analyser drivers. IxdalinBEA and External are kept with the same values as in
    /// SmokeMeterDll.
    /// </summary>
    public enum GasAnalyzerDll
    {
        null_dll = 0,
        demoGasDll_dll = 100,
        IxdalinBEA = 200,
        External = 300,
        ags200dll_dll = 400,
        ambii9270dll_dll = 500,
        andros62XXdll_dll = 600,
        as2001gasDll_dll = 700,
        ixdalinCdcGasDll_dll = 800,
        cap3300gasDll_dll = 900,
        cap32gasDll_dll = 1000,
        hgaDll_dll = 1100,
        infralytDll_dll = 1200,
        infralyt4000dll_dll = 1300,
        mahaGasDll_dll = 1400,
        mctcNet1GasDll_dll = 1500,
        mga1200dll_dll = 1600,
        mod488dll_dll = 1700,
        motorsGasDll_dll = 1800,
        starGasDll_dll = 1900,
        texaGasDll_dll = 2000,
        welt660dll_dll = 2100
    }
}
