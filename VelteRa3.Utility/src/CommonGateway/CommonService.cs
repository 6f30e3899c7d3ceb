namespace VelteRa3.Utility.CommonGateway {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CommonGateway.CommonService", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface CommonService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CommonService/GetFileList", ReplyAction="http://tempuri.org/CommonService/GetFileListResponse")]
        string GetFileList();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CommonService/GetFile", ReplyAction="http://tempuri.org/CommonService/GetFileResponse")]
        string GetFile(string fileName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CommonService/GetSupportFileVersion", ReplyAction="http://tempuri.org/CommonService/GetSupportFileVersionResponse")]
        string GetSupportFileVersion();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CommonService/GetSupportFilePath", ReplyAction="http://tempuri.org/CommonService/GetSupportFilePathResponse")]
        string GetSupportFilePath();
    }
}
