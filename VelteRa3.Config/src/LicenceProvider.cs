/*
 * Builds an XML table of licensable functions, one global entry and one entry per workstation, by
 * combining the local configuration with registration data fetched from the PRSmirror service. It
 * then tracks edits to the table's ERTEK values and sends the newly enabled functions back. The
 * constructor and Save both run LoadFromBRIVOTO, which rebuilds Tabla with its change handler
 * detached and reattaches the handler at the end. After loading, each ERTEK change goes through
 * Tabla_NodeChanged, which spends free slots or adds to the OSSZESEN total and maintains the
 * MENTHETO flag. SaveToBRIVOTO submits every changeable checked entry and saves the configuration
 * once any request was accepted.
 */
using VelteRa3.Utility;
using EldaTo.Log;
using EldaTo.Xml;
using System;
using System.Text;
using System.Windows.Forms;

namespace VelteRa3.Config
{
    public class LicenceProvider
    {
        /// <summary>
        /// The same instance is cleared and refilled on every reload, so references to it stay
        /// valid across Save calls.
        /// </summary>
        public XmlExtendedDocument Tabla { get; private set; }
        
        int Osszesen
        {
            get { return int.Parse(Tabla.GetAttributeValue("TABLA/@OSSZESEN")); }
            set { Tabla.AddNodeWithPath("TABLA/@OSSZESEN", value); }
        }
        
        public LicenceProvider()
        {
            Tabla = new XmlExtendedDocument();
            LoadFromBRIVOTO();
        }

        /// <summary>
        /// Adds X to the node's integer text in place; callers pass -1 or 1 to move a TEMP counter.
        /// </summary>
        void IncrementNodeValue(System.Xml.XmlNode node, int X)
        {
            node.Value = (int.Parse(node.Value) + X).ToString();
        }
        /// <summary>
        /// Net number of ERTEK values switched on since the last load. MENTHETO is written true
        /// only when this goes from 0 to 1, and false only when it returns to 0.
        /// </summary>
        int MenthetoTemp = 0;
		void IncrementMentheto()
		{
			if (MenthetoTemp == 0)
			    Tabla.AddNodeWithPath("TABLA/@MENTHETO", true);
            MenthetoTemp++;
		}
		void DecrementMentheto()
		{
            MenthetoTemp--;
			if (MenthetoTemp == 0)
			    Tabla.AddNodeWithPath("TABLA/@MENTHETO", false);
		}
        void Tabla_NodeChanged(object sender, System.Xml.XmlNodeChangedEventArgs e)
        {
	    // Only changes whose parent was an ERTEK attribute are counted. The handler's own writes
	    // to the counters, OSSZESEN and MENTHETO have other parents, so they pass through without
	    // re-entering this logic.
	    if (e.OldParent != null && e.OldParent.Name == "ERTEK")
	    {
		bool Checked = bool.Parse(e.Node.Value);
		// ERTEK's parent is the GLOBALIS or KLIENS element, and that element's parent is the
		// FUNKCIOK entry holding the counters and AR.
		XmlExtendedElement Funkcio = e.OldParent.ParentNode.ParentNode as XmlExtendedElement;

		int FelhaszDB = int.Parse(Funkcio.GetAttributeValue("@FELHASZNALHATO_DARABSZAM"));
                // Example with one free slot (DARABSZAM 1, TEMP 1): the first check gives TEMP 0
                // and DARABSZAM 0, so it is free. A second check gives TEMP -1 and adds AR to
                // OSSZESEN. Unchecking either entry then first undoes the paid one.
                if (Checked)
                {
	    		IncrementNodeValue(((System.Xml.XmlNode)Funkcio).SelectSingleNode("@FELHASZNALHATO_DARABSZAM_TEMP"), -1);
                        if (FelhaszDB > 0)
                        {
        	    		Funkcio.AddNodeWithPath("@FELHASZNALHATO_DARABSZAM", FelhaszDB - 1);
                        }
                        else
                        {
        	    		Osszesen += int.Parse(Funkcio.GetAttributeValue("@AR"));
			}
			
        	    	IncrementMentheto();
                }
                else
                {
	    		// TEMP below zero before the increment means more checks than free slots, so the
	    		// release comes out of the paid total; otherwise a free slot is returned.
	    		if (int.Parse(Funkcio.GetAttributeValue("@FELHASZNALHATO_DARABSZAM_TEMP")) < 0)
	    		{
        	    		Osszesen -= int.Parse(Funkcio.GetAttributeValue("@AR"));
	    		} else
	    		{
        	    		Funkcio.AddNodeWithPath("@FELHASZNALHATO_DARABSZAM", FelhaszDB + 1);
        		}
	    		IncrementNodeValue(((System.Xml.XmlNode)Funkcio).SelectSingleNode("@FELHASZNALHATO_DARABSZAM_TEMP"), 1);
                
        	    	DecrementMentheto();
	    	}
	    }
        }

