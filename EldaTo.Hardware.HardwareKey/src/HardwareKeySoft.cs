/*
 * Provides a key without hardware. ID and distributor come from the constructor and IsFound is
 * always true. Encrypt and Decrypt are a plain UTF-8 round trip, so unlike the hardware classes no
 * zero padding is added or removed.
 */
using System;
using System.Text;

namespace EldaTo.Hardware.HardwareKey
{
    public class HardwareKeySoft: IHardwareKey
    {
        public HardwareKeySoft(UInt64 ID, int DistributorID)
        {
            this.ID = ID;
            this.DistributorID = DistributorID;
        }

        #region Событие возникает при изменении состояния ключа защиты
        public event EventHandler ChangedEvent;
        protected virtual void RaiseChangedEvent()
        {
            if (ChangedEvent != null)
            {
                ChangedEvent(this, new EventArgs());
            }
        }

        #endregion

        public bool IsFound { get { return true; } }
        public UInt64 ID { get; private set;}
        public int DistributorID { get; private set;}

        public byte[] Encrypt(string Text)
        {
            return Encoding.UTF8.GetBytes(Text);
        }

        public string Decrypt(byte[] Data)
        {
            return Encoding.UTF8.GetString(Data);
        }

        public void Dispose() { }

    }
}
