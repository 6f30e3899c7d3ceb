/*
 * Keeps a local, observable list of worksheets in step with a shared remote database service. The
 * constructor connects, loads the schema and every worksheet the service lists, subscribes to the
 * service's add, change, remove and connection events, and starts a five-second polling timer.
 * Each poll compares the service's version numbers with the ones kept in _Version and reloads
 * entries that are missing or differ. Local Add, Insert and Remove stop the timer, register or
 * unregister the ID with the service, update _List and _Version together, and raise
 * CollectionChanged. Connection events and polled updates are marshalled onto the
 * SynchronizationContext that was current when the collection was built.
 */
using EldaTo.DataBase;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using EldaTo.Xml;
using System.Xml.Schema;
using System.Windows;
using System.Linq;
using System.Threading;
using VelteRa3.Utility;
using VelteRa3.Config;

namespace VelteRa3.Worksheet
{
    public class WorksheetCollection<T> : IList<T>, INotifyCollectionChanged, IDisposable where T : Worksheetclass, new()
    {
        /// <summary>
        /// Format template with one placeholder for an ID; it is not referenced anywhere else in
        /// this class.
        /// </summary>
        private const string TempXML = "<MUNKALAP AZONOSITO = \"{0}\"/>";
        private wcfDatabase wcfdatabase;
        private List<T> _List;
        /// <summary>
        /// Last known service version per held worksheet, keyed by instance; every entry in _List
        /// is expected to have a key here, since polling reads _Version[item] without checking.
        /// </summary>
        private Dictionary<T, int> _Version;
        string ClientName = "";
        /// <summary>
        /// Captured once, at construction, from the constructing thread; all later Post and Send
        /// calls go to that context.
        /// </summary>
        SynchronizationContext context = SynchronizationContext.Current; 

        
        public WorksheetCollection(string ClientName)
        {
            wcfdatabase = wcfDatabase.Instance;
            this.ClientName = ClientName;            
            wcfdatabase.Connect(ClientName);

            _List = new List<T>();
            _Version = new Dictionary<T, int>();
            // If the first connection fails, the list starts empty and the schema stays unset; the
            // polling timer fills the list in once a later TimerStart reconnects.
            if (wcfdatabase.IsConnected)
            {
                LoadWorksheetSchema();
                var list = wcfdatabase.WorksheetIDCollection();
                foreach (Utility.Worksheet worksheet in list)
                {
                    AddOrChange(worksheet);
                }
            }
            
            wcfdatabase.ConnectEvent += new wcfDatabase.DisconnectEventHandler(wcfdatabase_ConnectEvent);
            wcfdatabase.DisconnectEvent += new wcfDatabase.DisconnectEventHandler(wcfdatabase_DisconnectEvent);
            wcfdatabase.WorksheetAddEvent += new wcfDatabase.WorksheetAddEventHandler(wcfdatabase_WorksheetAddEvent);
            wcfdatabase.WorksheetChangeEvent += new wcfDatabase.WorksheetChangeEventHandler(wcfdatabase_WorksheetChangeEvent);
            wcfdatabase.WorksheetRemoveEvent += new wcfDatabase.WorksheetRemoveEventHandler(wcfdatabase_WorksheetRemoveEvent);

                                                            
            TimerStart(); 
        }

        public bool IsConnected
        {
            get
            {
                return wcfdatabase.IsConnected;
            }
        }

        public XmlSchemaSet WorksheetSchema { get; private set; }
        /// <summary>
        /// Opens the database named in the configuration, reads the schema stored for the Munkalap
        /// table and adds it under the empty target namespace; the handle is closed in finally,
        /// even when reading the schema throws.
        /// </summary>
        private void LoadWorksheetSchema()
        {
            IBaseX database = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                var localschema = AT3DB_Access.GetAT3Schema(database, AT3DB_Table.Munkalap);
                WorksheetSchema = new XmlSchemaSet();                
                WorksheetSchema.Add("", new XmlNodeReader(localschema));
            }
            finally
            {
                if (database != null)
                {
                    database.Close();
                }
            }
        }

