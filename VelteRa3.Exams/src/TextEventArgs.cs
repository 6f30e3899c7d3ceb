/*
 * Event data that hands a string array from an event's raiser to its handlers.
 */
using System;

namespace VelteRa3.Exams
{
    public class TextEventArgs : EventArgs
    {
        public string[] Text { get; set; }

        public TextEventArgs(string[] Text)
        {
            // Keeps the caller's array itself, not a copy; null is accepted.
            this.Text = Text;
        }
    }
}
