/*
 * Tracks a HASP protection key through the Aladdin HASP API. A poll runs once in the constructor
 * and then every 60 seconds on a timer. Each poll logs in, reads the main data file and the
 * key-info XML, logs out, and updates IsFound, OldID, DistributorID, OldFunctions and ID. When any
 * of these changes, one ChangedEvent is raised per poll, posted through the SynchronizationContext
 * if one was given. Encrypt and Decrypt each open and close their own login session, so no HASP
 * session is held between calls, and Dispose only stops the timer.
 */
using System;
using System.Threading;
using System.Text;
using Aladdin.HASP;
using System.Collections;
using System.Xml;

namespace EldaTo.Hardware.HardwareKey
{
    public sealed class HardwareKeyHasp : IHardwareKey
    {
        /// <summary>
        /// Captured at construction; when non-null, ChangedEvent handlers run through Post on it
        /// instead of on the thread-pool thread that runs the timer callback.
        /// </summary>
        private SynchronizationContext context;
        private Timer timer = null;
        public int OldID { get; private set; }
        public string OldFunctions { get; private set; }

        public HardwareKeyHasp(SynchronizationContext context)
        {
            this.context = context;
            PollingHWkey();
            // The synchronous poll above fills the properties before the constructor returns. The
            // timer then repeats the poll every 60000 ms, with the first tick after 60000 ms.
            timer = new Timer(timer_execute, null, 60000, 60000);
        }
        /// <summary>
        /// The finalizer only releases the timer through Dispose.
        /// </summary>
        ~HardwareKeyHasp()
        { Dispose(); }

        private void timer_execute(object state)
        {
            PollingHWkey();
        }

        /// <summary>
        /// Logs in to the default program-number feature with NotRemote set, so only a key attached
        /// to this machine counts. The status from Login is not inspected; IsLoggedIn decides, and
        /// a failed login returns null, which every caller treats as no key.
        /// </summary>
        private Hasp Login()
        {
            HaspFeature feature = HaspFeature.ProgNumDefault;

            feature.SetOptions(FeatureOptions.NotRemote, FeatureOptions.Default);

            Hasp hasp = new Hasp(feature);
            hasp.Login(VendorCode.Code);

            if (!hasp.IsLoggedIn())
            {
                return null;
            }

            return hasp;
        }

        /// <summary>
        /// Accepts the null that a failed Login returns, so callers can log out without checking
        /// first.
        /// </summary>
        private void Logout(Hasp hasp)
        {

            if (hasp != null)
            {
                hasp.Dispose();
            }
        }

        /// <summary>
        /// Reads the whole main data file of a logged-in key in one call. A null session, a file
        /// that is not logged in, or any status other than StatusOk returns null, so a partly read
        /// buffer is never handed back.
        /// </summary>
        private byte[] ReadData(Hasp hasp)
        {
            if (hasp == null)
            {
                return null;
            }

            HaspFile haspFile = hasp.GetFile(HaspFileId.Main);
            if (!haspFile.IsLoggedIn()) return null;

            // определяем размер области
            int length = 0;
            if (haspFile.FileSize(ref length) !=
                HaspStatus.StatusOk) { return null; }

            // читаем всю область
            byte[] data = new byte[length];
            if (haspFile.Read(data, 0, data.Length) !=
                HaspStatus.StatusOk) { return null; }

            return data;
        }

        /// <summary>
        /// Every failure path (no session, bad status, unparseable XML) returns an empty
        /// XmlDocument rather than null, so PollingHWkey can call SelectSingleNode on the result
        /// without a null check.
        /// </summary>
        XmlDocument ReadKeyInformation(Hasp hasp)
        {
            if (hasp == null || !hasp.IsLoggedIn())
            {
                return new XmlDocument();
            }

            // читаем информацию о ключе в XML-формате
            string xml = null;
            if (hasp.GetSessionInfo(Hasp.KeyInfo, ref xml) !=
                HaspStatus.StatusOk) { return new XmlDocument(); }
            // разбираем XML-документ с информацией
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                return doc;
            }
            catch
            {
                return new XmlDocument();
            }
        }


