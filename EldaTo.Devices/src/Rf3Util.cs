/*
 * Converts between protocol enums and their wire bytes, reads and writes numbers inside byte
 * arrays, computes the 16-bit checksum sent after a firmware upload, and loads an Intel HEX file
 * into a flat firmware image. A device byte packs the type in the high nibble and the ID in the
 * low nibble. The numeric readers return 0 and the writers do nothing when the array is null or
 * too short, instead of throwing. The HEX loader reads the file twice: once to size the image and
 * once to copy data records into it.
 */
using System;
using System.IO;
using EldaTo.Toolbox;

namespace EldaTo.Devices
{
    public static class Rf3Util
    {
        /// <summary>
        /// Masking off the sign bit keeps the millisecond count non-negative after
        /// Environment.TickCount wraps to negative values.
        /// </summary>
        public static int TickCount => Environment.TickCount & int.MaxValue;

        /// <summary>
        /// Commands with no case here are encoded as 0.
        /// </summary>
        internal static byte CommandToByte(Rf3Command command)
        {
            switch (command)
            {
                case Rf3Command.SetAddress: return 0x10;
                case Rf3Command.SysInfo: return 0x11;
                case Rf3Command.FlashRead: return 0x12;
                case Rf3Command.FlashWrite: return 0x13;
                case Rf3Command.GetSlaves: return 0x14;
                case Rf3Command.SetSlaves: return 0x15;
                case Rf3Command.Reset: return 0x16;
                case Rf3Command.FlashCrc: return 0x17;
                case Rf3Command.LcdRefresh: return 0x21;
                case Rf3Command.LcdClear: return 0x22;
                case Rf3Command.LcdPutPixel: return 0x23;
                case Rf3Command.LcdLine: return 0x24;
                case Rf3Command.LcdBar: return 0x25;
                // Shares 0x25 with LcdBar, so ByteToCommand decodes this byte as LcdRectangle.
                case Rf3Command.LcdRectangle: return 0x25;
                case Rf3Command.LcdOutText: return 0x26;
                case Rf3Command.LcdOutTextBar: return 0x27;
                case Rf3Command.LcdPutBmp: return 0x28;
                case Rf3Command.GetButton: return 0x31;
                case Rf3Command.Beep: return 0x42;
                case Rf3Command.GetValue: return 0x51;
                case Rf3Command.SetOffset: return 0x52;
                case Rf3Command.SetMultiplier: return 0x53;
                case Rf3Command.GetParams: return 0x55;
                case Rf3Command.SetChannel: return 0x61;
                default: return 0;
            }
        }

        /// <summary>
        /// Unlisted bytes decode to None.
        /// </summary>
        internal static Rf3Command ByteToCommand(byte command)
        {
            switch (command)
            {
                case 0x10: return Rf3Command.SetAddress;
                case 0x11: return Rf3Command.SysInfo;
                case 0x12: return Rf3Command.FlashRead;
                case 0x13: return Rf3Command.FlashWrite;
                case 0x14: return Rf3Command.GetSlaves;
                case 0x15: return Rf3Command.SetSlaves;
                case 0x16: return Rf3Command.Reset;
                case 0x17: return Rf3Command.FlashCrc;
                case 0x21: return Rf3Command.LcdRefresh;
                case 0x22: return Rf3Command.LcdClear;
                case 0x23: return Rf3Command.LcdPutPixel;
                case 0x24: return Rf3Command.LcdLine;
                case 0x25: return Rf3Command.LcdRectangle; // also LcdBar
                case 0x26: return Rf3Command.LcdOutText;
                case 0x27: return Rf3Command.LcdOutTextBar;
                case 0x28: return Rf3Command.LcdPutBmp;
                case 0x31: return Rf3Command.GetButton;
                case 0x42: return Rf3Command.Beep;
                case 0x51: return Rf3Command.GetValue;
                case 0x52: return Rf3Command.SetOffset;
                case 0x53: return Rf3Command.SetMultiplier;
                case 0x55: return Rf3Command.GetParams;
                case 0x61: return Rf3Command.SetChannel;
                default: return Rf3Command.None;
            }
        }

        internal static byte ModeToByte(Rf3Mode mode)
        {
            switch (mode)
            {
                case Rf3Mode.Normal: return 0;
                case Rf3Mode.Program: return 1;
                default: return 0; // safety first
            }
        }

