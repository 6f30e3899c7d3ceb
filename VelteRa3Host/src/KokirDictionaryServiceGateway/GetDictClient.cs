namespace VelteRa3Host.KokirDictionaryServiceGateway {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetDictClient : System.ServiceModel.ClientBase<VelteRa3Host.KokirDictionaryServiceGateway.GetDict>, VelteRa3Host.KokirDictionaryServiceGateway.GetDict {
        
        public GetDictClient() {
        }
        
        public GetDictClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public GetDictClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public GetDictClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public GetDictClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.KokirDictionaryServiceGateway.getResponse VelteRa3Host.KokirDictionaryServiceGateway.GetDict.get(VelteRa3Host.KokirDictionaryServiceGateway.getRequest request) {
            return base.Channel.get(request);
        }
        
        public string get(string xml) {
            VelteRa3Host.KokirDictionaryServiceGateway.getRequest inValue = new VelteRa3Host.KokirDictionaryServiceGateway.getRequest();
            inValue.Body = new VelteRa3Host.KokirDictionaryServiceGateway.getRequestBody();
            inValue.Body.xml = xml;
            VelteRa3Host.KokirDictionaryServiceGateway.getResponse retVal = ((VelteRa3Host.KokirDictionaryServiceGateway.GetDict)(this)).get(inValue);
            return retVal.Body.getReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.KokirDictionaryServiceGateway.getQueryXSDResponse VelteRa3Host.KokirDictionaryServiceGateway.GetDict.getQueryXSD(VelteRa3Host.KokirDictionaryServiceGateway.getQueryXSDRequest request) {
            return base.Channel.getQueryXSD(request);
        }
        
        public string getQueryXSD() {
            VelteRa3Host.KokirDictionaryServiceGateway.getQueryXSDRequest inValue = new VelteRa3Host.KokirDictionaryServiceGateway.getQueryXSDRequest();
            inValue.Body = new VelteRa3Host.KokirDictionaryServiceGateway.getQueryXSDRequestBody();
            VelteRa3Host.KokirDictionaryServiceGateway.getQueryXSDResponse retVal = ((VelteRa3Host.KokirDictionaryServiceGateway.GetDict)(this)).getQueryXSD(inValue);
            return retVal.Body.getQueryXSDReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.KokirDictionaryServiceGateway.getResponseXSDResponse VelteRa3Host.KokirDictionaryServiceGateway.GetDict.getResponseXSD(VelteRa3Host.KokirDictionaryServiceGateway.getResponseXSDRequest request) {
            return base.Channel.getResponseXSD(request);
        }
        
        public string getResponseXSD() {
            VelteRa3Host.KokirDictionaryServiceGateway.getResponseXSDRequest inValue = new VelteRa3Host.KokirDictionaryServiceGateway.getResponseXSDRequest();
            inValue.Body = new VelteRa3Host.KokirDictionaryServiceGateway.getResponseXSDRequestBody();
            VelteRa3Host.KokirDictionaryServiceGateway.getResponseXSDResponse retVal = ((VelteRa3Host.KokirDictionaryServiceGateway.GetDict)(this)).getResponseXSD(inValue);
            return retVal.Body.getResponseXSDReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.KokirDictionaryServiceGateway.testResponse VelteRa3Host.KokirDictionaryServiceGateway.GetDict.test(VelteRa3Host.KokirDictionaryServiceGateway.testRequest request) {
            return base.Channel.test(request);
        }
        
        public string test() {
            VelteRa3Host.KokirDictionaryServiceGateway.testRequest inValue = new VelteRa3Host.KokirDictionaryServiceGateway.testRequest();
            inValue.Body = new VelteRa3Host.KokirDictionaryServiceGateway.testRequestBody();
            VelteRa3Host.KokirDictionaryServiceGateway.testResponse retVal = ((VelteRa3Host.KokirDictionaryServiceGateway.GetDict)(this)).test(inValue);
            return retVal.Body.testReturn;
        }
    }
}
