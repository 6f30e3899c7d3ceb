// Stand-in for the Aladdin/SafeNet HASP .NET API (Aladdin.HASP.dll, vendor binary): no HASP key is ever present.
using System;

namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk = 0,
        HaspNotFound = 7,
    }

    [Flags]
    public enum FeatureOptions
    {
        Default = 0,
        NotRemote = 0x4000,
    }

    public enum HaspFileId
    {
        Main = 0xfff0,
    }

    public struct HaspFeature
    {
        public FeatureOptions Options { get; private set; }

        public static HaspFeature ProgNumDefault => new HaspFeature();

        public void SetOptions(FeatureOptions add, FeatureOptions remove) => Options = (Options | add) & ~remove;
    }

    public class Hasp : IDisposable
    {
        public static string KeyInfo => "<haspformat format=\"keyinfo\"/>";

        public Hasp(HaspFeature feature) { Feature = feature; }

        public HaspFeature Feature { get; private set; }

        // No key is attached: the login always fails and the session stays closed.
        public HaspStatus Login(byte[] vendorCode) => HaspStatus.HaspNotFound;

        public bool IsLoggedIn() => false;

        public HaspFile GetFile(HaspFileId fileId) => new HaspFile();

        public HaspStatus GetSessionInfo(string format, ref string info)
        {
            info = null;
            return HaspStatus.HaspNotFound;
        }

        /// <summary>
        /// In this stub, Encrypt and Decrypt leave data unchanged and return HaspNotFound; the real
        /// HASP API encrypts or decrypts the buffer in place with the key.
        /// </summary>
        public HaspStatus Encrypt(byte[] data) => HaspStatus.HaspNotFound;

        public HaspStatus Decrypt(byte[] data) => HaspStatus.HaspNotFound;

        public void Dispose() { }
    }

    public class HaspFile
    {
        public bool IsLoggedIn() => false;

        public HaspStatus FileSize(ref int size)
        {
            size = 0;
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus Read(byte[] buffer, int offset, int count) => HaspStatus.HaspNotFound;
    }
}
