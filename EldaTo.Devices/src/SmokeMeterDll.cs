namespace EldaTo.Devices
{
    /// <summary>
    /// Smoke meter drivers. IxdalinBEA and External are not driver files. No member has 1100, so that
    /// number should not be reused.
    /// </summary>
    public enum SmokeMeterDll
    {
        null_dll = 0,
        demoSmokeDll_dll = 100,
        IxdalinBEA = 200,
        External = 300,
        as2001smokDll_dll = 400,
        ixdalinCdcOpaDll_dll = 500,
        cap3030smokeDll_dll = 600,
        cap3070smokeDll_dll = 700,
        cap32smokDll_dll = 800,
        lcs2400smokDll_dll = 900,
        mahaSmokDll_dll = 1000,
        mahaSmokeDll_dll = 1200,
        mctcNet1SmokeDll_dll = 1300,
        mod495dll_dll = 1400,
        motorsSmokDll_dll = 1500,
        opacilytDll_dll = 1600,
        opa100dll_dll = 1700,
        opa100Pdll_dll = 1800,
        sm10dll_dll = 1900,
        texaSmokeDll_dll = 2000,
        welt430dll_dll = 2100,
    }
}
