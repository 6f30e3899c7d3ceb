// Message contracts (svcutil "Body" pattern) and ConfigInformation of the BRIVOTO config web service.
namespace VelteRa3Host.BRIVOTOConfigServiceGateway {
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// One stored version of the site configuration: its number, when it was stored and (when
    /// downloaded or uploaded) the KONFIG XML itself.
    /// </summary>
    [DataContract(Name="ConfigInformation", Namespace="http://tempuri.org/")]
    public partial class ConfigInformation {
        /// <summary>
        /// IsRequired makes deserialization fail when Version is missing, and Order fixes it as the
        /// first element.
        /// </summary>
        [DataMember(IsRequired=true, Order=0)]
        public int Version { get; set; }
        /// <summary>
        /// Also required and written second, so a missing Date rejects the whole ConfigInformation.
        /// </summary>
        [DataMember(IsRequired=true, Order=1)]
        public System.DateTime Date { get; set; }
        /// <summary>
        /// EmitDefaultValue false drops the element when the array is null, so an entry can carry
        /// only Version and Date.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=2)]
        public byte[] ConfigXml { get; set; }
    }

    [MessageContract(IsWrapped=false)]
    public partial class DownloadLastConfigRequest {
        /// <summary>
        /// In an unwrapped message this single body member becomes the body's root element, so its
        /// Name and Namespace must equal the service's operation element, or the request does not
        /// match the operation.
        /// </summary>
        [MessageBodyMember(Name="DownloadLastConfig", Namespace="http://tempuri.org/", Order=0)]
        public DownloadLastConfigRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class DownloadLastConfigRequestBody {
        /// <summary>
        /// A null TID is left out of the message instead of being sent as an empty element.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public byte[] TID;
    }

    [MessageContract(IsWrapped=false)]
    public partial class DownloadLastConfigResponse {
        /// <summary>
        /// The response element is the operation name plus "Response", a convention that every
        /// response in this file follows.
        /// </summary>
        [MessageBodyMember(Name="DownloadLastConfigResponse", Namespace="http://tempuri.org/", Order=0)]
        public DownloadLastConfigResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class DownloadLastConfigResponseBody {
        /// <summary>
        /// The result is null when the element is absent, so callers must check it before reading
        /// the answer.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ConfigAnswer DownloadLastConfigResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class DownloadConfigRequest {
        [MessageBodyMember(Name="DownloadConfig", Namespace="http://tempuri.org/", Order=0)]
        public DownloadConfigRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class DownloadConfigRequestBody {
        /// <summary>
        /// Order 0 and 1 put TID before Version; swapping them would change the element sequence
        /// the service expects.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public byte[] TID;
        /// <summary>
        /// Without EmitDefaultValue false, a Version of 0 is still written, so the service always
        /// receives the requested number.
        /// </summary>
        [DataMember(Order=1)]
        public int Version;
    }

    [MessageContract(IsWrapped=false)]
    public partial class DownloadConfigResponse {
        [MessageBodyMember(Name="DownloadConfigResponse", Namespace="http://tempuri.org/", Order=0)]
        public DownloadConfigResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class DownloadConfigResponseBody {
        /// <summary>
        /// Has the same ConfigAnswer shape as the latest-version download and differs only in the
        /// element name.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ConfigAnswer DownloadConfigResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetLastConfigVersionRequest {
        /// <summary>
        /// As in every request here, the body is wrapped only by its operation element and carries
        /// TID first.
        /// </summary>
        [MessageBodyMember(Name="GetLastConfigVersion", Namespace="http://tempuri.org/", Order=0)]
        public GetLastConfigVersionRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class GetLastConfigVersionRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public byte[] TID;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetLastConfigVersionResponse {
        [MessageBodyMember(Name="GetLastConfigVersionResponse", Namespace="http://tempuri.org/", Order=0)]
        public GetLastConfigVersionResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class GetLastConfigVersionResponseBody {
        /// <summary>
        /// Uses ConfigAnswer as its result type, like both download operations.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ConfigAnswer GetLastConfigVersionResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetConfigVersionListRequest {
        [MessageBodyMember(Name="GetConfigVersionList", Namespace="http://tempuri.org/", Order=0)]
        public GetConfigVersionListRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class GetConfigVersionListRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public byte[] TID;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetConfigVersionListResponse {
        [MessageBodyMember(Name="GetConfigVersionListResponse", Namespace="http://tempuri.org/", Order=0)]
        public GetConfigVersionListResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class GetConfigVersionListResponseBody {
        /// <summary>
        /// Answered with ConfigListAnswer rather than ConfigAnswer.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ConfigListAnswer GetConfigVersionListResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class UploadConfigRequest {
        [MessageBodyMember(Name="UploadConfig", Namespace="http://tempuri.org/", Order=0)]
        public UploadConfigRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class UploadConfigRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public byte[] TID;
        /// <summary>
        /// The XML travels as raw bytes after TID; a null array omits the element, so the service
        /// then gets no configuration content.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=1)]
        public byte[] ConfigXml;
    }

    [MessageContract(IsWrapped=false)]
    public partial class UploadConfigResponse {
        [MessageBodyMember(Name="UploadConfigResponse", Namespace="http://tempuri.org/", Order=0)]
        public UploadConfigResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class UploadConfigResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ConfigAnswer UploadConfigResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class UploadConfigSchemaRequest {
        [MessageBodyMember(Name="UploadConfigSchema", Namespace="http://tempuri.org/", Order=0)]
        public UploadConfigSchemaRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class UploadConfigSchemaRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public byte[] TID;
        /// <summary>
        /// Order 1 puts the schema bytes after TID, the same layout as UploadConfigRequestBody.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=1)]
        public byte[] ConfigXSD;
    }

    [MessageContract(IsWrapped=false)]
    public partial class UploadConfigSchemaResponse {
        [MessageBodyMember(Name="UploadConfigSchemaResponse", Namespace="http://tempuri.org/", Order=0)]
        public UploadConfigSchemaResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class UploadConfigSchemaResponseBody {
        /// <summary>
        /// Typed as AnswerBase, not ConfigAnswer like the result of the config upload.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public AnswerBase UploadConfigSchemaResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class SendInformationRequest {
        [MessageBodyMember(Name="SendInformation", Namespace="http://tempuri.org/", Order=0)]
        public SendInformationRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class SendInformationRequestBody {
        /// <summary>
        /// TID comes first here too, because its Order 0 precedes the Order 1 of Information in the
        /// serialized body.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public byte[] TID;
        /// <summary>
        /// A null Information drops the element, while an empty string is still sent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string Information;
    }

    [MessageContract(IsWrapped=false)]
    public partial class SendInformationResponse {
        [MessageBodyMember(Name="SendInformationResponse", Namespace="http://tempuri.org/", Order=0)]
        public SendInformationResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class SendInformationResponseBody {
        /// <summary>
        /// Answered with InformationAnswer, a type of its own, unlike the config operations.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public InformationAnswer SendInformationResult;
    }
}