        /// <summary>
        /// Reloads whatever the upload result, so counters, OSSZESEN and MENTHETO start over from
        /// server and configuration state. Returns the first error text, or an empty string.
        /// </summary>
        public string Save(string Username, string Password)
        {
            string Ret = SaveToBRIVOTO(Username, Password);
            LoadFromBRIVOTO();
            return Ret;
        }

        void LoadFromBRIVOTO()
        {
	    bool configModified = false;
            // Detached so that building the table does not run the counting handler.
            Tabla.NodeChanged -= Tabla_NodeChanged;
		    Tabla.RemoveAll();
		    MenthetoTemp = 0;
            Tabla.AddNodeWithPath("TABLA/@OSSZESEN", 0);
            Tabla.AddNodeWithPath("TABLA/@MENTHETO", false);

            // KLIENS_NEVEK takes the Values of Workstations(), while the per-machine KLIENS
            // entries below follow its Keys.
            foreach (string W in ConfigProvider.Resources.Workstations().Values)
		    {
                    Tabla.AddNodeWithPath("TABLA/KLIENS_NEVEK[new()]/@NEV", W);
		    }
            VelteRa3.Utility.PRSmirrorGateway.RegistrationXmlAnswer regXml = new wcfPRSmirror().PRSmirrorService.GetRegistrationInfo();
            EldaTo.Xml.XmlExtendedDocument doc = null;
            // Registration data is used only when errorCodeField is 0 and the bytes parse as UTF-8
            // XML. Any exception leaves doc null, and ONLINE then records false.
            if (regXml.errorCodeField == 0)
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                try
                {
                    ms.Write(regXml.registrationXmlField, 0, regXml.registrationXmlField.Length);
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    System.IO.StreamReader s = new System.IO.StreamReader(ms, Encoding.UTF8);
                    doc = new EldaTo.Xml.XmlExtendedDocument();
                    doc.Load(s);
                }
                catch
                {
                    doc = null;
                }
            }
            Tabla.AddNodeWithPath("TABLA/@ONLINE", doc != null);

