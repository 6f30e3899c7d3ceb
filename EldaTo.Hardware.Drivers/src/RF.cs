/*
 * Converts between the RF protocol's enum values and their byte codes, packs and unpacks
 * little-endian integers and floats in byte buffers, and reads Intel HEX firmware images into a
 * flat byte image. RFPacket carries one addressed command with its payload and takes its ID from a
 * wrapping counter that all packets share. RFDevice keeps a per-device outgoing queue that
 * GetSendablePacket paces and resends, and that PacketAnswerReceived or the keep-alive timeout
 * clears. RFDevice also runs firmware programming as a state machine: reset into program mode,
 * send 32-byte pages that each wait for a FlashWrite reply, send a CRC packet, then reset to
 * normal mode, with a one-second timer for lost replies. IamAlive must be called more often than
 * every three seconds, or the device is marked inactive and its queue is emptied.
 */
using System;
using System.Collections.Generic;
using EldaTo.Toolbox;
using System.Threading;
using EldaTo.Log;
using System.Text.RegularExpressions;

namespace EldaTo.Hardware.Drivers
{
    public static class RFUtil
    {
        /// <summary>
        /// Maps a command to its one-byte opcode, and any value without a case to 0, the same as
        /// None. LcdBar and LcdRectangle both encode to 37, so decoding CommandToByte(LcdBar) gives
        /// back LcdRectangle.
        /// </summary>
        public static byte CommandToByte(RFCommand command)
        {
            byte code = 0;
            switch (command)
            {
                case RFCommand.None:
                    code = 0;
                    break;
                case RFCommand.SetAddress:
                    code = 16;
                    break;
                case RFCommand.SysInfo:
                    code = 17;
                    break;
                case RFCommand.FlashRead:
                    code = 18;
                    break;
                case RFCommand.FlashWrite:
                    code = 19;
                    break;
                case RFCommand.GetSlaves:
                    code = 20;
                    break;
                case RFCommand.SetSlaves:
                    code = 21;
                    break;
                case RFCommand.Reset:
                    code = 22;
                    break;
                case RFCommand.FlashCrc:
                    code = 23;
                    break;
                case RFCommand.LcdRefresh:
                    code = 33;
                    break;
                case RFCommand.LcdClear:
                    code = 34;
                    break;
                case RFCommand.LcdPutPixel:
                    code = 35;
                    break;
                case RFCommand.LcdLine:
                    code = 36;
                    break;
                case RFCommand.LcdBar:
                case RFCommand.LcdRectangle:
                    code = 37;
                    break;
                case RFCommand.LcdOutText:
                    code = 38;
                    break;
                case RFCommand.LcdOutTextBar:
                    code = 39;
                    break;
                case RFCommand.LcdPutBmp:
                    code = 40;
                    break;
                case RFCommand.GetButton:
                    code = 49;
                    break;
                case RFCommand.Beep:
                    code = 66;
                    break;
                case RFCommand.GetValue:
                    code = 81;
                    break;
                case RFCommand.SetOffset:
                    code = 82;
                    break;
                case RFCommand.SetMultiplier:
                    code = 83;
                    break;
                case RFCommand.GetParams:
                    code = 85;
                    break;
                case RFCommand.SetChannel:
                    code = 97;
                    break;
                default:
                    code = 0;
                    break;
            }
            return code;
        }

        /// <summary>
        /// Inverse of CommandToByte. Any byte without a case, for example 50, decodes to None, as 0
        /// does, and 37 decodes to LcdRectangle.
        /// </summary>
        public static RFCommand ByteToCommand(byte command)
        {
            var code = RFCommand.None;
            switch (command)
            {
                case 0:
                    code = RFCommand.None;
                    break;
                case 16:
                    code = RFCommand.SetAddress;
                    break;
                case 17:
                    code = RFCommand.SysInfo;
                    break;
                case 18:
                    code = RFCommand.FlashRead;
                    break;
                case 19:
                    code = RFCommand.FlashWrite;
                    break;
                case 20:
                    code = RFCommand.GetSlaves;
                    break;
                case 21:
                    code = RFCommand.SetSlaves;
                    break;
                case 22:
                    code = RFCommand.Reset;
                    break;
                case 23:
                    code = RFCommand.FlashCrc;
                    break;
                case 33:
                    code = RFCommand.LcdRefresh;
                    break;
                case 34:
                    code = RFCommand.LcdClear;
                    break;
                case 35:
                    code = RFCommand.LcdPutPixel;
                    break;
                case 36:
                    code = RFCommand.LcdLine;
                    break;
                case 37:
                    code = RFCommand.LcdRectangle;
                    break;
                case 38:
                    code = RFCommand.LcdOutText;
                    break;
                case 39:
                    code = RFCommand.LcdOutTextBar;
                    break;
                case 40:
                    code = RFCommand.LcdPutBmp;
                    break;
                case 49:
                    code = RFCommand.GetButton;
                    break;
                case 66:
                    code = RFCommand.Beep;
                    break;
                case 81:
                    code = RFCommand.GetValue;
                    break;
                case 82:
                    code = RFCommand.SetOffset;
                    break;
                case 83:
                    code = RFCommand.SetMultiplier;
                    break;
                case 85:
                    code = RFCommand.GetParams;
                    break;
                case 97:
                    code = RFCommand.SetChannel;
                    break;
                default:
                    code = RFCommand.None;
                    break;
            }
            return code;
        }

        /// <summary>
        /// Only Program encodes as 1; Normal and every other value, Unknown included, encode as 0.
        /// </summary>
        public static byte ModeToByte(RFMode mode)
        {
            byte code = 0;
            switch (mode)
            {
                case RFMode.Normal:
                    code = 0;
                    break;
                case RFMode.Program:
                    code = 1;
                    break;
                default:
                    code = 0;
                    break;
            }
            return code;
        }

