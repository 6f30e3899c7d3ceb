#pragma warning disable 1591

namespace VelteRa3.Utility.MutexGateway {
    using System.Runtime.Serialization;
    using System;
    
    
    /// <summary>
    /// Információ a mutex-ekről
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="Mutex", Namespace="http://schemas.datacontract.org/2004/07/VelteRa3Host")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public partial class Mutex : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ClientNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsAliveField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsYoursField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MutexNameField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ClientName {
            get {
                return this.ClientNameField;
            }
            set {
                if ((object.ReferenceEquals(this.ClientNameField, value) != true)) {
                    this.ClientNameField = value;
                    this.RaisePropertyChanged("ClientName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsAlive {
            get {
                return this.IsAliveField;
            }
            set {
                if ((this.IsAliveField.Equals(value) != true)) {
                    this.IsAliveField = value;
                    this.RaisePropertyChanged("IsAlive");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsYours {
            get {
                return this.IsYoursField;
            }
            set {
                if ((this.IsYoursField.Equals(value) != true)) {
                    this.IsYoursField = value;
                    this.RaisePropertyChanged("IsYours");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MutexName {
            get {
                return this.MutexNameField;
            }
            set {
                if ((object.ReferenceEquals(this.MutexNameField, value) != true)) {
                    this.MutexNameField = value;
                    this.RaisePropertyChanged("MutexName");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
namespace VelteRa3.Utility.MutexGateway {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface MutexServiceChannel : VelteRa3.Utility.MutexGateway.MutexService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class MutexServiceClient : System.ServiceModel.DuplexClientBase<VelteRa3.Utility.MutexGateway.MutexService>, VelteRa3.Utility.MutexGateway.MutexService {
        
        public MutexServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public MutexServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public MutexServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public MutexServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public MutexServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public void Connect(string ClientName) {
            base.Channel.Connect(ClientName);
        }
        
        public void Disconnect() {
            base.Channel.Disconnect();
        }
        
        public bool AddMutex(string MutexName) {
            return base.Channel.AddMutex(MutexName);
        }
        
        public bool DeleteMutex(string MutexName) {
            return base.Channel.DeleteMutex(MutexName);
        }
        
        public VelteRa3.Utility.MutexGateway.Mutex[] MutexArray() {
            return base.Channel.MutexArray();
        }
        
        public VelteRa3.Utility.MutexGateway.Mutex GetMutex(string MutexName) {
            return base.Channel.GetMutex(MutexName);
        }
        
        public string MutexXml(string WorkstationID) {
            return base.Channel.MutexXml(WorkstationID);
        }
        
        public bool LockMutex(string MutexName, string WorkstationID, string CliensID) {
            return base.Channel.LockMutex(MutexName, WorkstationID, CliensID);
        }
        
        public bool UnlockMutex(string MutexName, string WorkstationID, string CliensID) {
            return base.Channel.UnlockMutex(MutexName, WorkstationID, CliensID);
        }
    }
}
#pragma warning restore 1591
