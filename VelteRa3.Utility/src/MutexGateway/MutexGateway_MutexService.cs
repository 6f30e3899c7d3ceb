namespace VelteRa3.Utility.MutexGateway {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MutexGateway.MutexService", CallbackContract=typeof(MutexServiceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface MutexService {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/MutexService/Connect")]
        void Connect(string ClientName);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/MutexService/Disconnect")]
        void Disconnect();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/MutexService/AddMutex", ReplyAction="http://tempuri.org/MutexService/AddMutexResponse")]
        bool AddMutex(string MutexName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/MutexService/DeleteMutex", ReplyAction="http://tempuri.org/MutexService/DeleteMutexResponse")]
        bool DeleteMutex(string MutexName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/MutexService/MutexArray", ReplyAction="http://tempuri.org/MutexService/MutexArrayResponse")]
        Mutex[] MutexArray();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/MutexService/GetMutex", ReplyAction="http://tempuri.org/MutexService/GetMutexResponse")]
        Mutex GetMutex(string MutexName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/MutexService/MutexXml", ReplyAction="http://tempuri.org/MutexService/MutexXmlResponse")]
        string MutexXml(string WorkstationID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/MutexService/LockMutex", ReplyAction="http://tempuri.org/MutexService/LockMutexResponse")]
        bool LockMutex(string MutexName, string WorkstationID, string CliensID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/MutexService/UnlockMutex", ReplyAction="http://tempuri.org/MutexService/UnlockMutexResponse")]
        bool UnlockMutex(string MutexName, string WorkstationID, string CliensID);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface MutexServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/MutexService/MutexIsChanged")]
        void MutexIsChanged(Mutex mutex);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/MutexService/Ping", ReplyAction="http://tempuri.org/MutexService/PingResponse")]
        string Ping();
    }
}
