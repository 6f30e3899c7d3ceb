#pragma warning disable 1591

namespace VelteRa3.Utility.PRSmirrorGateway {
    using System.Runtime.Serialization;
    using System;
    
    
    /// <summary>
    /// Describes the result of a service call.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="AnswerBase", Namespace="http://schemas.datacontract.org/2004/07/VelteRa3Host.BRIVOTOLicenseGateway")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(VelteRa3.Utility.PRSmirrorGateway.RegistrationXmlAnswer))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(VelteRa3.Utility.PRSmirrorGateway.EndCodeAnswer))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(VelteRa3.Utility.PRSmirrorGateway.DeviceCalibrationCodeAnswer))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(VelteRa3.Utility.PRSmirrorGateway.ProductLicenseAnswer))]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public partial class AnswerBase : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.ComponentModel.PropertyChangedEventHandler PropertyChanged1Field;
        
        private int errorCodeFieldField;
        
        private string errorTextFieldField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="PropertyChanged", IsRequired=true)]
        public System.ComponentModel.PropertyChangedEventHandler PropertyChanged1 {
            get {
                return this.PropertyChanged1Field;
            }
            set {
                if ((object.ReferenceEquals(this.PropertyChanged1Field, value) != true)) {
                    this.PropertyChanged1Field = value;
                    this.RaisePropertyChanged("PropertyChanged1");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int errorCodeField {
            get {
                return this.errorCodeFieldField;
            }
            set {
                if ((this.errorCodeFieldField.Equals(value) != true)) {
                    this.errorCodeFieldField = value;
                    this.RaisePropertyChanged("errorCodeField");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string errorTextField {
            get {
                return this.errorTextFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.errorTextFieldField, value) != true)) {
                    this.errorTextFieldField = value;
                    this.RaisePropertyChanged("errorTextField");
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
    
    /// <summary>
    /// Extends the basic AnswerBase by registrationXmlField
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="RegistrationXmlAnswer", Namespace="http://schemas.datacontract.org/2004/07/VelteRa3Host.BRIVOTOLicenseGateway")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public partial class RegistrationXmlAnswer : VelteRa3.Utility.PRSmirrorGateway.AnswerBase {
        
        private byte[] registrationXmlFieldField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public byte[] registrationXmlField {
            get {
                return this.registrationXmlFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.registrationXmlFieldField, value) != true)) {
                    this.registrationXmlFieldField = value;
                    this.RaisePropertyChanged("registrationXmlField");
                }
            }
        }
    }
    
    /// <summary>
    /// Extends the basic AnswerBase by EndCode
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="EndCodeAnswer", Namespace="http://schemas.datacontract.org/2004/07/VelteRa3Host.BRIVOTOLicenseGateway")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public partial class EndCodeAnswer : VelteRa3.Utility.PRSmirrorGateway.AnswerBase {
        
        private string endCodeFieldField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string endCodeField {
            get {
                return this.endCodeFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.endCodeFieldField, value) != true)) {
                    this.endCodeFieldField = value;
                    this.RaisePropertyChanged("endCodeField");
                }
            }
        }
    }
    
    /// <summary>
    /// Extends the basic AnswerBase by DeviceCalibration
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="DeviceCalibrationCodeAnswer", Namespace="http://schemas.datacontract.org/2004/07/VelteRa3Host.BRIVOTOLicenseGateway")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public partial class DeviceCalibrationCodeAnswer : VelteRa3.Utility.PRSmirrorGateway.AnswerBase {
        
        private string answerCalibrationCodeFieldField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string answerCalibrationCodeField {
            get {
                return this.answerCalibrationCodeFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.answerCalibrationCodeFieldField, value) != true)) {
                    this.answerCalibrationCodeFieldField = value;
                    this.RaisePropertyChanged("answerCalibrationCodeField");
                }
            }
        }
    }
    
    /// <summary>
    /// Extend the basic AnswerBase by productLicenseField
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ProductLicenseAnswer", Namespace="http://schemas.datacontract.org/2004/07/VelteRa3Host.BRIVOTOLicenseGateway")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public partial class ProductLicenseAnswer : VelteRa3.Utility.PRSmirrorGateway.AnswerBase {
        
        private string productLicenseFieldField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string productLicenseField {
            get {
                return this.productLicenseFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.productLicenseFieldField, value) != true)) {
                    this.productLicenseFieldField = value;
                    this.RaisePropertyChanged("productLicenseField");
                }
            }
        }
    }
}
namespace VelteRa3.Utility.PRSmirrorGateway {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface PRSmirrorServiceChannel : VelteRa3.Utility.PRSmirrorGateway.PRSmirrorService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class PRSmirrorServiceClient : System.ServiceModel.ClientBase<VelteRa3.Utility.PRSmirrorGateway.PRSmirrorService>, VelteRa3.Utility.PRSmirrorGateway.PRSmirrorService {
        
        public PRSmirrorServiceClient() {
        }
        
        public PRSmirrorServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PRSmirrorServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PRSmirrorServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PRSmirrorServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string HelloWorld(string Text) {
            return base.Channel.HelloWorld(Text);
        }
        
        public VelteRa3.Utility.PRSmirrorGateway.ProductLicenseAnswer GenerateProductLicense() {
            return base.Channel.GenerateProductLicense();
        }
        
        public VelteRa3.Utility.PRSmirrorGateway.RegistrationXmlAnswer GetRegistrationInfo() {
            return base.Channel.GetRegistrationInfo();
        }
        
        public VelteRa3.Utility.PRSmirrorGateway.EndCodeAnswer GenerateEndCode(string RegistrationCode, string Comment) {
            return base.Channel.GenerateEndCode(RegistrationCode, Comment);
        }
        
        public VelteRa3.Utility.PRSmirrorGateway.AnswerBase NewFunction(byte Function, string ProductLicense, string UserName, string Password) {
            return base.Channel.NewFunction(Function, ProductLicense, UserName, Password);
        }
        
        public VelteRa3.Utility.PRSmirrorGateway.AnswerBase NewGlobalFunction(byte Function, string UserName, string Password) {
            return base.Channel.NewGlobalFunction(Function, UserName, Password);
        }
        
        public VelteRa3.Utility.PRSmirrorGateway.AnswerBase HardwareKeyRegistration(string CegAdatokXmlElement) {
            return base.Channel.HardwareKeyRegistration(CegAdatokXmlElement);
        }
        
        public VelteRa3.Utility.PRSmirrorGateway.AnswerBase AddOldHardwareKey(int ID, int OldID, int Distributor, string Comment, string Functions) {
            return base.Channel.AddOldHardwareKey(ID, OldID, Distributor, Comment, Functions);
        }
        
        public VelteRa3.Utility.PRSmirrorGateway.DeviceCalibrationCodeAnswer DeviceCalibration(string Code, string Info) {
            return base.Channel.DeviceCalibration(Code, Info);
        }
    }
}
#pragma warning restore 1591