            foreach (var item in ConfigProvider.Resources.Functions())
            {
                EldaTo.Xml.XmlExtendedElement Funkcio = Tabla.AddNodeWithPath("TABLA/FUNKCIOK[new()]") as EldaTo.Xml.XmlExtendedElement;
                Funkcio.AddNodeWithPath("@NEV", item.Value);
                Funkcio.AddNodeWithPath("@SORSZAM", item.Key);
                Funkcio.AddNodeWithPath("@FELHASZNALHATO_DARABSZAM", 0);
                Funkcio.AddNodeWithPath("@AR", 0);

                if (ConfigProvider.Resources.FunctionIsGlobal(item.Key))
                {
                    // A FUNKCIO with this SORSZAM under KONFIG/GLOBALIS marks the global function
                    // as enabled in the local configuration.
                    System.Xml.XmlNode serverFunkcio = ConfigProvider.Config.SelectSingleNode(string.Format("KONFIG/GLOBALIS/FUNKCIOK/FUNKCIO[@SORSZAM = '{0}']", item.Key));
                    if (doc != null)
                    {
					        int nOld = doc.SelectNodes(string.Format("REG/OLD_HARDWAREKEY/FUNCTIONS/FUNCTION[@NUMBER = '{0}']", item.Key)).Count;
					        int n = doc.SelectNodes(string.Format("REG/HARDWAREKEY/FUNCTIONS/FUNCTION[@NUMBER = '{0}']", item.Key)).Count;
					        // When the old hardware key lists the function more often than the
					        // current one, one free global slot is offered.
					        if (nOld > n)
						        Funkcio.AddNodeWithPath("@FELHASZNALHATO_DARABSZAM", 1);

                            EldaTo.Xml.XmlExtendedElement locFunkcio = doc.SelectSingleNode(string.Format("REG/HARDWAREKEY/FUNCTIONS/FUNCTION[@NUMBER = {0}]", item.Key)) as EldaTo.Xml.XmlExtendedElement;
                            // When exactly one side has the function, the registration data wins.
                            // The local configuration is changed to match, and configModified
                            // makes the end of the method save it.
                            if (serverFunkcio == null ^ locFunkcio == null)
						    {
							    // Funkciók változtak a BRIVOTO szerveren
							    configModified = true;

							    if (locFunkcio == null)
							    {
								    // Elvettek funkciót
								    serverFunkcio.ParentNode.RemoveChild(serverFunkcio);
								    serverFunkcio = null;
							    }
							    else
							    {
								    // Adtak funkciót
								    serverFunkcio = ConfigProvider.Config.AddNodeWithPath("KONFIG/GLOBALIS/FUNKCIOK/FUNKCIO[new()]/@SORSZAM", item.Key);
							    }
						    }
					    }

                        // Enabled functions are shown checked, locked and not payable. Others can
                        // be switched on only when registration data was loaded.
                        if (serverFunkcio != null)
                        {
						    Funkcio.AddNodeWithPath("GLOBALIS/@VALTOZTATHATO", false);
						    Funkcio.AddNodeWithPath("GLOBALIS/@ERTEK", true);
						    Funkcio.AddNodeWithPath("GLOBALIS/@FIZETENDO", false);
						} else
						{
						    Funkcio.AddNodeWithPath("GLOBALIS/@VALTOZTATHATO", doc != null);
						    Funkcio.AddNodeWithPath("GLOBALIS/@ERTEK", false);
						    Funkcio.AddNodeWithPath("GLOBALIS/@FIZETENDO", false);
					    }
                }
                else
                {
                    if (doc != null)
                    {
	                    int nOld = doc.SelectNodes(string.Format("REG/OLD_HARDWAREKEY/FUNCTIONS/FUNCTION[@NUMBER = '{0}']", item.Key)).Count;
	                    int n = doc.SelectNodes(string.Format("REG/HARDWAREKEY/PRODUCT/FUNCTIONS/FUNCTION[@NUMBER = '{0}']", item.Key)).Count;
                        // Free per-machine slots are nOld - n; for example, 3 entries under the
                        // old key and 1 under the current products give 2.
                        if (nOld > n)
                        {
                            Funkcio.AddNodeWithPath("@FELHASZNALHATO_DARABSZAM", nOld - n);
                        }
                    }
                    foreach (string W in ConfigProvider.Resources.Workstations().Keys)
                    {
                        // The workstation ID selects its GEP element. Its TERMEKKOD value is the
                        // product licence that locates the function in the registration data, and
                        // it is stored on the KLIENS entry for SaveToBRIVOTO.
                        EldaTo.Xml.XmlExtendedElement Gep = ConfigProvider.Config.SelectSingleNode(string.Format("KONFIG/LOKALIS/GEP[AZONOSITO/@ERTEK = '{0}']", W)) as EldaTo.Xml.XmlExtendedElement;
                        String productLicense = Gep.GetAttributeValue("TERMEKKOD/@ERTEK");
			            System.Xml.XmlNode locFunkcio = Gep.SelectSingleNode(string.Format("FUNKCIOK/FUNKCIO[@SORSZAM = '{0}']", item.Key));
			            if (doc != null)
			            {
              		              System.Xml.XmlNode serverFunkcio = doc.SelectSingleNode(string.Format("REG/HARDWAREKEY/PRODUCT[@PRODUCTLICENSE = '{0}']/FUNCTIONS/FUNCTION[@NUMBER = '{1}']", productLicense, item.Key));
    				          if (locFunkcio == null ^ serverFunkcio == null)
			                  {
	    			              // Funkciók változtak a BRIVOTO szerveren
                    	                 configModified = true;

				                  if (serverFunkcio == null)
					          {
					              // Elvettek funkciót
	        		                  locFunkcio.ParentNode.RemoveChild(locFunkcio);
						              locFunkcio = null;
					          }
					          else
			                  {
                 	                     // Adtak funkciót
						               locFunkcio = Gep.AddNodeWithPath("FUNKCIOK/FUNKCIO[new()]/@SORSZAM", item.Key);
					          }
				            }
				        }

				        if (locFunkcio != null)
				        {
					        // [new()] appends a KLIENS, and [last()] addresses that same element,
					        // so each workstation gets exactly one entry.
					        Funkcio.AddNodeWithPath("KLIENS[new()]/@VALTOZTATHATO", false);
					        Funkcio.AddNodeWithPath("KLIENS[last()]/@ERTEK", true);
					        Funkcio.AddNodeWithPath("KLIENS[last()]/@FIZETENDO", false);
				        } else
				        {
					        Funkcio.AddNodeWithPath("KLIENS[new()]/@VALTOZTATHATO", doc != null);
					        Funkcio.AddNodeWithPath("KLIENS[last()]/@ERTEK", false);
               					Funkcio.AddNodeWithPath("KLIENS[last()]/@FIZETENDO", false);
				        }
                        Funkcio.AddNodeWithPath("KLIENS[last()]/@PRODUCTLICENSE", productLicense);
                    }
                }
                // MAX keeps the loaded free count. TEMP starts equal to it and is moved by the
                // handler, going negative once checks exceed the free slots.
                Funkcio.AddNodeWithPath("@FELHASZNALHATO_DARABSZAM_MAX", Funkcio.GetAttributeValue("@FELHASZNALHATO_DARABSZAM"));
                Funkcio.AddNodeWithPath("@FELHASZNALHATO_DARABSZAM_TEMP", Funkcio.GetAttributeValue("@FELHASZNALHATO_DARABSZAM"));
            }
	    Log.Add("Config download done.");
            // Saved once after all functions are synchronized, however many local entries were
            // added or removed.
            if (configModified)
            {
        		    ConfigProvider.Instance.SaveConfigToDB();
					    Log.Add("Functions changed on the server, saved to local config.");
            }
            // Reattached last, so only changes made after the load are counted.
            Tabla.NodeChanged += Tabla_NodeChanged;
        }

