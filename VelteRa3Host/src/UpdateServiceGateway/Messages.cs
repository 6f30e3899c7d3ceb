// Answer types and message contracts (svcutil "Body" pattern) of the program update web service.
namespace VelteRa3Host.UpdateServiceGateway {
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [DataContract(Name="FileCRC", Namespace="http://tempuri.org/")]
    public partial class FileCRC {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string FileName { get; set; }
        [DataMember(IsRequired=true, Order=1)]
        public long Size { get; set; }
        [DataMember(IsRequired=true, Order=2)]
        public uint CRC { get; set; }
    }

    [DataContract(Name="FileCRCAnswer", Namespace="http://tempuri.org/")]
    public partial class FileCRCAnswer : AnswerBase {
        [DataMember(EmitDefaultValue=false)]
        public FileCRC[] FileCRCList { get; set; }
    }

    [DataContract(Name="FileinfoAnswer", Namespace="http://tempuri.org/")]
    public partial class FileinfoAnswer : AnswerBase {
        [DataMember(EmitDefaultValue=false)]
        public FileCRC FileInfo { get; set; }
    }

    [DataContract(Name="DownloadFileAnswer", Namespace="http://tempuri.org/")]
    public partial class DownloadFileAnswer : AnswerBase {
        [DataMember(EmitDefaultValue=false)]
        public byte[] File { get; set; }
    }

    [MessageContract(IsWrapped=false)]
    public partial class HelloWorldRequest {
        [MessageBodyMember(Name="HelloWorld", Namespace="http://tempuri.org/", Order=0)]
        public HelloWorldRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class HelloWorldRequestBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class HelloWorldResponse {
        [MessageBodyMember(Name="HelloWorldResponse", Namespace="http://tempuri.org/", Order=0)]
        public HelloWorldResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class HelloWorldResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string HelloWorldResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetSupportFileVersionRequest {
        [MessageBodyMember(Name="GetSupportFileVersion", Namespace="http://tempuri.org/", Order=0)]
        public GetSupportFileVersionRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class GetSupportFileVersionRequestBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetSupportFileVersionResponse {
        [MessageBodyMember(Name="GetSupportFileVersionResponse", Namespace="http://tempuri.org/", Order=0)]
        public GetSupportFileVersionResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class GetSupportFileVersionResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string GetSupportFileVersionResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetSupportFilePathRequest {
        [MessageBodyMember(Name="GetSupportFilePath", Namespace="http://tempuri.org/", Order=0)]
        public GetSupportFilePathRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class GetSupportFilePathRequestBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetSupportFilePathResponse {
        [MessageBodyMember(Name="GetSupportFilePathResponse", Namespace="http://tempuri.org/", Order=0)]
        public GetSupportFilePathResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class GetSupportFilePathResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string GetSupportFilePathResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class CheckProgramCRCsRequest {
        [MessageBodyMember(Name="CheckProgramCRCs", Namespace="http://tempuri.org/", Order=0)]
        public CheckProgramCRCsRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class CheckProgramCRCsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string RegistrationCode;
    }

    [MessageContract(IsWrapped=false)]
    public partial class CheckProgramCRCsResponse {
        [MessageBodyMember(Name="CheckProgramCRCsResponse", Namespace="http://tempuri.org/", Order=0)]
        public CheckProgramCRCsResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class CheckProgramCRCsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public FileCRCAnswer CheckProgramCRCsResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class DownloadUpdaterRequest {
        [MessageBodyMember(Name="DownloadUpdater", Namespace="http://tempuri.org/", Order=0)]
        public DownloadUpdaterRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class DownloadUpdaterRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string RegistrationCode;
    }

    [MessageContract(IsWrapped=false)]
    public partial class DownloadUpdaterResponse {
        [MessageBodyMember(Name="DownloadUpdaterResponse", Namespace="http://tempuri.org/", Order=0)]
        public DownloadUpdaterResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class DownloadUpdaterResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public UpdaterAnswer DownloadUpdaterResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class AskFileInfoRequest {
        [MessageBodyMember(Name="AskFileInfo", Namespace="http://tempuri.org/", Order=0)]
        public AskFileInfoRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class AskFileInfoRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string RegistrationCode;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string FileName;
    }

    [MessageContract(IsWrapped=false)]
    public partial class AskFileInfoResponse {
        [MessageBodyMember(Name="AskFileInfoResponse", Namespace="http://tempuri.org/", Order=0)]
        public AskFileInfoResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class AskFileInfoResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public FileinfoAnswer AskFileInfoResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class DownloadFileRequest {
        [MessageBodyMember(Name="DownloadFile", Namespace="http://tempuri.org/", Order=0)]
        public DownloadFileRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class DownloadFileRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string RegistrationCode;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string FileName;
    }

    [MessageContract(IsWrapped=false)]
    public partial class DownloadFileResponse {
        [MessageBodyMember(Name="DownloadFileResponse", Namespace="http://tempuri.org/", Order=0)]
        public DownloadFileResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class DownloadFileResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public DownloadFileAnswer DownloadFileResult;
    }
}
