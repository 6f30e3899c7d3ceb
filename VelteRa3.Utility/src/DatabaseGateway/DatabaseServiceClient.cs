namespace VelteRa3.Utility.DatabaseGateway {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DatabaseServiceClient : System.ServiceModel.DuplexClientBase<VelteRa3.Utility.DatabaseGateway.DatabaseService>, VelteRa3.Utility.DatabaseGateway.DatabaseService {
        
        public DatabaseServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public void Connect(string Name) {
            base.Channel.Connect(Name);
        }
        
        public void Disconnect() {
            base.Channel.Disconnect();
        }
        
        public VelteRa3.Utility.DatabaseGateway.DatabaseConnection GetDatabaseAddress() {
            return base.Channel.GetDatabaseAddress();
        }
        
        public VelteRa3.Utility.DatabaseGateway.DatabaseConnection GetAT2DatabaseAddress() {
            return base.Channel.GetAT2DatabaseAddress();
        }
        
        public int GetHardwarekeyID() {
            return base.Channel.GetHardwarekeyID();
        }
        
        public int GetDistributorID() {
            return base.Channel.GetDistributorID();
        }
        
        public int WorksheetXmlAdd(string WorksheetXml) {
            return base.Channel.WorksheetXmlAdd(WorksheetXml);
        }
        
        public bool WorksheetXmlRemove(string WorksheetXml) {
            return base.Channel.WorksheetXmlRemove(WorksheetXml);
        }
        
        public string[] WorksheetXmlCollection() {
            return base.Channel.WorksheetXmlCollection();
        }
        
        public VelteRa3.Utility.DatabaseGateway.Worksheet WorksheetIDAdd(string WorksheetID) {
            return base.Channel.WorksheetIDAdd(WorksheetID);
        }
        
        public bool WorksheetIDRemove(string WorksheetID) {
            return base.Channel.WorksheetIDRemove(WorksheetID);
        }
        
        public void WorksheetIDChange(string WorksheetID) {
            base.Channel.WorksheetIDChange(WorksheetID);
        }
        
        public VelteRa3.Utility.DatabaseGateway.Worksheet[] WorksheetIDCollection() {
            return base.Channel.WorksheetIDCollection();
        }
        
        public void WorksheetSendToKOKIR(string WorksheetID) {
            base.Channel.WorksheetSendToKOKIR(WorksheetID);
        }
        
        public void NotifyConfigChanged() {
            base.Channel.NotifyConfigChanged();
        }
        
        public bool IsHKRtest() {
            return base.Channel.IsHKRtest();
        }
        
        public int KOKIRListPolling() {
            return base.Channel.KOKIRListPolling();
        }
        
        public string GetStatus(string Params) {
            return base.Channel.GetStatus(Params);
        }
    }
}
