/*
 * Declares the event delegates and the contract for a brake tester driver. It is configured
 * through an XML node, switched on or off with Enable, Disable or IsEnabled, and run with Start,
 * Stop and Braking. It reports back through the Started, Stopped, BrakingFinished and
 * BrakeDataReceived events.
 */
using System;
using System.Xml;

namespace EldaTo.Hardware.Drivers;

public delegate void BrakeDataReceivedEventHandler(object sender, BrakeDataReceivedEventArgs e);

public delegate void BrakingFinishedEventHandler(object sender, EventArgs e);

public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

public delegate void StartedEventHandler(object sender, EventArgs e);

public delegate void StoppedEventHandler(object sender, EventArgs e);

public interface IBrakeTesterDriver
{
    void Enable();
    void Disable();
    void Start();
    void Stop();
    void Braking();
    XmlNode Config { get; set; }
    bool IsEnabled { get; set; }
    bool IsStarted { get; }
    event StartedEventHandler Started;
    event StoppedEventHandler Stopped;
    event BrakingFinishedEventHandler BrakingFinished;
    event BrakeDataReceivedEventHandler BrakeDataReceived;
}
