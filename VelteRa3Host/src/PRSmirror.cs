/*
 * Forwards license-related requests to a remote SOAP license service and turns failures of those
 * calls into ordinary return values. Each method builds a fresh client, opens it, makes one call
 * and closes it in a finally block, so no connection is shared or kept between calls. Several
 * calls pass DatabaseHost.GenerateTID() as their first argument. HardwareKeyRegistration and
 * AddOldHardwareKey first build their request objects from the inputs. On an exception from the
 * call, the string methods return an empty string or null, and the answer methods return an answer
 * with ErrorCode -1 and the exception message in ErrorText.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using EldaTo.Hardware;
using EldaTo.Hardware.HardwareKey;
using VelteRa3Host;
using System.Xml;
using EldaTo.Xml;

namespace VelteRa3Host
{
    public class PRSmirror : IPRSmirror
    {
        #region IPRSmirror Members

        public string HelloWorld(string Text)
        {
            BRIVOTOLicenseGateway.LicenseSoapClient BRIVOTOLicenseGateway = new BRIVOTOLicenseGateway.LicenseSoapClient();
            // Open sits outside the try, so a failure to open reaches the caller as an exception
            // instead of as the empty-string result.
            BRIVOTOLicenseGateway.Open();
            try
            {
                return BRIVOTOLicenseGateway.HelloWorld(Text);
            }
            catch
            {
                // Any exception from the call yields an empty string rather than propagating.
                return "";
            }
            finally
            {
                BRIVOTOLicenseGateway.Close();
            }
        }

        public string GetSupportFileVersion()
        {
            BRIVOTOLicenseGateway.LicenseSoapClient BRIVOTOLicenseGateway = new BRIVOTOLicenseGateway.LicenseSoapClient();
            BRIVOTOLicenseGateway.Open();
            try
            {
                return BRIVOTOLicenseGateway.GetSupportFileVersion();
            }
            catch
            {
                // Here a failed call is reported as null, unlike HelloWorld's empty string.
                return null;
            }
            finally
            {
                BRIVOTOLicenseGateway.Close();
            }
        }

        public string GetSupportFilePath()
        {
            BRIVOTOLicenseGateway.LicenseSoapClient BRIVOTOLicenseGateway = new BRIVOTOLicenseGateway.LicenseSoapClient();
            BRIVOTOLicenseGateway.Open();
            try
            {
                return BRIVOTOLicenseGateway.GetSupportFilePath();
            }
            catch
            {
                return null;
            }
            finally
            {
                BRIVOTOLicenseGateway.Close();
            }
        }

        public BRIVOTOLicenseGateway.ProductLicenseAnswer GenerateProductLicense()
        {
            BRIVOTOLicenseGateway.LicenseSoapClient BRIVOTOLicenseGateway = new BRIVOTOLicenseGateway.LicenseSoapClient();
            BRIVOTOLicenseGateway.Open();
            try
            {
                return BRIVOTOLicenseGateway.GenerateProductLicense(DatabaseHost.GenerateTID());
            }
            catch (Exception ex)
            {
                // The answer pairs ErrorCode -1 and the exception text with an empty license. The
                // answer methods below use the same pattern.
                return new BRIVOTOLicenseGateway.ProductLicenseAnswer()
                {
                    ProductLicense = "",
                    ErrorCode = -1,
                    ErrorText = ex.Message
                };
            }
            finally
            {
                BRIVOTOLicenseGateway.Close();
            }
        }

        public BRIVOTOLicenseGateway.RegistrationXmlAnswer GetRegistrationInfo()
        {
            BRIVOTOLicenseGateway.LicenseSoapClient BRIVOTOLicenseGateway = new BRIVOTOLicenseGateway.LicenseSoapClient();
            BRIVOTOLicenseGateway.Open();
            try
            {
                return BRIVOTOLicenseGateway.GetRegistrationInfo(DatabaseHost.GenerateTID());
            }
            catch (Exception ex)
            {
                // The registration data is an empty byte array rather than null, so readers get a
                // zero-length value on failure.
                return new BRIVOTOLicenseGateway.RegistrationXmlAnswer()
                {
                    RegistrationXml = new byte[0],
                    ErrorCode = -1,
                    ErrorText = ex.Message
                };
            }
            finally
            {
                BRIVOTOLicenseGateway.Close();
            }
        }

        public BRIVOTOLicenseGateway.EndCodeAnswer GenerateEndCode(string RegistrationCode, string Comment)
        {
            BRIVOTOLicenseGateway.LicenseSoapClient BRIVOTOLicenseGateway = new BRIVOTOLicenseGateway.LicenseSoapClient();
            BRIVOTOLicenseGateway.Open();
            try
            {
                return BRIVOTOLicenseGateway.GenerateEndCode(RegistrationCode, Comment);
            }
            catch (Exception ex)
            {
                return new BRIVOTOLicenseGateway.EndCodeAnswer()
                {
                    EndCode = "",
                    ErrorCode = -1,
                    ErrorText = ex.Message
                };
            }
            finally
            {
                BRIVOTOLicenseGateway.Close();
            }
        }

        public BRIVOTOLicenseGateway.AnswerBase NewFunction(byte Function, string ProductLicense, string UserName, string Password)
        {
            BRIVOTOLicenseGateway.LicenseSoapClient BRIVOTOLicenseGateway = new BRIVOTOLicenseGateway.LicenseSoapClient();
            BRIVOTOLicenseGateway.Open();
            try
            {
                return BRIVOTOLicenseGateway.NewFunction(DatabaseHost.GenerateTID(), Function, ProductLicense, UserName, Password);
            }
            catch (Exception ex)
            {
                return new BRIVOTOLicenseGateway.AnswerBase()
                {
                    ErrorCode = -1,
                    ErrorText = ex.Message
                };
            }
            finally
            {
                BRIVOTOLicenseGateway.Close();
            }
        }

        public BRIVOTOLicenseGateway.AnswerBase NewGlobalFunction(byte Function, string UserName, string Password)
        {
            BRIVOTOLicenseGateway.LicenseSoapClient BRIVOTOLicenseGateway = new BRIVOTOLicenseGateway.LicenseSoapClient();
            BRIVOTOLicenseGateway.Open();
            try
            {
                return BRIVOTOLicenseGateway.NewGlobalFunction(DatabaseHost.GenerateTID(), Function, UserName, Password);
            }
            catch (Exception ex)
            {
                return new BRIVOTOLicenseGateway.AnswerBase()
                {
                    ErrorCode = -1,
                    ErrorText = ex.Message
                };
            }
            finally
            {
                BRIVOTOLicenseGateway.Close();
            }
        }

        /// <summary>
        /// Returns the value of the node the XPath selects. It returns an empty string when nothing
        /// matches, because SelectSingleNode then gives null and the dereference throws, or when
        /// the expression is invalid.
        /// </summary>
        private string GetAttributeValue(XmlNode node, string Xpath)
        {
            try
            {
                return node.SelectSingleNode(Xpath).Value;
            }
            catch
            {
                return "";
            }
        }
        public BRIVOTOLicenseGateway.AnswerBase HardwareKeyRegistration(string CegAdatokXmlElement)
        {
            BRIVOTOLicenseGateway.LicenseSoapClient BRIVOTOLicenseGateway = new BRIVOTOLicenseGateway.LicenseSoapClient();
            BRIVOTOLicenseGateway.Open();
            try
            {
                XmlExtendedDocument CA = new XmlExtendedDocument();
                // Malformed XML throws here and ends up as an ErrorCode -1 answer.
                CA.LoadXml(CegAdatokXmlElement);
                BRIVOTOLicenseGateway.Customer customer = new BRIVOTOLicenseGateway.Customer();
                string s = CA.GetAttributeValue("//ADATOK/@NEV");
                // A NEV of Alpha and a ROVID_NEV of A give the customer name "Alpha (A)".
                customer.NAME = CA.GetAttributeValue("//ADATOK/@NEV") + " (" + CA.GetAttributeValue("//ADATOK/@ROVID_NEV") + ")";
                // The remaining fields use // paths, so each takes the first matching attribute
                // anywhere in the document, not only on ADATOK.
                customer.POSTAL_CODE = CA.GetAttributeValue("//@IRSZ");
                customer.CITY = CA.GetAttributeValue("//@TELEPULES");
                customer.ADDRESS = CA.GetAttributeValue("//@CIM");
                // The post box is appended only when PF is non-empty: address Main 1 with PF 12
                // becomes "Main 1 Pf: 12".
                if (CA.GetAttributeValue("//@PF") != "")
                    customer.ADDRESS += " Pf: " + CA.GetAttributeValue("//@PF");
                customer.CONTACT_PERSON = "";
                customer.EMAIL = "";
                customer.FAX = CA.GetAttributeValue("//@FAX");
                customer.PHONE = CA.GetAttributeValue("//@TELEFON");
                customer.BANK_NUMBER = CA.GetAttributeValue("//@BANKSZAMLA_SZAM");
                customer.TAX_NUMBER = CA.GetAttributeValue("//@ADOSZAM");
                customer.COMMENT = "";

                string oldkulcsinfo = "";
                // The earlier-key text is written when either ID is present, and it shows both,
                // one of which may be blank.
                if (CA.GetAttributeValue("//@HARDVERKULCS_ID") != "" ||
                    CA.GetAttributeValue("//@DISZTRIBUTOR_ID") != "")
                    oldkulcsinfo = string.Format("Eddigi hardverkulcs: ID:{0}, DistribID:{1}",
                                                 CA.GetAttributeValue("//@HARDVERKULCS_ID"),
                                                 CA.GetAttributeValue("//@DISZTRIBUTOR_ID"));
                // This part is appended whenever the current key is a HardwareKeyHasp, even if
                // oldkulcsinfo is still empty. OldFunctions is placed between pipe characters.
                if(DatabaseHost.hardwarekey is HardwareKeyHasp)
                {
                    oldkulcsinfo += " Az új kulcs régi generált sorszáma: " + ((HardwareKeyHasp)DatabaseHost.hardwarekey).OldID.ToString();
                    oldkulcsinfo += " A régi funkciói: |" + ((HardwareKeyHasp)DatabaseHost.hardwarekey).OldFunctions + "|";
                }

                return BRIVOTOLicenseGateway.HardwareKeyRegistration(DatabaseHost.GenerateTID(), customer, oldkulcsinfo);
            }
            catch (Exception ex)
            {
                return new BRIVOTOLicenseGateway.AnswerBase()
                {
                    ErrorCode = -1,
                    ErrorText = ex.Message
                };
            }
            finally
            {
                BRIVOTOLicenseGateway.Close();
            }
        }

        public BRIVOTOLicenseGateway.AnswerBase AddOldHardwareKey(int ID, int OldID, int Distributor, string Comment, string Functions)
        {
            BRIVOTOLicenseGateway.LicenseSoapClient BRIVOTOLicenseGateway = new BRIVOTOLicenseGateway.LicenseSoapClient();
            BRIVOTOLicenseGateway.Open();
            try
            {
                BRIVOTOLicenseGateway.OldKey key = new BRIVOTOLicenseGateway.OldKey();
                key.ID = (uint)ID;
                // A negative OldID is sent as 0, because casting it to uint would wrap (-1 becomes
                // 4294967295). ID and Distributor are cast without this check.
                if (OldID < 0)
                    key.OLD_ID = 0;
                else
                    key.OLD_ID = (uint)OldID;
                key.DISTRIBUTOR = (uint)Distributor;
                key.COMMENT = Comment;
                List<BRIVOTOLicenseGateway.ArrayOfFUNCTIONFUNCTION> l = new List<BRIVOTOLicenseGateway.ArrayOfFUNCTIONFUNCTION>();
                // Each '1' at position i in Functions adds function number i, and any other
                // character is skipped, so "1010" sends numbers 0 and 2. A null Functions throws
                // and is answered with ErrorCode -1.
                for (byte i = 0; i < Functions.Length; i++)
                {
                    if (Functions[i] == '1')
                    {
                        BRIVOTOLicenseGateway.ArrayOfFUNCTIONFUNCTION o = new BRIVOTOLicenseGateway.ArrayOfFUNCTIONFUNCTION();
                        o.NUMBER = i;
                        l.Add(o);
                    }
                }
                key.FUNCTIONS = l.ToArray();
                return BRIVOTOLicenseGateway.AddOldHardwareKey(DatabaseHost.GenerateTID(), key);
            }
            catch (Exception ex)
            {
                return new BRIVOTOLicenseGateway.AnswerBase()
                {
                    ErrorCode = -1,
                    ErrorText = ex.Message
                };
            }
            finally
            {
                BRIVOTOLicenseGateway.Close();
            }
        }

        public BRIVOTOLicenseGateway.DeviceCalibrationCodeAnswer DeviceCalibration(string Code, string Info)
        {
            BRIVOTOLicenseGateway.LicenseSoapClient BRIVOTOLicenseGateway = new BRIVOTOLicenseGateway.LicenseSoapClient();
            BRIVOTOLicenseGateway.Open();
            try
            {
                // Code and Info pass through unchanged, with no DatabaseHost.GenerateTID()
                // argument.
                return BRIVOTOLicenseGateway.DeviceCalibration(Code, Info);
            }
            catch (Exception ex)
            {
                return new BRIVOTOLicenseGateway.DeviceCalibrationCodeAnswer()
                {
                    AnswerCalibrationCode = "",
                    ErrorCode = -1,
                    ErrorText = ex.Message
                };
            }
            finally
            {
                BRIVOTOLicenseGateway.Close();
            }
        }
        #endregion
    }
}
