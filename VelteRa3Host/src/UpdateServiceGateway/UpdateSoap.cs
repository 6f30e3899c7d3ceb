namespace VelteRa3Host.UpdateServiceGateway {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="UpdateServiceGateway.UpdateSoap")]
    public interface UpdateSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/HelloWorld", ReplyAction="*")]
        VelteRa3Host.UpdateServiceGateway.HelloWorldResponse HelloWorld(VelteRa3Host.UpdateServiceGateway.HelloWorldRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSupportFileVersion", ReplyAction="*")]
        VelteRa3Host.UpdateServiceGateway.GetSupportFileVersionResponse GetSupportFileVersion(VelteRa3Host.UpdateServiceGateway.GetSupportFileVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSupportFilePath", ReplyAction="*")]
        VelteRa3Host.UpdateServiceGateway.GetSupportFilePathResponse GetSupportFilePath(VelteRa3Host.UpdateServiceGateway.GetSupportFilePathRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CheckProgramCRCs", ReplyAction="*")]
        VelteRa3Host.UpdateServiceGateway.CheckProgramCRCsResponse CheckProgramCRCs(VelteRa3Host.UpdateServiceGateway.CheckProgramCRCsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DownloadUpdater", ReplyAction="*")]
        VelteRa3Host.UpdateServiceGateway.DownloadUpdaterResponse DownloadUpdater(VelteRa3Host.UpdateServiceGateway.DownloadUpdaterRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AskFileInfo", ReplyAction="*")]
        VelteRa3Host.UpdateServiceGateway.AskFileInfoResponse AskFileInfo(VelteRa3Host.UpdateServiceGateway.AskFileInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DownloadFile", ReplyAction="*")]
        VelteRa3Host.UpdateServiceGateway.DownloadFileResponse DownloadFile(VelteRa3Host.UpdateServiceGateway.DownloadFileRequest request);
    }
}
