/*
 * Keeps a client-side picture of the host database service's status and turns changes in it into
 * events. A background thread polls GetStatus over net.tcp every 500 ms. It diffs each new reply
 * against the previous one and posts worksheet add/change/remove, config, dictionary and KOKIR
 * list-status notifications to the chosen SynchronizationContext. The latest reply is kept in
 * StatusXml under StatusXmlLock, and the public getters read from it. Worksheet and config
 * commands go to the host fire-and-forget on thread-pool delegates, each with its own short-lived
 * client. Name and the KOKIR polling flag are handed from callers to the polling thread under
 * ParamsLock.
 */
using VelteRa3.Utility.DatabaseGateway;
using EldaTo.Log;
using EldaTo.Toolbox;
using EldaTo.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;

namespace VelteRa3.Utility
{
    /// <summary>
    /// WCF callbacks on this instance are not marshalled to the captured context; everything that
    /// must reach the context thread is posted explicitly with Context.Post below.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class wcfDatabase : wcfBase, DatabaseServiceCallback
    {
        public delegate void DisconnectEventHandler(object sender, EventArgs e);
        public static SynchronizationContext UIContext = null;
        private static wcfDatabase _Instance = null;
        private delegate void wcfCallDelegate(string ID);
        public static int KOKIR_MAXPOLLING_TIME = 60; // sec
        /// <summary>
        /// The context is chosen in order: the argument, then the constructing thread's current
        /// context, then the static UIContext. If all three are null, Context stays null, and the
        /// Post-based notifications need it non-null.
        /// </summary>
        private wcfDatabase(SynchronizationContext Context)
        {
            if (Context == null)
            {
                this.Context = SynchronizationContext.Current;
            }
            else
            {
                this.Context = Context;
            }
            if (this.Context == null)
            {
                this.Context = UIContext;
            }
            // The endpoint is built from HostIP once, so a later change of HostIP affects only
            // instances created afterwards.
            AT3HostAddress = new EndpointAddress("net.tcp://" + HostIP + ":8000/Database");

            AT3Binding = new NetTcpBinding();
            // The binding uses a reliable session and no transport security, with 10 s
            // open/receive/send timeouts and a 5 s close timeout. Every client this class creates
            // shares it.
            AT3Binding.ReliableSession.Enabled = true;
            AT3Binding.Security.Mode = SecurityMode.None;
            AT3Binding.OpenTimeout = new TimeSpan(0, 0, 10);
            AT3Binding.ReceiveTimeout = new TimeSpan(0, 0, 10);
            AT3Binding.SendTimeout = new TimeSpan(0, 0, 10);
            AT3Binding.CloseTimeout = new TimeSpan(0, 0, 5);

            Log.Add("Create wcfDatabase on endpoint: {0}", AT3HostAddress.Uri.ToString());

            // This synchronous first fetch fills StatusXml and IsConnected before the constructor
            // returns, so the getters have data before the first poll. It does not set
            // DatabaseHostStatus, so the first poll still diffs against an empty status.
            InitStatusXml();

            // Each construction bumps the shared static counter, and the instance keeps the value
            // it was given.
            globalteszt++;
            localteszt = globalteszt;

            // The polling thread starts only after the endpoint, binding and initial status are
            // ready, because Execute uses them straight away. As a background thread it does not
            // keep the process alive.
            HostPolling = new Thread(Execute);
            HostPolling.IsBackground = true;
            HostPolling.Start();
        }

        /// <summary>
        /// Drops the cached singleton and builds a new one straight away through Instance. This
        /// gives it a new endpoint and a new polling thread. The previous object is left as it was.
        /// </summary>
        public static void ResetInstance()
        {
            _Instance = null;
            if (Instance == null)
            {
                throw new Exception("wcfDatabase null hiba");
            }
        }


        /// <summary>
        /// Created lazily on first access with a null context, so the thread that first reads
        /// Instance decides the Context (its current context or UIContext).
        /// </summary>
        public static wcfDatabase Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new wcfDatabase(null);
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Builds an independent instance outside the singleton, with its own polling thread and
        /// connection state, posting to the given context.
        /// </summary>
        public static wcfDatabase GetNewInstance(SynchronizationContext Context)
        {
            return new wcfDatabase(Context);
        }

        private int localteszt;


        private static int globalteszt = 1;

        private EndpointAddress AT3HostAddress;
        private NetTcpBinding AT3Binding;
        private Thread HostPolling;

        private string DatabaseHostStatus = "";

        private string _Name = "";
        private string Name
        {
            get
            {
                lock (ParamsLock)
                {
                    return _Name;
                }
            }
            set
            {
                lock (ParamsLock)
                {
                    _Name = value;
                }
            }
        }

        private bool _KokirListPolling;

        /// <summary>
        /// One-shot request flag. KOKIRListPolling() sets it, the next successful poll sends it,
        /// and the polling thread then clears it.
        /// </summary>
        private bool KokirListPolling
        {
            get
            {
                lock (ParamsLock)
                {
                    return _KokirListPolling;
                }
            }
            set
            {
                lock (ParamsLock)
                {
                    _KokirListPolling = value;
                }
            }
        }


        #region CallBack functions
        private bool _IsConnected = false;

        /// <summary>
        /// The name is stored even when already connected, so later polls carry it. Only a
        /// false-to-true transition here raises ConnectEvent, and it is raised synchronously on the
        /// caller's thread, not posted.
        /// </summary>
        public bool Connect(string Name)
        {
            this.Name = Name;
            if (!IsConnected)
            {
                InitStatusXml();
                if (IsConnected)
                {
                    RaiseConnectEvent();
                }
            }
            return IsConnected;
        }

        /// <summary>
        /// The flag is cleared on the context thread. Only the call that finds it true raises
        /// DisconnectEvent, so a run of failed polls gives one event. The handler runs inside the
        /// lock; a lock is re-entrant, so handlers may read IsConnected.
        /// </summary>
        public void Disconnect()
        {
            SendOrPostCallback DisconnectCallBack = (state) =>
            {
                lock (_IsConnectedLock)
                {
                    if (_IsConnected)
                    {
                        _IsConnected = false;
                        RaiseDisconnectEvent();
                    }
                }
            };
            Context.Post(DisconnectCallBack, null);
        }

        public bool IsConnected
        {
            get
            {
                lock (_IsConnectedLock)
                {
                    return _IsConnected;
                }
            }
        }

        /// <summary>
        /// Uses a separate short-lived client with an empty parameter string. IsConnected becomes
        /// true as soon as Open succeeds, and the outer catch turns it back to false if GetStatus
        /// fails.
        /// </summary>
        private void InitStatusXml()
        {
            DatabaseServiceClient client = null;
            try
            {
                client = new DatabaseServiceClient(new InstanceContext(this), AT3Binding, AT3HostAddress);
                Log.Add("Create DatabaseServiceClient on address: {0}", AT3HostAddress.Uri.ToString());
                client.Open();
                lock (_IsConnectedLock)
                {
                    _IsConnected = true;
                }

                string XmlString = client.GetStatus("");
                lock (StatusXmlLock)
                {
                    // A reply that cannot be parsed leaves the previous StatusXml in place while
                    // IsConnected stays true.
                    try
                    {
                        StatusXml.LoadXml(XmlString);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add(ex);
                lock (_IsConnectedLock)
                {
                    _IsConnected = false;
                }

            }
            // Close runs on both paths. The empty catch also absorbs the case where the client
            // constructor threw and client is still null.
            try
            {
                client.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The last status document received, read by the getters; it is guarded by StatusXmlLock.
        /// StatusParamXml, by contrast, is touched only by the polling thread.
        /// </summary>
        private XmlExtendedDocument StatusXml = new XmlExtendedDocument();
        private XmlExtendedDocument StatusParamXml = new XmlExtendedDocument();
        private object StatusXmlLock = new object();

        private object ParamsLock = new object();
        /// <summary>
        /// While true, the next CONFIG_NO difference is swallowed instead of raising
        /// ConfigChangedEvent. It starts true, and RaiseConfigChangedToHost sets it true again.
        /// </summary>
        private bool ConfigChangedFirstRun = true;

        private static object _IsSuspendedLock = new object();
        /// <summary>
        /// Static, so suspending affects every instance. While it is set the polling loop keeps its
        /// open client but sends no requests and keeps sleeping 500 ms.
        /// </summary>
        private static Boolean _IsSuspended = false;
        public static Boolean IsSuspended
        {
            get
            {
                lock (_IsSuspendedLock)
                {
                    return _IsSuspended;
                }
            }
            set
            {
                lock (_IsSuspendedLock)
                {
                    _IsSuspended = value;
                }
            }
        }

        private object _IsConnectedLock = new object();

        /// <summary>
        /// The outer loop reconnects, and the inner loop polls on one open client until something
        /// throws. After a failure the client is closed, the loop waits 1 s and opens a new client.
        /// The cycle repeats until the thread is aborted.
        /// </summary>
        private void Execute()
        {
            DatabaseServiceClient client = null;
            while (true)
            {
                try
                {
                    client = new DatabaseServiceClient(new InstanceContext(this), AT3Binding, AT3HostAddress);
                    client.Open();
                    while (true)
                    {
                        if (IsSuspended == false)
                        {
                            // Both attributes are rewritten on every poll, so the request always
                            // carries the current Name and flag value.
                            StatusParamXml.AddNodeWithPath("PARAMS/@NAME", Name);
                            StatusParamXml.AddNodeWithPath("PARAMS/@KOKIR_LIST_POLLING", KokirListPolling);
                            string Params = StatusParamXml.InnerXml;
                            string XmlString = client.GetStatus(Params);
                            // Cleared only after GetStatus returned. If the call throws, the flag
                            // survives and is sent again after reconnecting.
                            KokirListPolling = false;
                            // Only a textual change in the raw reply triggers the diff. Identical
                            // replies cost one string comparison.
                            if (XmlString != DatabaseHostStatus)
                            {
                                RaiseStatusXmlChangedEvent(XmlString);
                            }
                            lock (_IsConnectedLock)
                            {
                                _IsConnected = true;
                            }
                        }
                        Thread.Sleep(500);
                    }
                }
                catch (Exception ex)
                {
                    // On abort the loop ends. The finally still closes the client before the
                    // thread exits.
                    if (ex is ThreadAbortException)
                    {
                        break;
                    }
                    Disconnect();
                    // Diffing against an empty status reports every known worksheet as removed and
                    // clears DatabaseHostStatus. After reconnecting, the first reply reports them
                    // all as added again.
                    RaiseStatusXmlChangedEvent("");
                }
                finally
                {
                    try
                    {
                        client.Close();
                    }
                    catch
                    {
                    }
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Runs on the polling thread. Both texts are parsed into fresh documents, so unparsable or
        /// empty text behaves as an empty status. StatusXml is replaced only when the new text
        /// parses. Each kind of change is posted to Context separately.
        /// </summary>
        private void RaiseStatusXmlChangedEvent(string newStatusXML)
        {
            XmlExtendedDocument origXml = new XmlExtendedDocument();
            if (DatabaseHostStatus != "")
            {
                try
                {
                    origXml.LoadXml(DatabaseHostStatus);
                }
                catch
                {
                }
            }
            XmlExtendedDocument newXml = new XmlExtendedDocument();

            if (newStatusXML != "")
            {
                try
                {
                    newXml.LoadXml(newStatusXML);
                    lock (StatusXmlLock)
                    {
                        StatusXml.LoadXml(newStatusXML);
                    }
                }
                catch
                {
                }
            }
            // Stored before the comparisons, so the next poll compares against this reply even if
            // a notification below fails.
            DatabaseHostStatus = newStatusXML;
            // Example: CONFIG_NO going from 5 to 6 calls ConfigChanged. So does a change to or
            // from a missing attribute, as on the first poll or after a disconnect.
            if (newXml.GetAttributeValue("DATABASE_STATUS/@CONFIG_NO") != origXml.GetAttributeValue("DATABASE_STATUS/@CONFIG_NO"))
            {
                ConfigChanged();
            }
            if (newXml.GetAttributeValue("DATABASE_STATUS/@KOKIR_DICTIONARY_NO") != origXml.GetAttributeValue("DATABASE_STATUS/@KOKIR_DICTIONARY_NO"))
            {
                KokirDictionaryChanged();
            }
            if (newXml.GetAttributeValue("DATABASE_STATUS/KOKIR_LIST/@STATUS") != origXml.GetAttributeValue("DATABASE_STATUS/KOKIR_LIST/@STATUS"))
            {
                bool IsActive = false;
                // Any STATUS text other than a parsable boolean, including a missing one, is
                // reported as inactive.
                bool.TryParse(newXml.GetAttributeValue("DATABASE_STATUS/KOKIR_LIST/@STATUS"), out IsActive);
                KOKIRListPollingStatusChanged(IsActive);
            }

            // Worksheets are matched by ID. Example: old {A v1, B v2}, new {A v2, C v1} gives A
            // changed and C added here, and B removed in the second loop.
            foreach (XmlExtendedElement newWORKSHEETS in newXml.SelectNodes("DATABASE_STATUS/WORKSHEETS/WORKSHEET"))
            {
                XmlExtendedElement origWORKSHEETS = origXml.SelectSingleNode(string.Format("DATABASE_STATUS/WORKSHEETS/WORKSHEET[@ID ='{0}']", newWORKSHEETS.GetAttributeValue("@ID"))) as XmlExtendedElement;
                if (origWORKSHEETS == null)
                {
                    // új munkalap
                    WorksheetAdded(WorksheetToEvent(newWORKSHEETS));
                }
                else
                {
                    // Versions are compared as text, so "3" and "03" count as a change.
                    if (origWORKSHEETS.GetAttributeValue("@VERSION") != newWORKSHEETS.GetAttributeValue("@VERSION"))
                    {
                        WorksheetChanged(WorksheetToEvent(newWORKSHEETS));
                    }
                }
            }
            // The second pass finds IDs present only in the old status; those are reported as
            // removed.
            foreach (XmlExtendedElement origWORKSHEETS in origXml.SelectNodes("DATABASE_STATUS/WORKSHEETS/WORKSHEET"))
            {
                XmlExtendedElement newWORKSHEETS = newXml.SelectSingleNode(string.Format("DATABASE_STATUS/WORKSHEETS/WORKSHEET[@ID ='{0}']", origWORKSHEETS.GetAttributeValue("@ID"))) as XmlExtendedElement;
                if (newWORKSHEETS == null)
                {
                    // már nem létezik
                    WorksheetRemoved(WorksheetToEvent(origWORKSHEETS));
                }
            }
        }

        /// <summary>
        /// Copies ID and VERSION into a gateway Worksheet for posting. A missing or non-numeric
        /// VERSION becomes 0.
        /// </summary>
        private VelteRa3.Utility.DatabaseGateway.Worksheet WorksheetToEvent(XmlExtendedElement WORKSHEET)
        {
            var res = new VelteRa3.Utility.DatabaseGateway.Worksheet { ID = WORKSHEET.GetAttributeValue("@ID") };
            int Version = 0;
            int.TryParse(WORKSHEET.GetAttributeValue("@VERSION"), out Version);
            res.Version = Version;
            return res;
        }


        #region connect
        /// <summary>
        /// The only event raised synchronously on the calling thread, from Connect. It uses the
        /// disconnect delegate type.
        /// </summary>
        public event DisconnectEventHandler ConnectEvent;
        protected virtual void RaiseConnectEvent()
        {
            if (ConnectEvent != null) ConnectEvent(this, new EventArgs());
        }
        #endregion

        #region disconnect
        public event DisconnectEventHandler DisconnectEvent;
        protected virtual void RaiseDisconnectEvent()
        {
            if (DisconnectEvent != null) DisconnectEvent(this, new EventArgs());
        }
        #endregion

        #region Private size_changed_event
        #region Worksheet add
        public delegate void WorksheetAddEventHandler(object sender, WorksheetEventArgs e);
        public event WorksheetAddEventHandler WorksheetAddEvent;
        protected virtual void RaiseWorksheetAddEvent(Worksheet worksheet)
        {
            if (WorksheetAddEvent != null) WorksheetAddEvent(this, new WorksheetEventArgs(worksheet));
        }
        #endregion
        #region Worksheet change
        public delegate void WorksheetChangeEventHandler(object sender, WorksheetEventArgs e);
        public event WorksheetChangeEventHandler WorksheetChangeEvent;
        protected virtual void RaiseWorksheetChangeEvent(Worksheet worksheet)
        {
            if (WorksheetChangeEvent != null) WorksheetChangeEvent(this, new WorksheetEventArgs(worksheet));
        }
        #endregion
        #region Worksheet remove
        public delegate void WorksheetRemoveEventHandler(object sender, WorksheetEventArgs e);
        public event WorksheetRemoveEventHandler WorksheetRemoveEvent;
        protected virtual void RaiseWorksheetRemoveEvent(Worksheet worksheet)
        {
            if (WorksheetRemoveEvent != null) WorksheetRemoveEvent(this, new WorksheetEventArgs(worksheet));
        }
        #endregion
        #region Private config changed event
        /// <summary>
        /// Within this class the name EventHandler refers to this nested delegate, not
        /// System.EventHandler.
        /// </summary>
        public delegate void EventHandler(object sender, EventArgs e);
        public event EventHandler ConfigChangedEvent;
        protected virtual void RaiseConfigChangedEvent()
        {
            if (ConfigChangedEvent != null) ConfigChangedEvent(this, new EventArgs());
        }
        #endregion

        #region Private Kokir Dictionary changed event
        public delegate void KokirDictionaryChangedEventHandler(object sender, EventArgs e);
        public event KokirDictionaryChangedEventHandler KokirDictionaryChangedEvent;
        protected virtual void RaiseKokirDictionaryChangedEvent()
        {
            if (KokirDictionaryChangedEvent != null) KokirDictionaryChangedEvent(this, new EventArgs());
        }
        #endregion

        /// <summary>
        /// The ini file in the application's base directory takes precedence only when both
        /// DATABASE/IP and DATABASE/FILE are non-empty. Any error reading it falls back to the
        /// DATASOURCE and DATABASE attributes of the last status, or null if that throws.
        /// </summary>
        public DatabaseConnection DatabaseAddress
        {
            get
            {
                /* 20221212 felülbírálja, ha van VelteRa3.ini file-ban megadva a háttértár
                 */
                try
                {
                    string IniFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelteRa3.ini");
                    if (File.Exists(IniFilePath))
                    {
                        IniFile Ini = new IniFile(IniFilePath);
                        string DatabaseIP = Ini.GetString("DATABASE", "IP", "");
                        string DatabaseFile = Ini.GetString("DATABASE", "FILE", "");
                        if (DatabaseIP != "" && DatabaseFile != "")
                        {
                            return new DatabaseConnection(DatabaseIP, DatabaseFile);
                        }
                    }
                }
                catch
                {

                }

                lock (StatusXmlLock)
                {
                    try
                    {
                        return new DatabaseConnection(StatusXml.GetAttributeValue("DATABASE_STATUS/@DATASOURCE"), StatusXml.GetAttributeValue("DATABASE_STATUS/@DATABASE"));
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
        }


        /// <summary>
        /// -1 whenever the attribute is missing or not an int, including before any status was
        /// loaded.
        /// </summary>
        public int DistributorID
        {
            get
            {
                lock (StatusXmlLock)
                {
                    try
                    {
                        return int.Parse(StatusXml.GetAttributeValue("DATABASE_STATUS/@HWKEY_DISTRIBUTOR"));
                    }
                    catch
                    {
                        return -1;
                    }
                }
            }
        }

        /// <summary>
        /// Parsed as long. It falls back to -1 in the same cases as DistributorID.
        /// </summary>
        public long HardwarekeyID
        {
            get
            {
                lock (StatusXmlLock)
                {
                    try
                    {
                        return long.Parse(StatusXml.GetAttributeValue("DATABASE_STATUS/@HWKEY_ID"));
                    }
                    catch
                    {
                        return -1;
                    }
                }
            }
        }

        #region Functions
        /// <summary>
        /// Returns before the host is contacted and always returns null. Failures are swallowed, so
        /// callers learn of the outcome only through later status diffs, if the host reflects it
        /// there.
        /// </summary>
        public Worksheet WorksheetIDAdd(string ID)
        {
            wcfCallDelegate del = (delID) =>
                {
                    DatabaseServiceClient client = new DatabaseServiceClient(new InstanceContext(this), AT3Binding, AT3HostAddress);
                    try
                    {
                        client.Open();
                        client.WorksheetIDAdd(ID);
                    }
                    catch
                    { }
                    finally
                    {
                        try
                        {
                            client.Close();
                        }
                        catch
                        {
                        }
                    }
                };
            // BeginInvoke runs the lambda on a thread-pool thread. No EndInvoke follows, and the
            // lambda uses the captured ID, which has the same value as delID.
            del.BeginInvoke(ID, null, null);
            return null;
        }

        /// <summary>
        /// Fire-and-forget in the same way as WorksheetIDAdd, with errors ignored.
        /// </summary>
        public void WorksheetIDChange(string ID)
        {
            wcfCallDelegate del = (delID) =>
            {
                DatabaseServiceClient client = new DatabaseServiceClient(new InstanceContext(this), AT3Binding, AT3HostAddress);
                try
                {
                    client.Open();
                    client.WorksheetIDChange(ID);
                }
                catch
                { }
                finally
                {
                    try
                    {
                        client.Close();
                    }
                    catch
                    {
                    }
                }
            };
            del.BeginInvoke(ID, null, null);
        }

        /// <summary>
        /// Fire-and-forget in the same way as WorksheetIDAdd, with errors ignored.
        /// </summary>
        public void WorksheetIDRemove(string ID)
        {
            wcfCallDelegate del = (delID) =>
            {
                DatabaseServiceClient client = new DatabaseServiceClient(new InstanceContext(this), AT3Binding, AT3HostAddress);
                try
                {
                    client.Open();
                    client.WorksheetIDRemove(ID);
                }
                catch
                { }
                finally
                {
                    try
                    {
                        client.Close();
                    }
                    catch
                    {
                    }
                }
            };
            del.BeginInvoke(ID, null, null);
        }

        /// <summary>
        /// Fire-and-forget in the same way as WorksheetIDAdd, with errors ignored.
        /// </summary>
        public void WorksheetSendToKOKIR(string ID)
        {
            wcfCallDelegate del = (delID) =>
            {
                DatabaseServiceClient client = new DatabaseServiceClient(new InstanceContext(this), AT3Binding, AT3HostAddress);
                try
                {
                    client.Open();
                    client.WorksheetSendToKOKIR(ID);
                }
                catch
                { }
                finally
                {
                    try
                    {
                        client.Close();
                    }
                    catch
                    {
                    }
                }
            };
            del.BeginInvoke(ID, null, null);
        }

        /// <summary>
        /// Builds a snapshot from the last status under StatusXmlLock. If one VERSION fails
        /// int.Parse, the list holds only the worksheets before it.
        /// </summary>
        public ICollection<Worksheet> WorksheetIDCollection()
        {
            List<Worksheet> res = new List<Worksheet>();
            lock (StatusXmlLock)
            {
                try
                {
                    foreach (XmlExtendedElement Worksheet in StatusXml.SelectNodes("DATABASE_STATUS/WORKSHEETS/WORKSHEET"))
                    {
                        res.Add(new Worksheet(Worksheet.GetAttributeValue("@ID"), int.Parse(Worksheet.GetAttributeValue("@VERSION"))));
                    }
                }
                catch
                { }
            }
            return res;
        }
        #endregion

        #region Private size_changed_event

        #region Worksheet
        #region Private
        /// <summary>
        /// Called from the polling thread. The public Worksheet copy is created on the context
        /// thread, just before the event is raised.
        /// </summary>
        public void WorksheetAdded(VelteRa3.Utility.DatabaseGateway.Worksheet worksheet)
        {
            SendOrPostCallback WorksheetAddedCallBack = (state) =>
            {
                RaiseWorksheetAddEvent(new Worksheet((VelteRa3.Utility.DatabaseGateway.Worksheet)state));
            };
            Context.Post(WorksheetAddedCallBack, worksheet);
        }

        public void WorksheetChanged(VelteRa3.Utility.DatabaseGateway.Worksheet worksheet)
        {
            SendOrPostCallback WorksheetChangedCallBack = (state) =>
            {
                RaiseWorksheetChangeEvent(new Worksheet((VelteRa3.Utility.DatabaseGateway.Worksheet)state));
            };
            Context.Post(WorksheetChangedCallBack, worksheet);
        }

        public void WorksheetRemoved(VelteRa3.Utility.DatabaseGateway.Worksheet worksheet)
        {
            SendOrPostCallback WorksheetRemovedCallBack = (state) =>
            {
                RaiseWorksheetRemoveEvent(new Worksheet((VelteRa3.Utility.DatabaseGateway.Worksheet)state));
            };
            Context.Post(WorksheetRemovedCallBack, worksheet);
        }
        #endregion
        #endregion
        #region Config
        /// <summary>
        /// Runs on the polling thread. Example: the first poll after construction sees CONFIG_NO
        /// change from missing to a value; that change is swallowed and only later changes are
        /// posted.
        /// </summary>
        public void ConfigChanged()
        {
            if (ConfigChangedFirstRun)
            {
                ConfigChangedFirstRun = false;
                return;
            }
            #region Config config changed
            SendOrPostCallback ConfigChangedCallBack = (state) =>
            {
                RaiseConfigChangedEvent();
            };
            Context.Post(ConfigChangedCallBack, null);
            #endregion
        }
        #endregion

        #region KokirDictionary
        /// <summary>
        /// No first-run suppression here, so the dictionary number in the first reply already
        /// raises KokirDictionaryChangedEvent.
        /// </summary>
        public void KokirDictionaryChanged()
        {
            #region Background thread changed
            SendOrPostCallback KokirDictionaryChangedCallBack = (state) =>
            {
                RaiseKokirDictionaryChangedEvent();
            };
            Context.Post(KokirDictionaryChangedCallBack, null);
            #endregion
        }
        #endregion


        /// <summary>
        /// Setting ConfigChangedFirstRun after a successful notification makes the next CONFIG_NO
        /// change seen by polling go unreported locally. A failed call leaves the flag alone.
        /// </summary>
        public void RaiseConfigChangedToHost()
        {
            wcfCallDelegate del = (delID) =>
            {
                DatabaseServiceClient client = new DatabaseServiceClient(new InstanceContext(this), AT3Binding, AT3HostAddress);
                try
                {
                    client.Open();
                    client.NotifyConfigChanged();
                    ConfigChangedFirstRun = true;
                }
                catch
                { }
                finally
                {
                    try
                    {
                        client.Close();
                    }
                    catch
                    {
                    }
                }
            };
            del.BeginInvoke(null, null, null);
        }

        /// <summary>
        /// False whenever the attribute is missing or not a boolean.
        /// </summary>
        public bool IsHKRteszt()
        {
            lock (StatusXmlLock)
            {
                try
                {
                    bool res = false;
                    bool.TryParse(StatusXml.GetAttributeValue("DATABASE_STATUS/@IS_HKR_TEST"), out res);
                    return res;
                }
                catch
                {
                    return false;
                }
            }
        }

        public int KOKIRListPolling()
        {
            KokirListPolling = true;
            lock (StatusXmlLock)
            {
                try
                {
                    int res;
                    if (!int.TryParse(StatusXml.GetAttributeValue("DATABASE_STATUS/KOKIR_LIST/@TIME"), out res))
                    {
                        res = 0;
                    }
                    return res;
                }
                catch
                {
                    return 0;
                }
            }
        }
        #region KOKIR Polling status változás
        public delegate void KOKIRPollingStatusChangedEventHandler(object sender, KOKIRPollingStatusEventArgs e);
        public event KOKIRPollingStatusChangedEventHandler KOKIRPollingStatusChangedEvent;
        protected virtual void RaiseKOKIRPollingStatusChangedEvent(Boolean Active)
        {
            if (KOKIRPollingStatusChangedEvent != null) KOKIRPollingStatusChangedEvent(this, new KOKIRPollingStatusEventArgs(Active));
        }
        /// <summary>
        /// Active is captured by the closure, so the posted state argument is null.
        /// </summary>
        public void KOKIRListPollingStatusChanged(bool Active)
        {
            #region change
            SendOrPostCallback KOKIRListPollingStatusCallBack = (state) =>
            {
                RaiseKOKIRPollingStatusChangedEvent(Active);
            };
            Context.Post(KOKIRListPollingStatusCallBack, null);
            #endregion
        }
        #endregion

        #endregion

        #endregion

        #endregion

        #region Dispose
        /// <summary>
        /// Marks the instance disconnected without raising DisconnectEvent. It then aborts the
        /// polling thread, which leaves Execute through its ThreadAbortException branch.
        /// </summary>
        public override void Dispose()
        {
            lock (_IsConnectedLock)
            {
                _IsConnected = false;
            }
            HostPolling.Abort();
            base.Dispose();
        }
        #endregion
    }

    public class WorksheetEventArgs : EventArgs
    {
        public WorksheetEventArgs(Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }
        public Worksheet worksheet { get; private set; }
    }

    public class KOKIRPollingStatusEventArgs : EventArgs
    {
        public KOKIRPollingStatusEventArgs(Boolean Active)
        {
            this.Active = Active;
        }
        public Boolean Active { get; private set; }
    }

    /// <summary>
    /// Public immutable copy of a worksheet. Its constructors are internal, so only this assembly
    /// creates instances.
    /// </summary>
    public class Worksheet
    {
        internal Worksheet(VelteRa3.Utility.DatabaseGateway.Worksheet worksheet)
        {
            ID = worksheet.ID;
            Version = worksheet.Version;
        }
        internal Worksheet(string ID, int Version)
        {
            this.ID = ID;
            this.Version = Version;
        }
        public string ID { get; private set; }
        public int Version { get; private set; }
    }

    public class DatabaseConnection
    {
        public DatabaseConnection(string DataSource, string Database)
        {
            this.DataSource = DataSource;
            this.Database = Database;
        }
        public DatabaseConnection(VelteRa3.Utility.DatabaseGateway.DatabaseConnection Connection)
        {
            this.DataSource = Connection.DataSource;
            this.Database = Connection.Database;
        }
        public string DataSource { get; private set; }
        public string Database { get; private set; }
    }
}
