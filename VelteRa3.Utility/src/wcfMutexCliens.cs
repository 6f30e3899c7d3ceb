/*
 * Mirrors the host mutex service's state for this workstation and forwards lock and unlock
 * requests to it. The singleton's background thread polls MutexXml(WorkstationID) every 500 ms. It
 * applies each changed reply to the shared MutexXml document on the context thread via Send, then
 * raises MutexXmlChangedEvent. Lock and unlock calls run fire-and-forget on thread-pool delegates.
 * MutexTest gives a synchronous round-trip probe.
 */
using VelteRa3.Utility.MutexGateway;
using EldaTo.Xml;
using System;
using System.ServiceModel;
using System.Threading;

namespace VelteRa3.Utility
{
    public class wcfMutexCliens : wcfBase, MutexServiceCallback, IDisposable
    {
        private EndpointAddress AT3HostAddress;
        private NetTcpBinding AT3Binding;
        private Thread MutexPolling;

        private string MutexXmlString = "";

        /// <summary>
        /// The polling thread starts immediately. It reads the static WorkstationID on every
        /// request, so setting WorkstationID later takes effect from the next poll.
        /// </summary>
        private wcfMutexCliens()
        {
            AT3HostAddress = new EndpointAddress("net.tcp://" + HostIP + ":8000/Mutex");

            AT3Binding = new NetTcpBinding();
            AT3Binding.ReliableSession.Enabled = true;
            AT3Binding.Security.Mode = SecurityMode.None;
            AT3Binding.OpenTimeout = new TimeSpan(0, 0, 10);
            AT3Binding.ReceiveTimeout = new TimeSpan(0, 0, 10);
            AT3Binding.SendTimeout = new TimeSpan(0, 0, 10);
            AT3Binding.CloseTimeout = new TimeSpan(0, 0, 5);

            MutexXml = new XmlExtendedDocument();
            MutexPolling = new Thread(Execute);
            MutexPolling.IsBackground = true;
            MutexPolling.Start();
        }

        private static wcfMutexCliens _Instance = null;
        /// <summary>
        /// Static and shared by all calls. It is sent as the workstation argument of polls, lock
        /// and unlock requests, and is returned from Ping.
        /// </summary>
        public static string WorkstationID = "";

