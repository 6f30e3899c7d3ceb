namespace VelteRa3Host.BRIVOTOConfigServiceGateway {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="BRIVOTOConfigServiceGateway.ConfigSoap")]
    public interface ConfigSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DownloadLastConfig", ReplyAction="*")]
        VelteRa3Host.BRIVOTOConfigServiceGateway.DownloadLastConfigResponse DownloadLastConfig(VelteRa3Host.BRIVOTOConfigServiceGateway.DownloadLastConfigRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DownloadConfig", ReplyAction="*")]
        VelteRa3Host.BRIVOTOConfigServiceGateway.DownloadConfigResponse DownloadConfig(VelteRa3Host.BRIVOTOConfigServiceGateway.DownloadConfigRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetLastConfigVersion", ReplyAction="*")]
        VelteRa3Host.BRIVOTOConfigServiceGateway.GetLastConfigVersionResponse GetLastConfigVersion(VelteRa3Host.BRIVOTOConfigServiceGateway.GetLastConfigVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetConfigVersionList", ReplyAction="*")]
        VelteRa3Host.BRIVOTOConfigServiceGateway.GetConfigVersionListResponse GetConfigVersionList(VelteRa3Host.BRIVOTOConfigServiceGateway.GetConfigVersionListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UploadConfig", ReplyAction="*")]
        VelteRa3Host.BRIVOTOConfigServiceGateway.UploadConfigResponse UploadConfig(VelteRa3Host.BRIVOTOConfigServiceGateway.UploadConfigRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UploadConfigSchema", ReplyAction="*")]
        VelteRa3Host.BRIVOTOConfigServiceGateway.UploadConfigSchemaResponse UploadConfigSchema(VelteRa3Host.BRIVOTOConfigServiceGateway.UploadConfigSchemaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ServerTime", ReplyAction="*")]
        System.DateTime ServerTime();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendInformation", ReplyAction="*")]
        VelteRa3Host.BRIVOTOConfigServiceGateway.SendInformationResponse SendInformation(VelteRa3Host.BRIVOTOConfigServiceGateway.SendInformationRequest request);
    }
}