        string SaveToBRIVOTO(string Username, string Password)
        {
            bool somethingChanged = false;
            wcfPRSmirror mirror = new wcfPRSmirror();
			VelteRa3.Utility.PRSmirrorGateway.AnswerBase ans = null;

            // FUNKCIOK positions are 1-based XPath indexes. The children visited are the GLOBALIS
            // and KLIENS elements.
            for (byte i = 0; i < Tabla.SelectNodes("TABLA/FUNKCIOK").Count; i++)
		    {
                foreach (System.Xml.XmlNode node in Tabla.SelectNodes("TABLA/FUNKCIOK[" + (i + 1).ToString() + "]/*"))
                {
                    byte functionId = byte.Parse(Tabla.GetAttributeValue("TABLA/FUNKCIOK[" + (i + 1) + "]/@SORSZAM"));
                    XmlExtendedElement restrictionNode = node as XmlExtendedElement;
                    // Already enabled entries load with VALTOZTATHATO false, so this picks only
                    // those switched on since the load.
                    if (bool.Parse(restrictionNode.GetAttributeValue("@VALTOZTATHATO")) && 
                        bool.Parse(restrictionNode.GetAttributeValue("@ERTEK")))
                    {
                        if (node.Name == "GLOBALIS")
                        {
                            ans = mirror.PRSmirrorService.NewGlobalFunction(functionId, Username, Password);
                        }
                        else
                        {
                            ans = mirror.PRSmirrorService.NewFunction(functionId, restrictionNode.GetAttributeValue("@PRODUCTLICENSE"), Username, Password);
                        }
                        
                        // Processing stops at the first refused request, and the remaining entries
                        // are not sent. If earlier requests were accepted, SaveConfigToDB still
                        // runs before the error text is returned.
                        if (ans.errorCodeField != 0)
			    {
				if (somethingChanged)
				{
		    		    ConfigProvider.Instance.SaveConfigToDB();
				}
				return (ans.errorTextField);
			    }
					somethingChanged = true;
                    }
                }
		    }
			if (somethingChanged)
			{
		    		ConfigProvider.Instance.SaveConfigToDB();
		    		Log.Add("Functions changed, saved to database and uploaded to server.");
			}
            return string.Empty;
        }
    }
}
