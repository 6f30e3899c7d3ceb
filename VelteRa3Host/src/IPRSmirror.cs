/*
 * Declares a session-based WCF contract, with no callback, offering the same licence operations as
 * the LicenseSoap gateway client and reusing that gateway's answer types such as EndCodeAnswer.
 */
using System.ServiceModel;
using VelteRa3Host.BRIVOTOLicenseGateway;


namespace VelteRa3Host
{
    [ServiceContract(Name = "PRSmirrorService", SessionMode = SessionMode.Required)]
    public interface IPRSmirror
    {
        #region Licence services
        [OperationContract]
        string HelloWorld(string Text);
        [OperationContract]
        string GetSupportFileVersion();
        [OperationContract]
        string GetSupportFilePath();
        /// <summary>
        /// Takes no arguments, while the LicenseSoap operation of the same name takes a request
        /// message.
        /// </summary>
        [OperationContract]
        ProductLicenseAnswer GenerateProductLicense();
        [OperationContract]
        RegistrationXmlAnswer GetRegistrationInfo();
        [OperationContract]
        EndCodeAnswer GenerateEndCode(string RegistrationCode, string Comment);
        /// <summary>
        /// Arguments are passed flat here, whereas LicenseSoap takes a request object, and the
        /// result is typed only as AnswerBase.
        /// </summary>
        [OperationContract]
        AnswerBase NewFunction(byte Function, string ProductLicense, string UserName, string Password);
        [OperationContract]
        AnswerBase NewGlobalFunction(byte Function, string UserName, string Password);
        [OperationContract]
        AnswerBase HardwareKeyRegistration(string CegAdatokXmlElement);
        [OperationContract]
        AnswerBase AddOldHardwareKey(int ID, int OldID, int Distributor, string Comment, string Functions);
        [OperationContract]
        DeviceCalibrationCodeAnswer DeviceCalibration(string Code, string Info);
        #endregion
    }
}
