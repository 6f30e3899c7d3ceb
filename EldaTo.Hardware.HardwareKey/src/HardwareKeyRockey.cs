/*
 * Detects a Rockey2 key through P/Invoke into the native Rockey2 library, using the x86 or x64 DLL
 * that matches the process bitness. A poll runs in the constructor and then every 60 seconds,
 * reading the key's user ID through GetID. When the ID differs from the stored one, ID and IsFound
 * are updated and ChangedEvent is raised, posted through the SynchronizationContext if one was
 * supplied. Encrypt and Decrypt do not call the key; they only pad with zeros or strip trailing
 * zeros around the default text encoding. DistributorID stays at Distributor.None.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;

namespace EldaTo.Hardware.HardwareKey
{
    public sealed class HardwareKeyRockey : IHardwareKey
    {
        private SynchronizationContext context;
        private Timer timer = null;

        #region import from Rockey2.dll library

        /// <summary>
        /// Each native function is imported twice with the same entry point from differently named
        /// DLLs. Every call site picks one by Is64BitProcess, so only the DLL matching the process
        /// is ever loaded.
        /// </summary>
        [DllImport("Rockey2.x86.dll", EntryPoint = "RY2_Find")]
        private static extern UInt32 RY2_Find_x86();

        [DllImport("Rockey2.x64.dll", EntryPoint = "RY2_Find")]
        private static extern UInt32 RY2_Find_x64();

        [DllImport("Rockey2.x86.dll", EntryPoint = "RY2_Open")]
        private static extern UInt32 RY2_Open_x86(UInt32 mode, UInt32 userid, ref UInt32 hwid);

        [DllImport("Rockey2.x64.dll", EntryPoint = "RY2_Open")]
        private static extern UInt32 RY2_Open_x64(UInt32 mode, UInt32 userid, ref UInt32 hwid);

        [DllImport("Rockey2.x86.dll", EntryPoint = "RY2_Close")]
        private static extern void RY2_Close_x86(UInt32 handle);

        [DllImport("Rockey2.x64.dll", EntryPoint = "RY2_Close")]
        private static extern void RY2_Close_x64(UInt32 handle);

        [DllImport("Rockey2.x86.dll", EntryPoint = "RY2_GenUID")]
        private static extern UInt32 RY2_GenUID_x86(UInt32 handle, ref UInt32 userid, string seed, UInt32 isProtect);
        
        [DllImport("Rockey2.x64.dll", EntryPoint = "RY2_GenUID")]
        private static extern UInt32 RY2_GenUID_x64(UInt32 handle, ref UInt32 userid, string seed, UInt32 isProtect);

        #endregion

        /// <summary>
        /// A value of 0 means no key, and PollingHWkey derives IsFound from it.
        /// </summary>
        public UInt64 ID { get; private set; } = 0;
        public bool IsFound { get; private set; } = false;
        public int DistributorID { get; private set; } = (int)Distributor.None;


        #region Событие возникает при изменении состояния ключа защиты
        public event EventHandler ChangedEvent;
        #endregion

        public HardwareKeyRockey(SynchronizationContext context)
        {
            this.context = context;
            PollingHWkey();
            // After the synchronous poll above, the timer polls again after 60000 ms and then
            // every 60000 ms.
            timer = new Timer(timer_execute, null, 60000, 60000);
        }
        ~HardwareKeyRockey()
        { Dispose(); }

        /// <summary>
        /// Releases the timer only. The finalizer also calls this, and the null assignment makes
        /// repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
        }

        /// <summary>
        /// Returns the default-encoded bytes, zero-padded to 16 when shorter, e.g. "abc" gives 3
        /// text bytes plus 13 zeros. No device is involved, so the text bytes appear unchanged in
        /// the output.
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
        /// Reverses Encrypt by dropping trailing zero bytes before decoding, so a 16-byte buffer
        /// holding "abc" plus zeros gives back "abc". A buffer of only zeros gives an empty string.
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

        private void timer_execute(object state)
        {
            PollingHWkey();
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

        /// <summary>
        /// IsFound changes only together with ID. The event therefore fires on insertion, on
        /// removal, or on a switch to a key with a different user ID, but not when the same ID is
        /// read again.
        /// </summary>
        private void PollingHWkey()
        {
            UInt32 newID = GetID();
            if (ID != newID)
            {
                ID = newID;
                IsFound = newID != 0;
                RaiseChangedEvent();
            }
        }

        /// <summary>
        /// IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one.
        /// </summary>
        private bool Is64BitProcess()
        {
            if (IntPtr.Size == 8) return true;
            else return false;
        }

        /// <summary>
        /// Returns the key's user ID, or 0 when no key is found or opening fails. If the opened key
        /// reports a uid of 0, one is generated with RY2_GenUID and the device is closed. After a
        /// pause, the device is found and opened again to read the new uid.
        /// </summary>
        private UInt32 GetID()
        {
            // Initialize UID variables
            UInt32 uid = 0;
            UInt32 handle = 0;
            try
            {
                // find rocky device
                if ((Is64BitProcess() == true ? RY2_Find_x64() : RY2_Find_x86()) == 0)
                    return 0;

                // open
                UInt32 status = Is64BitProcess() == true ? RY2_Open_x64(0, 0, ref uid) : RY2_Open_x86(0, 0, ref uid); 
                // Any non-zero status from RY2_Open ends the lookup with 0.
                if (status != 0)
                    return 0;
                else
                    handle = status;

                // if uid not zero, return
                if (uid > 0)
                {
                    if (Is64BitProcess() == true)
                        RY2_Close_x64(handle);
                    else
                        RY2_Close_x86(handle);
                    return uid;
                }

                // call RY2_GenUID to generate uid
                UInt32 newUID = 0;
                string seed = "Rockey2";
                // The status from GenUID is not checked here; the result comes from reopening the
                // key below.
                status = Is64BitProcess() == true ? RY2_GenUID_x64(handle, ref newUID, seed, 0) : RY2_GenUID_x86(handle, ref newUID, seed, 0);

                if (Is64BitProcess() == true)
                    RY2_Close_x64(handle);
                else
                    RY2_Close_x86(handle);

                // Waits 999 ms between closing after GenUID and the next Find and Open round.
                System.Threading.Thread.Sleep(999);

                // for RY2_Open correctly, rockeyLED should be find first
                if ((Is64BitProcess() == true ? RY2_Find_x64() : RY2_Find_x86()) == 0)
                    return 0;

                status = Is64BitProcess() == true ? RY2_Open_x64(0, 0, ref uid) : RY2_Open_x86(0, 0, ref uid);
                if (status != 0)
                    return 0;
                else
                    handle = status;

                if (Is64BitProcess() == true)
                    RY2_Close_x64(handle);
                else
                    RY2_Close_x86(handle);

                // uid is still 0 here if the reopened key reports none, which PollingHWkey reads
                // as no key.
                return uid;
            }
            catch (Exception)
            {
                // Any exception from the native calls, such as a missing DLL, leads here. The code
                // tries to close the handle and then returns whatever uid was read so far, 0 if
                // none.
                try
                {
                    if (Is64BitProcess() == true)
                        RY2_Close_x64(handle);
                    else
                        RY2_Close_x86(handle);
                }
                catch { }
            }

            return uid;
                
 
        }



    }
}
