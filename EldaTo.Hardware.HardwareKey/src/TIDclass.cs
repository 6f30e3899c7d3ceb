/*
 * Builds and checks a TID. The record holds program type and subtype, the key's ID and
 * distributor, the current time, a version, and a run of random hex bytes with a checksum placed
 * before "|END", all passed through the key provider's Encrypt. Decrypt reverses this with the
 * provider's Decrypt, parsing by fixed positions and markers. It rejects records more than 1.5
 * hours from now or with a wrong checksum, and returns a TIDclass whose HardwareKey is a
 * HardwareKeyInfo, or null on any failure.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace EldaTo.Hardware.HardwareKey
{
    /// <summary>
    /// ID program license
    /// </summary>
    public class TIDclass
    {
        /// <summary>
        /// Offset within the random hex run where Enrypt inserts the two checksum digits and
        /// Decrypt removes them.
        /// </summary>
        private const byte count = 29;

        /// <summary>
        /// Decrypt starts from these defaults. HardwareKey is null here, so Enrypt and ToString
        /// need it set first.
        /// </summary>
        public TIDclass()
        {
            ProgramType = 0;
            ProgramSubType = 0;
            HardwareKey = null;
            Version = new VersionInfo("");
        }

        public TIDclass(byte ProgramType, byte ProgramSubType, IHardwareKey HardwareKey, string Version)
        {
            this.ProgramType = ProgramType;
            this.ProgramSubType = ProgramSubType;
            this.HardwareKey = HardwareKey;
            this.Version = new VersionInfo(Version);
        }

        public byte ProgramType { get; set; }
        public byte ProgramSubType { get; set; }
        public IHardwareKey HardwareKey { get; set; }
        public VersionInfo Version { get; set; }


        /// <summary>
        /// Generate TID as byte[128]
        /// </summary>
        /// <returns>TID equal null if error</returns>
        public byte[] Enrypt()
        {
            // The ID is written as 16 hex digits and DistributorID as 8, so Decrypt can read the
            // distributor with a fixed length. A DistributorID of -1 formats as FFFFFFFF and
            // parses back to -1.
            string text = String.Format("TID|PRG:{0:X2}.{1:X2}|HWK:{2:X16},{3:X8}|DT:{4:yyyy.MM.dd HH:mm:ss}|VER:{5}|DATA:|END",
                                                                                    ProgramType,
                                                                                    ProgramSubType,
                                                                                    this.HardwareKey.ID,
                                                                                    this.HardwareKey.DistributorID,
                                                                                    DateTime.Now,
                                                                                    Version);

            RandomNumberGenerator random = RandomNumberGenerator.Create();
            byte[] buffer = new byte[1];
            byte checksum = 0x5a;

            StringBuilder sb = new StringBuilder();
            byte rnd;
            // Picks enough random bytes to bring the record close to 128 characters, at two hex
            // digits per byte plus two checksum digits. For example, an 88-character text gives
            // (40/2)-1 = 19 bytes, and 38 + 2 digits make 128. The insert at offset 29 needs at
            // least 15 bytes, that is a text of at most 96 characters.
            int lCount = ( ( 128 - text.Length ) / 2 ) - 1;
            for (int i = 0; i < lCount; i++) 
            {
                random.GetBytes(buffer);
                rnd = buffer[0];
                sb.Append(rnd.ToString("X2"));
                checksum ^= rnd;

            }

            // The checksum is 0x5A XOR every random byte, multiplied by the byte count and
            // truncated to 8 bits by the compound assignment. For example, 0x10 with 19 bytes
            // gives 304, which is stored as 0x30.
            checksum *= Convert.ToByte( lCount );
            sb.Insert(count, checksum.ToString("X2"));
            
            // The hex run goes in just before "|END", which means directly after "DATA:".
            return this.HardwareKey.Encrypt(text.Insert(text.Length - 4, sb.ToString()));
        }

        
        /// <summary>
        /// Parse TID from byte[128]
        /// </summary>
        /// <param name="TID">TID</param>
        /// <param name="Hardwarekey">Installed instance of hardawrekey provider</param>
        /// <returns>TIDclass if TID parsed correctly <para>null if TID not correct</para></returns>
        public static TIDclass Decrypt(IHardwareKey Hardwarekey, byte[] TID)
        {
            // Every exception is caught and turned into null. This includes a null result from the
            // provider's Decrypt, a substring out of range, or a failed parse.
            try
            {
                if (TID == null) return null;
                TIDclass tidclass = new TIDclass();

                string text = Hardwarekey.Decrypt(TID);
                if (!text.StartsWith("TID|PRG:"))
                {
                    return null;
                }

                int k = 0;
                k += "TID|PRG:".Length;

                // Fixed layout: two hex digits for the type at offset 8, then one separator
                // skipped, then two digits for the subtype.
                tidclass.ProgramType = Byte.Parse(text.Substring(k, 2), System.Globalization.NumberStyles.HexNumber);
                k += 2 + 1;
                tidclass.ProgramSubType = Byte.Parse(text.Substring(k, 2), System.Globalization.NumberStyles.HexNumber);
                k += 2;

                if (text.Substring(k, 5) != "|HWK:")
                {
                    return null;
                }
                k += 5;
                
                // The ID runs up to the first comma in the text, so its length is not fixed at 16.
                // The distributor after the comma is read as exactly 8 hex digits.
                int i = text.IndexOf(",") - k;
                tidclass.HardwareKey = new HardwareKeyInfo(
                                    UInt64.Parse(text.Substring(k, i), System.Globalization.NumberStyles.HexNumber),
                                    Int32.Parse(text.Substring(k + i + 1, 8), System.Globalization.NumberStyles.HexNumber),
                                    Hardwarekey.GetType());
                k += i + 1 + 8;
                
                if (text.Substring(k, 4) != "|DT:")
                {
                    return null;
                }
                k += 4;
                
                // The timestamp is the next 19 characters, parsed by DateTime.Parse under the
                // current culture.
                DateTime datetime  = DateTime.Parse(text.Substring(k, "yyyy.MM.dd HH:mm:ss".Length));
                k += "yyyy.MM.dd HH:mm:ss".Length;

                // A record is accepted only within 1.5 hours either side of the local clock; e.g.
                // one created at 10:00 passes until 11:30.
                if (datetime < DateTime.Now.AddHours(-1.5) || datetime > DateTime.Now.AddHours(1.5))
                {
                    return null;
                }


                if (text.Substring(k, 5) != "|VER:")
                {
                    return null;
                }
                k += 5;


                // The version is everything between "|VER:" and the next "|DATA:". After this
                // step, k points at the start of the hex run.
                int DataPointer = text.IndexOf("|DATA:", k);
                if (DataPointer < 0) return null;
                tidclass.Version = new VersionInfo(text.Substring(k, DataPointer - k));

                k = DataPointer + 6;

                if (!text.EndsWith("|END"))
                {
                    return null;
                }

                // The checksum digits are read at offset count within the run and then removed, so
                // only the random bytes remain for the recount.
                byte check = Byte.Parse(text.Substring(k + count, 2), System.Globalization.NumberStyles.HexNumber);
                byte counter = 0x5a;

                text = text.Remove(k + count, 2);

                // The byte count is the remaining hex digits, excluding "|END", divided by two;
                // e.g. 38 digits give 19.
                byte lCount = Convert.ToByte((text.Length - k - 4) / 2);

                for (int j = 0; j < lCount; j++) 
                {
                    counter ^= Byte.Parse(text.Substring(k + j * 2, 2), System.Globalization.NumberStyles.HexNumber);
                }

                // Recomputes the Enrypt formula, 0x5A XOR every byte times the count, with the
                // cast truncating the product to a byte.
                if ((byte)(counter * lCount) != check)
                {
                    return null;
                }

                return tidclass;
            }
            catch
            {
                return null;
            }
        }

        public override string ToString()
        {
            return String.Format("TID.HWkey.ID: {0}, TID.HWkey.DIS: {1}, TID.HWkey.TYPE: {2}, TID.PRGTYPE: {3}.{4}, TID.PRGVER: {5}"
                , this.HardwareKey.ID, this.HardwareKey.DistributorID, this.HardwareKey.GetType().Name, ProgramType, ProgramSubType, Version);
        }
    }
}
