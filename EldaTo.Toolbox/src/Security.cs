using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EldaTo.Toolbox
{
    /// <summary>
    /// The program's own reversible encoding of log lines and stored passcodes, and its hashes.
    /// Every encrypted text is one line of Base64.
    /// </summary>
    public static class Security
    {
        /// <summary>
        /// The stage pass is a number derived from a secret text; the same text always gives the same number.
        /// </summary>
        public static int GetStagePass(string secret)
        {
            return BitConverter.ToInt32(Hash(secret ?? ""), 0);
        }

        /// <summary>
        /// XOR with a keystream seeded by the stage pass.
        /// </summary>
        public static string EncryptFast(string text, int stagePass)
        {
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text ?? ""), stagePass));
        }

        /// <summary>
        /// fast: the text was written by EncryptFast; else by EncryptToString with fast false (AES).
        /// </summary>
        public static string DecryptToString(string text, int stagePass, bool fast)
        {
            var data = Convert.FromBase64String(text);
            if (fast)
                return Encoding.UTF8.GetString(Xor(data, stagePass));
            using (var aes = CreateAes(stagePass))
            using (var decryptor = aes.CreateDecryptor())
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
        }

        public static string EncryptToString(string text, int stagePass, bool fast)
        {
            if (fast)
                return EncryptFast(text, stagePass);
            var data = Encoding.UTF8.GetBytes(text ?? "");
            using (var aes = CreateAes(stagePass))
            using (var encryptor = aes.CreateEncryptor())
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
        }

        public static string HashString(byte[] data)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
        }

        public static byte[] Hash(string text)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        static byte[] Xor(byte[] data, int stagePass)
        {
            var random = new Random(stagePass);
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                result[i] = (byte)(data[i] ^ random.Next(256));
            return result;
        }

        static Aes CreateAes(int stagePass)
        {
            var aes = Aes.Create();
            var key = Hash(stagePass.ToString());
            aes.Key = key;
            var iv = new byte[16];
            Array.Copy(key, iv, 16);
            aes.IV = iv;
            return aes;
        }
    }
}
