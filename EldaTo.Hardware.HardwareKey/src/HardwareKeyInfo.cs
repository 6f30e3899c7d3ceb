/*
 * Holds a hardware key's ID and distributor as parsed out of a TID, plus the type of the provider
 * that decrypted it. IsFound is fixed at true, nothing in the class raises ChangedEvent, and
 * Encrypt and Decrypt throw NotSupportedException.
 */
using System;

namespace EldaTo.Hardware.HardwareKey
{
    public class HardwareKeyInfo : IHardwareKey
    {
        public HardwareKeyInfo(UInt64 ID, int DistributorID, Type EncoderKeyType)
        {
            this.ID = ID;
            this.DistributorID = DistributorID;
            this.EncoderKeyType = EncoderKeyType;
        }

        public Type EncoderKeyType { get; private set;}

        public override string ToString()
        {
            // Gives "ID/TypeName" with the ID in decimal, e.g. 300/HardwareKeyHasp.
            return String.Format("{0}/{1}", ID, EncoderKeyType.Name);
        }

        public bool IsFound { get { return true; } }
        public UInt64 ID { get; private set; }
        public int DistributorID { get; private set; }

        public byte[] Encrypt(string Text)
        {
            throw new NotSupportedException();
        }

        public string Decrypt(byte[] Data)
        {
            throw new NotSupportedException();
        }

        #region Событие возникает при изменении состояния ключа защиты
        public event EventHandler ChangedEvent;
        #endregion

        public void Dispose() { }
    }
}