        /// <summary>
        /// RaiseEvent collects changes from three separate checks (presence, data-file fields,
        /// hardware ID), so at most one ChangedEvent fires per poll.
        /// </summary>
        private void PollingHWkey()
        {
            bool RaiseEvent = false;
            Hasp hasp = Login();
            if (IsFound != (hasp != null))
            {
                IsFound = (hasp != null);
                RaiseEvent = true;
            }

            byte[] data = ReadData(hasp);
            XmlDocument keyinfo = ReadKeyInformation(hasp);
            // The session is closed right after both reads and before any parsing, so it is
            // released even when the data turns out invalid.
            Logout(hasp);
            // The data is used only when it has at least 18 bytes and bytes 2 and 3 hold 0x3C and
            // 0x07. Otherwise the fields fall back to OldID -1, the Eldato distributor and an
            // empty function string.
            if (data == null || data.Length < 18 || data[2] != 0x3C || data[3] != 0x07)
            {
                // The fallback values are assigned, and the event flagged, only when they differ,
                // so a key that stays missing does not raise an event on every poll.
                if (OldID != -1 || DistributorID != (int)Distributor.Eldato || OldFunctions != "")
                {
                    OldID = -1;
                    DistributorID = (int)Distributor.Eldato;
                    OldFunctions = "";
                    RaiseEvent = true;
                }
            }
            else
            {
                // OldID is big-endian from bytes 0 and 1, e.g. 0x01,0x2C gives 1*256+44 = 300. The
                // distributor is byte 17, and all-ones values (65535 and 255) map to -1.
                int tmp1 = data[0] * 256 + data[1];
                int tmp2 = data[17];

                if (tmp1 == 65535) tmp1 = -1;
                if (tmp2 == 255) tmp2 = -1;


                // OldFunctions is recomputed only inside this branch, that is, when OldID or
                // DistributorID differs from the previous poll.
                if (OldID != tmp1 || DistributorID != tmp2)
                {
                    OldID = tmp1;
                    DistributorID = tmp2;
                    // Bytes 13, 12, 11 and 10 are fed in that order, and BitArray enumerates each
                    // byte least-significant bit first. The 32-character string therefore starts
                    // with bit 0 of byte 13; e.g. byte 13 = 0x05 makes it start with 10100000.
                    BitArray a = new BitArray(new byte[4] { data[13], data[12], data[11], data[10] });
                    StringBuilder sb = new StringBuilder();
                    foreach (var x in a)
                    {
                        sb.Append((bool)x ? '1' : '0');
                    }
                    OldFunctions = sb.ToString();
                    RaiseEvent = true;
                }
            }
            // The hardware ID comes from the key-info XML, not from the data file. A missing node
            // gives 0, and a failed parse is swallowed, leaving newID at its initial 0.
            XmlNode node = keyinfo.SelectSingleNode("hasp_info/keyspec/hasp/haspid");
            UInt64 newID = 0;
            try
            {
                if (node != null)
                {
                    newID = UInt64.Parse(node.FirstChild.Value);
                }
                else
                {
                    newID = 0;
                }
            }
            catch { }
            if (ID != newID)
            {
                ID = newID;
                RaiseEvent = true;
            }

            if (RaiseEvent)
                RaiseChangedEvent();
        }

        public bool IsFound { get; private set; }
        public UInt64 ID { get; private set; }
        public int DistributorID { get; private set; }

        /// <summary>
        /// Text is encoded with the system default encoding and zero-padded to 16 bytes when
        /// shorter, e.g. "abc" becomes 3 text bytes plus 13 zeros. Longer input is passed as is.
        /// The call returns null when no key logs in or the key reports a status other than
        /// StatusOk.
        /// </summary>
        public byte[] Encrypt(string Text)
        {
            Hasp hasp = Login();
            if (hasp == null) return null;
            byte[] data = Encoding.Default.GetBytes(Text);
            byte[] cryptdata;
            if (data.Length < 16)
            {
                cryptdata = new byte[16];
                data.CopyTo(cryptdata, 0);
            }
            else
            {
                cryptdata = data;
            }


            HaspStatus status = hasp.Encrypt(cryptdata);
            Logout(hasp);

            if (status != HaspStatus.StatusOk) return null;


            return cryptdata;

        }

        /// <summary>
        /// The result is read back from Data after hasp.Decrypt, so the caller's array is decrypted
        /// in place. The method returns null when no key logs in or the status is not StatusOk.
        /// </summary>
        public string Decrypt(byte[] Data)
        {
            Hasp hasp = Login();
            if (hasp == null) return null;
            HaspStatus status = hasp.Decrypt(Data);
            Logout(hasp);
            if (status != HaspStatus.StatusOk) return null;

            // Trailing zero bytes, the padding Encrypt adds, are stripped before decoding; e.g.
            // "abc" padded to 16 bytes comes back as 3 bytes.
            int len = Data.Length;
            while (len > 0 && Data[len - 1] == 0) len--;
            byte[] bytes = new byte[len];
            for (int i = 0; i < len; i++)
            {
                bytes[i] = Data[i];
            }

            return Encoding.Default.GetString(bytes);
        }

        #region Событие возникает при изменении состояния ключа защиты
        public event EventHandler ChangedEvent;
        /// <summary>
        /// The invocation is wrapped in a SendOrPostCallback so it can be posted asynchronously to
        /// the captured context or, with no context, run at once on the polling thread. The null
        /// check on ChangedEvent happens when the callback runs, not when it is posted.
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
        #endregion

        /// <summary>
        /// Stops polling only. Setting timer to null makes a second call, such as from the
        /// finalizer after an explicit Dispose, do nothing.
        /// </summary>
        public void Dispose()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
        }
    }
}