        /// <summary>
        /// Only 1 decodes to Program; 0 and every other byte decode to Normal, so this never
        /// returns Unknown.
        /// </summary>
        public static RFMode ByteToMode(byte mode)
        {
            var code = RFMode.Normal;
            switch (mode)
            {
                case 0:
                    code = RFMode.Normal;
                    break;
                case 1:
                    code = RFMode.Program;
                    break;
                default:
                    code = RFMode.Normal;
                    break;
            }
            return code;
        }

        /// <summary>
        /// The device type takes the high nibble of the address byte, from 0x00 for Master to 0xF0
        /// for Unknown, and leaves the low nibble zero for the ID. A value with no case keeps the
        /// initial 0xF0.
        /// </summary>
        public static byte DeviceTypeToByte(RFDeviceType deviceType)
        {
            byte code = 0xF0;
            switch (deviceType)
            {
                case RFDeviceType.Master:
                    code = 0x00;
                    break;
                case RFDeviceType.RemoteController:
                    code = 0x10;
                    break;
                case RFDeviceType.RemoteControllerWithDisplay:
                    code = 0x20;
                    break;
                case RFDeviceType.AirPressureMeter:
                    code = 0x30;
                    break;
                case RFDeviceType.Unused4:
                    code = 0x40;
                    break;
                case RFDeviceType.Unused5:
                    code = 0x50;
                    break;
                case RFDeviceType.Unused6:
                    code = 0x60;
                    break;
                case RFDeviceType.Unused7:
                    code = 0x70;
                    break;
                case RFDeviceType.Unused8:
                    code = 0x80;
                    break;
                case RFDeviceType.Unused9:
                    code = 0x90;
                    break;
                case RFDeviceType.UnusedA:
                    code = 0xA0;
                    break;
                case RFDeviceType.UnusedB:
                    code = 0xB0;
                    break;
                case RFDeviceType.UnusedC:
                    code = 0xC0;
                    break;
                case RFDeviceType.UnusedD:
                    code = 0xD0;
                    break;
                case RFDeviceType.UnusedE:
                    code = 0xE0;
                    break;
                case RFDeviceType.Unknown:
                    code = 0xF0;
                    break;
            }
            return code;
        }

        public static RFDeviceType ByteToDeviceType(byte typeCode)
        {
            var code = RFDeviceType.Unknown;
            // Masking drops the ID in the low nibble so only the type nibble picks the case: 0x23
            // gives RemoteControllerWithDisplay. Each of the 16 masked values has a case.
            switch ((byte)(typeCode & 0xF0))
            {
                case 0x00:
                    code = RFDeviceType.Master;
                    break;
                case 0x10:
                    code = RFDeviceType.RemoteController;
                    break;
                case 0x20:
                    code = RFDeviceType.RemoteControllerWithDisplay;
                    break;
                case 0x30:
                    code = RFDeviceType.AirPressureMeter;
                    break;
                case 0x40:
                    code = RFDeviceType.Unused4;
                    break;
                case 0x50:
                    code = RFDeviceType.Unused5;
                    break;
                case 0x60:
                    code = RFDeviceType.Unused6;
                    break;
                case 0x70:
                    code = RFDeviceType.Unused7;
                    break;
                case 0x80:
                    code = RFDeviceType.Unused8;
                    break;
                case 0x90:
                    code = RFDeviceType.Unused9;
                    break;
                case 0xA0:
                    code = RFDeviceType.UnusedA;
                    break;
                case 0xB0:
                    code = RFDeviceType.UnusedB;
                    break;
                case 0xC0:
                    code = RFDeviceType.UnusedC;
                    break;
                case 0xD0:
                    code = RFDeviceType.UnusedD;
                    break;
                case 0xE0:
                    code = RFDeviceType.UnusedE;
                    break;
                case 0xF0:
                    code = RFDeviceType.Unknown;
                    break;
            }
            return code;
        }

        /// <summary>
        /// Keeps only the low four bits, so an ID above 15 wraps: 0x13 becomes 0x03.
        /// </summary>
        public static byte IDtoByte(byte ID)
        {
            return (byte)(ID & 0x0F);
        }

        /// <summary>
        /// Extracts the ID from a combined address byte: 0x15 gives 5.
        /// </summary>
        public static byte ByteToID(byte data)
        {
            return (byte)(data & 0x0F);
        }

        /// <summary>
        /// Builds the combined address byte: (RemoteController, 5) gives 0x10 | 0x05 = 0x15, which
        /// ByteToDeviceType and ByteToID split back.
        /// </summary>
        public static byte DeviceTypeAndIDtoByte(RFDeviceType deviceType, byte deviceID)
        {
            return (byte)(DeviceTypeToByte(deviceType) | IDtoByte(deviceID));
        }

        /// <summary>
        /// Black encodes as 1 and White as 0; any other value falls back to 1.
        /// </summary>
        public static byte LcdColorToByte(RFLcdColor Color)
        {
            byte code = 1;
            switch (Color)
            {
                case RFLcdColor.Black:
                    code = 1;
                    break;
                case RFLcdColor.White:
                    code = 0;
                    break;
                default:
                    code = 1;
                    break;
            }
            return code;
        }

        /// <summary>
        /// Fonts encode as indexes 0 to 6 in declaration order; any other value falls back to 0,
        /// the same as Small5.
        /// </summary>
        public static byte LcdFontToByte(RFLcdFont Font)
        {
            byte code = 0;
            switch (Font)
            {
                case RFLcdFont.Small5:
                    code = 0;
                    break;
                case RFLcdFont.Small5hun8:
                    code = 1;
                    break;
                case RFLcdFont.Medium8:
                    code = 2;
                    break;
                case RFLcdFont.Medium8bold:
                    code = 3;
                    break;
                case RFLcdFont.Medium9hun12:
                    code = 4;
                    break;
                case RFLcdFont.Medium9hun12bold:
                    code = 5;
                    break;
                case RFLcdFont.Large20hun24:
                    code = 6;
                    break;
                default:
                    code = 0;
                    break;
            }
            return code;
        }

