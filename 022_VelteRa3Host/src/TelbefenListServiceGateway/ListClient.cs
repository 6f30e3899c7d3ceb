namespace VelteRa3Host.TelbefenListServiceGateway {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ListClient : System.ServiceModel.ClientBase<VelteRa3Host.TelbefenListServiceGateway.List>, VelteRa3Host.TelbefenListServiceGateway.List {
        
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
        VelteRa3Host.TelbefenListServiceGateway.testResponse VelteRa3Host.TelbefenListServiceGateway.List.test(VelteRa3Host.TelbefenListServiceGateway.testRequest request) {
            return base.Channel.test(request);
        }
        
        public string test() {
            VelteRa3Host.TelbefenListServiceGateway.testRequest inValue = new VelteRa3Host.TelbefenListServiceGateway.testRequest();
            inValue.Body = new VelteRa3Host.TelbefenListServiceGateway.testRequestBody();
            VelteRa3Host.TelbefenListServiceGateway.testResponse retVal = ((VelteRa3Host.TelbefenListServiceGateway.List)(this)).test(inValue);
            return retVal.Body.testReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.TelbefenListServiceGateway.getListResponse VelteRa3Host.TelbefenListServiceGateway.List.getList(VelteRa3Host.TelbefenListServiceGateway.getListRequest request) {
            return base.Channel.getList(request);
        }
        
        public string getList(string xml) {
            VelteRa3Host.TelbefenListServiceGateway.getListRequest inValue = new VelteRa3Host.TelbefenListServiceGateway.getListRequest();
            inValue.Body = new VelteRa3Host.TelbefenListServiceGateway.getListRequestBody();
            inValue.Body.xml = xml;
            VelteRa3Host.TelbefenListServiceGateway.getListResponse retVal = ((VelteRa3Host.TelbefenListServiceGateway.List)(this)).getList(inValue);
            return retVal.Body.getListReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.TelbefenListServiceGateway.getQueryXSDResponse VelteRa3Host.TelbefenListServiceGateway.List.getQueryXSD(VelteRa3Host.TelbefenListServiceGateway.getQueryXSDRequest request) {
            return base.Channel.getQueryXSD(request);
        }
        
        public string getQueryXSD() {
            VelteRa3Host.TelbefenListServiceGateway.getQueryXSDRequest inValue = new VelteRa3Host.TelbefenListServiceGateway.getQueryXSDRequest();
            inValue.Body = new VelteRa3Host.TelbefenListServiceGateway.getQueryXSDRequestBody();
            VelteRa3Host.TelbefenListServiceGateway.getQueryXSDResponse retVal = ((VelteRa3Host.TelbefenListServiceGateway.List)(this)).getQueryXSD(inValue);
            return retVal.Body.getQueryXSDReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.TelbefenListServiceGateway.getResponseXSDResponse VelteRa3Host.TelbefenListServiceGateway.List.getResponseXSD(VelteRa3Host.TelbefenListServiceGateway.getResponseXSDRequest request) {
            return base.Channel.getResponseXSD(request);
        }
        
        public string getResponseXSD() {
            VelteRa3Host.TelbefenListServiceGateway.getResponseXSDRequest inValue = new VelteRa3Host.TelbefenListServiceGateway.getResponseXSDRequest();
            inValue.Body = new VelteRa3Host.TelbefenListServiceGateway.getResponseXSDRequestBody();
            VelteRa3Host.TelbefenListServiceGateway.getResponseXSDResponse retVal = ((VelteRa3Host.TelbefenListServiceGateway.List)(this)).getResponseXSD(inValue);
            return retVal.Body.getResponseXSDReturn;
        }
    }
}