        public static wcfMutexCliens Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new wcfMutexCliens();
                }
                return _Instance;
            }
        }

        public XmlExtendedDocument MutexXml { get; private set; }

        /// <summary>
        /// After any failure the client is closed and the document is cleared. The thread then
        /// waits 1 s and reconnects. An abort exits the loop only after the document was cleared.
        /// </summary>
        private void Execute()
        {
            MutexServiceClient client = null;
            while (true)
            {
                try
                {
                    client = new MutexServiceClient(new InstanceContext(this), AT3Binding, AT3HostAddress);
                    client.Open();
                    while (true)
                    {
                        string Xml = client.MutexXml(WorkstationID);
                        // The first reply differs from the initial empty string unless it is
                        // itself empty, so a non-empty initial state is always published.
                        if (Xml != MutexXmlString)
                        {
                            RaiseMutexXmlChangedEvent(Xml);
                        }
                        Thread.Sleep(500);
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        client.Close();
                    }
                    catch
                    {
                    }
                    RaiseMutexXmlChangedEvent("");
                    if (ex is ThreadAbortException)
                    {
                        break;
                    }
                }
                Thread.Sleep(1000);
            }
        }

        #region MutexXmlChanged
        public class MutexXmlChangedEventArgs : EventArgs
        {
            public MutexXmlChangedEventArgs(XmlExtendedDocument MutexXml)
            {
                this.MutexXml = MutexXml;
            }
            public XmlExtendedDocument MutexXml { get; private set; }
        }
        public delegate void MutexXmlChangedEventHandler(object sender, MutexXmlChangedEventArgs e);
        /// <summary>
        /// A Mutex állapota megváltozik
        /// </summary>
        public event MutexXmlChangedEventHandler MutexXmlChangedEvent;
        /// <summary>
        /// Send blocks the polling thread until the context thread has applied the text. Because of
        /// that, the event raised afterwards on the polling thread sees the updated document.
        /// Subscribers receive the shared MutexXml object itself, which later polls keep modifying.
        /// </summary>
        protected virtual void RaiseMutexXmlChangedEvent(string sXml)
        {
            SendOrPostCallback RaiseMutexXmlChangedCallBack = (o) =>
            {
                MutexXmlString = sXml;
                if (sXml == "")
                {
                    if (MutexXml.DocumentElement != null)
                    {
                        // RemoveAll clears the root's children and attributes but keeps the root
                        // element, so readers still find a document element.
                        MutexXml.DocumentElement.RemoveAll();
                    }
                }
                else
                {
                    MutexXml.LoadXml(sXml);
                }
            };
            Context.Send(RaiseMutexXmlChangedCallBack, null);
            if (MutexXmlChangedEvent != null)
                MutexXmlChangedEvent(this, new MutexXmlChangedEventArgs(MutexXml));
        }
        #endregion

        #region calls

        #region MyRegion
        private delegate bool MutexCallDelegate(string MutexName, string CliensID);
        #endregion
        /// <summary>
        /// Synchronous probe. It locks and then unlocks a mutex named "teszt" for this workstation.
        /// It returns true when open and both calls complete without an exception; the host's
        /// boolean results are not checked. Each step can wait up to the binding's 10 s timeouts.
        /// </summary>
        public bool MutexTest()
        {
            MutexServiceClient client = new MutexServiceClient(new InstanceContext(this), AT3Binding, AT3HostAddress);
            try
            {
                client.Open();
                client.LockMutex("teszt", WorkstationID, "teszt");
                client.UnlockMutex("teszt", WorkstationID, "teszt");
                client.Close();
                return true;
            }
            catch
            {
                try
                {
                    client.Close();
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// The log entry is written before the request is even sent. The host's boolean result and
        /// any error are lost, because the delegate's return value is never collected.
        /// </summary>
        public void LockMutex(string MutexName, string CliensID)
        {

            EldaTo.Log.Log.Add("Mutex {0} locked by {1}.", MutexName, CliensID);
            MutexCallDelegate del = (delMutexName, delCliensID) =>
                {
                    MutexServiceClient client = new MutexServiceClient(new InstanceContext(this), AT3Binding, AT3HostAddress);
                    try
                    {
                        client.Open();
                        bool result = client.LockMutex(delMutexName, WorkstationID, delCliensID);
                        client.Close();
                        return result;
                    }
                    catch
                    {
                        try
                        {
                            client.Close();
                        }
                        catch
                        { }
                    }
                    return false;
                };
            del.BeginInvoke(MutexName, CliensID, null, null);
        }

        /// <summary>
        /// Mirrors LockMutex: logged up front, sent fire-and-forget, and the outcome is discarded.
        /// </summary>
        public void UnlockMutex(string MutexName, string CliensID)
        {
            EldaTo.Log.Log.Add("Mutex {0} unlocked by {1}.", MutexName, CliensID);
            MutexCallDelegate del = (delMutexName, delCliensID) =>
            {
                MutexServiceClient client = new MutexServiceClient(new InstanceContext(this), AT3Binding, AT3HostAddress);
                try
                {
                    client.Open();
                    bool result = client.UnlockMutex(delMutexName, WorkstationID, delCliensID);
                    client.Close();
                    return result;
                }
                catch
                {
                    try
                    {
                        client.Close();
                    }
                    catch
                    { }
                }
                return false;
            };
            del.BeginInvoke(MutexName, CliensID, null, null);
        }
        #endregion




        #region callback functions
        /// <summary>
        /// Nothing happens on this host callback; mutex changes reach this class only through
        /// polling.
        /// </summary>
        public void MutexIsChanged(VelteRa3.Utility.MutexGateway.Mutex mutex)
        {
        }

        /// <summary>
        /// Lets the host identify this client by its WorkstationID.
        /// </summary>
        public string Ping()
        {
            return WorkstationID;
        }
        #endregion

        /// <summary>
        /// Only stops the polling thread; the connection is closed by that thread's abort path.
        /// </summary>
        public override void Dispose()
        {
            MutexPolling.Abort();
        }
    }
}