        /// <summary>
        /// Left, Center and Right encode as 0, 1 and 2; a value without a case stays 0.
        /// </summary>
        public static byte LcdAlignToByte(RFLcdAlign Align)
        {
            byte code = 0;
            switch (Align)
            {
                case RFLcdAlign.Left:
                    code = 0;
                    break;
                case RFLcdAlign.Center:
                    code = 1;
                    break;
                case RFLcdAlign.Right:
                    code = 2;
                    break;
            }
            return code;
        }

        public static byte LcdRefreshToByte(bool Refresh)
        {
            if (Refresh)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Each button is one bit of the byte. Only a byte with exactly one of these bits set maps
        /// to a button, so 0, or 3 with two bits set, returns None.
        /// </summary>
        public static RFButton ByteToButton(byte button)
        {
            var code = RFButton.None;
            switch (button)
            {
                case 1:
                    code = RFButton.Power;
                    break;
                case 2:
                    code = RFButton.LeftArrow;
                    break;
                case 4:
                    code = RFButton.DownArrow;
                    break;
                case 8:
                    code = RFButton.OK;
                    break;
                case 16:
                    code = RFButton.Enter;
                    break;
                case 32:
                    code = RFButton.UpArrow;
                    break;
                case 64:
                    code = RFButton.RightArrow;
                    break;
                case 128:
                    code = RFButton.Cancel;
                    break;
            }
            return code;
        }

        /// <summary>
        /// Parses hex text into bytes, two digits per byte, after removing spaces and dashes. It
        /// returns an empty array, not null, for null, empty or non-hex input.
        /// </summary>
        public static byte[] HexStrToByteArray(string hexStr)
        {
            if (hexStr == null) return new byte[0];
            hexStr = hexStr.Replace(" ", "");
            hexStr = hexStr.Replace("-", "");
            if (hexStr.Length == 0) return new byte[0];
            // The anchors make the match require the whole remaining string to be hex digits.
            string pattern = @"\A\b[0-9a-fA-F]+\b\Z";
            if (Regex.IsMatch(hexStr, pattern) == false) return new byte[0];
            // An odd digit count gets a leading zero, so "ABC" becomes "0ABC" and yields { 0x0A,
            // 0xBC }.
            if ((hexStr.Length % 2) == 1) hexStr = "0" + hexStr;
            var tempList = new List<byte>();
            // Takes two digits from the front on each pass. The body runs at least once, and the
            // length here is even and at least 2.
            do
            {
                tempList.Add(byte.Parse(hexStr.Substring(0, 2), System.Globalization.NumberStyles.HexNumber));
                hexStr = hexStr.Remove(0, 2);
            } while (hexStr.Length > 0);
            return tempList.ToArray();
        }

        /// <summary>
        /// Formats bytes as uppercase hex pairs separated by spaces: { 0x0A, 0xBC } gives "0A BC",
        /// and an empty array gives an empty string. The char round trip keeps each value 0 to 255
        /// unchanged.
        /// </summary>
        public static string ByteArrayToHexStr(byte[] byteArray)
        {
            return BitConverter.ToString(CharArrayToByteArray(ByteArrayToCharArray(byteArray))).Replace("-", " ");
        }

        /// <summary>
        /// Each byte becomes the char with the same code, 0 to 255.
        /// </summary>
        public static char[] ByteArrayToCharArray(byte[] byteArray)
        {
            var tempList = new List<char>();
            foreach (byte _byte in byteArray)
                tempList.Add((char)_byte);
            return tempList.ToArray();
        }

        /// <summary>
        /// The cast keeps only the low 8 bits of each char, so a char above 255 loses its high
        /// byte.
        /// </summary>
        public static byte[] CharArrayToByteArray(char[] charArray)
        {
            var tempList = new List<byte>();
            foreach (char _char in charArray)
                tempList.Add((byte)_char);
            return tempList.ToArray();
        }

        /// <summary>
        /// Reads little-endian: bytes 0x34, 0x12 at startIndex give 0x1234. A null or too short
        /// array returns 0, which looks the same as a stored zero.
        /// </summary>
        public static UInt16 GetUInt16fromByteArray(byte[] byteArray, int startIndex)
        {
            if (byteArray == null) return 0;
            if (byteArray.Length < (startIndex + 2)) return 0;
            return (UInt16)(byteArray[startIndex + 1] * 256 + byteArray[startIndex]);
        }

        /// <summary>
        /// Reads big-endian: bytes 0x01, 0x00 give 0x0100. Intel HEX record addresses are read this
        /// way.
        /// </summary>
        public static UInt16 GetUInt16BigEndianfromByteArray(byte[] byteArray, int startIndex)
        {
            if (byteArray == null) return 0;
            if (byteArray.Length < (startIndex + 2)) return 0;
            return (UInt16)(byteArray[startIndex] * 256 + byteArray[startIndex + 1]);
        }

        /// <summary>
        /// Reads little-endian: bytes 0x78, 0x56, 0x34, 0x12 give 0x12345678. A null array, or
        /// fewer than four bytes from startIndex, returns 0.
        /// </summary>
        public static UInt32 GetUInt32fromByteArray(byte[] byteArray, int startIndex)
        {
            if (byteArray == null) return 0;
            if (byteArray.Length < (startIndex + 4)) return 0;
            return (UInt32)(byteArray[startIndex + 3] * 256 * 256 * 256 + byteArray[startIndex + 2] * 256 * 256 + byteArray[startIndex + 1] * 256 + byteArray[startIndex]);
        }

        /// <summary>
        /// BitConverter decodes the float in host byte order; a null or short array returns 0.
        /// </summary>
        public static Single GetSinglefromByteArray(byte[] byteArray, int startIndex)
        {
            if (byteArray == null) return 0;
            if (byteArray.Length < (startIndex + 4)) return 0;
            return BitConverter.ToSingle(byteArray, startIndex);
        }

        /// <summary>
        /// Writes little-endian: 0x1234 puts 0x34 at startIndex and 0x12 after it. If the two bytes
        /// don't fit, the array is left unchanged and no error is raised.
        /// </summary>
        public static void SetUInt16inByteArray(UInt16 value, byte[] byteArray, int startIndex)
        {
            if (byteArray == null) return;
            if (byteArray.Length < (startIndex + 2)) return;
            byteArray[startIndex + 1] = (byte)(value / 256);
            value = (UInt16)(value - (byteArray[startIndex + 1] * 256));
            byteArray[startIndex] = (byte)(value / 1);
        }

        /// <summary>
        /// Writes little-endian from the top byte down, and each step subtracts the byte just
        /// stored: 0x12345678 becomes 78 56 34 12 from startIndex. Nothing is written unless four
        /// bytes fit.
        /// </summary>
        public static void SetUInt32inByteArray(UInt32 value, byte[] byteArray, int startIndex)
        {
            if (byteArray == null) return;
            if (byteArray.Length < (startIndex + 4)) return;
            byteArray[startIndex + 3] = (byte)(value / 256 / 256 / 256);
            value = (UInt32)(value - (byteArray[startIndex + 3] * 256 * 256 * 256));
            byteArray[startIndex + 2] = (byte)(value / 256 / 256);
            value = (UInt32)(value - (byteArray[startIndex + 2] * 256 * 256));
            byteArray[startIndex + 1] = (byte)(value / 256);
            value = (UInt32)(value - (byteArray[startIndex + 1] * 256));
            byteArray[startIndex] = (byte)(value / 1);
        }

        /// <summary>
        /// BitConverter.GetBytes produces the four bytes in host byte order, and
        /// SetByteArrayInByteArray copies them in.
        /// </summary>
        public static void SetSingleInByteArray(Single value, byte[] byteArray, int startIndex)
        {
            if (byteArray == null) return;
            if (byteArray.Length < (startIndex + 4)) return;
            var tempByteArray = BitConverter.GetBytes(value);
            SetByteArrayInByteArray(tempByteArray, byteArray, startIndex);
        }

        /// <summary>
        /// Formats the two bytes in host byte order, so a little-endian host turns 0x1234 into "34
        /// 12". An exception leaves the result empty.
        /// </summary>
        public static string UInt16toHexStr(UInt16 value)
        {
            string hexStr = "";
            try
            {
                hexStr = BitConverter.ToString(BitConverter.GetBytes(value)).Replace("-", " ");
            }
            catch
            { }
            return hexStr;
        }

        /// <summary>
        /// Same as UInt16toHexStr for four bytes: on a little-endian host 0x12345678 gives "78 56
        /// 34 12".
        /// </summary>
        public static string UInt32toHexStr(UInt32 value)
        {
            string hexStr = "";
            try
            {
                hexStr = BitConverter.ToString(BitConverter.GetBytes(value)).Replace("-", " ");
            }
            catch
            { }
            return hexStr;
        }

        /// <summary>
        /// Builds a four-char string with the lowest byte first, each char code being one byte:
        /// 0x41424344 gives "DCBA", because each higher byte is placed after the chars already
        /// built.
        /// </summary>
        public static string UInt32ToByteCodedString(UInt32 value)
        {
            string text = "";
            byte x;
            x = (byte)(value / 256 / 256 / 256);
            value = (UInt32)(value - (x * 256 * 256 * 256));
            text += ((char)x).ToString();
            x = (byte)(value / 256 / 256);
            value = (UInt32)(value - (x * 256 * 256));
            text = ((char)x).ToString() + text;
            x = (byte)(value / 256);
            value = (UInt32)(value - (x * 256));
            text = ((char)x).ToString() + text;
            x = (byte)(value);
            text = ((char)x).ToString() + text;
            return text;
        }

        /// <summary>
        /// Copies count bytes from startIndex into a new array. It returns null, not an empty
        /// array, when count is below 1 or the range runs past the end.
        /// </summary>
        public static byte[] GetByteArrayFromByteArray(byte[] byteArray, int startIndex, int count)
        {
            if (count < 1)
                return null;
            if (byteArray.Length < (startIndex + count))
                return null;
            byte[] retArray = new byte[count];
            Buffer.BlockCopy(byteArray, startIndex, retArray, 0, count);
            return retArray;
        }

        /// <summary>
        /// Copies all of source to destination at startIndex. If it doesn't fit, nothing is copied
        /// and no error is raised.
        /// </summary>
        public static void SetByteArrayInByteArray(byte[] source, byte[] destination, int startIndex)
        {
            if (destination.Length < (startIndex + source.Length))
                return;
            Buffer.BlockCopy(source, 0, destination, startIndex, source.Length);
        }

        /// <summary>
        /// Computes the 16-bit check value that SendCRCPacket sends, starting from 0. Each byte is
        /// XORed into the low half, the halves are swapped, then three shift-and-XOR steps mix the
        /// bits. For { 0x01 }: 0x0001, swapped to 0x0100, XOR 0x1000 gives 0x1100, XOR (0x1100
        /// &gt;&gt; 12 = 0x0001) gives 0x1101, XOR 0x0088 gives 0x1189. Empty data returns 0.
        /// </summary>
        public static UInt16 CalcCRC(byte[] data)
        {
            UInt16 t = 0;
            foreach (byte x in data)
            {
                t ^= x;
                t = (UInt16)((t >> 8) | (t << 8));
                t ^= (UInt16)((t & 0xFF00) << 4);
                t ^= (UInt16)(t >> 8 >> 4);
                t ^= (UInt16)((t & 0xFF00) >> 5);
            }
            return t;
        }

        /// <summary>
        /// Passes the message to the application log; the programming steps below report their
        /// progress through it.
        /// </summary>
        public static void Log(string Message)
        {
            EldaTo.Log.Log.Add(Message);
        }

        /// <summary>
        /// Loads an Intel HEX file into a flat image indexed by record address. It returns null if
        /// the file is missing or empty, if the image size works out to zero, or if any exception
        /// occurs.
        /// </summary>
        public static byte[] IntelHexFileToByteArray(string FileName)
        {
            try
            {
                if (!System.IO.File.Exists(FileName))
                    return null;
                string[] lines = System.IO.File.ReadAllLines(FileName);
                if (lines.Length == 0)
                    return null;
                // First pass sizes the image as the largest address plus count over every line
                // that starts with ':' and has at least 11 chars, whatever its record type. A
                // record with count 0x10 at address 0x0100 makes the size at least 0x110.
                int sum = 0;
                foreach (string line in lines)
                {
                    if ((line.Length >= 11) && (line[0] == ':'))
                    {
                        byte[] data = RFUtil.HexStrToByteArray(line.Remove(0, 1));
                        UInt16 address = RFUtil.GetUInt16BigEndianfromByteArray(data, 1);
                        byte dataLength = data[0];
                        if ((address + dataLength) > sum)
                        {
                            sum = (address + dataLength);
                        }
                    }
                }
                // Gaps that no data record covers stay 0xFF.
                var byteArray = new byte[sum];
                for (int i = 0; i < sum; i++)
                {
                    byteArray[i] = 0xFF;
                }
                foreach (string line in lines)
                {
                    if ((line.Length >= 11) && (line[0] == ':'))
                    {
                        byte[] data = RFUtil.HexStrToByteArray(line.Remove(0, 1));
                        // Copies only data records (type 0) whose decoded length equals count + 5,
                        // that is count, two address bytes, type, data and one trailing byte. Only
                        // the 16-bit address field places the data.
                        if ((data.Length == (data[0] + 5)) && (data[3] == 0x00))
                        {
                            UInt16 address = RFUtil.GetUInt16BigEndianfromByteArray(data, 1);
                            byte dataLength = data[0];
                            for (int i = 0; i < dataLength; i++)
                            {
                                // Record data starts after the four header bytes.
                                byteArray[address + i] = data[4 + i];
                            }
                        }
                    }
                }
                if (byteArray.Length == 0)
                    return null;
                return byteArray;
            }
            catch
            { }
            return null;
        }
    }

