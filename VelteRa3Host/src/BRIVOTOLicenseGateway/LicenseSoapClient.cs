namespace VelteRa3Host.BRIVOTOLicenseGateway {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class LicenseSoapClient : System.ServiceModel.ClientBase<LicenseSoap>, LicenseSoap {
        
        public LicenseSoapClient() {
        }
        
        public LicenseSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LicenseSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicenseSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicenseSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string HelloWorld(string Text) {
            return base.Channel.HelloWorld(Text);
        }
        
        public string GetSupportFileVersion() {
            return base.Channel.GetSupportFileVersion();
        }

        public string GetSupportFilePath() {
            return base.Channel.GetSupportFilePath();
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.BRIVOTOLicenseGateway.GenerateProductLicenseResponse VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoap.GenerateProductLicense(VelteRa3Host.BRIVOTOLicenseGateway.GenerateProductLicenseRequest request) {
            return base.Channel.GenerateProductLicense(request);
        }
        
        public ProductLicenseAnswer GenerateProductLicense(byte[] TID) {
            VelteRa3Host.BRIVOTOLicenseGateway.GenerateProductLicenseRequest inValue = new VelteRa3Host.BRIVOTOLicenseGateway.GenerateProductLicenseRequest();
            inValue.TID = TID;
            VelteRa3Host.BRIVOTOLicenseGateway.GenerateProductLicenseResponse retVal = ((VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoap)(this)).GenerateProductLicense(inValue);
            return retVal.GenerateProductLicenseResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.BRIVOTOLicenseGateway.GetRegistrationInfoResponse VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoap.GetRegistrationInfo(VelteRa3Host.BRIVOTOLicenseGateway.GetRegistrationInfoRequest request) {
            return base.Channel.GetRegistrationInfo(request);
        }
        
        public RegistrationXmlAnswer GetRegistrationInfo(byte[] TID) {
            VelteRa3Host.BRIVOTOLicenseGateway.GetRegistrationInfoRequest inValue = new VelteRa3Host.BRIVOTOLicenseGateway.GetRegistrationInfoRequest();
            inValue.TID = TID;
            VelteRa3Host.BRIVOTOLicenseGateway.GetRegistrationInfoResponse retVal = ((VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoap)(this)).GetRegistrationInfo(inValue);
            return retVal.GetRegistrationInfoResult;
        }
        
        public EndCodeAnswer GenerateEndCode(string RegistrationCode, string Comment) {
            return base.Channel.GenerateEndCode(RegistrationCode, Comment);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.BRIVOTOLicenseGateway.NewFunctionResponse VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoap.NewFunction(VelteRa3Host.BRIVOTOLicenseGateway.NewFunctionRequest request) {
            return base.Channel.NewFunction(request);
        }
        
        public AnswerBase NewFunction(byte[] TID, byte Function, string ProductLicense, string UserName, string Password) {
            VelteRa3Host.BRIVOTOLicenseGateway.NewFunctionRequest inValue = new VelteRa3Host.BRIVOTOLicenseGateway.NewFunctionRequest();
            inValue.TID = TID;
            inValue.Function = Function;
            inValue.ProductLicense = ProductLicense;
            inValue.UserName = UserName;
            inValue.Password = Password;
            VelteRa3Host.BRIVOTOLicenseGateway.NewFunctionResponse retVal = ((VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoap)(this)).NewFunction(inValue);
            return retVal.NewFunctionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.BRIVOTOLicenseGateway.NewGlobalFunctionResponse VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoap.NewGlobalFunction(VelteRa3Host.BRIVOTOLicenseGateway.NewGlobalFunctionRequest request) {
            return base.Channel.NewGlobalFunction(request);
        }
        
        public AnswerBase NewGlobalFunction(byte[] TID, byte Function, string UserName, string Password) {
            VelteRa3Host.BRIVOTOLicenseGateway.NewGlobalFunctionRequest inValue = new VelteRa3Host.BRIVOTOLicenseGateway.NewGlobalFunctionRequest();
            inValue.TID = TID;
            inValue.Function = Function;
            inValue.UserName = UserName;
            inValue.Password = Password;
            VelteRa3Host.BRIVOTOLicenseGateway.NewGlobalFunctionResponse retVal = ((VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoap)(this)).NewGlobalFunction(inValue);
            return retVal.NewGlobalFunctionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.BRIVOTOLicenseGateway.HardwareKeyRegistrationResponse VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoap.HardwareKeyRegistration(VelteRa3Host.BRIVOTOLicenseGateway.HardwareKeyRegistrationRequest request) {
            return base.Channel.HardwareKeyRegistration(request);
        }
        
        public AnswerBase HardwareKeyRegistration(byte[] TID, Customer Customer, string Comment) {
            VelteRa3Host.BRIVOTOLicenseGateway.HardwareKeyRegistrationRequest inValue = new VelteRa3Host.BRIVOTOLicenseGateway.HardwareKeyRegistrationRequest();
            inValue.TID = TID;
            inValue.Customer = Customer;
            inValue.Comment = Comment;
            VelteRa3Host.BRIVOTOLicenseGateway.HardwareKeyRegistrationResponse retVal = ((VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoap)(this)).HardwareKeyRegistration(inValue);
            return retVal.HardwareKeyRegistrationResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.BRIVOTOLicenseGateway.AddOldHardwareKeyResponse VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoap.AddOldHardwareKey(VelteRa3Host.BRIVOTOLicenseGateway.AddOldHardwareKeyRequest request) {
            return base.Channel.AddOldHardwareKey(request);
        }

        public AnswerBase AddOldHardwareKey(byte[] TID, OldKey OldKey) {
            VelteRa3Host.BRIVOTOLicenseGateway.AddOldHardwareKeyRequest inValue = new VelteRa3Host.BRIVOTOLicenseGateway.AddOldHardwareKeyRequest();
            inValue.TID = TID;
            inValue.OldKey = OldKey;
            VelteRa3Host.BRIVOTOLicenseGateway.AddOldHardwareKeyResponse retVal = ((VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoap)(this)).AddOldHardwareKey(inValue);
            return retVal.AddOldHardwareKeyResult;
        }

        public DeviceCalibrationCodeAnswer DeviceCalibration(string Code, string Info) {
            return base.Channel.DeviceCalibration(Code, Info);
        }
    }
}
