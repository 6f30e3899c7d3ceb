#pragma warning disable 1591

namespace VelteRa3Host.KokirSendServiceGateway {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class MIFSendClient : System.ServiceModel.ClientBase<MIFSend>, MIFSend {
        public MIFSendClient() {
        }
        
        public MIFSendClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public MIFSendClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MIFSendClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MIFSendClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDataResponse MIFSend.getData(getDataRequest request) {
            return base.Channel.getData(request);
        }
        
        public string getData(string xml) {
            getDataRequest inValue = new getDataRequest();
            inValue.Body = new getDataRequestBody();
            inValue.Body.xml = xml;
            getDataResponse retVal = ((MIFSend)(this)).getData(inValue);
            return retVal.Body.getDataReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getQueryXSDResponse MIFSend.getQueryXSD(getQueryXSDRequest request) {
            return base.Channel.getQueryXSD(request);
        }
        
        public string getQueryXSD() {
            getQueryXSDRequest inValue = new getQueryXSDRequest();
            inValue.Body = new getQueryXSDRequestBody();
            getQueryXSDResponse retVal = ((MIFSend)(this)).getQueryXSD(inValue);
            return retVal.Body.getQueryXSDReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getResponseXSDResponse MIFSend.getResponseXSD(getResponseXSDRequest request) {
            return base.Channel.getResponseXSD(request);
        }
        
        public string getResponseXSD() {
            getResponseXSDRequest inValue = new getResponseXSDRequest();
            inValue.Body = new getResponseXSDRequestBody();
            getResponseXSDResponse retVal = ((MIFSend)(this)).getResponseXSD(inValue);
            return retVal.Body.getResponseXSDReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        testResponse MIFSend.test(testRequest request) {
            return base.Channel.test(request);
        }
        
        public string test() {
            testRequest inValue = new testRequest();
            inValue.Body = new testRequestBody();
            testResponse retVal = ((MIFSend)(this)).test(inValue);
            return retVal.Body.testReturn;
        }
    }
}
#pragma warning restore 1591