    /// <summary>
    /// One addressed command with its payload and the queue's resend bookkeeping; a reply is
    /// matched back to it by PacketID.
    /// </summary>
    internal class RFPacket
    {
        /// <summary>
        /// All packets share this counter. It is a byte, so it wraps from 255 to 0 and IDs repeat
        /// after 256 numbered packets.
        /// </summary>
        public static byte NextPacketID;
        /// <summary>
        /// Counts sends made by GetSendablePacket; at 2 the packet is marked DropAfterSend.
        /// </summary>
        public int ResendCounter;
        /// <summary>
        /// When set, the packet leaves the queue at its next send instead of staying there until
        /// answered.
        /// </summary>
        public bool DropAfterSend;
        public RFDeviceType DeviceType;
        /// <summary>
        /// No constructor sets SenderID, so it stays 0 unless assigned.
        /// </summary>
        public byte SenderID;
        public byte ReceiverID;
        public byte PacketID;
        public RFCommand Command;
        public byte[] Data;

        /// <summary>
        /// Null data is replaced by an empty array, so Data is never null after construction.
        /// WithoutPacketID gives ID 0 and leaves the counter unchanged; otherwise the packet takes
        /// the counter's current value and advances it.
        /// </summary>
        public RFPacket(RFDeviceType DeviceType, byte ReceiverID, RFCommand Command, byte[] Data, bool DropAfterSend, bool WithoutPacketID)
        {
            this.DeviceType = DeviceType;
            this.ReceiverID = ReceiverID;
            this.Command = Command;
            if (Data == null)
                Data = new byte[0];
            this.Data = Data;
            this.DropAfterSend = DropAfterSend;
            if (WithoutPacketID == true)
            {
                this.PacketID = 0;
            }
            else
            {
                this.PacketID = RFPacket.NextPacketID++;
            }
        }

