namespace VelteRa3.Utility.DatabaseGateway {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DatabaseGateway.DatabaseService", CallbackContract=typeof(DatabaseServiceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface DatabaseService {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/DatabaseService/Connect")]
        void Connect(string Name);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/DatabaseService/Disconnect")]
        void Disconnect();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/GetDatabaseAddress", ReplyAction="http://tempuri.org/DatabaseService/GetDatabaseAddressResponse")]
        DatabaseConnection GetDatabaseAddress();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/GetAT2DatabaseAddress", ReplyAction="http://tempuri.org/DatabaseService/GetAT2DatabaseAddressResponse")]
        DatabaseConnection GetAT2DatabaseAddress();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/GetHardwarekeyID", ReplyAction="http://tempuri.org/DatabaseService/GetHardwarekeyIDResponse")]
        int GetHardwarekeyID();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/GetDistributorID", ReplyAction="http://tempuri.org/DatabaseService/GetDistributorIDResponse")]
        int GetDistributorID();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/WorksheetXmlAdd", ReplyAction="http://tempuri.org/DatabaseService/WorksheetXmlAddResponse")]
        int WorksheetXmlAdd(string WorksheetXml);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/WorksheetXmlRemove", ReplyAction="http://tempuri.org/DatabaseService/WorksheetXmlRemoveResponse")]
        bool WorksheetXmlRemove(string WorksheetXml);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/WorksheetXmlCollection", ReplyAction="http://tempuri.org/DatabaseService/WorksheetXmlCollectionResponse")]
        string[] WorksheetXmlCollection();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/WorksheetIDAdd", ReplyAction="http://tempuri.org/DatabaseService/WorksheetIDAddResponse")]
        Worksheet WorksheetIDAdd(string WorksheetID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/WorksheetIDRemove", ReplyAction="http://tempuri.org/DatabaseService/WorksheetIDRemoveResponse")]
        bool WorksheetIDRemove(string WorksheetID);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/DatabaseService/WorksheetIDChange")]
        void WorksheetIDChange(string WorksheetID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/WorksheetIDCollection", ReplyAction="http://tempuri.org/DatabaseService/WorksheetIDCollectionResponse")]
        Worksheet[] WorksheetIDCollection();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/DatabaseService/WorksheetSendToKOKIR")]
        void WorksheetSendToKOKIR(string WorksheetID);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/DatabaseService/NotifyConfigChanged")]
        void NotifyConfigChanged();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/IsHKRtest", ReplyAction="http://tempuri.org/DatabaseService/IsHKRtestResponse")]
        bool IsHKRtest();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/KOKIRListPolling", ReplyAction="http://tempuri.org/DatabaseService/KOKIRListPollingResponse")]
        int KOKIRListPolling();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DatabaseService/GetStatus", ReplyAction="http://tempuri.org/DatabaseService/GetStatusResponse")]
        string GetStatus(string Params);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface DatabaseServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/DatabaseService/ConfigChanged")]
        void ConfigChanged();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/DatabaseService/KokirDictionaryChanged")]
        void KokirDictionaryChanged();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/DatabaseService/WorksheetAdded")]
        void WorksheetAdded(Worksheet worksheet);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/DatabaseService/WorksheetChanged")]
        void WorksheetChanged(Worksheet worksheet);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/DatabaseService/WorksheetRemoved")]
        void WorksheetRemoved(Worksheet worksheet);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/DatabaseService/KOKIRListPollingStatusChanged")]
        void KOKIRListPollingStatusChanged(bool Active);
    }
}
