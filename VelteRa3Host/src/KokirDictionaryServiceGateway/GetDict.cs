namespace VelteRa3Host.KokirDictionaryServiceGateway {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kokir-gateway.example", ConfigurationName="KokirDictionaryServiceGateway.GetDict")]
    public interface GetDict {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirDictionaryServiceGateway.getResponse get(VelteRa3Host.KokirDictionaryServiceGateway.getRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirDictionaryServiceGateway.getQueryXSDResponse getQueryXSD(VelteRa3Host.KokirDictionaryServiceGateway.getQueryXSDRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirDictionaryServiceGateway.getResponseXSDResponse getResponseXSD(VelteRa3Host.KokirDictionaryServiceGateway.getResponseXSDRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        VelteRa3Host.KokirDictionaryServiceGateway.testResponse test(VelteRa3Host.KokirDictionaryServiceGateway.testRequest request);
    }
}
