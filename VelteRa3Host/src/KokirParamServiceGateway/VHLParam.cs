namespace VelteRa3Host.KokirParamServiceGateway {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kokir-gateway.example", ConfigurationName="KokirParamServiceGateway.VHLParam")]
    public interface VHLParam {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirParamServiceGateway.getResponse get(VelteRa3Host.KokirParamServiceGateway.getRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirParamServiceGateway.getQueryXSDResponse getQueryXSD(VelteRa3Host.KokirParamServiceGateway.getQueryXSDRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirParamServiceGateway.getResponseXSDResponse getResponseXSD(VelteRa3Host.KokirParamServiceGateway.getResponseXSDRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirParamServiceGateway.testResponse test(VelteRa3Host.KokirParamServiceGateway.testRequest request);
    }
}
