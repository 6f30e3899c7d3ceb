/*
 * Builds a text from the machine name, the machine ID and the processor count. It hashes the UTF-8
 * bytes of that text with MD5 and keeps the text, the hash and the hash turned into a string by
 * ToHex.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using EldaTo.Toolbox;
using Microsoft.Win32;

namespace EldaTo.Hardware
{
    /// <summary>
    /// Identity of this PC: the machine name and the installation's machine ID (Windows
    /// MachineGuid, /etc/machine-id elsewhere), hashed. Hashstring is what LOKALIS/GEP/AZONOSITO
    /// stores.
    /// </summary>
    public class FingerPrintOfPC
    {
        public FingerPrintOfPC()
        {
            string MachineID = "";
            try
            {
                // A machine-id file is used before the registry; any failure while reading leaves
                // the ID empty, so the hash then rests on the name and processor count alone.
                if (File.Exists("/etc/machine-id"))
                    MachineID = File.ReadAllText("/etc/machine-id").Trim();
                else
                    MachineID = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", "") as string ?? "";
            }
            catch
            { }
            // Changing this format or any of its parts changes Hashstring on every PC.
            Info = string.Format("MachineName: {0}; MachineID: {1}; Processors: {2}", Environment.MachineName, MachineID, Environment.ProcessorCount);
            using (MD5 md5 = MD5.Create())
            {
                Hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Info));
            }
            Hashstring = Hash.ToHex();
        }

        public byte[] Hash { get; private set; }
        public string Hashstring { get; private set; }
        public string Info { get; private set; }
    }
}