        public RFPacket(RFDeviceType DeviceType, byte ReceiverID, RFCommand Command, byte[] Data, bool DropAfterSend) : this(DeviceType, ReceiverID, Command, Data, DropAfterSend, false)
        {
        }

        /// <summary>
        /// Short form for a packet that is kept until answered and gets a new packet ID.
        /// </summary>
        public RFPacket(RFDeviceType DeviceType, byte ReceiverID, RFCommand Command, byte[] Data) : this(DeviceType, ReceiverID, Command, Data, false)
        {
        }
    }

    /// <summary>
    /// State of one remote node: whether it is active, per the keep-alive timer; the last
    /// measurement and button values taken from replies; an outgoing packet queue; and the firmware
    /// programming state machine.
    /// </summary>
    internal class RFDevice
    {
        public RFDeviceType Type
        {
            get;
            private set;
        }
        public RFMode Mode
        {
            get;
            private set;
        }
        public byte ID
        {
            get;
            private set;
        }
        public bool Active
        {
            get;
            private set;
        }
        public float MeasureData
        {
            get;
            private set;
        }
        public float MeasureRawData
        {
            get;
            private set;
        }
        public float MeasureOffset
        {
            get;
            private set;
        }
        public float MeasureMultiplier
        {
            get;
            private set;
        }
        /// <summary>
        /// Last button decoded from a GetButton reply; None when the reply byte has no single known
        /// bit.
        /// </summary>
        public RFButton Button;
        public int SoftwareVersion;

        /// <summary>
        /// Programming packets are handed straight to this delegate, not queued through AddPacket.
        /// </summary>
        private SendDelegate Send;
        /// <summary>
        /// Current programming stage. The reply processors and ProgrammingTimer_Tick branch on it;
        /// SendResetPacket, SendPagePacket and SendCRCPacket set it.
        /// </summary>
        private RFProgrammingState ProgrammingState;