        internal static Rf3Mode ByteToMode(byte mode)
        {
            switch (mode)
            {
                case 0: return Rf3Mode.Normal;
                case 1: return Rf3Mode.Program;
                default: return Rf3Mode.Normal; // safety first
            }
        }

        /// <summary>
        /// Returns the high-nibble code for a type; DeviceTypeAndIdToByte ORs it with the ID.
        /// </summary>
        public static byte DeviceTypeToByte(Rf3DeviceType deviceType)
        {
            switch (deviceType)
            {
                case Rf3DeviceType.Master: return 0x00;
                case Rf3DeviceType.RemoteController: return 0x10;
                case Rf3DeviceType.RemoteControllerWithDisplay: return 0x20;
                case Rf3DeviceType.AirPressureMeter: return 0x30;
                case Rf3DeviceType.Unused4: return 0x40;
                case Rf3DeviceType.Unused5: return 0x50;
                case Rf3DeviceType.Unused6: return 0x60;
                case Rf3DeviceType.Unused7: return 0x70;
                case Rf3DeviceType.Unused8: return 0x80;
                case Rf3DeviceType.Unused9: return 0x90;
                case Rf3DeviceType.UnusedA: return 0xA0;
                case Rf3DeviceType.UnusedB: return 0xB0;
                case Rf3DeviceType.UnusedC: return 0xC0;
                case Rf3DeviceType.UnusedD: return 0xD0;
                case Rf3DeviceType.UnusedE: return 0xE0;
                case Rf3DeviceType.Unknown: return 0xF0;
                default: return 0xF0;
            }
        }

        /// <summary>
        /// Only the high nibble counts, so 0x3A and 0x35 both decode to AirPressureMeter; 0xF0
        /// falls to the default and gives Unknown.
        /// </summary>
        public static Rf3DeviceType ByteToDeviceType(byte typeCode)
        {
            switch ((byte)(typeCode & 0xf0))
            {
                case 0x00: return Rf3DeviceType.Master;
                case 0x10: return Rf3DeviceType.RemoteController;
                case 0x20: return Rf3DeviceType.RemoteControllerWithDisplay;
                case 0x30: return Rf3DeviceType.AirPressureMeter;
                case 0x40: return Rf3DeviceType.Unused4;
                case 0x50: return Rf3DeviceType.Unused5;
                case 0x60: return Rf3DeviceType.Unused6;
                case 0x70: return Rf3DeviceType.Unused7;
                case 0x80: return Rf3DeviceType.Unused8;
                case 0x90: return Rf3DeviceType.Unused9;
                case 0xA0: return Rf3DeviceType.UnusedA;
                case 0xB0: return Rf3DeviceType.UnusedB;
                case 0xC0: return Rf3DeviceType.UnusedC;
                case 0xD0: return Rf3DeviceType.UnusedD;
                case 0xE0: return Rf3DeviceType.UnusedE;
                default: return Rf3DeviceType.Unknown;
            }
        }

        /// <summary>
        /// IDs are limited to the low nibble, 0 to 15; larger values lose their upper bits, so 0x12
        /// becomes 0x02.
        /// </summary>
        public static byte IdToByte(byte id) => (byte)(id & 0xf);
        public static byte ByteToId(byte data) => (byte)(data & 0xf);

        /// <summary>
        /// Example: RemoteController (0x10) with ID 5 gives 0x15.
        /// </summary>
        public static byte DeviceTypeAndIdToByte(Rf3DeviceType deviceType, byte deviceId) => (byte)(DeviceTypeToByte(deviceType) | IdToByte(deviceId));

        /// <summary>
        /// Unlisted colors are encoded as black (0x01).
        /// </summary>
        internal static byte LcdColorToByte(Rf3LcdColor color)
        {
            switch (color)
            {
                case Rf3LcdColor.Black: return 0x01;
                case Rf3LcdColor.White: return 0x00;
                default: return 0x01;
            }
        }

        internal static byte LcdFontToByte(Rf3LcdFont font)
        {
            switch (font)
            {
                case Rf3LcdFont.Small5: return 0x00;
                case Rf3LcdFont.Small5Hun8: return 0x01;
                case Rf3LcdFont.Medium8: return 0x02;
                case Rf3LcdFont.Medium8Bold: return 0x03;
                case Rf3LcdFont.Medium9Hun12: return 0x04;
                case Rf3LcdFont.Medium9Hun12Bold: return 0x05;
                case Rf3LcdFont.Large20Hun24: return 0x06;
                default: return 0x00;
            }
        }

