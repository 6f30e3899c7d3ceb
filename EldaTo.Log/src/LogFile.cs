using System;

namespace EldaTo.Log
{
    /// <summary>
    /// The older calls of the lane client, written through the log service.
    /// </summary>
    public partial class Log
    {
        /// <summary>
        /// ToFile writes only while this is set.
        /// </summary>
        public static bool LogEnabled { get; set; }

        /// <summary>
        /// ToErrorFile and ToErrorFileAndDialog write only while this is set.
        /// </summary>
        public static bool LogErrorsEnabled { get; set; }

        public static void ToFile(string message)
        {
            if (LogEnabled)
                Add(message, LogLabel.Trace);
        }

        /// <summary>
        /// Logs the exception under the title and returns the path of the file it goes to.
        /// </summary>
        public static string ToErrorFile(Exception x, string title)
        {
            if (LogErrorsEnabled)
            {
                Add(title, LogLabel.ERROR);
                Add(x, LogLabel.appError);
            }
            return LogPathDebug.Replace(".ext.", ".log.");
        }

        public static void ToErrorFileAndDialog(Exception x)
        {
            var path = ToErrorFile(x, x.Message);
            System.Windows.Forms.MessageBox.Show(x.Message + "\r\n\r\n" + path, "Hiba", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }
    }
}
