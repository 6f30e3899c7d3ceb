/*
 * Runs StartAT3.exe under mono in a temporary folder and checks that it ends a running process
 * named VelteRa3 and then starts VelteRa3.exe from its working folder. The running copy is a
 * renamed sleep binary; the new copy is a console program compiled on the fly that leaves
 * started.txt behind. The finally kills the sleeping process if it survived and removes the
 * folder.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

namespace Foundation.Tests
{
    public class StartAT3Tests
    {
        [Fact]
        public void StopsTheRunningVelteRa3AndStartsTheOneInTheCurrentFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "StartAT3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "old"));
            // The running copy: Mono names managed processes "mono-sgen", so a native program named VelteRa3 stands for it.
            string oldCopy = Path.Combine(dir, "old", "VelteRa3");
            File.Copy("/bin/sleep", oldCopy);
            // Sleeps for 300 seconds, longer than any wait in the test, so the process can only
            // end within the test if something stops it.
            Process old = Process.Start(oldCopy, "300");
            try
            {
                // The copy to start: a tiny console exe that writes a file into its working folder.
                CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(
                    new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(dir, "VelteRa3.exe") },
                    "class P { static void Main() { System.IO.File.WriteAllText(\"started.txt\", \"started\"); } }");
                // A compile error fails here, instead of showing up later as a missing
                // started.txt.
                Assert.Empty(built.Errors);

                // The temp folder is the working directory, which is where the test expects
                // StartAT3 to find VelteRa3.exe and where the compiled program writes started.txt.
                ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StartAT3.exe") + "\"")
                { WorkingDirectory = dir, UseShellExecute = false };
                using (Process startAT3 = Process.Start(info))
                    Assert.True(startAT3.WaitForExit(60000));

                Assert.True(old.WaitForExit(10000));
                string started = Path.Combine(dir, "started.txt");
                // The new copy may still be starting after StartAT3 exits, so the file is polled
                // for up to 30 seconds.
                for (int i = 0; i < 300 && !File.Exists(started); i++)
                    Thread.Sleep(100);
                Assert.True(File.Exists(started));
            }
            finally
            {
                if (!old.HasExited)
                    old.Kill();
                Directory.Delete(dir, true);
            }
        }
    }
}