        internal static byte LcdAlignToByte(Rf3LcdAlign align)
        {
            switch (align)
            {
                case Rf3LcdAlign.Left: return 0x00;
                case Rf3LcdAlign.Center: return 0x01;
                case Rf3LcdAlign.Right: return 0x02;
                default: return 0x00;
            }
        }

        internal static byte LcdRefreshToByte(bool refresh) => (byte)(refresh ? 0x01 : 0x00);

        /// <summary>
        /// Only a single set bit maps to a button; zero or a byte with several bits, such as 0x03,
        /// gives None.
        /// </summary>
        internal static Rf3Button ByteToButton(byte button)
        {
            switch (button)
            {
                case 0x01: return Rf3Button.Power;
                case 0x02: return Rf3Button.Left;
                case 0x04: return Rf3Button.Down;
                case 0x08: return Rf3Button.Ok;
                case 0x10: return Rf3Button.Enter;
                case 0x20: return Rf3Button.Up;
                case 0x40: return Rf3Button.Right;
                case 0x80: return Rf3Button.Cancel;
                default: return Rf3Button.None;
            }
        }

        /// <summary>
        /// Maps radio buttons onto controller actions, with Enter becoming Start, Ok becoming
        /// Accept and Cancel becoming Discard.
        /// </summary>
        internal static RemoteControllerButton ButtonToRemoteControllerButton(Rf3Button button)
        {
            switch (button)
            {
                case Rf3Button.Up: return RemoteControllerButton.Up;
                case Rf3Button.Down: return RemoteControllerButton.Down;
                case Rf3Button.Left: return RemoteControllerButton.Left;
                case Rf3Button.Right: return RemoteControllerButton.Right;
                case Rf3Button.Enter: return RemoteControllerButton.Start;
                case Rf3Button.Ok: return RemoteControllerButton.Accept;
                case Rf3Button.Cancel: return RemoteControllerButton.Discard;
                case Rf3Button.Power: return RemoteControllerButton.Power;
                default: return RemoteControllerButton.None;
            }
        }

        /// <summary>
        /// Bounds are checked first so a short or null array yields 0 rather than an exception;
        /// BitConverter uses the machine's byte order.
        /// </summary>
        public static ushort GetUInt16(byte[] byteArray, int startIndex)
        {
            if (byteArray is null || byteArray.Length < (startIndex + 2))
                return 0;
            return BitConverter.ToUInt16(byteArray, startIndex);
        }

        /// <summary>
        /// Reads the first byte as the high byte: {0x12, 0x34} gives 0x1234 = 4660. Used for the
        /// address field of HEX records.
        /// </summary>
        public static ushort GetUInt16BigEndian(byte[] byteArray, int startIndex)
        {
            if (byteArray is null || byteArray.Length < (startIndex + 2))
                return 0;
            return (ushort)(byteArray[startIndex] * 256 + byteArray[startIndex + 1]);
        }

        /// <summary>
        /// Same 0-on-short-input rule as GetUInt16, over four bytes.
        /// </summary>
        public static uint GetUInt32(byte[] byteArray, int startIndex)
        {
            if (byteArray is null || byteArray.Length < (startIndex + 4))
                return 0;
            return BitConverter.ToUInt32(byteArray, startIndex);
        }

        public static float GetSingle(byte[] byteArray, int startIndex)
        {
            if (byteArray is null || byteArray.Length < (startIndex + 4))
                return 0;
            return BitConverter.ToSingle(byteArray, startIndex);
        }

        /// <summary>
        /// Writes nothing when the destination is too short, because SetBytes skips the copy.
        /// </summary>
        public static void SetUInt16(ushort value, byte[] byteArray, int startIndex)
        {
            SetBytes(BitConverter.GetBytes(value), byteArray, startIndex);
        }

        public static void SetUInt32(uint value, byte[] byteArray, int startIndex)
        {
            SetBytes(BitConverter.GetBytes(value), byteArray, startIndex);
        }

        public static void SetSingle(float value, byte[] byteArray, int startIndex)
        {
            SetBytes(BitConverter.GetBytes(value), byteArray, startIndex);
        }

