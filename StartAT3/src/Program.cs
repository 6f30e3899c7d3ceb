/*
 * Restarts VelteRa3.exe from the current directory: each running process of that name is killed,
 * then one new instance is started there.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace StartAT3
{
    class Program
    {
        static void Main(string[] args)
        {
            foreach (Process klin in Process.GetProcessesByName("VelteRa3"))
            {
                klin.Kill();
                // Waiting for each exit keeps an old instance from running alongside the new one.
                klin.WaitForExit();
            }

            Process atindit = new Process();
            atindit.StartInfo.FileName = Path.Combine(Environment.CurrentDirectory, "VelteRa3.exe");
            atindit.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
            atindit.Start();
        }
    }
}
