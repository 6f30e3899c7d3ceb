namespace VelteRa3Host.KokirListServiceGateway {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kokir-gateway.example", ConfigurationName="KokirListServiceGateway.List")]
    public interface List {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirListServiceGateway.testResponse test(VelteRa3Host.KokirListServiceGateway.testRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirListServiceGateway.getListResponse getList(VelteRa3Host.KokirListServiceGateway.getListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirListServiceGateway.getQueryXSDResponse getQueryXSD(VelteRa3Host.KokirListServiceGateway.getQueryXSDRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirListServiceGateway.getResponseXSDResponse getResponseXSD(VelteRa3Host.KokirListServiceGateway.getResponseXSDRequest request);
    }
}