        /// <summary>
        /// Image being written; page n is the 32 bytes starting at n * 32.
        /// </summary>
        private byte[] ProgrammingBuffer;
        /// <summary>
        /// ID of the last programming packet sent; a FlashWrite reply must carry this ID to
        /// advance.
        /// </summary>
        private byte ProgrammingPacketID;
        private uint ProgrammingCurrentPageNo;
        /// <summary>
        /// Index of the final page, inclusive, set by ProgrammingStart.
        /// </summary>
        private uint ProgrammingLastPageNo;
        /// <summary>
        /// Consecutive failures on the current page, from error replies and timeouts alike; above
        /// 10, programming is abandoned with a reset to normal mode.
        /// </summary>
        private byte ProgrammingRetryCounter;

        /// <summary>
        /// One-second reply timeout, started after every programming send and stopped by the tick
        /// handler.
        /// </summary>
        private System.Timers.Timer ProgrammingTimer;

        /// <summary>
        /// Three-second inactivity timeout, restarted by IamAlive.
        /// </summary>
        private System.Timers.Timer keepAliveTimer;

        private List<RFPacket> PacketFIFO = new List<RFPacket>();
        /// <summary>
        /// AddPacket refuses new packets once 100 are queued.
        /// </summary>
        private uint PacketFIFOmaxLength = 100;
        /// <summary>
        /// Earliest App.TickCount at which GetSendablePacket may release the next packet.
        /// </summary>
        private int PacketSendTickCount = App.TickCount;
        /// <summary>
        /// Guards PacketFIFO and PacketSendTickCount, since the keep-alive timer clears the queue
        /// from a thread-pool thread.
        /// </summary>
        private object PacketFIFOlock = new object();

        /// <summary>
        /// Reads Count without taking the lock, so the value is only a snapshot.
        /// </summary>
        public int PacketsWaiting { get { return PacketFIFO.Count; } }

        /// <summary>
        /// The device starts inactive with Mode Unknown. The keep-alive timer starts at once, so
        /// without IamAlive within three seconds IamDead runs; the programming timer starts only
        /// when a programming packet is sent.
        /// </summary>
        public RFDevice(RFDeviceType Type, byte ID, SendDelegate Send)
        {
            this.Type = Type;
            this.ID = ID;
            this.Active = false;
            this.Mode = RFMode.Unknown;

            keepAliveTimer = new System.Timers.Timer();
            keepAliveTimer.Interval = 3000;
            keepAliveTimer.Elapsed += keepAliveTimer_Tick;
            keepAliveTimer.Start();

            ProgrammingTimer = new System.Timers.Timer();
            ProgrammingTimer.Interval = 1000;
            ProgrammingTimer.Elapsed += ProgrammingTimer_Tick;

            this.Send = Send;
        }

        /// <summary>
        /// Returns false without queuing when the queue is full, or when the device is inactive and
        /// a packet is already queued, so an inactive device holds at most one packet. In the
        /// condition, &amp;&amp; binds tighter than ||.
        /// </summary>
        public bool AddPacket(RFPacket packet)
        {
            bool retVal = true;
            lock (PacketFIFOlock)
            {
                if (PacketFIFO.Count >= PacketFIFOmaxLength || Active == false && PacketFIFO.Count > 0)
                {
                    retVal = false;
                    return retVal;
                }
                PacketFIFO.Add(packet);
            }
            return retVal;
        }

        /// <summary>
        /// Returns the head of the queue when pacing allows, otherwise null, and each send moves
        /// the next allowed time 50 ticks ahead. A packet kept for an answer stays at the head: the
        /// first send sets ResendCounter to 1, the second to 2 and marks it DropAfterSend, and the
        /// third removes it, so an unanswered packet goes out at most three times.
        /// </summary>
        public RFPacket GetSendablePacket()
        {
            RFPacket packet = null;
            lock (PacketFIFOlock)
            {
                if (PacketFIFO.Count > 0 && PacketSendTickCount <= App.TickCount)
                {
                    packet = PacketFIFO[0];
                    PacketSendTickCount = App.TickCount + 50;
                    if (packet.DropAfterSend)
                    {
                        PacketFIFO.Remove(packet);
                    }
                    else
                    {
                        packet.ResendCounter++;
                        if (packet.ResendCounter >= 2)
                        {
                            packet.DropAfterSend = true;
                        }
                    }
                }
            }
            return packet;
        }

        /// <summary>
        /// Removes every queued packet with this ID; the loop also catches duplicates left after
        /// the counter wraps. Resetting the pacing time lets the next packet go out at once.
        /// </summary>
        public void PacketAnswerReceived(byte PacketID)
        {
            lock (PacketFIFOlock)
            {
                RFPacket packet = SearchPacketWithID(PacketID);
                while (packet != null)
                {
                    PacketFIFO.Remove(packet);
                    packet = SearchPacketWithID(PacketID);
                }
                PacketSendTickCount = App.TickCount;
            }
        }

        /// <summary>
        /// Restarting the timer pushes the three-second timeout back.
        /// </summary>
        public void IamAlive()
        {
            keepAliveTimer.Stop();
            keepAliveTimer.Start();
            Active = true;
        }

        /// <summary>
        /// Also runs when the keep-alive timer fires. Clearing the queue drops unanswered packets;
        /// Mode and the programming state are left as they are.
        /// </summary>
        public void IamDead()
        {
            keepAliveTimer.Stop();
            Active = false;
            lock (PacketFIFOlock)
            {
                PacketFIFO.Clear();
            }
        }

