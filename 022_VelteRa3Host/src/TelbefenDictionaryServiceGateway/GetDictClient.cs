namespace VelteRa3Host.TelbefenDictionaryServiceGateway {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetDictClient : System.ServiceModel.ClientBase<VelteRa3Host.TelbefenDictionaryServiceGateway.GetDict>, VelteRa3Host.TelbefenDictionaryServiceGateway.GetDict {
        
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
        VelteRa3Host.TelbefenDictionaryServiceGateway.getResponse VelteRa3Host.TelbefenDictionaryServiceGateway.GetDict.get(VelteRa3Host.TelbefenDictionaryServiceGateway.getRequest request) {
            return base.Channel.get(request);
        }
        
        public string get(string xml) {
            VelteRa3Host.TelbefenDictionaryServiceGateway.getRequest inValue = new VelteRa3Host.TelbefenDictionaryServiceGateway.getRequest();
            inValue.Body = new VelteRa3Host.TelbefenDictionaryServiceGateway.getRequestBody();
            inValue.Body.xml = xml;
            VelteRa3Host.TelbefenDictionaryServiceGateway.getResponse retVal = ((VelteRa3Host.TelbefenDictionaryServiceGateway.GetDict)(this)).get(inValue);
            return retVal.Body.getReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.TelbefenDictionaryServiceGateway.getQueryXSDResponse VelteRa3Host.TelbefenDictionaryServiceGateway.GetDict.getQueryXSD(VelteRa3Host.TelbefenDictionaryServiceGateway.getQueryXSDRequest request) {
            return base.Channel.getQueryXSD(request);
        }
        
        public string getQueryXSD() {
            VelteRa3Host.TelbefenDictionaryServiceGateway.getQueryXSDRequest inValue = new VelteRa3Host.TelbefenDictionaryServiceGateway.getQueryXSDRequest();
            inValue.Body = new VelteRa3Host.TelbefenDictionaryServiceGateway.getQueryXSDRequestBody();
            VelteRa3Host.TelbefenDictionaryServiceGateway.getQueryXSDResponse retVal = ((VelteRa3Host.TelbefenDictionaryServiceGateway.GetDict)(this)).getQueryXSD(inValue);
            return retVal.Body.getQueryXSDReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.TelbefenDictionaryServiceGateway.getResponseXSDResponse VelteRa3Host.TelbefenDictionaryServiceGateway.GetDict.getResponseXSD(VelteRa3Host.TelbefenDictionaryServiceGateway.getResponseXSDRequest request) {
            return base.Channel.getResponseXSD(request);
        }
        
        public string getResponseXSD() {
            VelteRa3Host.TelbefenDictionaryServiceGateway.getResponseXSDRequest inValue = new VelteRa3Host.TelbefenDictionaryServiceGateway.getResponseXSDRequest();
            inValue.Body = new VelteRa3Host.TelbefenDictionaryServiceGateway.getResponseXSDRequestBody();
            VelteRa3Host.TelbefenDictionaryServiceGateway.getResponseXSDResponse retVal = ((VelteRa3Host.TelbefenDictionaryServiceGateway.GetDict)(this)).getResponseXSD(inValue);
            return retVal.Body.getResponseXSDReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.TelbefenDictionaryServiceGateway.testResponse VelteRa3Host.TelbefenDictionaryServiceGateway.GetDict.test(VelteRa3Host.TelbefenDictionaryServiceGateway.testRequest request) {
            return base.Channel.test(request);
        }
        
        public string test() {
            VelteRa3Host.TelbefenDictionaryServiceGateway.testRequest inValue = new VelteRa3Host.TelbefenDictionaryServiceGateway.testRequest();
            inValue.Body = new VelteRa3Host.TelbefenDictionaryServiceGateway.testRequestBody();
            VelteRa3Host.TelbefenDictionaryServiceGateway.testResponse retVal = ((VelteRa3Host.TelbefenDictionaryServiceGateway.GetDict)(this)).test(inValue);
            return retVal.Body.testReturn;
        }
    }
}
