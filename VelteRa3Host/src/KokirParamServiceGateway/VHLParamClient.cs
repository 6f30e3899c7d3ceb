namespace VelteRa3Host.KokirParamServiceGateway {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class VHLParamClient : System.ServiceModel.ClientBase<VelteRa3Host.KokirParamServiceGateway.VHLParam>, VelteRa3Host.KokirParamServiceGateway.VHLParam {
        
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
        VelteRa3Host.KokirParamServiceGateway.getResponse VelteRa3Host.KokirParamServiceGateway.VHLParam.get(VelteRa3Host.KokirParamServiceGateway.getRequest request) {
            return base.Channel.get(request);
        }
        
        public string get(string xml) {
            VelteRa3Host.KokirParamServiceGateway.getRequest inValue = new VelteRa3Host.KokirParamServiceGateway.getRequest();
            inValue.Body = new VelteRa3Host.KokirParamServiceGateway.getRequestBody();
            inValue.Body.xml = xml;
            VelteRa3Host.KokirParamServiceGateway.getResponse retVal = ((VelteRa3Host.KokirParamServiceGateway.VHLParam)(this)).get(inValue);
            return retVal.Body.getReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.KokirParamServiceGateway.getQueryXSDResponse VelteRa3Host.KokirParamServiceGateway.VHLParam.getQueryXSD(VelteRa3Host.KokirParamServiceGateway.getQueryXSDRequest request) {
            return base.Channel.getQueryXSD(request);
        }
        
        public string getQueryXSD() {
            VelteRa3Host.KokirParamServiceGateway.getQueryXSDRequest inValue = new VelteRa3Host.KokirParamServiceGateway.getQueryXSDRequest();
            inValue.Body = new VelteRa3Host.KokirParamServiceGateway.getQueryXSDRequestBody();
            VelteRa3Host.KokirParamServiceGateway.getQueryXSDResponse retVal = ((VelteRa3Host.KokirParamServiceGateway.VHLParam)(this)).getQueryXSD(inValue);
            return retVal.Body.getQueryXSDReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.KokirParamServiceGateway.getResponseXSDResponse VelteRa3Host.KokirParamServiceGateway.VHLParam.getResponseXSD(VelteRa3Host.KokirParamServiceGateway.getResponseXSDRequest request) {
            return base.Channel.getResponseXSD(request);
        }
        
        public string getResponseXSD() {
            VelteRa3Host.KokirParamServiceGateway.getResponseXSDRequest inValue = new VelteRa3Host.KokirParamServiceGateway.getResponseXSDRequest();
            inValue.Body = new VelteRa3Host.KokirParamServiceGateway.getResponseXSDRequestBody();
            VelteRa3Host.KokirParamServiceGateway.getResponseXSDResponse retVal = ((VelteRa3Host.KokirParamServiceGateway.VHLParam)(this)).getResponseXSD(inValue);
            return retVal.Body.getResponseXSDReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelteRa3Host.KokirParamServiceGateway.testResponse VelteRa3Host.KokirParamServiceGateway.VHLParam.test(VelteRa3Host.KokirParamServiceGateway.testRequest request) {
            return base.Channel.test(request);
        }
        
        public string test() {
            VelteRa3Host.KokirParamServiceGateway.testRequest inValue = new VelteRa3Host.KokirParamServiceGateway.testRequest();
            inValue.Body = new VelteRa3Host.KokirParamServiceGateway.testRequestBody();
            VelteRa3Host.KokirParamServiceGateway.testResponse retVal = ((VelteRa3Host.KokirParamServiceGateway.VHLParam)(this)).test(inValue);
            return retVal.Body.testReturn;
        }
    }
}
