/*
 * Event arguments that carry one string, set through the constructor or the property.
 */
using System;

namespace VelteRa3
{
    public class StringEventArgs : EventArgs
    {
        public string String { get; set; }

        public StringEventArgs()
        {
        }

        public StringEventArgs(string String)
        {
            this.String = String;
        }
    }
}
