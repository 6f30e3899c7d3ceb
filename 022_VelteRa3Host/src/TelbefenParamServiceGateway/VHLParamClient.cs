namespace VelteRa3Host.TelbefenParamServiceGateway {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class VHLParamClient : System.ServiceModel.ClientBase<VelteRa3Host.TelbefenParamServiceGateway.VHLParam>, VelteRa3Host.TelbefenParamServiceGateway.VHLParam {
        
        public VHLParamClient() {
        }
        
        public VHLParamClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public VHLParamClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public VHLParamClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public VHLParamClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.TelbefenParamServiceGateway.getResponse VelteRa3Host.TelbefenParamServiceGateway.VHLParam.get(VelteRa3Host.TelbefenParamServiceGateway.getRequest request) {
            return base.Channel.get(request);
        }
        
        public string get(string xml) {
            VelteRa3Host.TelbefenParamServiceGateway.getRequest inValue = new VelteRa3Host.TelbefenParamServiceGateway.getRequest();
            inValue.Body = new VelteRa3Host.TelbefenParamServiceGateway.getRequestBody();
            inValue.Body.xml = xml;
            VelteRa3Host.TelbefenParamServiceGateway.getResponse retVal = ((VelteRa3Host.TelbefenParamServiceGateway.VHLParam)(this)).get(inValue);
            return retVal.Body.getReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.TelbefenParamServiceGateway.getQueryXSDResponse VelteRa3Host.TelbefenParamServiceGateway.VHLParam.getQueryXSD(VelteRa3Host.TelbefenParamServiceGateway.getQueryXSDRequest request) {
            return base.Channel.getQueryXSD(request);
        }
        
        public string getQueryXSD() {
            VelteRa3Host.TelbefenParamServiceGateway.getQueryXSDRequest inValue = new VelteRa3Host.TelbefenParamServiceGateway.getQueryXSDRequest();
            inValue.Body = new VelteRa3Host.TelbefenParamServiceGateway.getQueryXSDRequestBody();
            VelteRa3Host.TelbefenParamServiceGateway.getQueryXSDResponse retVal = ((VelteRa3Host.TelbefenParamServiceGateway.VHLParam)(this)).getQueryXSD(inValue);
            return retVal.Body.getQueryXSDReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.TelbefenParamServiceGateway.getResponseXSDResponse VelteRa3Host.TelbefenParamServiceGateway.VHLParam.getResponseXSD(VelteRa3Host.TelbefenParamServiceGateway.getResponseXSDRequest request) {
            return base.Channel.getResponseXSD(request);
        }
        
        public string getResponseXSD() {
            VelteRa3Host.TelbefenParamServiceGateway.getResponseXSDRequest inValue = new VelteRa3Host.TelbefenParamServiceGateway.getResponseXSDRequest();
            inValue.Body = new VelteRa3Host.TelbefenParamServiceGateway.getResponseXSDRequestBody();
            VelteRa3Host.TelbefenParamServiceGateway.getResponseXSDResponse retVal = ((VelteRa3Host.TelbefenParamServiceGateway.VHLParam)(this)).getResponseXSD(inValue);
            return retVal.Body.getResponseXSDReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.TelbefenParamServiceGateway.testResponse VelteRa3Host.TelbefenParamServiceGateway.VHLParam.test(VelteRa3Host.TelbefenParamServiceGateway.testRequest request) {
            return base.Channel.test(request);
        }
        
        public string test() {
            VelteRa3Host.TelbefenParamServiceGateway.testRequest inValue = new VelteRa3Host.TelbefenParamServiceGateway.testRequest();
            inValue.Body = new VelteRa3Host.TelbefenParamServiceGateway.testRequestBody();
            VelteRa3Host.TelbefenParamServiceGateway.testResponse retVal = ((VelteRa3Host.TelbefenParamServiceGateway.VHLParam)(this)).test(inValue);
            return retVal.Body.testReturn;
        }
    }
}
