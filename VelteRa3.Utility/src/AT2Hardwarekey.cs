/*
 * Holds three values fixed at construction: an integer OldID, an integer Distributor and a
 * Functions string, all publicly readable and settable only inside the class.
 */
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Management;
using EldaTo.Hardware;

namespace VelteRa3.Utility
{
    public class AT2Hardwarekey
    {
        public AT2Hardwarekey(int OldID, int Distributor, string Functions)
        {
            this.OldID = OldID;
            this.Distributor = Distributor;
            this.Functions = Functions;
        }

        public int OldID { get; private set; }
        public int Distributor { get; private set; }
        public string Functions { get; private set; }
    }
}
