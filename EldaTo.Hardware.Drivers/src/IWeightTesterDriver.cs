/*
 * Contract for a weight tester driver whose WeightDataReceived event reuses the suspension data
 * handler type.
 */
using System.Xml;

namespace EldaTo.Hardware.Drivers;

public interface IWeightTesterDriver
{
    void Enable();
    void Disable();
    XmlNode Config { get; set; }
    bool IsEnabled { get; set; }
    event SuspensionDataReceivedEventHandler WeightDataReceived;
}
