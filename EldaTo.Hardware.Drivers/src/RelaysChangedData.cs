/*
 * Carries relay state as a single string held in RelayStr.
 */
namespace EldaTo.Hardware.Drivers;

public struct RelaysChangedData
{
    public string RelayStr;
}
