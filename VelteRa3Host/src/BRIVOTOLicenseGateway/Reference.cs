// Data types and wrapped messages of the BRIVOTO licence web service (XmlSerializer, tempuri.org). The answers are
// also returned by PRSmirror over net.tcp, where they travel [Serializable] by field (errorCodeField, ..., PropertyChanged).
namespace VelteRa3Host.BRIVOTOLicenseGateway {
    using System.ServiceModel;
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [XmlType(Namespace="http://tempuri.org/")]
    [XmlInclude(typeof(ProductLicenseAnswer))]
    [XmlInclude(typeof(RegistrationXmlAnswer))]
    [XmlInclude(typeof(EndCodeAnswer))]
    [XmlInclude(typeof(DeviceCalibrationCodeAnswer))]
    public partial class AnswerBase : object, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Under [Serializable] these private fields are what gets serialized, so renaming one
        /// changes the serialized form even though the XML element names stay the same.
        /// </summary>
        private int errorCodeField;
        private string errorTextField;

        /// <summary>
        /// Once any member of a type has an Order, XmlSerializer requires Order on every element
        /// member of that type; adding a member without Order makes building the serializer throw.
        /// </summary>
        [XmlElement(Order=0)]
        public int ErrorCode {
            get { return this.errorCodeField; }
            // Each set raises PropertyChanged even when the value is unchanged, and the name is a
            // literal string that must follow any rename of the property.
            set { this.errorCodeField = value; this.RaisePropertyChanged("ErrorCode"); }
        }

        [XmlElement(Order=1)]
        public string ErrorText {
            get { return this.errorTextField; }
            set { this.errorTextField = value; this.RaisePropertyChanged("ErrorText"); }
        }