        /// <summary>
        /// Timer callback running on a thread-pool thread. It stops the timer so the next tick
        /// cannot start while a slow poll is still running, and it restarts the timer at the end.
        /// Any exception, including a lost connection, is swallowed so polling continues.
        /// </summary>
        void PollingHost(object state)
        {
            TimerStop();
            try
            {
                if (wcfdatabase.IsConnected)
                {
                    var list = wcfdatabase.WorksheetIDCollection();
                    foreach (Utility.Worksheet worksheet in list)
                    {

                        var item = FindID(worksheet.ID);
                        // Reload when the ID is unknown locally or its version moved; for example,
                        // a local version 3 against a service version 4 triggers AddOrChange,
                        // while 4 against 4 is skipped.
                        if ((item == null) || (_Version[item] != worksheet.Version))
                        {
                            SendOrPostCallback callback = new SendOrPostCallback(o =>
                            {
                                AddOrChange((Utility.Worksheet)o);
                            });

                            // Send blocks until the owning context has run AddOrChange, so _List
                            // is changed on that thread and the loop sees the result before the
                            // next ID.
                            context.Send(callback, worksheet);
                        }
                    }
                }
            }
            catch { }

            TimerStart();
        }

        System.Threading.Timer timer = null;
        bool disposed = false;
        readonly object timerLock = new object();
        /// <summary>
        /// Not taken under timerLock; callers rely on the restart through TimerStart, which is
        /// locked and checks the disposed flag.
        /// </summary>
        void TimerStop()
        {
            if (timer != null)
            {
                timer.Dispose(); timer = null;
            }
        }
        /// <summary>
        /// Replaces any existing timer. After Dispose has set disposed, it never creates a new one.
        /// It also tries to reconnect first, so each restart doubles as a reconnect attempt. The
        /// first tick comes after 5000 ms and repeats every 5000 ms.
        /// </summary>
        void TimerStart()
        {
            lock (timerLock)
            {
                if (timer != null)
                {
                    timer.Dispose(); timer = null;
                }
                if (disposed) return;

                if (!wcfdatabase.IsConnected) wcfdatabase.Connect(ClientName);
                timer = new System.Threading.Timer(PollingHost, null, 5000, 5000);
            }
        }



        void wcfdatabase_ConnectEvent(object sender, EventArgs e)
        {
            RaiseConnectionEstablishedEvent();
        }
        void wcfdatabase_DisconnectEvent(object sender, EventArgs e)
        {
            RaiseConnectionFailedEvent();
        }

