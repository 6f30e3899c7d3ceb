/*
 * Radio packet send delegate, timer period limits, and the one-shot or periodic timer mode.
 */
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace EldaTo.Hardware.Drivers;

internal delegate bool SendDelegate(RFPacket Packet);

public struct TimerCaps
{
    public int periodMin, periodMax;
}

public enum TimerMode
{
    OneShot,
    Periodic
}
