namespace VelteRa3Host.KokirListServiceGateway {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ListClient : System.ServiceModel.ClientBase<VelteRa3Host.KokirListServiceGateway.List>, VelteRa3Host.KokirListServiceGateway.List {
        
        public ListClient() {
        }
        
        public ListClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ListClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ListClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ListClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.KokirListServiceGateway.testResponse VelteRa3Host.KokirListServiceGateway.List.test(VelteRa3Host.KokirListServiceGateway.testRequest request) {
            return base.Channel.test(request);
        }
        
        public string test() {
            VelteRa3Host.KokirListServiceGateway.testRequest inValue = new VelteRa3Host.KokirListServiceGateway.testRequest();
            inValue.Body = new VelteRa3Host.KokirListServiceGateway.testRequestBody();
            VelteRa3Host.KokirListServiceGateway.testResponse retVal = ((VelteRa3Host.KokirListServiceGateway.List)(this)).test(inValue);
            return retVal.Body.testReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.KokirListServiceGateway.getListResponse VelteRa3Host.KokirListServiceGateway.List.getList(VelteRa3Host.KokirListServiceGateway.getListRequest request) {
            return base.Channel.getList(request);
        }
        
        public string getList(string xml) {
            VelteRa3Host.KokirListServiceGateway.getListRequest inValue = new VelteRa3Host.KokirListServiceGateway.getListRequest();
            inValue.Body = new VelteRa3Host.KokirListServiceGateway.getListRequestBody();
            inValue.Body.xml = xml;
            VelteRa3Host.KokirListServiceGateway.getListResponse retVal = ((VelteRa3Host.KokirListServiceGateway.List)(this)).getList(inValue);
            return retVal.Body.getListReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.KokirListServiceGateway.getQueryXSDResponse VelteRa3Host.KokirListServiceGateway.List.getQueryXSD(VelteRa3Host.KokirListServiceGateway.getQueryXSDRequest request) {
            return base.Channel.getQueryXSD(request);
        }
        
        public string getQueryXSD() {
            VelteRa3Host.KokirListServiceGateway.getQueryXSDRequest inValue = new VelteRa3Host.KokirListServiceGateway.getQueryXSDRequest();
            inValue.Body = new VelteRa3Host.KokirListServiceGateway.getQueryXSDRequestBody();
            VelteRa3Host.KokirListServiceGateway.getQueryXSDResponse retVal = ((VelteRa3Host.KokirListServiceGateway.List)(this)).getQueryXSD(inValue);
            return retVal.Body.getQueryXSDReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.KokirListServiceGateway.getResponseXSDResponse VelteRa3Host.KokirListServiceGateway.List.getResponseXSD(VelteRa3Host.KokirListServiceGateway.getResponseXSDRequest request) {
            return base.Channel.getResponseXSD(request);
        }
        
        public string getResponseXSD() {
            VelteRa3Host.KokirListServiceGateway.getResponseXSDRequest inValue = new VelteRa3Host.KokirListServiceGateway.getResponseXSDRequest();
            inValue.Body = new VelteRa3Host.KokirListServiceGateway.getResponseXSDRequestBody();
            VelteRa3Host.KokirListServiceGateway.getResponseXSDResponse retVal = ((VelteRa3Host.KokirListServiceGateway.List)(this)).getResponseXSD(inValue);
            return retVal.Body.getResponseXSDReturn;
        }
    }
}
