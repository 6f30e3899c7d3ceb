#pragma warning disable 1591

namespace VelteRa3Host.UpdateServiceGateway {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UpdateSoapClient : System.ServiceModel.ClientBase<UpdateSoap>, UpdateSoap {
        public UpdateSoapClient() {
        }
        
        HelloWorldResponse UpdateSoap.HelloWorld(HelloWorldRequest request) {
            return base.Channel.HelloWorld(request);
        }
        
        GetSupportFileVersionResponse UpdateSoap.GetSupportFileVersion(GetSupportFileVersionRequest request) {
            return base.Channel.GetSupportFileVersion(request);
        }
        
        GetSupportFilePathResponse UpdateSoap.GetSupportFilePath(GetSupportFilePathRequest request) {
            return base.Channel.GetSupportFilePath(request);
        }
        
        CheckProgramCRCsResponse UpdateSoap.CheckProgramCRCs(CheckProgramCRCsRequest request) {
            return base.Channel.CheckProgramCRCs(request);
        }
        
        public FileCRCAnswer CheckProgramCRCs(string RegistrationCode) {
            CheckProgramCRCsRequest inValue = new CheckProgramCRCsRequest();
            inValue.Body = new CheckProgramCRCsRequestBody();
            inValue.Body.RegistrationCode = RegistrationCode;
            CheckProgramCRCsResponse retVal = ((UpdateSoap)(this)).CheckProgramCRCs(inValue);
            return retVal.Body.CheckProgramCRCsResult;
        }
        
        DownloadUpdaterResponse UpdateSoap.DownloadUpdater(DownloadUpdaterRequest request) {
            return base.Channel.DownloadUpdater(request);
        }
        
        public UpdaterAnswer DownloadUpdater(string RegistrationCode) {
            DownloadUpdaterRequest inValue = new DownloadUpdaterRequest();
            inValue.Body = new DownloadUpdaterRequestBody();
            inValue.Body.RegistrationCode = RegistrationCode;
            DownloadUpdaterResponse retVal = ((UpdateSoap)(this)).DownloadUpdater(inValue);
            return retVal.Body.DownloadUpdaterResult;
        }
        
        AskFileInfoResponse UpdateSoap.AskFileInfo(AskFileInfoRequest request) {
            return base.Channel.AskFileInfo(request);
        }
        
        DownloadFileResponse UpdateSoap.DownloadFile(DownloadFileRequest request) {
            return base.Channel.DownloadFile(request);
        }
    }
}
#pragma warning restore 1591