        /// <summary>
        /// RaisePropertyChanged raises this after each setter in these answer classes has stored
        /// its value.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            // The handler list is copied first, so a subscriber removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                // Handlers run synchronously on the thread that set the property.
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.SerializableAttribute()]
    [XmlType(Namespace="http://tempuri.org/")]
    public partial class ProductLicenseAnswer : AnswerBase {
        private string productLicenseField;

        /// <summary>
        /// Order restarts at 0 in each derived class; XmlSerializer writes the base members
        /// ErrorCode and ErrorText before this element.
        /// </summary>
        [XmlElement(Order=0)]
        public string ProductLicense {
            get { return this.productLicenseField; }
            set { this.productLicenseField = value; this.RaisePropertyChanged("ProductLicense"); }
        }
    }

    [System.SerializableAttribute()]
    [XmlType(Namespace="http://tempuri.org/")]
    public partial class RegistrationXmlAnswer : AnswerBase {
        private byte[] registrationXmlField;

        /// <summary>
        /// base64Binary makes the bytes travel as base64 text inside the element rather than as a
        /// list of numbers.
        /// </summary>
        [XmlElement(DataType="base64Binary", Order=0)]
        public byte[] RegistrationXml {
            get { return this.registrationXmlField; }
            set { this.registrationXmlField = value; this.RaisePropertyChanged("RegistrationXml"); }
        }
    }

    [System.SerializableAttribute()]
    [XmlType(Namespace="http://tempuri.org/")]
    public partial class EndCodeAnswer : AnswerBase {
        private string endCodeField;

        /// <summary>
        /// Follows the same pattern as ProductLicense: one string element after the inherited error
        /// fields.
        /// </summary>
        [XmlElement(Order=0)]
        public string EndCode {
            get { return this.endCodeField; }
            set { this.endCodeField = value; this.RaisePropertyChanged("EndCode"); }
        }
    }

    [System.SerializableAttribute()]
    [XmlType(Namespace="http://tempuri.org/")]
    public partial class DeviceCalibrationCodeAnswer : AnswerBase {
        private string answerCalibrationCodeField;

        /// <summary>
        /// Another derived answer with one string after the error fields; each of the four derived
        /// answers is listed in the XmlInclude of AnswerBase, so it can stand where AnswerBase is
        /// declared.
        /// </summary>
        [XmlElement(Order=0)]
        public string AnswerCalibrationCode {
            get { return this.answerCalibrationCodeField; }
            set { this.answerCalibrationCodeField = value; this.RaisePropertyChanged("AnswerCalibrationCode"); }
        }
    }

    [XmlType(Namespace="http://tempuri.org/")]
    public partial class Customer {
        /// <summary>
        /// Customer has no Serializable attribute and no change notification, only public fields
        /// written in the order given; a null string field is left out of the XML.
        /// </summary>
        [XmlElement(Order=0)] public string NAME;
        [XmlElement(Order=1)] public string POSTAL_CODE;
        [XmlElement(Order=2)] public string CITY;
        [XmlElement(Order=3)] public string ADDRESS;
        [XmlElement(Order=4)] public string CONTACT_PERSON;
        [XmlElement(Order=5)] public string EMAIL;
        [XmlElement(Order=6)] public string FAX;
        [XmlElement(Order=7)] public string PHONE;
        [XmlElement(Order=8)] public string BANK_NUMBER;
        [XmlElement(Order=9)] public string TAX_NUMBER;
        [XmlElement(Order=10)] public string COMMENT;
    }

    [XmlType(Namespace="http://tempuri.org/")]
    public partial class OldKey {
        /// <summary>
        /// uint fields map to xs:unsignedInt, so values above int.MaxValue are valid here.
        /// </summary>
        [XmlElement(Order=0)] public uint ID;
        [XmlElement(Order=1)] public uint OLD_ID;
        [XmlElement(Order=2)] public uint DISTRIBUTOR;
        [XmlElement(Order=3)] public string COMMENT;
        /// <summary>
        /// Each array item is written as a FUNCTION element inside a FUNCTIONS wrapper; IsNullable
        /// false means no nil marker is written for a null item.
        /// </summary>
        [XmlArray(Order=4)] [XmlArrayItem("FUNCTION", IsNullable=false)] public ArrayOfFUNCTIONFUNCTION[] FUNCTIONS;
    }

    [XmlType(AnonymousType=true, Namespace="http://tempuri.org/")]
    public partial class ArrayOfFUNCTIONFUNCTION {
        /// <summary>
        /// One byte per item, so a function number ranges from 0 to 255.
        /// </summary>
        [XmlElement(Order=0)] public byte NUMBER;
    }

    [MessageContract(WrapperName="GenerateProductLicense", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class GenerateProductLicenseRequest {
        /// <summary>
        /// This is a wrapped contract: the body element is GenerateProductLicense, and TID goes
        /// inside it as base64 text.
        /// </summary>
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)] [XmlElement(DataType="base64Binary")] public byte[] TID;
    }

    [MessageContract(WrapperName="GenerateProductLicenseResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class GenerateProductLicenseResponse {
        /// <summary>
        /// The ErrorCode and ErrorText of the answer come with ProductLicense in the same element.
        /// </summary>
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)] public ProductLicenseAnswer GenerateProductLicenseResult;
    }

    [MessageContract(WrapperName="GetRegistrationInfo", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class GetRegistrationInfoRequest {
        /// <summary>
        /// Has the same request shape as GenerateProductLicense: only the TID.
        /// </summary>
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)] [XmlElement(DataType="base64Binary")] public byte[] TID;
    }

    [MessageContract(WrapperName="GetRegistrationInfoResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class GetRegistrationInfoResponse {
        /// <summary>
        /// RegistrationXml arrives as bytes, and decoding it to XML is left to the caller.
        /// </summary>
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)] public RegistrationXmlAnswer GetRegistrationInfoResult;
    }

    [MessageContract(WrapperName="NewFunction", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class NewFunctionRequest {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)] [XmlElement(DataType="base64Binary")] public byte[] TID;
        /// <summary>
        /// Function is one byte, so 0 to 255, and it follows TID in the order the service expects.
        /// </summary>
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=1)] public byte Function;
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=2)] public string ProductLicense;
        /// <summary>
        /// UserName and Password are strings in the message body after ProductLicense.
        /// </summary>
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=3)] public string UserName;
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=4)] public string Password;
    }

    [MessageContract(WrapperName="NewFunctionResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class NewFunctionResponse {
        /// <summary>
        /// Declared as AnswerBase; the XmlInclude list lets a derived answer appear here through
        /// xsi:type, otherwise only ErrorCode and ErrorText are read.
        /// </summary>
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)] public AnswerBase NewFunctionResult;
    }

    [MessageContract(WrapperName="NewGlobalFunction", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class NewGlobalFunctionRequest {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)] [XmlElement(DataType="base64Binary")] public byte[] TID;
        /// <summary>
        /// Like NewFunction but without ProductLicense, so UserName moves to Order 2 and Password
        /// to Order 3.
        /// </summary>
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=1)] public byte Function;
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=2)] public string UserName;
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=3)] public string Password;
    }

    [MessageContract(WrapperName="NewGlobalFunctionResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class NewGlobalFunctionResponse {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)] public AnswerBase NewGlobalFunctionResult;
    }

    [MessageContract(WrapperName="HardwareKeyRegistration", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class HardwareKeyRegistrationRequest {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)] [XmlElement(DataType="base64Binary")] public byte[] TID;
        /// <summary>
        /// The Customer object is serialized as a nested element with its eleven fields in order.
        /// </summary>
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=1)] public Customer Customer;
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=2)] public string Comment;
    }

    [MessageContract(WrapperName="HardwareKeyRegistrationResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class HardwareKeyRegistrationResponse {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)] public AnswerBase HardwareKeyRegistrationResult;
    }

    [MessageContract(WrapperName="AddOldHardwareKey", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class AddOldHardwareKeyRequest {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)] [XmlElement(DataType="base64Binary")] public byte[] TID;
        /// <summary>
        /// OldKey nests its FUNCTIONS array inside this element, after the three numbers and
        /// COMMENT.
        /// </summary>
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=1)] public OldKey OldKey;
    }

    [MessageContract(WrapperName="AddOldHardwareKeyResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class AddOldHardwareKeyResponse {
        /// <summary>
        /// Typed as AnswerBase, like the results of NewFunction, NewGlobalFunction and
        /// HardwareKeyRegistration.
        /// </summary>
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)] public AnswerBase AddOldHardwareKeyResult;
    }
}
