/*
 * Declares a session-based WCF contract for named mutexes: clients connect, add, delete, query,
 * lock and unlock them, and hear of changes through the IMutexCallBack duplex channel.
 */
using System.ServiceModel;

namespace VelteRa3Host
{
    [ServiceContract(Name = "MutexService", SessionMode = SessionMode.Required, CallbackContract = typeof(IMutexCallBack))]
    public interface IMutexHost
    {
        /// <summary>
        /// One-way, so Connect and Disconnect return no reply or fault to the caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Connect(string ClientName);
        [OperationContract(IsOneWay = true)]
        void Disconnect();
        [OperationContract]
        bool AddMutex(string MutexName);
        [OperationContract]
        bool DeleteMutex(string MutexName);
        [OperationContract]
        Mutex[] MutexArray();
        [OperationContract]
        Mutex GetMutex(string MutexName);
        [OperationContract]
        string MutexXml(string WorkstationID);
        [OperationContract]
        bool LockMutex(string MutexName, string WorkstationID, string CliensID);
        [OperationContract]
        bool UnlockMutex(string MutexName, string WorkstationID, string CliensID);
    }
    public interface IMutexCallBack
    {
        [OperationContract(IsOneWay = true)]
        void MutexIsChanged(Mutex mutex);
        /// <summary>
        /// Unlike MutexIsChanged, Ping is two-way, so the service waits for the client's string
        /// reply.
        /// </summary>
        [OperationContract]
        string Ping();
    }
}
