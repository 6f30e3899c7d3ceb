/*
 * Application exception that holds only a message and is named for timer start failures.
 */
using System;

namespace EldaTo.Hardware.Drivers;

public class TimerStartException : ApplicationException
{
    public TimerStartException(string message) : base(message) { }
}
