/*
 * Detects a Senselock device by calling SLEnum from the x86 or x64 native library, chosen by
 * process bitness. The poll runs once in the constructor and then every 60 seconds. The device's
 * two 32-bit serial halves are combined into a 64-bit ID. When that ID differs from the stored
 * one, ID and IsFound are updated and ChangedEvent is raised through the SynchronizationContext if
 * one was given. Encrypt and Decrypt only pad to 16 bytes with zeros or strip trailing zeros
 * around the default encoding, and DistributorID is never assigned, so it stays 0.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;

namespace EldaTo.Hardware.HardwareKey
{
    public sealed class HardwareKeySenselock : IHardwareKey
    {
        private SynchronizationContext context;
        private Timer timer = null;

        /// <summary>
        /// SLEnum reports success with this value, not with 0. Any other status is treated as no
        /// device.
        /// </summary>
        const UInt32 SL_SUCCESS = 0x80000000;
        
        #region import from sensesl.dll library
        /// <summary>
        /// Five 32-bit fields in declaration order, 20 bytes in total.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct SLDevice
        {
            public UInt32 type;
            public UInt32 developerId;
            public UInt32 productId;
            public UInt32 serialHi;
            public UInt32 serialLo;
        };

        [DllImport("sensesl_x86.dll", EntryPoint = "SLEnum", CallingConvention = CallingConvention.StdCall)]
        extern static UInt32 SLEnumX86(UInt32 ulDeveloperId, UInt32 ulProductId, out SLDevice device, out UInt32 size, Byte flag);

        [DllImport("sensesl_x64.dll", EntryPoint = "SLEnum", CallingConvention = CallingConvention.StdCall)]
        extern static UInt32 SLEnumX64(UInt32 ulDeveloperId, UInt32 ulProductId, out SLDevice device, out UInt32 size, Byte flag);
        #endregion

        public HardwareKeySenselock(SynchronizationContext context)
        {
            this.context = context;
            PollingHWkey();
            timer = new Timer(timer_execute, null, 60000, 60000);
        }
        ~HardwareKeySenselock()
        { Dispose(); }

        #region Событие возникает при изменении состояния ключа защиты
        public event EventHandler ChangedEvent;
        #endregion

        private void timer_execute(object state)
        {
            PollingHWkey();
        }

        private bool Is64BitProcess()
        {
            if (IntPtr.Size == 8) return true;
            else return false;
        }

        private void PollingHWkey()
        {
            SLDevice sldevice = new SLDevice();
            UInt32 size = 20;
            UInt32 status;
            UInt64 newID;
            
            try
            {
                if (!Is64BitProcess())
                {
                    status = SLEnumX86(0, 0, out sldevice, out size, 0);
                }
                else
                {
                    status = SLEnumX64(0, 0, out sldevice, out size, 0);
                }

                if (status == SL_SUCCESS)
                {
                    // Each half is formatted as 8 hex digits and the 16-digit string is parsed
                    // back, which equals serialHi * 2^32 + serialLo. For example, serialHi 0x1 and
                    // serialLo 0x2 give 0x0000000100000002.
                    newID = UInt64.Parse(sldevice.serialHi.ToString("X8") + sldevice.serialLo.ToString("X8"), System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    newID = 0;
                }
            }
            catch 
            {
                // Any exception, such as a missing native library, counts as no device instead of
                // escaping the timer callback.
                newID = 0;
            }


            bool RaiseEvent = false;

            // The event fires only when the ID changes; IsFound follows the ID and is false for 0.
            if (ID != newID)
            {
                ID = newID;
                RaiseEvent = true;
                if (ID == 0)
                    IsFound = false;
                else
                    IsFound = true;
            }
            if (RaiseEvent)
                RaiseChangedEvent();
        }

        /// <summary>
        /// Posts to the captured context when there is one; otherwise it invokes the handlers at
        /// once on the polling thread.
        /// </summary>
        private void RaiseChangedEvent()
        {
            SendOrPostCallback TempRaiseChangedEvent = delegate (object o)
            {
                if (ChangedEvent != null)
                {
                    ChangedEvent(this, new EventArgs());
                }
            };
            if (context != null)
            {
                context.Post(TempRaiseChangedEvent, null);
            }
            else
            {
                TempRaiseChangedEvent(null);
            }
        }

        public bool IsFound { get; private set; }
        public UInt64 ID { get; private set; }
        public int DistributorID { get; private set; }

        /// <summary>
        /// Converts text to default-encoding bytes, zero-padded to 16 when shorter, without any
        /// call to the device.
        /// </summary>
        public byte[] Encrypt(string Text)
        {
            byte[] bytes = Encoding.Default.GetBytes(Text);
            byte[] encbytes;

            if (bytes.Length < 16)
            {
                encbytes = new byte[16];
                bytes.CopyTo(encbytes, 0);
            }
            else
            {
                encbytes = bytes;
            }

            return encbytes;
        }

        /// <summary>
        /// Strips trailing zero bytes before decoding, which undoes the padding from Encrypt.
        /// </summary>
        public string Decrypt(byte[] Data)
        {
            int len = Data.Length;
            while (len > 0 && Data[len - 1] == 0) len--;
            byte[] bytes = new byte[len];
            for (int i = 0; i < len; i++)
            {
                bytes[i] = Data[i];
            }

            return Encoding.Default.GetString(bytes);
        }

        /// <summary>
        /// Stops the timer. The null assignment makes a second call, such as from the finalizer, do
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
        }
    }
}