        /// <summary>
        /// Returns an empty array for null input, a count below 1, or a range past the end.
        /// </summary>
        public static byte[] GetBytes(byte[] byteArray, int startIndex, int count)
        {
            if (byteArray is null || count < 1 || byteArray.Length < (startIndex + count))
                return new byte[0];
            byte[] result = new byte[count];
            Buffer.BlockCopy(byteArray, startIndex, result, 0, count);
            return result;
        }

        /// <summary>
        /// Copies only when the whole source fits at startIndex; otherwise the destination is left
        /// unchanged.
        /// </summary>
        public static void SetBytes(byte[] source, byte[] destination, int startIndex)
        {
            if (source is null || destination is null || destination.Length < (startIndex + source.Length))
                return;
            Buffer.BlockCopy(source, 0, destination, startIndex, source.Length);
        }

        /// <summary>
        /// Folds each byte into a 16-bit value with a byte swap and three shift-and-XOR steps,
        /// starting from 0, so null or empty input gives 0. The ushort casts drop any bits shifted
        /// above bit 15. SendCrcPacket sends this value together with the image length after the
        /// last page.
        /// </summary>
        public static ushort CalcCrc(byte[] data)
        {
            ushort crc = 0;
            if (data is null)
                return crc;
            foreach (byte i in data)
            {
                crc ^= i;
                crc = (ushort)(((crc >> 8) | (crc << 8)));
                crc ^= (ushort)((crc & 0xff00) << 4);
                crc ^= (ushort)((crc >> 8) >> 4);
                crc ^= (ushort)((crc & 0xff00) >> 5);
            }
            return crc;
        }

        /// <summary>
        /// Returns null if the file is missing or empty, no record extends past address 0, or
        /// anything throws. The image starts at address 0 and only each record's 16-bit address
        /// field places data, since records other than type 00 are not copied.
        /// </summary>
        public static byte[] IntelHexFileToByteArray(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                    return null;

                string[] hexLines = File.ReadAllLines(fileName);
                if (hexLines.Length == 0)
                    return null;

                int lastlineAddress = 0;
                foreach (string line in hexLines)
                {
                    // 11 characters is the shortest record: a colon plus five bytes in hex (count,
                    // two address bytes, type, checksum).
                    if (line.Length < 11 || line[0] != ':')
                        continue;

                    byte[] hexBytes = HexLineToBytes(line);
                    if (hexBytes is null)
                        continue;

                    // Sizing pass: the image length is the highest address plus byte count over
                    // records of any type; for example, count 0x10 at address 0x0100 needs 0x0110
                    // bytes.
                    ushort lineAddress = GetUInt16BigEndian(hexBytes, 1);
                    byte lineLength = hexBytes[0];
                    int lineEnd = lineAddress + lineLength;
                    if (lineEnd > lastlineAddress)
                        lastlineAddress = lineEnd;
                }

                // Nothing to load when every record ends at address 0.
                if (lastlineAddress == 0)
                    return null;

                // Firmware memory is initialized with 0xff
                byte[] firmware = new byte[lastlineAddress];
                for (int i = 0; i < lastlineAddress; i++)
                    firmware[i] = 0xff;

                // Read firmware and set all data records to memory
                foreach (string line in hexLines)
                {
                    if (line.Length < 11 || line[0] != ':')
                        continue;

                    byte[] hexBytes = HexLineToBytes(line);
                    // Complete means the decoded length equals the count byte plus 5 (count, two
                    // address bytes, type, checksum), and the type byte at index 3 is 0x00.
                    if (hexBytes is null || hexBytes.Length != hexBytes[0] + 5 || hexBytes[3] != 0) // ignore records other than complete data records
                        continue;

                    ushort lineAddress = GetUInt16BigEndian(hexBytes, 1);
                    byte lineLength = hexBytes[0];

                    // Data starts at index 4, after count, address and type; the trailing checksum
                    // byte is not copied.
                    for (int i = 0; i < lineLength; i++)
                        firmware[lineAddress + i] = hexBytes[i + 4];
                }

                return firmware;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Drops the leading colon and decodes the rest as hex; fewer than 5 bytes or a conversion
        /// exception gives null, and both loader passes skip such lines.
        /// </summary>
        private static byte[] HexLineToBytes(string line)
        {
            try
            {
                byte[] hexBytes = line.Remove(0, 1).ToBytesFromHex();
                if (hexBytes != null && hexBytes.Length >= 5)
                    return hexBytes;
            }
            catch { }
            return null;
        }
    }
}
