// Stand-in for EldaTo.License.SoftwareKey (the maker's licence library, not available): no product licence is ever valid and no end code grants a function.
using System;
using System.Security.Cryptography;
using System.Text;

namespace EldaTo.License
{
    public static class SoftwareKey
    {
        /// <summary>
        /// The registration code sent to the licence server, computed from the program type, the
        /// product licence and the PC fingerprint, in groups of four hex digits.
        /// </summary>
        public static string GenerateRegCode(byte ProgramType, byte ProgramSubType, string ProductLicense, byte[] FingerPrint)
        {
            byte[] pl = Encoding.UTF8.GetBytes(ProductLicense ?? "");
            byte[] data = new byte[2 + pl.Length + (FingerPrint?.Length ?? 0)];
            data[0] = ProgramType;
            data[1] = ProgramSubType;
            pl.CopyTo(data, 2);
            FingerPrint?.CopyTo(data, 2 + pl.Length);
            using (SHA1 sha = SHA1.Create())
            {
                string hex = BitConverter.ToString(sha.ComputeHash(data), 0, 8).Replace("-", "");
                return hex.Substring(0, 4) + "-" + hex.Substring(4, 4) + "-" + hex.Substring(8, 4) + "-" + hex.Substring(12, 4);
            }
        }

        public static bool ValidateProductLicense(string ProductLicense)
        {
            return false;
        }

        public static byte[] ReadFunctionsFromEndCode(string EndCode)
        {
            return new byte[0];
        }

        /// <summary>
        /// The product code of a licence: the CRC-32 of its text.
        /// </summary>
        public static uint GetProductID(string ProductLicense)
        {
            byte[] data = Encoding.UTF8.GetBytes(ProductLicense ?? "");
            return ~CRC32.Update(0xFFFFFFFF, data, data.Length);
        }
    }
}
