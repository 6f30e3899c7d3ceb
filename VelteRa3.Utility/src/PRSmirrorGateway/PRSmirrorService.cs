namespace VelteRa3.Utility.PRSmirrorGateway {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PRSmirrorGateway.PRSmirrorService", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface PRSmirrorService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/PRSmirrorService/HelloWorld", ReplyAction="http://tempuri.org/PRSmirrorService/HelloWorldResponse")]
        string HelloWorld(string Text);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/PRSmirrorService/GenerateProductLicense", ReplyAction="http://tempuri.org/PRSmirrorService/GenerateProductLicenseResponse")]
        ProductLicenseAnswer GenerateProductLicense();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/PRSmirrorService/GetRegistrationInfo", ReplyAction="http://tempuri.org/PRSmirrorService/GetRegistrationInfoResponse")]
        RegistrationXmlAnswer GetRegistrationInfo();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/PRSmirrorService/GenerateEndCode", ReplyAction="http://tempuri.org/PRSmirrorService/GenerateEndCodeResponse")]
        EndCodeAnswer GenerateEndCode(string RegistrationCode, string Comment);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/PRSmirrorService/NewFunction", ReplyAction="http://tempuri.org/PRSmirrorService/NewFunctionResponse")]
        AnswerBase NewFunction(byte Function, string ProductLicense, string UserName, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/PRSmirrorService/NewGlobalFunction", ReplyAction="http://tempuri.org/PRSmirrorService/NewGlobalFunctionResponse")]
        AnswerBase NewGlobalFunction(byte Function, string UserName, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/PRSmirrorService/HardwareKeyRegistration", ReplyAction="http://tempuri.org/PRSmirrorService/HardwareKeyRegistrationResponse")]
        AnswerBase HardwareKeyRegistration(string CegAdatokXmlElement);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/PRSmirrorService/AddOldHardwareKey", ReplyAction="http://tempuri.org/PRSmirrorService/AddOldHardwareKeyResponse")]
        AnswerBase AddOldHardwareKey(int ID, int OldID, int Distributor, string Comment, string Functions);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/PRSmirrorService/DeviceCalibration", ReplyAction="http://tempuri.org/PRSmirrorService/DeviceCalibrationResponse")]
        DeviceCalibrationCodeAnswer DeviceCalibration(string Code, string Info);
    }
}
