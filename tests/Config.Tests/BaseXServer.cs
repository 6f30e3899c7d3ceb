using System;
using System.Diagnostics;
using System.IO;

namespace Config.Tests
{
    /// <summary>Starts (or reuses) the BaseX server on 127.0.0.1:1984 by database/start-basex.sh.</summary>
    public class BaseXServer
    {
        public BaseXServer()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "database", "start-basex.sh")))
                dir = dir.Parent;
            ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(dir.FullName, "database", "start-basex.sh"))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process script = Process.Start(start))
            {
                string error = script.StandardError.ReadToEnd();
                script.WaitForExit();
                if (script.ExitCode != 0)
                    throw new Exception("start-basex.sh failed: " + error);
            }
        }
    }
}
