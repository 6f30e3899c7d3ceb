/*
 * Serves a shared worksheet "tray" and status information to connected clients over WCF duplex
 * sessions. Most service methods first call Connect("") to register or reactivate the caller's
 * callback channel. The tray is a static dictionary of Worksheet objects keyed by ID and guarded
 * by locks on itself. Adding, changing or removing a tray entry rewrites the .wsl file, raises a
 * change event and writes backups under App.ExeDir\_Backup. Change counters, a one-shot KOKIR list
 * polling timer and hardware key data are collected by GetStatus into one XML status reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Xml;
using EldaTo.Xml;
using EldaTo.DataBase;
using EldaTo.Log;
using EldaTo.Hardware.HardwareKey;
using VelteRa3.Utility;
using System.Windows.Forms;
using VelteRa3;
using EldaTo.Hardware;
using System.IO;

namespace VelteRa3Host
{
    /// <summary>
    /// PerSession with Single concurrency serialises calls only within one session. The static
    /// dictionaries below are shared by all sessions and guarded by locks on themselves.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Single)]
    public class DatabaseHost : IDatabaseHost
    {
        #region Service
        private delegate void NotifyCallBackDelegate(IDatabaseHostCallBack caller);
        private delegate void NotifyWorksheetChangedDelegate(Worksheet worksheet, WorksheetAction Action, IDatabaseHostCallBack caller);
        //----  KOKIR LISTA ELLENORZESE  ----
        private delegate void NotifyKOKIRListPollingStatusChangedDelegate(IDatabaseHostCallBack caller, bool Active);

        public delegate void dbhEventHandler(EventArgs e);
        public delegate void WorksheetToKOKIREventHandler(WorksheetToKOKIREventArgs e);

        public enum WorksheetAction { Changed, Added, Removed }
        /// <summary>
        /// Payload for NotifyWorksheetChangedEvent, carrying the worksheet ID and the kind of
        /// change.
        /// </summary>
        public class NotifyWorksheetChangedEventArgs : EventArgs
        {
            public NotifyWorksheetChangedEventArgs(string WorksheetID, WorksheetAction Action)
            {
                this.WorksheetID = WorksheetID;
                this.Action = Action;
            }

            public string WorksheetID { get; private set; }
            public WorksheetAction Action { get; private set; }
        }

        public delegate void NotifyWorksheetChangedEventHandler(NotifyWorksheetChangedEventArgs e);

        /// <summary>
        /// Registry entry for one callback channel. Active starts true and can be cleared without
        /// dropping the entry.
        /// </summary>
        private class Client
        {
            public Client(string Name)
            {
                this.Name = Name;
                this.Active = true;
            }

            public string Name { get; private set; }
            public bool Active { get; set; }
        }

        public class WorksheetToKOKIREventArgs : EventArgs
        {
            public WorksheetToKOKIREventArgs(string WorksheetID)
            {
                this.WorksheetID = WorksheetID;
            }

            public string WorksheetID { get; private set; }
        }

        public static DatabaseConnection DatabaseAddress { get; set; }
        public static DatabaseConnection AT2DatabaseAddress { get; set; }
        public static IHardwareKey hardwarekey { get; set; }

        /// <summary>
        /// Builds a TIDclass from the program type, subtype, hardware key and product version, and
        /// returns the bytes produced by its Enrypt method.
        /// </summary>
        public static byte[] GenerateTID()
        {
            TIDclass TID = new TIDclass(Program.PROGRAMTYPE, Program.PROGRAMSUBTYPE, hardwarekey, Application.ProductVersion);
            return TID.Enrypt();
        }

        /// <summary>
        /// Returns the first KONFIG element whose AZONOSITO is not 'default'. Any exception,
        /// including no match or a failed connection, yields an empty XmlDocument.
        /// </summary>
        public static XmlDocument LoadConfig()
        {
            IBaseX BaseX = CreateBaseX();
            try
            {
                return BaseX.QueryToXml("ROOT/KONFIG[@AZONOSITO != 'default']")[0];
            }
            catch
            {
                return new XmlDocument();
            }
            finally
            {
                if (BaseX != null)
                    BaseX.Close();
            }
        }

        /// <summary>
        /// Returns null after logging when the database cannot be opened. Callers must check for
        /// null before using the result and before Close.
        /// </summary>
        public static IBaseX CreateBaseX()
        {
            try
            {
                return AT3DB_Access.OpenAT3DB(DatabaseAddress.DataSource);
            }
            catch(Exception ex)
            {
                Log.Add("[Kapcsolódás az adatbázishoz sikertelen! A hiba oka: {0}", ex.Message);
                Log.Add(ex);
            }
            return null;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' literal in a query. For example,
        /// O'Neil becomes O''Neil.
        /// </summary>
        internal static string QueryValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion

        #region Worksheets

        #region Private
        /// <summary>
        /// The tray, shared by all sessions. Every public access in this class takes lock
        /// (Worksheets).
        /// </summary>
        private static Dictionary<string, Worksheet> Worksheets = new Dictionary<string, Worksheet>();
        #endregion
        #region Public
        /// <summary>
        /// Sits next to the executable, with only the extension changed; for example, Host.exe
        /// becomes Host.wsl.
        /// </summary>
        static string WSLFileName = Path.ChangeExtension(Application.ExecutablePath, ".wsl");

        public static void WorksheetsSave()
        {
            // An empty tray deletes the file instead of writing an empty one, so a later
            // WorksheetsLoad finds nothing to restore.
            if (Worksheets.Keys.Count > 0)
            {
                string S = "";
                XmlExtendedDocument doc = new XmlExtendedDocument();
                foreach (string worsheetID in Worksheets.Keys)
                {
                    // [new()] appends a fresh MUNKALAP element for each ID, so every worksheet
                    // gets its own node.
                    doc.AddNodeWithPath("TALCA/MUNKALAP[new()]/@AZONOSITO", worsheetID);
                    S = S + worsheetID + " ";
                }
                doc.Save(WSLFileName);
                Log.Add("[Tálca tartalma mentve .wsl file-ba. Munkalap azonosítók: {0}]", S);
            }
            else
            {
                File.Delete(WSLFileName);
                Log.Add("[Tálca kiürült, .wsl file törölve.]");
            }
        }

        public static void WorksheetsLoad()
        {
            XmlExtendedDocument doc = new XmlExtendedDocument();
            IBaseX BaseX = CreateBaseX();
            try
            {
                string S = "";
                // A missing or unreadable file throws here and falls to the empty outer catch, so
                // nothing is restored or logged.
                doc.Load(WSLFileName);
                foreach (XmlNode n in doc.SelectNodes("//@AZONOSITO"))
                {
                    S = S + n.Value;
                    try
                    {
                        // An ID is restored only if the database still holds a MUNKALAP with that
                        // AZONOSITO.
                        if (BaseX.QueryToStr("ROOT/MUNKALAP[@AZONOSITO = '{0}']", QueryValue(n.Value)) != null) // tényleg létezik a .wsl file-ban megjelölt munkalap?
                        {
                            // A duplicate ID in the file makes Add throw. The inner catch then
                            // records "(betöltés hiba)" for it.
                            Worksheets.Add(n.Value, new Worksheet(n.Value));
                            S = S + "(betöltve) ";
                        }
                        else
                        {
                            S = S + "(betöltés sikertelen) ";
                        }
                    }
                    catch
                    {
                        S = S + "(betöltés hiba) ";
                    }
                }
                if (S != "")
                {
                    Log.Add("[Tálca tartalmának visszaállítása .wsl file-ból. Munkalap azonosítók: {0}]", S);
                }
                else
                {
                    Log.Add("[Tálca tartalmának visszaállítása nem történt meg, a .wsl file üres, vagy nem létezik.]");
                }
            }
            catch
            {                    
            }
            finally
            {
                if (BaseX != null)
                    BaseX.Close();
            }
        }
        
        #endregion
        /// <summary>
        /// Starts one day in the past, so the first polling calculation clamps to the maximum and
        /// reports zero seconds remaining.
        /// </summary>
        public static DateTime KOKIRListLastTime = DateTime.Now.AddDays(-1); 
        #endregion        


        #region Callback
        //-- Events --
        public static event dbhEventHandler ConfigChangedEvent;

        /// <summary>
        /// The counter is bumped before the event is raised. Clients watching CONFIG_NO in
        /// GetStatus can detect a change without a callback.
        /// </summary>
        public static void RaiseConfigChanged()
        {
            ConfigNumber++;
            if (ConfigChangedEvent != null)
                ConfigChangedEvent.BeginInvoke(new EventArgs(), null, null);
        }

        public static event dbhEventHandler KokirDictionaryChangedEvent;

        public static void RaiseKokirDictionaryChanged()
        {
            KokirDictionaryNumber++;
            if (KokirDictionaryChangedEvent != null)                        
                KokirDictionaryChangedEvent.BeginInvoke(new EventArgs(), null, null);            
        }

        public static event WorksheetToKOKIREventHandler WorksheetToKOKIREvent;

        public static void RaiseWorksheetToKOKIREvent(string WorksheetID)
        {
            // Unlike the other raisers, this one invokes its handlers synchronously on the calling
            // thread.
            if (WorksheetToKOKIREvent != null)
                WorksheetToKOKIREvent(new WorksheetToKOKIREventArgs(WorksheetID));
        }

        /// <summary>
        /// Keyed by each session's callback channel, so a client reconnecting on the same channel
        /// finds its existing entry.
        /// </summary>
        private static Dictionary<IDatabaseHostCallBack, Client> _CallbackList = new Dictionary<IDatabaseHostCallBack, Client>();

        public static event NotifyWorksheetChangedEventHandler NotifyWorksheetChangedEvent;

        public static void RaiseNotifyWorksheetChangedEvent(string WorksheetID, WorksheetAction Action)
        {
            if (NotifyWorksheetChangedEvent != null)
                NotifyWorksheetChangedEvent.BeginInvoke(new NotifyWorksheetChangedEventArgs(WorksheetID, Action), null, null);            
        }
        
        private static void NotifyWorksheetChanged(Worksheet worksheet, WorksheetAction Action)
        {
            // The .wsl file is rewritten before subscribers hear of the change. Callers hold the
            // Worksheets lock, so the save sees a stable tray.
            WorksheetsSave();
            RaiseNotifyWorksheetChangedEvent(worksheet.ID, Action);
        }

        //-- Methods --

        private static void InactiveClient(IDatabaseHostCallBack client)
        {
            // Throws KeyNotFoundException for a channel that was never registered.
            lock (_CallbackList) _CallbackList[client].Active = false;
        }

        public static int CountActiveClient()
        {
            int Count = 0;
            // The lock is re-entrant, so Connect and Disconnect can call this while already
            // holding it.
            lock (_CallbackList)
            foreach (KeyValuePair<IDatabaseHostCallBack, Client> kv in _CallbackList)
                if (kv.Value.Active)
                    Count++;

            return Count;
        }

        /// <summary>
        /// Removes the entry entirely, unlike InactiveClient, and logs how many active clients
        /// remain.
        /// </summary>
        void Disconnect(IDatabaseHostCallBack client)
        {
            lock (_CallbackList)
            if (_CallbackList.ContainsKey(client))
            {                
                string T = _CallbackList[client].Name;
                _CallbackList.Remove(client);
                Log.Add(T + " kilépett. Összesen " + CountActiveClient().ToString() + " DataBase kliens van.");
            }
        }
        #endregion


        #region --  KOKIRLIST CHECK  --
        public int KOKIRListPolling()
        {
            return stKOKIRListPolling(true);
        }

        //  Event KOKIRLista ellenőrzésére szolgáló jelző
        public static event dbhEventHandler KOKIRListPollingEvent;

        //  Event kezelése
        protected static void RaiseKOKIRListPollingEvent()
        {            
            if (KOKIRListPollingEvent != null)
                KOKIRListPollingEvent.BeginInvoke(new EventArgs(), null, null);
        }
        //  KOKIRList állapotának beállítása
        static void _KOKIRListPollingStatusChanged(IDatabaseHostCallBack caller, bool Active)
        {            
            KokirListStatus = Active;
        }

        //  Timer Event - KOKIRListPolling Timer ellenőrzése
        static void KOKIRListTimerExecute(object state)
        {
            KOKIRListTimer.Dispose();
            KOKIRListTimer = null;
            stKOKIRListPolling(false);
        }

        // KOKIRList ellenőrzése
        static int KokirListTime = 0;
        static bool KokirListStatus = false;
        static System.Threading.Timer KOKIRListTimer = null;

        /// <summary>
        /// Returns the seconds left in the current polling window. Elapsed time is clamped to
        /// KOKIR_MAXPOLLING_TIME and subtracted from it. With a maximum of 60 and 20 seconds
        /// elapsed, it returns 40.
        /// </summary>
        public static int stKOKIRListPolling(bool QuestionNow)
        {            
            int Time = (int)((TimeSpan)(DateTime.Now - KOKIRListLastTime)).TotalSeconds;
            if (Time > wcfDatabase.KOKIR_MAXPOLLING_TIME)
                Time = wcfDatabase.KOKIR_MAXPOLLING_TIME;
            Time = wcfDatabase.KOKIR_MAXPOLLING_TIME - Time * 1;

            if (QuestionNow)
            {
                // A request while a timer is already running falls through and just reports the
                // remaining time.
                if (KOKIRListTimer == null)
                {
                    // A new window marks the status inactive, asynchronously, and starts a
                    // one-shot timer. The maximum is converted to milliseconds, and a period of -1
                    // means the timer does not repeat.
                    new NotifyKOKIRListPollingStatusChangedDelegate(_KOKIRListPollingStatusChanged).BeginInvoke(null, false, null, null);
                    KOKIRListTimer = new System.Threading.Timer(new System.Threading.TimerCallback(KOKIRListTimerExecute), null, (int)(wcfDatabase.KOKIR_MAXPOLLING_TIME * 1e3), -1);
                    KOKIRListLastTime = DateTime.Now;
                    RaiseKOKIRListPollingEvent();
                    KokirListTime = wcfDatabase.KOKIR_MAXPOLLING_TIME;
                    return wcfDatabase.KOKIR_MAXPOLLING_TIME;
                }
            }
            else
                new NotifyKOKIRListPollingStatusChangedDelegate(_KOKIRListPollingStatusChanged).BeginInvoke(null, true, null, null);
            KokirListTime = Time;
            return Time;
        }
        #endregion
        #region --  IDatabaseHost  --
        public DatabaseHost()
        {
        }

        /// <summary>
        /// Kliens bejelentkezése az adatbázis szerverhez
        /// </summary>
        public void Connect(string Name)
        {
            // The callback channel identifies the session's client. It is the key used for
            // registration.
            IDatabaseHostCallBack calbackchannel = OperationContext.Current.GetCallbackChannel<IDatabaseHostCallBack>();
            lock (_CallbackList)
            if (!_CallbackList.ContainsKey(calbackchannel))
            {                
                // Only the first Connect records the name. When another method's Connect("") comes
                // first, the client is registered with an empty name.
                _CallbackList.Add(calbackchannel, new Client(Name));
                Log.Add("{0} csatlakozott. Összesen {1} kliens van.", Name, CountActiveClient());
            }
            else if (!_CallbackList[calbackchannel].Active)
            {
                _CallbackList[calbackchannel].Active = true;
                Log.Add("{0} aktív.", _CallbackList[calbackchannel].Name);
            }
        }

        public void Disconnect()
        {
            IDatabaseHostCallBack calbackchannel = OperationContext.Current.GetCallbackChannel<IDatabaseHostCallBack>();
            Disconnect(calbackchannel);            
        }

        public DatabaseConnection GetDatabaseAddress()
        {
            Connect("");
            return DatabaseAddress;
        }

        public DatabaseConnection GetAT2DatabaseAddress()
        {
            Connect("");
            return AT2DatabaseAddress;
        }

        public ulong GetHardwarekeyID()
        {
            Connect("");
            return hardwarekey.ID;
        }

        public int GetDistributorID()
        {
            Connect("");
            return hardwarekey.DistributorID;
        }

        /// <summary>
        /// Adding an ID already on the tray counts as a change: its version is incremented and its
        /// backups are rewritten. Otherwise the new ID is added, announced as Added and backed up
        /// as a zip. All of this runs under the tray lock, so other sessions wait for the backups.
        /// </summary>
        public static Worksheet stWorksheetIDAdd(string WorksheetID)
        {            
            lock (Worksheets)
            {
            if (Worksheets.ContainsKey(WorksheetID))
            {
                stWorksheetIDChange(WorksheetID);
                return Worksheets[WorksheetID];
            }
            Log.Add("[A következő munkalap felkerült a tálcára: {0}]", WorksheetID);
            Worksheet worksheet = new Worksheet(WorksheetID);            
            Worksheets.Add(WorksheetID, worksheet);            
            NotifyWorksheetChanged(worksheet, WorksheetAction.Added);
            BackupWorksheetToZip(WorksheetID);
            return Worksheets[WorksheetID];
            }
        }

        public Worksheet WorksheetIDAdd(string WorksheetID)
        {
            Connect("");
            return stWorksheetIDAdd(WorksheetID);
        }

        public static bool stWorksheetIDRemove(string WorksheetID)
        {            
            lock (Worksheets)
            {
            // Removing an absent ID is not an error; the result is true in every case.
            if (!Worksheets.ContainsKey(WorksheetID)) return true;
            Log.Add("[A következő munkalap lekerült a tálcáról: {0}]", WorksheetID);
            Worksheet worksheet = Worksheets[WorksheetID];
            Worksheets.Remove(WorksheetID);                 
            NotifyWorksheetChanged(worksheet, WorksheetAction.Removed);
            return true;
            }
        }

        public bool WorksheetIDRemove(string WorksheetID)
        {
            Connect("");
            return stWorksheetIDRemove(WorksheetID);
        }

        public static void stWorksheetIDChange(string WorksheetID)
        {                        
            lock (Worksheets)
            {
            // Unknown IDs are ignored, so no version bump, notification or backup happens.
            if (!Worksheets.ContainsKey(WorksheetID))
            {
                return;
            }
            Log.Add("[A következő munkalap módosult: {0}]", WorksheetID);
            // The version is what GetStatus reports, letting clients tell whether their copy is
            // stale.
            Worksheets[WorksheetID].IncrementVersion();
            NotifyWorksheetChanged(Worksheets[WorksheetID], WorksheetAction.Changed);
            BackupWorksheetToZip(WorksheetID);
            BackupLastMeasureToHtml(WorksheetID);
            }
        }

        /// <summary>
        /// Writes {ID}.zip with a single UTF-8 entry {ID}.xml holding the stored MUNKALAP. Any
        /// previous archive is deleted first. If no connection is available, nothing is written.
        /// </summary>
        private static void BackupWorksheetToZip(string WorksheetID) // Adatbázisban lévő munkalap mentése zip-be
        {
            IBaseX BaseX = CreateBaseX();
            try
            {
                if (BaseX == null)
                    return;
                string backupPathDB = App.ExeDir + "\\_Backup\\database";
                string zipPath = backupPathDB + "\\" + WorksheetID + ".zip";
                // An ID that would place the file outside the backup folder, such as one
                // containing "..\", makes the method return without writing.
                if (!IsInsideFolder(backupPathDB, zipPath))
                    return;
                Directory.CreateDirectory(backupPathDB);
                try { File.Delete(zipPath); }
                catch { }

                Ionic.Zip.ZipFile BackupZip = new Ionic.Zip.ZipFile(zipPath);
                // The archive password is taken from App.IamVIP.
                BackupZip.Password = App.IamVIP;
                BackupZip.AddEntry(WorksheetID + ".xml", System.Text.Encoding.UTF8.GetBytes(BaseX.QueryToXml("ROOT/MUNKALAP[@AZONOSITO = '{0}']", QueryValue(WorksheetID))[0].DocumentElement.OuterXml));
                BackupZip.Save();
            }
            finally
            {
                if (BaseX != null)
                    BaseX.Close();
            }
        }
        
        /// <summary>
        /// Saves an HTML certificate for the newest measurement of the last examination. Any
        /// failure is swallowed, so a change is never blocked by the backup.
        /// </summary>
        private static void BackupLastMeasureToHtml(string WorksheetID) // Legutóbbi vizsgálat mentése html-be
        {
            IBaseX BaseX = CreateBaseX();
            try
            {
                string backupPath = App.ExeDir + "\\_Backup\\measures";
                Directory.CreateDirectory(backupPath);


                XmlDocument ActualWorksheet = BaseX.QueryToXml("ROOT/MUNKALAP[@AZONOSITO = '{0}']", QueryValue(WorksheetID))[0];
                // Removing the first VIZSGALAT until one remains leaves only the last examination.
                while (ActualWorksheet.SelectNodes("MUNKALAP/VIZSGALATOK/VIZSGALAT").Count > 1)
                {
                    ActualWorksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK").RemoveChild(ActualWorksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[1]"));
                }
                XmlNodeList meresek = ActualWorksheet.SelectNodes("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/*/*/MERES");
                if (meresek.Count > 0)
                {
                    System.Xml.XmlNode Last = null;
                    foreach (XmlNode q in meresek)
                    {

                        // The latest KELT wins; with equal dates, the earlier node in document
                        // order is kept.
                        if (Last == null || DateTime.Parse(q.Attributes["KELT"].Value) > DateTime.Parse(Last.Attributes["KELT"].Value))
                            Last = q;
                    }

                    if (Last != null)
                    {
                        // Every other MERES node is removed, so the stylesheet sees exactly one
                        // measurement.
                        foreach (XmlNode Measure in meresek)
                            if (Measure != Last)
                                Measure.ParentNode.RemoveChild(Measure);


                        string xml = ActualWorksheet.DocumentElement.OuterXml;
                        // The placeholder in the stylesheet is filled with the ORAPERC_BEKAPCSOL
                        // value from the non-default KONFIG.
                        string xslt = frmMain.certXslt.Replace("[dateBoundaryPlaceholder]", BaseX.QueryToStr("data(ROOT/KONFIG[@AZONOSITO != 'default']/GLOBALIS/KOKIR/ORAPERC_BEKAPCSOL/@ERTEK)")[0]);
                        string html = TransformXMLToHTML(xml, xslt);
                        DateTime mdate = DateTime.Parse(Last.Attributes["KELT"].Value);
                        // The time of day in seconds, padded to six digits. Example: 10:30:15
                        // gives 37815, which becomes "037815". With ID "42" the file is
                        // cert.000042.037815.html.
                        string mdateS = (mdate.Hour * 3600 + mdate.Minute * 60 + mdate.Second).ToString().PadLeft(6, '0');
                        WorksheetID = WorksheetID.PadLeft(6, '0');
                        string htmlPath = backupPath + "\\cert." + WorksheetID + "." + mdateS + ".html";
                        if (!IsInsideFolder(backupPath, htmlPath))
                            return;
                        File.WriteAllText(htmlPath, html);

                        Log.Add("Tanúsítvány biztonsági mentés elkészült: cert.{0}.{1}.html", WorksheetID, mdateS);
                    }
                }
            }
            catch { }
            finally
            {
                if (BaseX != null)
                    BaseX.Close();
            }
        }        

        private static bool IsInsideFolder(string folder, string path)
        {
            // The trailing separator stops a sibling such as "database2" from passing as inside
            // "database". Both separators count as one (Mono with MONO_IOMAP turns '\\' into '/').
            string baseFull = Path.GetFullPath(folder).Replace('\\', '/').TrimEnd('/') + "/";
            return Path.GetFullPath(path).Replace('\\', '/').StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Compiles the stylesheet from the string on every call, then returns the transformation
        /// output as a string.
        /// </summary>
        public static string TransformXMLToHTML(string inputXml, string xsltString)
        {
            System.Xml.Xsl.XslCompiledTransform transform = new System.Xml.Xsl.XslCompiledTransform();
            using (System.Xml.XmlReader reader = System.Xml.  XmlReader.Create(new System.IO.StringReader(xsltString)))
            {
                transform.Load(reader);
            }
            System.IO.StringWriter results = new System.IO.StringWriter();
            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(inputXml)))
            {
                transform.Transform(reader, null, results);
            }
            return results.ToString();
        }

        public void WorksheetIDChange(string WorksheetID)
        {
            Connect("");
            stWorksheetIDChange(WorksheetID);
        }

        public static Worksheet[] stWorksheetIDCollection()
        {
            // A snapshot array is returned, so callers can enumerate it without holding the lock.
            lock (Worksheets) return Worksheets.Values.ToArray();
        }

        public Worksheet[] WorksheetIDCollection()
        {
            Connect("");
            return stWorksheetIDCollection();
        }

        /// <summary>
        /// Stores the MUNKALAP under a new ID and puts it on the tray; returns the new ID.
        /// </summary>
        public int WorksheetXmlAdd(string WorksheetXml)
        {
            Connect("");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(WorksheetXml);
            IBaseX BaseX = CreateBaseX();
            try
            {
                // The supplied AZONOSITO is replaced by a newly generated ID before the insert.
                int ID = AT3DB_Access.GenerateNewWorksheetID(BaseX);
                doc.DocumentElement.SetAttribute("AZONOSITO", ID.ToString());
                BaseX.Query("insert node {0} into ROOT", doc.DocumentElement.OuterXml);
                // Adding to the tray also saves the .wsl file, raises Added and writes the zip
                // backup.
                stWorksheetIDAdd(ID.ToString());
                return ID;
            }
            finally
            {
                if (BaseX != null)
                    BaseX.Close();
            }
        }

        public bool WorksheetXmlRemove(string WorksheetXml)
        {
            Connect("");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(WorksheetXml);
            // Only the AZONOSITO attribute is read. The worksheet is taken off the tray but stays
            // in the database.
            return stWorksheetIDRemove(doc.DocumentElement.GetAttribute("AZONOSITO"));
        }

        /// <summary>
        /// The stored MUNKALAP XML of every worksheet on the tray.
        /// </summary>
        public string[] WorksheetXmlCollection()
        {
            Connect("");
            Worksheet[] worksheets = stWorksheetIDCollection();
            // An empty tray returns at once without opening a database connection.
            if (worksheets.Length == 0)
                return new string[0];
            IBaseX BaseX = CreateBaseX();
            try
            {
                XmlDocument[] docs = BaseX.QueryToXml("ROOT/MUNKALAP[@AZONOSITO = ({0})]", worksheets.IDlist());
                return docs == null ? new string[0] : docs.Select(d => d.DocumentElement.OuterXml).ToArray();
            }
            finally
            {
                if (BaseX != null)
                    BaseX.Close();
            }
        }
        #endregion

        #region Valami

        /// <summary>
        /// Change counters reported in GetStatus as CONFIG_NO and KOKIR_DICTIONARY_NO.
        /// </summary>
        static int ConfigNumber = 0;
        static int KokirDictionaryNumber = 0;

        public void NotifyConfigChanged()
        {
            RaiseConfigChanged();
        }

        public void WorksheetSendToKOKIR(string WorksheetID)
        {
            RaiseWorksheetToKOKIREvent(WorksheetID);
        }

        static bool stIsHKRtestPrevious = false;

        public static bool stIsHKRtest()
        {
            bool IsHKRtest = false;

            if (frmMain.IsKOKIRTeszt)
                IsHKRtest = true;

            // The event fires only when the flag flips. Since the previous value starts false, a
            // first call that returns true raises it.
            if (IsHKRtest != stIsHKRtestPrevious)
            {
                stIsHKRtestPrevious = IsHKRtest;
                RaiseIsHKRtesztChangedEvent();
            }

            return IsHKRtest;
        }

        public bool IsHKRtest()
        {
            return stIsHKRtest();
        }

        public static event dbhEventHandler IsHKRtesztChangedEvent;
        protected static void RaiseIsHKRtesztChangedEvent()
        {
            if (IsHKRtesztChangedEvent != null)
                IsHKRtesztChangedEvent.BeginInvoke(new EventArgs(), null, null);
        }

        #endregion

        #region --  STATUS CHECK  --
        //  Állapot lekérdezése   
        public string GetStatus(string Params)
        {
            XmlExtendedDocument par = new XmlExtendedDocument();
            bool checkKOKIRListPolling = false;
            try
            {
                par.LoadXml(Params);
                // Expects XML such as <PARAMS KOKIR_LIST_POLLING="true"/>. Malformed or missing
                // input leaves polling off.
                bool.TryParse(par.GetAttributeValue("PARAMS/@KOKIR_LIST_POLLING"), out checkKOKIRListPolling);
            }
            catch {}

            if (checkKOKIRListPolling) //KOKIRList
                KOKIRListPolling();

            XmlExtendedDocument xml = new XmlExtendedDocument();

            XmlExtendedElement e_Worksheets = (XmlExtendedElement)xml.AddNodeWithPath("DATABASE_STATUS/WORKSHEETS");

            try
            {
                // The tray is read under the lock that other sessions take to modify it. An
                // enumeration failure just yields a partial WORKSHEETS list.
                lock (Worksheets)
                foreach (Worksheet worksheet in Worksheets.Values)
                {
                    // [new()] creates a WORKSHEET element, and [last()] on the next line puts
                    // VERSION on that same element.
                    e_Worksheets.AddNodeWithPath("WORKSHEET[new()]/@ID", worksheet.ID);
                    e_Worksheets.AddNodeWithPath("WORKSHEET[last()]/@VERSION", worksheet.Version);
                }
            }
            catch { }

            // KOKIR_LIST reports the seconds left and the status from the latest polling
            // calculation.
            xml.AddNodeWithPath("DATABASE_STATUS/KOKIR_LIST[new()]/@TIME", KokirListTime);
            xml.AddNodeWithPath("DATABASE_STATUS/KOKIR_LIST[last()]/@STATUS", KokirListStatus);
            xml.AddNodeWithPath("DATABASE_STATUS/@CONFIG_NO", ConfigNumber);
            xml.AddNodeWithPath("DATABASE_STATUS/@KOKIR_DICTIONARY_NO", KokirDictionaryNumber);
            xml.AddNodeWithPath("DATABASE_STATUS/@DATABASE", DatabaseAddress.Database);            
            xml.AddNodeWithPath("DATABASE_STATUS/@DATASOURCE", DatabaseAddress.DataSource);
            // The AT2 fields are always sent as empty strings.
            xml.AddNodeWithPath("DATABASE_STATUS/@AT2_DATABASE", "");
            xml.AddNodeWithPath("DATABASE_STATUS/@AT2_DATASOURCE", "");            
            xml.AddNodeWithPath("DATABASE_STATUS/@HWKEY_ID", hardwarekey.ID);
            xml.AddNodeWithPath("DATABASE_STATUS/@HWKEY_DISTRIBUTOR", hardwarekey.DistributorID);
            // Calling stIsHKRtest here can also raise IsHKRtesztChangedEvent if the flag has
            // changed.
            xml.AddNodeWithPath("DATABASE_STATUS/@IS_HKR_TEST", stIsHKRtest());
            return xml.DocumentElement.OuterXml;
        }
        #endregion
    }
}