        /// <summary>
        /// Does nothing unless the device is active, its mode is known and ProgrammingState is
        /// Disabled. Last page index: a 100-byte image gives 100 / 32 = 3 with remainder 4, so
        /// pages 0 to 3; a 64-byte image gives 2, which is decremented to 1 because the image
        /// divides evenly.
        /// </summary>
        public void ProgrammingStart(byte[] BinFile)
        {
            if (Active == false || Mode == RFMode.Unknown)
                return;
            if (ProgrammingState != RFProgrammingState.Disabled)
                return;
            ProgrammingTimer.Stop();
            ProgrammingRetryCounter = 0;
            this.ProgrammingBuffer = BinFile;
            ProgrammingCurrentPageNo = 0;
            ProgrammingLastPageNo = (uint)(ProgrammingBuffer.Length / 32);
            if ((ProgrammingBuffer.Length % 32) == 0)
                ProgrammingLastPageNo--;
            // A device not yet in program mode is first reset into it, and CommandResetProcessor
            // sends page 0 once the device accepts; a device already in program mode starts at
            // page 0 straight away.
            if (Mode != RFMode.Program)
            {
                SendResetPacket(RFMode.Program);
            }
            else
            {
                ProgrammingCurrentPageNo = 0;
                SendPagePacket(ProgrammingCurrentPageNo);
            }
        }

        public void CommandGetButtonProcessor(RFPacket Packet)
        {
            if (Packet == null)
                return;
            // Data[0] holds the button bit of the reply.
            Button = RFUtil.ByteToButton(Packet.Data[0]);
        }

        public void CommandGetValueProcessor(RFPacket Packet)
        {
            if (Packet == null)
                return;
            // The value is a float in payload bytes 0 to 3.
            MeasureData = RFUtil.GetSinglefromByteArray(Packet.Data, 0);
        }

        /// <summary>
        /// Payload layout: byte 0 is not read, then the raw value as a UInt32 at 1, the value as a
        /// float at 5, the offset as a UInt32 at 9 and the multiplier as a float at 13. A payload
        /// shorter than 17 bytes gives 0 for each field that doesn't fit.
        /// </summary>
        public void CommandGetParamsProcessor(RFPacket Packet)
        {
            if (Packet == null)
                return;
            MeasureRawData = RFUtil.GetUInt32fromByteArray(Packet.Data, 1);
            MeasureData = RFUtil.GetSinglefromByteArray(Packet.Data, 5);
            MeasureOffset = RFUtil.GetUInt32fromByteArray(Packet.Data, 9);
            MeasureMultiplier = RFUtil.GetSinglefromByteArray(Packet.Data, 13);
        }

        /// <summary>
        /// Data[0] of 0 means the device refused the mode switch; any other value means it
        /// accepted. The state set by SendResetPacket tells which switch was asked for: Disabled
        /// means Normal, ProgramModeSent means Program.
        /// </summary>
        public void CommandResetProcessor(RFPacket Packet)
        {
            if (Packet == null)
                return;
            if (Packet.Data[0] == 0)
            {
                switch (ProgrammingState)
                {
                    case RFProgrammingState.Disabled:
                        RFUtil.Log("Switch to normal mode failed.");
                        break;
                    case RFProgrammingState.ProgramModeSent:
                        RFUtil.Log("Switch to bootloader mode (programming mode) failed.");
                        break;
                    default:
                        RFUtil.Log("Unexpected mode switch received.");
                        break;
                }
            }
            else
            {
                switch (ProgrammingState)
                {
                    case RFProgrammingState.Disabled:
                        ProgrammingTimer.Stop();
                        Mode = RFMode.Normal;
                        RFUtil.Log("Switch to normal mode OK.");
                        break;
                    // On entering program mode, writing begins with page 0 at once.
                    case RFProgrammingState.ProgramModeSent:
                        Mode = RFMode.Program;
                        RFUtil.Log("Switch to bootloader mode (programming mode) OK.");
                        ProgrammingCurrentPageNo = 0;
                        SendPagePacket(ProgrammingCurrentPageNo);
                        break;
                    default:
                        RFUtil.Log("Unexpected mode switch received.");
                        break;
                }
            }
        }

        public void CommandFlashWriteProcessor(RFPacket Packet)
        {
            if (Packet == null)
                return;
            // Only a reply while a page is outstanding counts. Data[0] of 1 confirms the page; any
            // other value is a write error.
            if (ProgrammingState != RFProgrammingState.PacketSent)
                return;
            ProgrammingTimer.Stop();
            if (Packet.Data[0] == 1)
            {
                // A reply with another packet ID does not advance. Restarting the timer lets the
                // timeout tick resend the current page.
                if (Packet.PacketID == ProgrammingPacketID)
                {
                    RFUtil.Log("Sent programming page " + ProgrammingCurrentPageNo.ToString() + "/" + ProgrammingLastPageNo.ToString() + " OK.");
                    ProgrammingRetryCounter = 0;
                    // Once the last page is confirmed, the CRC check is sent instead of another
                    // page.
                    if (ProgrammingCurrentPageNo == ProgrammingLastPageNo)
                    {
                        SendCRCPacket();
                    }
                    else
                    {
                        ProgrammingCurrentPageNo++;
                        SendPagePacket(ProgrammingCurrentPageNo);
                    }
                }
                else
                {
                    RFUtil.Log("Flash write with unknown packet ID received.");
                    ProgrammingTimer.Start();
                }
            }
            else
            {
                RFUtil.Log("Sent programming page " + ProgrammingCurrentPageNo.ToString() + "/" + ProgrammingLastPageNo.ToString() + " error.");
                // The retry budget is shared with timeouts; the 11th consecutive failure abandons
                // programming.
                ProgrammingRetryCounter++;
                if (ProgrammingRetryCounter > 10)
                {
                    SendResetPacket(RFMode.Normal);
                }
                else
                {
                    SendPagePacket(ProgrammingCurrentPageNo);
                }
            }
        }

