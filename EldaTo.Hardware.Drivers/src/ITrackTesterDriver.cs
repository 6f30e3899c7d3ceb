/*
 * Contract for a track tester driver with XML configuration and enable or disable switching, whose
 * results arrive through TrackDataReceived.
 */
using System.Xml;

namespace EldaTo.Hardware.Drivers;

public delegate void TrackDataReceivedEventHandler(object sender, TrackDataReceivedEventArgs e);

public interface ITrackTesterDriver
{
    void Enable();
    void Disable();
    XmlNode Config { get; set; }
    bool IsEnabled { get; set; }
    event TrackDataReceivedEventHandler TrackDataReceived;
}
