// Message contracts of the KÖKIR gateway (svcutil "Body" pattern); the service is Axis-style, every operation has Action="".
namespace VelteRa3Host.KokirParamServiceGateway {
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [MessageContract(IsWrapped=false)]
    public partial class getRequest {
        [MessageBodyMember(Name="get", Namespace="http://kokir-gateway.example", Order=0)]
        public getRequestBody Body;
    }

    [DataContract(Namespace="")]
    public partial class getRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string xml;
    }

    [MessageContract(IsWrapped=false)]
    public partial class getResponse {
        [MessageBodyMember(Name="getResponse", Namespace="http://kokir-gateway.example", Order=0)]
        public getResponseBody Body;
    }

    [DataContract(Namespace="")]
    public partial class getResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string getReturn;
    }

    [MessageContract(IsWrapped=false)]
    public partial class getQueryXSDRequest {
        [MessageBodyMember(Name="getQueryXSD", Namespace="http://kokir-gateway.example", Order=0)]
        public getQueryXSDRequestBody Body;
    }

    [DataContract(Namespace="")]
    public partial class getQueryXSDRequestBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class getQueryXSDResponse {
        [MessageBodyMember(Name="getQueryXSDResponse", Namespace="http://kokir-gateway.example", Order=0)]
        public getQueryXSDResponseBody Body;
    }

    [DataContract(Namespace="")]
    public partial class getQueryXSDResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string getQueryXSDReturn;
    }

    [MessageContract(IsWrapped=false)]
    public partial class getResponseXSDRequest {
        [MessageBodyMember(Name="getResponseXSD", Namespace="http://kokir-gateway.example", Order=0)]
        public getResponseXSDRequestBody Body;
    }

    [DataContract(Namespace="")]
    public partial class getResponseXSDRequestBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class getResponseXSDResponse {
        [MessageBodyMember(Name="getResponseXSDResponse", Namespace="http://kokir-gateway.example", Order=0)]
        public getResponseXSDResponseBody Body;
    }

    [DataContract(Namespace="")]
    public partial class getResponseXSDResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string getResponseXSDReturn;
    }

    [MessageContract(IsWrapped=false)]
    public partial class testRequest {
        [MessageBodyMember(Name="test", Namespace="http://kokir-gateway.example", Order=0)]
        public testRequestBody Body;
    }

    [DataContract(Namespace="")]
    public partial class testRequestBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class testResponse {
        [MessageBodyMember(Name="testResponse", Namespace="http://kokir-gateway.example", Order=0)]
        public testResponseBody Body;
    }

    [DataContract(Namespace="")]
    public partial class testResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string testReturn;
    }
}
