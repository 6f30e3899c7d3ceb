using System;
using EldaTo.Toolbox;

namespace EldaTo.Devices
{
    /// <summary>
    /// Crc and check sum base class
    /// </summary>
    public abstract class Crc
    {
        /// <summary>
        /// These two are created eagerly; the other static properties have no initialiser and stay
        /// null.
        /// </summary>
        private static readonly Crc _OneByteSum = new OneByteSumCrc();
        /// <summary>
        /// One byte sum crc (e. g. for Testo 300)
        /// </summary>
        public static Crc OneByteSum => _OneByteSum;

        /// <summary>
        /// One byte sum crc negated
        /// </summary>
        public static Crc OneByteSumNegated { get; }

        /// <summary>
        /// Two byte sum crc LSB first
        /// </summary>
        public static Crc TwoByteSumLsb { get; }

        /// <summary>
        /// Two byte sum crc LSB first negated
        /// </summary>
        public static Crc TwoByteSumLsbNegated { get; }

        /// <summary>
        /// Two byte sum crc MSB first
        /// </summary>
        public static Crc TwoByteSumMsb { get; }

        /// <summary>
        /// Two byte sum crc MSB first negated
        /// </summary>
        public static Crc TwoByteSumMsbNegated { get; }

        /// <summary>
        /// One byte sum crc as hex (e. g. for Reflex TDC)
        /// </summary>
        public static Crc OneByteSumHex { get; }

        private static readonly Crc _OneByteSumHexNegated = new OneByteSumHexNegatedCrc();
        /// <summary>
        /// One byte sum crc as hex negated
        /// </summary>
        public static Crc OneByteSumHexNegated => _OneByteSumHexNegated;

        /// <summary>
        /// Two byte sum crc as hex
        /// </summary>
        public static Crc TwoByteSumHex { get; }

        /// <summary>
        /// Two byte sum crc as hex negated
        /// </summary>
        public static Crc TwoByteSumHexNegated { get; }

        /// <summary>
        /// Two byte Modbus crc
        /// </summary>
        public static Crc TwoByteModbus { get; }

        /// <summary>
        /// Add crc to packet
        /// </summary>
        /// <param name="data">Packet data</param>
        /// <param name="charsToSkipAtBeginning">Chars to skip at beginning</param>
        /// <param name="charsToSkipAtEnd">Chars to skip at the end</param>
        public virtual void Add(ref string data, int charsToSkipAtBeginning = 0, int charsToSkipAtEnd = 0) { }

        /// <summary>
        /// Check crc on packet
        /// </summary>
        /// <param name="data">Packet data</param>
        /// <param name="charsToSkipAtBeginning">Chars to skip at beginning</param>
        /// <param name="charsToSkipAtEnd">Chars to skip at the end</param>
        /// <returns>TRUE if crc matches</returns>
        public virtual bool Check(ref string data, int charsToSkipAtBeginning = 0, int charsToSkipAtEnd = 0)
        {
            return true;
        }

        protected static int GetSum(ref string data, int charsToSkipAtBeginning = 0, int charsToSkipAtEnd = 0)
        {
            int sum = 0;
            int i = charsToSkipAtBeginning;
            // Sums each char truncated to its low byte over the range between the skipped prefix
            // and suffix.
            while (i < data.Length - charsToSkipAtEnd)
            {
                sum += (byte)data[i++];
            }

            return sum;
        }

        protected static int GetSum(ref byte[] data, int charsToSkipAtBeginning = 0, int charsToSkipAtEnd = 0)
        {
            int sum = 0;
            int i = charsToSkipAtBeginning;
            while (i < data.Length - charsToSkipAtEnd)
            {
                sum += data[i++];
            }

            return sum;
        }

        /// <summary>
        /// Reads the checksum as hex text just before the skipped tail, most significant byte
        /// first; with length 2 one hex pair gives one byte, e.g. "A5" gives 165.
        /// </summary>
        protected static int CutSum(ref string data, int charsToSkipAtEnd = 0, int length = 2)
        {
            int sum = 0;
            byte[] raw = data.Substring(data.Length - (charsToSkipAtEnd + length), length).ToBytesFromHex();
            int j = raw.Length - 1;
            foreach (byte by in raw)
            {
                sum += (int)Math.Pow(256, j--) * by;
            }

            return sum;
        }
    }

    public class OneByteSumCrc : Crc
    {
        public override void Add(ref string data, int charsToSkipAtBeginning = 0, int charsToSkipAtEnd = 0)
        {
            int sum = GetSum(ref data, charsToSkipAtBeginning, charsToSkipAtEnd);
            // Appends the low byte of the sum as a single char, not as hex text.
            data += ((char)(sum & 0xFF)).ToString();
        }

        public override bool Check(ref string data, int charsToSkipAtBeginning = 0, int charsToSkipAtEnd = 0)
        {
            // The raw char appended by Add is read here as one byte and left out of the sum, so
            // Check and Add use the same encoding of the sum.
            int cut = (byte)data[data.Length - (charsToSkipAtEnd + 1)];
            int sum = GetSum(ref data, charsToSkipAtBeginning, charsToSkipAtEnd + 1);
            return (cut == (sum & 0xFF));
        }
    }

    public class OneByteSumHexNegatedCrc : Crc
    {
        public override void Add(ref string data, int charsToSkipAtBeginning = 0, int charsToSkipAtEnd = 0)
        {
            int sum = GetSum(ref data, charsToSkipAtBeginning, charsToSkipAtEnd);
            // Two's complement of the sum: adding this byte to the summed bytes gives 0 modulo
            // 256, e.g. a sum of 0x13 appends "ED".
            data += new byte[] { (byte)((-sum) & 0xFF) }.ToHex();
        }

        public override bool Check(ref string data, int charsToSkipAtBeginning = 0, int charsToSkipAtEnd = 0)
        {
            int cut = CutSum(ref data, charsToSkipAtEnd);
            // The two hex checksum chars are excluded from the sum in addition to the skipped
            // tail.
            int sum = GetSum(ref data, charsToSkipAtBeginning, charsToSkipAtEnd + 2);
            return (cut == ((-sum) & 0xFF));
        }

    }
}
