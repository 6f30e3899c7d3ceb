#pragma warning disable 1591

namespace VelteRa3Host.BRIVOTOConfigServiceGateway {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ConfigSoapClient : System.ServiceModel.ClientBase<ConfigSoap>, ConfigSoap {
        public ConfigSoapClient() {
        }
        
        public ConfigSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ConfigSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ConfigSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ConfigSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DownloadLastConfigResponse ConfigSoap.DownloadLastConfig(DownloadLastConfigRequest request) {
            return base.Channel.DownloadLastConfig(request);
        }
        
        public ConfigAnswer DownloadLastConfig(byte[] TID) {
            DownloadLastConfigRequest inValue = new DownloadLastConfigRequest();
            inValue.Body = new DownloadLastConfigRequestBody();
            inValue.Body.TID = TID;
            DownloadLastConfigResponse retVal = ((ConfigSoap)(this)).DownloadLastConfig(inValue);
            return retVal.Body.DownloadLastConfigResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DownloadConfigResponse ConfigSoap.DownloadConfig(DownloadConfigRequest request) {
            return base.Channel.DownloadConfig(request);
        }
        
        public ConfigAnswer DownloadConfig(byte[] TID, int Version) {
            DownloadConfigRequest inValue = new DownloadConfigRequest();
            inValue.Body = new DownloadConfigRequestBody();
            inValue.Body.TID = TID;
            inValue.Body.Version = Version;
            DownloadConfigResponse retVal = ((ConfigSoap)(this)).DownloadConfig(inValue);
            return retVal.Body.DownloadConfigResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetLastConfigVersionResponse ConfigSoap.GetLastConfigVersion(GetLastConfigVersionRequest request) {
            return base.Channel.GetLastConfigVersion(request);
        }
        
        public ConfigAnswer GetLastConfigVersion(byte[] TID) {
            GetLastConfigVersionRequest inValue = new GetLastConfigVersionRequest();
            inValue.Body = new GetLastConfigVersionRequestBody();
            inValue.Body.TID = TID;
            GetLastConfigVersionResponse retVal = ((ConfigSoap)(this)).GetLastConfigVersion(inValue);
            return retVal.Body.GetLastConfigVersionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetConfigVersionListResponse ConfigSoap.GetConfigVersionList(GetConfigVersionListRequest request) {
            return base.Channel.GetConfigVersionList(request);
        }
        
        public ConfigListAnswer GetConfigVersionList(byte[] TID) {
            GetConfigVersionListRequest inValue = new GetConfigVersionListRequest();
            inValue.Body = new GetConfigVersionListRequestBody();
            inValue.Body.TID = TID;
            GetConfigVersionListResponse retVal = ((ConfigSoap)(this)).GetConfigVersionList(inValue);
            return retVal.Body.GetConfigVersionListResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadConfigResponse ConfigSoap.UploadConfig(UploadConfigRequest request) {
            return base.Channel.UploadConfig(request);
        }
        
        public ConfigAnswer UploadConfig(byte[] TID, byte[] ConfigXml) {
            UploadConfigRequest inValue = new UploadConfigRequest();
            inValue.Body = new UploadConfigRequestBody();
            inValue.Body.TID = TID;
            inValue.Body.ConfigXml = ConfigXml;
            UploadConfigResponse retVal = ((ConfigSoap)(this)).UploadConfig(inValue);
            return retVal.Body.UploadConfigResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadConfigSchemaResponse ConfigSoap.UploadConfigSchema(UploadConfigSchemaRequest request) {
            return base.Channel.UploadConfigSchema(request);
        }
        
        public AnswerBase UploadConfigSchema(byte[] TID, byte[] ConfigXSD) {
            UploadConfigSchemaRequest inValue = new UploadConfigSchemaRequest();
            inValue.Body = new UploadConfigSchemaRequestBody();
            inValue.Body.TID = TID;
            inValue.Body.ConfigXSD = ConfigXSD;
            UploadConfigSchemaResponse retVal = ((ConfigSoap)(this)).UploadConfigSchema(inValue);
            return retVal.Body.UploadConfigSchemaResult;
        }
        
        public System.DateTime ServerTime() {
            return base.Channel.ServerTime();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SendInformationResponse ConfigSoap.SendInformation(SendInformationRequest request) {
            return base.Channel.SendInformation(request);
        }
        
        public InformationAnswer SendInformation(byte[] TID, string Information) {
            SendInformationRequest inValue = new SendInformationRequest();
            inValue.Body = new SendInformationRequestBody();
            inValue.Body.TID = TID;
            inValue.Body.Information = Information;
            SendInformationResponse retVal = ((ConfigSoap)(this)).SendInformation(inValue);
            return retVal.Body.SendInformationResult;
        }
    }
}
#pragma warning restore 1591
