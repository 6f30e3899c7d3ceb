/*
 * Fills one list box from the public log file as plain lines and from the debug log file decrypted
 * line by line with the stage pass. It then appends each public log message as it arrives, until
 * the window closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using EldaTo.Log;
using EldaTo.Toolbox;

namespace EldaTo.OBFCM
{
    /// <summary>
    /// Log viewer: the lines of the public (plain) and debug (encrypted with the stage pass) log
    /// files, then the public messages as they come.
    /// </summary>
    public class LogWindow : Window
    {
        private readonly ListBox lsbLines = new ListBox();

        private LogWindow(int stagePass)
        {
            Title = "Log";
            Width = 900;
            Height = 600;
            Content = lsbLines;
            AddFile(Log.Log.LogPathPublic, null);
            AddFile(Log.Log.LogPathDebug, stagePass);
            if (Log.Log.Instance != null)
            {
                Log.Log.Instance.PublicLogMessageSent += Log_MessageSent;
                // Unsubscribing on Closed stops the static log instance from keeping a closed
                // window alive.
                Closed += (s, e) => Log.Log.Instance.PublicLogMessageSent -= Log_MessageSent;
            }
        }

        public static void Show(Window owner, int stagePass)
        {
            new LogWindow(stagePass) { Owner = owner }.Show();
        }

        private void AddFile(string pathMask, int? stagePass)
        {
            string path = pathMask.Replace(".ext.", ".log.");
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                // A line that cannot be decoded, such as one not in Base64, is left out.
                try { lsbLines.Items.Add(stagePass == null ? line : Security.DecryptToString(line, stagePass.Value, true)); }
                catch { }
            }
        }

        private void Log_MessageSent(object sender, LogEventArgs e)
        {
            // The event may be raised off the UI thread; BeginInvoke posts the add to the window's
            // dispatcher without blocking the sender.
            Dispatcher.BeginInvoke((Action)(() => lsbLines.Items.Add(e.Log.Time + " " + e.Log.Message)));
        }
    }
}
