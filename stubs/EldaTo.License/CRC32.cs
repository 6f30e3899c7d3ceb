// Stand-in for EldaTo.License.CRC32 (the maker's licence library, not available): the real IEEE CRC-32 of a file.
using System.IO;

namespace EldaTo.License
{
    public class CRC32
    {
        private static readonly uint[] Table = MakeTable();

        private static uint[] MakeTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        internal static uint Update(uint crc, byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
                crc = Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        public uint GetCRC32(string path)
        {
            uint crc = 0xFFFFFFFF;
            byte[] buffer = new byte[65536];
            using (FileStream fs = File.OpenRead(path))
            {
                int n;
                while ((n = fs.Read(buffer, 0, buffer.Length)) > 0)
                    crc = Update(crc, buffer, n);
            }
            return ~crc;
        }
    }
}
