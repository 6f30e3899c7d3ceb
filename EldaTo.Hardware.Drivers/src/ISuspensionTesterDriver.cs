/*
 * Contract for a suspension tester driver that is configured by XML, enabled or disabled, started
 * for one Side and stopped. It reports through SuspensionDataReceived and the shared Stopped
 * delegate.
 */
using EldaTo.Toolbox;
using System.Xml;

namespace EldaTo.Hardware.Drivers;

public delegate void SuspensionDataReceivedEventHandler(object sender, SuspensionDataReceivedEventArgs e);

public interface ISuspensionTesterDriver
{
    void Enable();
    void Disable();
    void Start(Side Side);
    void Stop();
    XmlNode Config { get; set; }
    bool IsEnabled { get; set; }
    event StoppedEventHandler Stopped;
    event SuspensionDataReceivedEventHandler SuspensionDataReceived;
}
