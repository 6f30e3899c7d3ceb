using System;
using System.ServiceModel;

namespace VelteRa3Host
{
    /// <summary>
    /// Sessions are required because the callback channel and per-client state depend on a
    /// persistent connection; a binding without session support fails when the host opens.
    /// </summary>
    [ServiceContract(Name = "DatabaseService", SessionMode = SessionMode.Required, CallbackContract = typeof(IDatabaseHostCallBack))]
    public interface IDatabaseHost
    {
        /// <summary>
        /// One-way, so the caller gets no confirmation or fault; it must call this before relying
        /// on callbacks, which need the session-bound callback channel.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Connect(string Name);
        [OperationContract(IsOneWay = true)]
        void Disconnect();
        /// <summary>
        /// Request-reply, so a fault on the host reaches the caller, unlike the one-way operations.
        /// </summary>
        [OperationContract]
        DatabaseConnection GetDatabaseAddress();
        [OperationContract]
        DatabaseConnection GetAT2DatabaseAddress();
        [OperationContract]
        UInt64 GetHardwarekeyID();
        [OperationContract]
        int GetDistributorID();

        [OperationContract]
        int WorksheetXmlAdd(string WorksheetXml);
        [OperationContract]
        bool WorksheetXmlRemove(string WorksheetXml);
        [OperationContract]
        String[] WorksheetXmlCollection();
        [OperationContract]
        Worksheet WorksheetIDAdd(string WorksheetID);
        [OperationContract]
        bool WorksheetIDRemove(string WorksheetID);
        /// <summary>
        /// One-way: the client cannot learn whether the ID existed, and any outcome arrives only
        /// through WorksheetChanged callbacks.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void WorksheetIDChange(string WorksheetID);
        [OperationContract]
        Worksheet[] WorksheetIDCollection();
        /// <summary>
        /// Fire-and-forget, so a failed send is not reported through this call's return.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void WorksheetSendToKOKIR(string WorksheetID);
        [OperationContract(IsOneWay = true)]
        void NotifyConfigChanged();
        [OperationContract]
        bool IsHKRtest();
        [OperationContract]
        int KOKIRListPolling();

        [OperationContract]
        string GetStatus(string Params);
    }

    /// <summary>
    /// Callback methods are all one-way, so the host does not block on slow or disconnected clients
    /// when notifying.
    /// </summary>
    public interface IDatabaseHostCallBack
    {
        /// <summary>
        /// Notified, when the config was changed on the server.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ConfigChanged();
        /// <summary>
        /// Notified, when the dicitonary data is changed on the server.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void KokirDictionaryChanged();
        /// <summary>
        /// Notified, when a new worksheet is added.
        /// </summary>
        /// <param name="worksheet">Worksheet data.</param>
        [OperationContract(IsOneWay = true)]
        void WorksheetAdded(Worksheet worksheet);
        /// <summary>
        /// Notified, when a current worksheet is changed.
        /// </summary>
        /// <param name="worksheet">Worksheet data.</param>
        [OperationContract(IsOneWay = true)]
        void WorksheetChanged(Worksheet worksheet);
        /// <summary>
        /// Notified, when a worksheet is removed.
        /// </summary>
        /// <param name="worksheet">Worksheet data.</param>
        [OperationContract(IsOneWay = true)]
        void WorksheetRemoved(Worksheet worksheet);
        /// <summary>
        /// Notified, about the kokirsending list-polling thread state.
        /// </summary>
        /// <param name="Active">Thread state.</param>
        [OperationContract(IsOneWay = true)]
        void KOKIRListPollingStatusChanged(bool Active);
    }
}
