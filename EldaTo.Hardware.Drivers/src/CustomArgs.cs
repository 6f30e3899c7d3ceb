/*
 * Event arguments carrying one text message, plus a handler delegate for events that pass them.
 */
using EldaTo.Log;
using System;

namespace EldaTo.Hardware.Drivers
{
    public class TestEventArgs : EventArgs
    {
        /// <summary>
        /// A public field, so any handler can read or overwrite the message.
        /// </summary>
        public string Message;
        public TestEventArgs(string Message)
        {
            this.Message = Message;
        }
    }
    public delegate void TestEventHandler(object sender, TestEventArgs e);
}
