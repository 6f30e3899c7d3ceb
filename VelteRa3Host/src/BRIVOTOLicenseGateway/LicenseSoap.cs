namespace VelteRa3Host.BRIVOTOLicenseGateway {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="BRIVOTOLicenseGateway.LicenseSoap")]
    public interface LicenseSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/HelloWorld", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string HelloWorld(string Text);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSupportFileVersion", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string GetSupportFileVersion();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSupportFilePath", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string GetSupportFilePath();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GenerateProductLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        VelteRa3Host.BRIVOTOLicenseGateway.GenerateProductLicenseResponse GenerateProductLicense(VelteRa3Host.BRIVOTOLicenseGateway.GenerateProductLicenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetRegistrationInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        VelteRa3Host.BRIVOTOLicenseGateway.GetRegistrationInfoResponse GetRegistrationInfo(VelteRa3Host.BRIVOTOLicenseGateway.GetRegistrationInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GenerateEndCode", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        VelteRa3Host.BRIVOTOLicenseGateway.EndCodeAnswer GenerateEndCode(string RegistrationCode, string Comment);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/NewFunction", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        VelteRa3Host.BRIVOTOLicenseGateway.NewFunctionResponse NewFunction(VelteRa3Host.BRIVOTOLicenseGateway.NewFunctionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/NewGlobalFunction", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        VelteRa3Host.BRIVOTOLicenseGateway.NewGlobalFunctionResponse NewGlobalFunction(VelteRa3Host.BRIVOTOLicenseGateway.NewGlobalFunctionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/HardwareKeyRegistration", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        VelteRa3Host.BRIVOTOLicenseGateway.HardwareKeyRegistrationResponse HardwareKeyRegistration(VelteRa3Host.BRIVOTOLicenseGateway.HardwareKeyRegistrationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AddOldHardwareKey", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        VelteRa3Host.BRIVOTOLicenseGateway.AddOldHardwareKeyResponse AddOldHardwareKey(VelteRa3Host.BRIVOTOLicenseGateway.AddOldHardwareKeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DeviceCalibration", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        VelteRa3Host.BRIVOTOLicenseGateway.DeviceCalibrationCodeAnswer DeviceCalibration(string Code, string Info);
    }
}