        void wcfdatabase_WorksheetAddEvent(object sender, WorksheetEventArgs e)
        {
            AddOrChange(e.worksheet);
        }
        void wcfdatabase_WorksheetChangeEvent(object sender, WorksheetEventArgs e)
        {
            AddOrChange(e.worksheet);
        }
        void wcfdatabase_WorksheetRemoveEvent(object sender, WorksheetEventArgs e)
        {
            Remove(e.worksheet);
        }
        /// <summary>
        /// Runs when a held worksheet reports that it saved itself. It ignores senders that are not
        /// in this list. The local version goes up by one before the change is announced, so the
        /// next poll compares against the new value, for example 3 becoming 4.
        /// </summary>
        void worksheet_SavedToDatabaseEvent(object sender, EventArgs e)
        {
            T worksheet = sender as T;
            if (worksheet == null)
                return;
            if (_List.IndexOf(worksheet) < 0)
                return;
            TimerStop();
            _Version[worksheet] += 1;
            if (worksheet.ID != null)
                wcfdatabase.WorksheetIDChange(worksheet.ID);
            TimerStart();
        }
        /// <summary>
        /// Forwards a held worksheet's send request to the service by ID. Polling is paused during
        /// the call.
        /// </summary>
        void Worksheet_SendToKOKIREvent(object sender, System.EventArgs e)
        {
            T worksheet = sender as T;
            if (worksheet == null)
                return;
            if (_List.IndexOf(worksheet) < 0)
                return;
            TimerStop();
            if (worksheet.ID != null)
                wcfdatabase.WorksheetSendToKOKIR(worksheet.ID);

            TimerStart();
        }

        
        /// <summary>
        /// isnew stays true when FindID finds an existing instance, which is then reloaded in
        /// place. When nothing is found, a new T is created, isnew becomes false, and the !isnew
        /// branch wires its events, inserts it in sorted position and records its version.
        /// </summary>
        private void AddOrChange(Utility.Worksheet worksheet)
        {            
            T new_tev9_munkalap = FindID(worksheet.ID);
            bool isnew = true;
            if (new_tev9_munkalap == null)
            {
                isnew = false;
                new_tev9_munkalap = new T();
            }

            new_tev9_munkalap.LoadFromDatabase(worksheet.ID);
            new_tev9_munkalap.Schemas = WorksheetSchema;
            // Validation failures are swallowed, so a worksheet that does not match the schema is
            // still added or updated.
            try
            {
                new_tev9_munkalap.Validate(null);
            }
            catch { }
            
            if (!isnew)
            {
                new_tev9_munkalap.SavedToDatabaseEvent += new EventHandler(worksheet_SavedToDatabaseEvent);
                new_tev9_munkalap.SendToKOKIREvent += new EventHandler(Worksheet_SendToKOKIREvent);

                AddABC(new_tev9_munkalap);
                _Version.Add(new_tev9_munkalap, worksheet.Version);

                // The Add notification and the Reset that follows are raised only when a
                // subscriber exists; the list and version map are updated either way.
                if (CollectionChanged != null)
                {
                    CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, new_tev9_munkalap));
                    Refresh();
                }
            }
            else
            {
                _Version[new_tev9_munkalap] = worksheet.Version;
                Refresh();
            }
        }

        /// <summary>
        /// Linear scan by ordinal string equality that keeps scanning, so with duplicate IDs the
        /// last match wins; a null ID matches a worksheet whose ID is null.
        /// </summary>
        private T FindID(string WorksheetID)
        {
            T result;

            result = null;

            foreach (T worksheet in _List)
            {
                if (worksheet.ID == WorksheetID)
                    result = worksheet;
            }

            return result;
        }
        /// <summary>
        /// Handles removal pushed by the service. It changes only the local list and does not call
        /// WorksheetIDRemove, unlike the public Remove(T). The index is read before removal so the
        /// Remove notification can report the old position.
        /// </summary>
        private void Remove(Utility.Worksheet worksheet)
        {
            T TevWorksheet = FindID(worksheet.ID);
            if (TevWorksheet != null)
            {
                int index = _List.IndexOf(TevWorksheet);
                _List.Remove(TevWorksheet);
                _Version.Remove(TevWorksheet);
                TevWorksheet.SavedToDatabaseEvent -= new EventHandler(worksheet_SavedToDatabaseEvent);
                TevWorksheet.SendToKOKIREvent -= new EventHandler(Worksheet_SendToKOKIREvent);
                if (CollectionChanged != null)
                    CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, TevWorksheet, index));
            }
        }
       

        /// <summary>
        /// Raises Reset on the calling thread. If a subscriber throws, it raises Reset again
        /// through the WPF application dispatcher, and any second failure is swallowed.
        /// </summary>
        public void Refresh()
        {
            if (CollectionChanged != null)
            {
                try
                {
                    CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                catch
                {
                    try
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        }));
                    }
                    catch { }
                }
            }
        }
        public bool Contains(string WorksheetID)
        {
            return FindID(WorksheetID) != null;
        }
        /// <summary>
        /// Sorted insertion by the last matching attribute selected by the XPath, using string
        /// CompareTo. The item goes before the first entry that compares greater, so with values A
        /// and C a new B lands between them. Equal values go after existing ones, and if nothing
        /// compares greater the item is appended.
        /// </summary>
        private void AddABC(T item)
        {
            string find = item.GetAttributeValue("(MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/@RENDSZAM)[last()]");
            foreach (T actual in _List)
            {
                string worksheet = actual.GetAttributeValue("(MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/@RENDSZAM)[last()]");
                if (find.CompareTo(worksheet) < 0)
                {
                    _List.Insert(_List.IndexOf(actual), item);
                    return;
                }
            }

            _List.Add(item);
        } 

        #region ConnectionChangedfunction
        public event EventHandler ConnectionEstablishedEvent;
        /// <summary>
        /// Posts asynchronously to the captured context, so the service's thread does not wait for
        /// subscribers.
        /// </summary>
        protected virtual void RaiseConnectionEstablishedEvent()
        {
            SendOrPostCallback callback = new SendOrPostCallback(o =>
            {
                // Note: reading the event handler within the context/thread
                if (ConnectionEstablishedEvent != null)
                    ConnectionEstablishedEvent(this, new System.EventArgs());
            }
            );
            
            context.Post(callback, null);
        }

        public event EventHandler ConnectionFailedEvent;
        protected virtual void RaiseConnectionFailedEvent()
        {
            SendOrPostCallback callback = new SendOrPostCallback(o =>
            {
                // Note: reading the event handler within the context/thread
                if (ConnectionFailedEvent != null)
                    ConnectionFailedEvent(this, new System.EventArgs());
            }
            );

            context.Post(callback, null);
        }

        #endregion

        #region IList
        public int IndexOf(T item)
        {
            return _List.IndexOf(item);
        }

        /// <summary>
        /// Same checks and service registration as Add, but the item is placed at the caller's
        /// index instead of in sorted position. If the service returns null, nothing changes
        /// locally and no exception is raised.
        /// </summary>
        public void Insert(int index, T item)
        {
            TimerStop();
            try
            {
                if (item.ID == null)
                    throw new Exception("Ez a munkalap nem tartlamaz azonositót!");
                if (FindID(item.ID) != null)
                    throw new Exception("Ezzel az azonosítóval már van a listában munkalap!");

                Utility.Worksheet worksheetitem = wcfdatabase.WorksheetIDAdd(item.ID);
                if (worksheetitem == null)
                {                    
                    return;
                }
                
                _List.Insert(index, item);
                _Version.Add(item, worksheetitem.Version);

                item.SavedToDatabaseEvent += new EventHandler(worksheet_SavedToDatabaseEvent);
                item.SendToKOKIREvent += new EventHandler(Worksheet_SendToKOKIREvent);
                if (CollectionChanged != null)
                {
                    CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, item));
                    Refresh();
                }
            }
            finally
            {
                TimerStart();
            }
        }

        /// <summary>
        /// Resolves to the public Remove(T), so the worksheet is also unregistered from the
        /// service.
        /// </summary>
        public void RemoveAt(int index)
        {
            T item = _List[index];
            Remove(item);
        }

        public T this[int index]
        {
            get
            {
                return _List[index];
            }
            // Checks for a duplicate ID before removing anything, so a rejected value leaves the
            // list unchanged. Replacing then goes through RemoveAt and Insert, which both talk to
            // the service.
            set
            {
                if (value.ID == null)
                    throw new Exception("Ez a munkalap nem tartlamaz azonositót!");
                if (FindID(value.ID) != null)
                    throw new Exception("Ezzel az azonosítóval már van a listában munkalap!");

                RemoveAt(index);
                Insert(index, value);
            }
        }
        #endregion


        #region ICollection
        /// <summary>
        /// Polling is stopped for the whole call and always restarted in finally, so the timer
        /// cannot reload the list halfway through an add. Null or duplicate IDs throw before the
        /// service is contacted.
        /// </summary>
        public void Add(T item)
        {
            TimerStop();
            try
            {
                if (item.ID == null)
                    throw new Exception("Ez a munkalap nem tartlamaz azonositót!");
                if (FindID(item.ID) != null)
                    throw new Exception("Ezzel az azonosítóval már van a listában munkalap!");

                Utility.Worksheet worksheetitem = wcfdatabase.WorksheetIDAdd(item.ID);
                if (worksheetitem == null)
                {                    
                    return;
                }
                
                AddABC(item);
                _Version.Add(item, worksheetitem.Version);

                item.SavedToDatabaseEvent += new EventHandler(worksheet_SavedToDatabaseEvent);
                item.SendToKOKIREvent += new EventHandler(Worksheet_SendToKOKIREvent);

                item.Schemas = WorksheetSchema;
                if (CollectionChanged != null)
                {
                    CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, item));
                    Refresh();
                }
            }
            finally
            {
                TimerStart();
            }
        }

        /// <summary>
        /// Each removal goes through Remove(T), so every held worksheet is also unregistered from
        /// the service one by one.
        /// </summary>
        public void Clear()
        {
            while (_List.Count > 0)
                RemoveAt(0);
        }

        public bool Contains(T item)
        {
            return _List.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _List.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return _List.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false without touching the service when the item is not held. Otherwise it
        /// removes the item locally, unhooks its events, raises Remove with the old index and then
        /// unregisters its ID from the service.
        /// </summary>
        public bool Remove(T item)
        {
            TimerStop();
            try
            {
                int index = _List.IndexOf(item);
                if (!_List.Remove(item))
                {
                    return false;
                }

                _Version.Remove(item);
                item.SavedToDatabaseEvent -= new EventHandler(worksheet_SavedToDatabaseEvent);
                item.SendToKOKIREvent -= new EventHandler(Worksheet_SendToKOKIREvent);

                if (CollectionChanged != null)
                    CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, item, index));

                if (item.ID != null)
                    wcfdatabase.WorksheetIDRemove(item.ID);

                return true;
            }
            finally
            {
                TimerStart();
            }
        }
        #endregion

        #region IEnumerable
        public IEnumerator<T> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _List.GetEnumerator();
        }
        #endregion

        #region INotifyCollectionChanged
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion

        /// <summary>
        /// Setting disposed under timerLock stops any later TimerStart from creating a new timer.
        /// The local lists are then cleared without raising CollectionChanged, and the service
        /// connection object is disposed.
        /// </summary>
        public void Dispose()
        {
            lock (timerLock)
            {
                disposed = true;
                TimerStop();
            }
            _Version.Clear();
            _List.Clear();

            ((wcfBase)wcfdatabase).Dispose();
            TimerStop();
        }

    }
}