        /// <summary>
        /// Both outcomes end programming with a reset to normal mode; this handler does not check
        /// ProgrammingState.
        /// </summary>
        public void CommandFlashCRCProcessor(RFPacket Packet)
        {
            if (Packet == null)
                return;
            if (Packet.Data[0] == 0)
            {
                RFUtil.Log("Programming CRC error.");
            }
            else
            {
                RFUtil.Log("Programming CRC OK.");
            }
            SendResetPacket(RFMode.Normal);
        }

        /// <summary>
        /// Sets ProgrammingState before sending so the reply and timeout handlers know which switch
        /// was asked for; the Mode property changes only when the reply arrives. The payload is the
        /// single ModeToByte byte.
        /// </summary>
        private void SendResetPacket(RFMode Mode)
        {
            if (Mode == RFMode.Normal)
            {
                ProgrammingState = RFProgrammingState.Disabled;
                RFUtil.Log("Switch to normal mode.");
            }
            else
            {
                ProgrammingState = RFProgrammingState.ProgramModeSent;
                RFUtil.Log("Switch to bootloader mode (programming mode).");
            }
            RFPacket packet = new RFPacket(Type, ID, RFCommand.Reset, new byte[] { RFUtil.ModeToByte(Mode) });
            ProgrammingPacketID = packet.PacketID;
            Send(packet);
            ProgrammingTimer.Start();
        }

        /// <summary>
        /// Payload is 36 bytes: the page number as a little-endian UInt32 in bytes 0 to 3, then 32
        /// image bytes. For a 100-byte image, page 3 copies image bytes 96 to 99 into payload bytes
        /// 4 to 7 and leaves the rest 0xFF.
        /// </summary>
        private void SendPagePacket(uint PageNo)
        {
            byte[] data = new byte[36];

            for (int i = 0; i < 36; i++)
            {
                data[i] = 0xFF;
            }

            int length = 32;

            // Only a last page that ends short of 32 bytes copies fewer bytes.
            if ((PageNo == ProgrammingLastPageNo) && ((ProgrammingBuffer.Length % 32) > 0))
            {
                length = (ProgrammingBuffer.Length % 32);
            }

            for (int i = 0; i < length; i++)
            {
                data[i + 4] = ProgrammingBuffer[PageNo * 32 + i];
            }

            RFUtil.SetUInt32inByteArray(PageNo, data, 0);

            RFPacket packet = new RFPacket(Type, ID, RFCommand.FlashWrite, data);
            // The log shows ProgrammingCurrentPageNo, which every caller passes as PageNo.
            RFUtil.Log("Send programming page " + ProgrammingCurrentPageNo.ToString() + "/" + ProgrammingLastPageNo.ToString() + ".");
            ProgrammingState = RFProgrammingState.PacketSent;
            ProgrammingPacketID = packet.PacketID;
            Send(packet);
            ProgrammingTimer.Start();
        }

        /// <summary>
        /// Payload is 6 bytes: the image length as a little-endian UInt32 in bytes 0 to 3 and
        /// CalcCRC of the whole image as a little-endian UInt16 in bytes 4 and 5. A 100-byte image
        /// puts 64 00 00 00 first.
        /// </summary>
        private void SendCRCPacket()
        {
            var data = new byte[6];
            UInt32 size = (UInt32)ProgrammingBuffer.Length;
            RFUtil.SetUInt32inByteArray(size, data, 0);
            UInt16 crc = RFUtil.CalcCRC(ProgrammingBuffer);
            RFUtil.SetUInt16inByteArray(crc, data, 4);
            RFPacket packet = new RFPacket(Type, ID, RFCommand.FlashCrc, data);
            RFUtil.Log("Send CRC after programming. Size is " + size.ToString() + ", CRC is " + crc.ToString() + ".");
            ProgrammingState = RFProgrammingState.CRCsent;
            ProgrammingPacketID = packet.PacketID;
            Send(packet);
            ProgrammingTimer.Start();
        }

        /// <summary>
        /// Fires on a thread-pool thread after three seconds without IamAlive.
        /// </summary>
        private void keepAliveTimer_Tick(object sender, EventArgs e)
        {
            IamDead();
        }

        /// <summary>
        /// Reply timeout for every programming send. A reset that gets no reply leaves Mode
        /// Unknown, which makes ProgrammingStart refuse until a later accepted reset sets the mode.
        /// A lost page reply resends the page from the shared retry budget, and a lost CRC reply
        /// still ends with a reset to normal mode.
        /// </summary>
        private void ProgrammingTimer_Tick(object sender, EventArgs e)
        {
            ProgrammingTimer.Stop();
            switch (ProgrammingState)
            {
                case RFProgrammingState.Disabled:
                    Mode = RFMode.Unknown;
                    break;
                case RFProgrammingState.ProgramModeSent:
                    Mode = RFMode.Unknown;
                    break;
                case RFProgrammingState.PacketSent:
                    ProgrammingRetryCounter++;
                    if (ProgrammingRetryCounter > 10)
                    {
                        SendResetPacket(RFMode.Normal);
                    }
                    else
                    {
                        SendPagePacket(ProgrammingCurrentPageNo);
                    }
                    break;
                case RFProgrammingState.CRCsent:
                    SendResetPacket(RFMode.Normal);
                    break;
            }
        }

        /// <summary>
        /// Returns the first queued packet with this ID, or null; callers hold PacketFIFOlock.
        /// </summary>
        private RFPacket SearchPacketWithID(byte id)
        {
            RFPacket retVal = null;
            foreach (RFPacket packet in PacketFIFO)
            {
                if (packet.PacketID == id)
                {
                    retVal = packet;
                    break;
                }
            }
            return retVal;
        }
    }

    /// <summary>
    /// Event data carrying one decoded button value.
    /// </summary>
    public class ButtonPressedEventArgs : EventArgs
    {
        public RFButton ButtonPressed;

        public ButtonPressedEventArgs(RFButton ButtonPressed)
        {
            this.ButtonPressed = ButtonPressed;
        }
    }
}
