namespace VelteRa3Host.KokirSendServiceGateway {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kokir-gateway.example", ConfigurationName="KokirSendServiceGateway.MIFSend")]
    public interface MIFSend {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirSendServiceGateway.getDataResponse getData(VelteRa3Host.KokirSendServiceGateway.getDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirSendServiceGateway.getQueryXSDResponse getQueryXSD(VelteRa3Host.KokirSendServiceGateway.getQueryXSDRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirSendServiceGateway.getResponseXSDResponse getResponseXSD(VelteRa3Host.KokirSendServiceGateway.getResponseXSDRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirSendServiceGateway.testResponse test(VelteRa3Host.KokirSendServiceGateway.testRequest request);
    }
}
