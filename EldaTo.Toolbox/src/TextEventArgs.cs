using System;

namespace EldaTo.Toolbox
{
    /// <summary>
    /// Class to serve as an argument to an event handler for text-related event. 
    /// </summary>
    public class TextEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Gets the text of the event. 
        /// </summary>
        public string Text;

        /// <summary>
        /// Additional opaque text arguments for an event, if any
        /// </summary>
        public string[] Args;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of the <see cref="TextEventArgs" /> class with the specified event text.
        /// </summary>
        /// <param name="text">The text of the event.</param>
        public TextEventArgs(string text, params string[] args)
        {
            this.Text = text;
            // With no extra arguments, params yields an empty array, not null; an explicit null
            // still passes through.
            this.Args = args;
        }

        #endregion
    }

    /// <summary>
    /// Class to serve as an argument to an event handler for byte-related event. 
    /// </summary>
    public class BytesEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Gets the bytes of the event. 
        /// </summary>
        public byte[] Bytes;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of the <see cref="BytesEventArgs" /> class with the specified event bytes.
        /// </summary>
        /// <param name="bytes">The bytes of the event.</param>
        public BytesEventArgs(byte[] bytes)
        {
            // The array is stored as given, not copied, so later writes by the sender show through
            // to handlers.
            this.Bytes = bytes;
        }

        #endregion
    }
}
