/*
 * Loads a workstation's name, enabled function flags and device calibration deadlines from the
 * shared XML config. It finds this PC's KONFIG/LOKALIS branch first by fingerprint hash, then by
 * the product license stored in the ini file. When neither matches, it asks the operator on the UI
 * dispatcher whether to create a branch from the database's default KONFIG or reuse an earlier
 * one, after a login with permission of at least 200. License or fingerprint mismatches are
 * written into the branch, registered through the wcfPRSmirror service and saved by the
 * ConfigProvider. The constructor runs the load once, and every config reload event repeats it.
 */
using System;
using EldaTo.Hardware;
using EldaTo.Log;
using EldaTo.License;
using EldaTo.Xml;
using System.Threading;
using VelteRa3.Utility;
using System.Xml;
using System.IO;
using System.Text;
using EldaTo.Toolbox;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Collections.Generic;
using EldaTo.DataBase;
using EldaTo.Visual;

namespace VelteRa3.Config
{
    /// <summary>
    /// Keys of DeviceCalibrationExpire; ReadConfig stores dates for every member except
    /// KulsoFordulatszammero and OBDolvaso, so IsDeviceCalibrationValid always treats those two as
    /// valid.
    /// </summary>
    public enum Muszer
    {
        Gazelemzo,
		Fustolesmero,
		KulsoFordulatszammero,
		OBDolvaso,
		Pedaleromero,
        Nyomastavado,
        SzemelyFekpad,
        TeherFekpad,
        MotorFekpad,
        Lengpad,
        TengelyTerhelesMero
    }
    public class Workstation
    {
		/// <summary>
		/// Used only to subscribe to reloads and to save changes; the config itself is read through
		/// the static ConfigProvider.Config.
		/// </summary>
		private ConfigProvider configprovider;
        /// <summary>
        /// Expiry moment per device, cleared and refilled at the end of each ReadConfig that gets
        /// that far.
        /// </summary>
        private Dictionary<Muszer, DateTime> DeviceCalibrationExpire = new Dictionary<Muszer, DateTime>();

        public FingerPrintOfPC fingerprint { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// One flag per function number, indexed by SORSZAM; ReadConfig replaces the whole
        /// collection, so handlers attached to an earlier instance see no later changes.
        /// </summary>
        public ObservableCollection<bool> Functions;
        public string ID { get { return fingerprint.Hashstring; } }
        public byte PROGRAMTYPE { get { return 3; } }
        public byte PROGRAMSUBTYPE { get { return 0x00; } }
        /// <summary>
        /// Recomputed on every read from program type 3, subtype 0, the current ProductLicense and
        /// the fingerprint hash, so it follows any license change made by ReadConfig or
        /// CheckProductLicense.
        /// </summary>
        public string RegCode { get { return SoftwareKey.GenerateRegCode(PROGRAMTYPE, PROGRAMSUBTYPE, ProductLicense, fingerprint.Hash); } }
        public string ProductLicense { get; private set; }  
        /// <summary>
        /// ReadConfig runs before the reload handler is attached; it may show dialogs or shut the
        /// application down, and on an early return Name stays empty and Functions stays empty.
        /// </summary>
        public Workstation(ConfigProvider configprovider, FingerPrintOfPC FingerPrint, string hostname)
        {
            this.configprovider = configprovider;
            Name = "";
            fingerprint = FingerPrint;
            ProductLicense = null;
            Functions = new ObservableCollection<bool>();
            ReadConfig(ConfigProvider.Config, true, hostname);
            configprovider.ConfigReloadEvent += configprovider_ConfigReloadEvent;
        }

        /// <summary>
        /// Reloads use the overload that passes "localhost", which matters only when
        /// ConfigProvider.Instance is null.
        /// </summary>
        private void configprovider_ConfigReloadEvent(object sender, EventArgs e)
        {
            ReadConfig(ConfigProvider.Config, false);
        }

		/// <summary>
		/// A device with no stored date counts as valid; otherwise the result is false only when
		/// DateToCompare is later than the stored expiry, which is set to 23:59:59, so any moment
		/// on the expiry day itself still passes.
		/// </summary>
		public bool IsDeviceCalibrationValid(Muszer Device, DateTime DateToCompare)
		{
			bool f = true;
			if (!DeviceCalibrationExpire.ContainsKey(Device))
				return f;

			if (DateToCompare > DeviceCalibrationExpire[Device])
				f = false;

			return f;
		}

        /// <summary>
        /// Numbers past the end of Functions count as disabled; with Count 3, Function 5 returns
        /// false without indexing.
        /// </summary>
        public bool CheckFunction(byte Function)
        {
			//if Function is outside the list, return false
			if (Function >= Functions.Count)
				return false;
			return Functions[Function];

        }

		public bool IsOnLine()
		{
			return false;
		}

		private void ReadConfig(XmlExtendedDocument Config, bool IsFirstRun)
		{
			ReadConfig(Config, IsFirstRun, "localhost");	//localhost by default
		}

		/// <summary>
		/// Name and Functions are reset first, so every early return below leaves the workstation
		/// with no name and no functions.
		/// </summary>
		private void ReadConfig(XmlExtendedDocument Config, bool IsFirstRun, string hostname)
		{
			// The ini file sits next to the executable, with its extension changed to ini, and
			// holds ProductLicense under the beallitasok section.
			IniFile ini = new IniFile(Path.ChangeExtension(Application.ExecutablePath, "ini"));
            Name = "";
            Functions = new ObservableCollection<bool>();
            if (Config == null) //nincs config
            {
                Log.Add("No config for workstation.", LogLabel.appError);
                return;
            }

			ProductLicense = "";
			// Created only when the branch lacks a valid license and one must be checked or
			// generated.
			wcfPRSmirror BRIVOTO = null;
			try
			{
				// A failing ini read is swallowed and leaves ProductLicense as set just above.
				ProductLicense = ini.GetString("beallitasok", "ProductLicense", "");
			}
			catch { }
			Log.Add("ProductLicense: {0}.", ProductLicense);
			
			XmlExtendedElement wslocal = null;
			// The fingerprint match wins; the license lookup runs only when it fails and the ini
			// license passes ValidateProductLicense.
			if (ID != "")
				wslocal = Config.SelectSingleNode(string.Format("KONFIG/LOKALIS[GEP/AZONOSITO/@ERTEK = \"{0}\"]", ID)) as XmlExtendedElement;
			Log.Add("According to fingerprint ({0}), the local branch existence is {1}.", ID, wslocal != null);

			if (wslocal == null && SoftwareKey.ValidateProductLicense(ProductLicense))
				wslocal = Config.SelectSingleNode(string.Format("KONFIG/LOKALIS[GEP/TERMEKKOD/@ERTEK = \"{0}\"]", ProductLicense)) as XmlExtendedElement;
			Log.Add("According to product license ({0}), the local branch existence is {1}.", ProductLicense, wslocal != null);

            // RecordThisCreation marks a branch that must be saved to the database; wsChanged, set
            // later, marks one that must be registered with the server.
            bool RecordThisCreation = false;
			//load the default settings, used for a new workstation if wslocal is still null
            XmlExtendedDocument xmldefault = new XmlExtendedDocument();
			// The database address comes from ConfigProvider.Instance when it exists, otherwise
			// from hostname. The handle is closed in finally, but a query or parse exception still
			// propagates out of ReadConfig.
			IBaseX db;
			if (ConfigProvider.Instance == null)
				db = AT3DB_Access.OpenAT3DB(hostname);
			else
				db = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
			try
			{
				xmldefault.LoadXml(db.QueryToXml("ROOT/KONFIG[@AZONOSITO = 'default']")[0].DocumentElement.OuterXml);
			}
			finally
			{
				if (db != null)
					db.Close();
			}

            // This check only logs; an empty default still reaches CreateLocalElement.
            if (xmldefault.SelectSingleNode("KONFIG/@AZONOSITO") == null)
                Log.Add("Default branch is empty.", LogLabel.appError);
            else
                Log.Add("Default branch ID is {0}.", xmldefault.SelectSingleNode("KONFIG/@AZONOSITO").Value);

			string lokalisPL = null;
            if (wslocal == null)
            {
                bool shutdown = false;
                // Invoke runs the dialogs synchronously on the UI thread; the lambda reports its
                // decision through the captured shutdown and lokalisPL locals, which are read
                // after Invoke returns.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Yes creates a new branch, No lets the operator pick an earlier branch, and
                    // Cancel shuts down.
                    var result = MessageBox.Show("Az VelteRa3 kliens alkalmazásnak nem sikerült betölteni a beállításait! Ez egy új telepítés?\r\n\r\nHa az 'Igen' gombot választja, akkor a program létrehozza az alap beállításait és elindul. Forgalmazói, vagy admin jelszó szükséges.\r\n\r\nA 'Nem' gomb megnyomása után választhat a korábban telepített programpéldányok listájából (újratelepítés). A program betölti a kiválasztott példány beállításait és elindul. Forgalmazói, vagy admin jelszó szükséges.\r\n\r\nA 'Mégsem' gombot választva a program befejezi futását!",
                            "VelteRa3 kérdés", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (result == System.Windows.Forms.DialogResult.Cancel)
                    {
                        shutdown = true;
                        System.Windows.Application.Current.Shutdown();
                    }
                    else
                    {
                        EldaTo.Toolbox.User user = LoginWindow.Login((System.Windows.Window)null, null, true, false, null);
                        // Both Yes and No need a login; a cancelled login (null) or a Permission
                        // below 200 shuts down.
                        if (user == null || (int)user.Permission < 200)
                        {
                            shutdown = true;
                            System.Windows.Application.Current.Shutdown();
                        }
                        else
                        {
                            if (result == System.Windows.Forms.DialogResult.No)
                            {
                                // An empty or null SelectedProductLicense means nothing was
                                // chosen, which also shuts down.
                                var win = new WinChooseWorkstation(SynchronizationContext.Current);
                                win.ShowDialog();
                                lokalisPL = win.SelectedProductLicense;
                                if (string.IsNullOrEmpty(lokalisPL))
                                {
                                    shutdown = true;
                                    System.Windows.Application.Current.Shutdown();
                                }
                            }
                        }

                    }
                });

				//We shutdown the application if needed making sure we exit correctly
				if (shutdown)
                {
                    // Shutdown does not stop this method, so this return keeps it from continuing
                    // with wslocal still null.
                    Log.Add("Operation interrupted.");
                    return;
                }
				
				
				// lokalisPL is set only on the No path; the Yes path leaves it null and falls
				// through to creating a branch from the default.
				if (lokalisPL != null)
                {
					//this side is chosen so we fill the wslocal with chosen productlicense(reinstall)
					wslocal = Config.SelectSingleNode(string.Format("KONFIG/LOKALIS[GEP/TERMEKKOD/@ERTEK = \"{0}\"]", lokalisPL)) as XmlExtendedElement;
					RecordThisCreation = false;
					Log.Add("Selected local branch loaded (reinstall)...");
                }
				else
                {
                    // The new branch is copied from the default and flagged so that it is saved at
                    // the end.
                    wslocal = CreateLocalElement(Config, xmldefault);
                    RecordThisCreation = true;
                    Log.Add("New local branch created.");
                }
            }
            else
                Log.Add("Existing local branch loaded.");

            // From here the branch's own license drives the sync: if it is valid and differs from
            // the ini, the branch wins and the ini is rewritten. For example, with license A in
            // the ini and valid license B in the branch, ProductLicense becomes B.
            bool wsChanged = false;
            lokalisPL = wslocal.GetAttributeValue("GEP/TERMEKKOD/@ERTEK");

            if (lokalisPL != ProductLicense && SoftwareKey.ValidateProductLicense(lokalisPL))
            {
                Log.Add("The product license in the loaded local branch ({0}) is not the same as the product license stored in the ini file ({1}).", lokalisPL, ProductLicense);
                ProductLicense = lokalisPL;
                ini.WriteValue("beallitasok", "ProductLicense", ProductLicense);
            }

            // A branch without a valid license gets one through CheckProductLicense. Any service
            // error is shown to the operator and shuts the application down.
            if (!SoftwareKey.ValidateProductLicense(lokalisPL))
            {
                try
                {
                    if (BRIVOTO == null)
                        BRIVOTO = new wcfPRSmirror();

                    CheckProductLicense(BRIVOTO);
                }
                catch (Exception ex)
                {
                    Log.Add(ex);
                    System.Windows.MessageBox.Show("Nem sikerült a munkaállomást regisztrálni a szerveren!\r\nA hiba oka: " + ex.Message, "VelteRa3 hiba", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        System.Windows.Application.Current.Shutdown();
                    });
                    return;
                }
                // This stores whatever CheckProductLicense left in ProductLicense, either the kept
                // ini license or a newly generated one.
                wslocal.AddNodeWithPath("GEP/TERMEKKOD/@ERTEK", ProductLicense);
                wsChanged = true;
                RecordThisCreation = true;
            }

            // A copied or reused branch carries another PC's fingerprint. Overwriting it with ID
            // ties the branch to this PC and forces re-registration.
            if (wslocal.GetAttributeValue("GEP/AZONOSITO/@ERTEK") != ID)
            {
                Log.Add("The fingerprint in the loaded local branch ({0}) is not matching with the fingerprint of this workstation ({1}).", wslocal.GetAttributeValue("GEP/AZONOSITO/@ERTEK"), ID);
                wslocal.AddNodeWithPath("GEP/AZONOSITO/@ERTEK", ID);
                wsChanged = true;
                RecordThisCreation = true;
            }

            if (wsChanged)
            {
                Log.Add("Registration needed.");
                string ErrorText;
                // ProductRegistration finds the branch again by ID, so the fingerprint must
                // already have been written above, or the branch is not found and registration
                // fails.
                if (!ProductRegistration(Config, out ErrorText))
                {
                    Log.Add("Product registration failed.");
                    System.Windows.MessageBox.Show("Nem sikerült a munkaállomást regisztrálni a szerveren!\r\nA hiba oka: " + ErrorText, "VelteRa3 hiba", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        System.Windows.Application.Current.Shutdown();
                    });
                    return;
                }
                Log.Add("Product registration succeed.");
            }

            // A branch that was reused through the No path without any license or fingerprint
            // change is not saved.
            if (RecordThisCreation)
            {
                configprovider.SaveConfigToDB();
                Log.Add("Changed config saved to database.");
            }

			//betöltés
			Name = wslocal.GetAttributeValue("GEP/NEV/@ERTEK");
			// Each FUNKCIO sets its SORSZAM index true, padding the collection with false. For
			// example, SORSZAM 4 with Count 2 adds indexes 2, 3 and 4 as false, then sets 4 true.
			// A missing or unparsable SORSZAM, or one above 255, is skipped by the empty catch.
			foreach (XmlElement functionsNode in wslocal.SelectNodes("GEP/FUNKCIOK/FUNKCIO"))
			{
				try
				{
					byte index = byte.Parse(functionsNode.Attributes["SORSZAM"].Value);
					if (index < Functions.Count)
						Functions[index] = true;
					else
					{
						for (int i = Functions.Count; i < index + 1; i++)
							Functions.Add(false);
						Functions[index] = true;
					}
				}
				catch { }
			}

			// Appending T23:59:59 makes each date expire at the end of its day. A value
			// Convert.ToDateTime cannot parse throws out of ReadConfig after any saving above,
			// leaving the dictionary partly filled.
			DeviceCalibrationExpire.Clear();
			DeviceCalibrationExpire.Add(Muszer.Gazelemzo, Convert.ToDateTime(wslocal.GetAttributeValue("MERES/EMISSZIO/GAZELEMZO/KALIBRALAS_LEJAR/@ERTEK") + "T23:59:59"));
			DeviceCalibrationExpire.Add(Muszer.Fustolesmero, Convert.ToDateTime(wslocal.GetAttributeValue("MERES/EMISSZIO/FUSTOLESMERO/KALIBRALAS_LEJAR/@ERTEK") + "T23:59:59"));
			DeviceCalibrationExpire.Add(Muszer.Pedaleromero, Convert.ToDateTime(wslocal.GetAttributeValue("MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/KALIBRALAS_LEJAR/@ERTEK") + "T23:59:59"));
            DeviceCalibrationExpire.Add(Muszer.SzemelyFekpad, Convert.ToDateTime(wslocal.GetAttributeValue("MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/KALIBRALAS_LEJAR/@ERTEK") + "T23:59:59"));
			DeviceCalibrationExpire.Add(Muszer.Nyomastavado, Convert.ToDateTime(wslocal.GetAttributeValue("MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA/KALIBRALAS_LEJAR/@ERTEK") + "T23:59:59"));
            DeviceCalibrationExpire.Add(Muszer.TeherFekpad, Convert.ToDateTime(wslocal.GetAttributeValue("MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA/KALIBRALAS_LEJAR/@ERTEK") + "T23:59:59"));
            DeviceCalibrationExpire.Add(Muszer.MotorFekpad, Convert.ToDateTime(wslocal.GetAttributeValue("MERES/VIZSGASOR/FEKPAD/MOTOR/ELEKTRONIKA/KALIBRALAS_LEJAR/@ERTEK") + "T23:59:59"));
            DeviceCalibrationExpire.Add(Muszer.Lengpad, Convert.ToDateTime(wslocal.GetAttributeValue("MERES/VIZSGASOR/LENGPAD/ELEKTRONIKA/KALIBRALAS_LEJAR/@ERTEK") + "T23:59:59"));
            DeviceCalibrationExpire.Add(Muszer.TengelyTerhelesMero, Convert.ToDateTime(wslocal.GetAttributeValue("MERES/VIZSGASOR/TENGELYTERHELES_MERO/ELEKTRONIKA/KALIBRALAS_LEJAR/@ERTEK") + "T23:59:59"));
			Log.Add("Calibration dates loaded.");
		}

		/// <summary>
		/// Appends a new LOKALIS under KONFIG in Config and fills it by CopyTo from the default
		/// document's KONFIG/LOKALIS. GEP children whose names start with VELTERA2 are then dropped
		/// from the copy.
		/// </summary>
		XmlExtendedElement CreateLocalElement(XmlExtendedDocument Config, XmlExtendedDocument def)
		{
			XmlExtendedElement e = Config.AddNodeWithPath("KONFIG/LOKALIS[new()]") as XmlExtendedElement;
			(def.SelectSingleNode("KONFIG/LOKALIS") as XmlExtendedElement).CopyTo(e);
			//old config may contain parts from old AT2 range, which must be removed
			foreach (XmlNode remove in e.SelectNodes("GEP/*[starts-with(name(), 'VELTERA2')]"))
				remove.ParentNode.RemoveChild(remove);
			return e;
		}

		/// <summary>
		/// If the current license is valid, the service's registration XML is searched for a
		/// REG/HARDWAREKEY/PRODUCT with that license; a match keeps the license and returns false.
		/// Otherwise the license is cleared in memory and in the ini, and the service generates a
		/// new one, which is stored in both places and returns true. Any nonzero service error code
		/// becomes an exception carrying the service's error text.
		/// </summary>
		private bool CheckProductLicense(wcfPRSmirror BRIVOTO)
        {
			//check existing pl
			IniFile ini = new IniFile(Path.ChangeExtension(Application.ExecutablePath, "ini"));
			if (SoftwareKey.ValidateProductLicense(ProductLicense))
			{
				var answer2 = BRIVOTO.PRSmirrorService.GetRegistrationInfo();
				if (answer2.errorCodeField != 0)
					throw new Exception(answer2.errorTextField);

				XmlDocument doc = new XmlDocument();
				MemoryStream stream = new MemoryStream();
				try
				{
					// The registration bytes are decoded as UTF-8; any load failure is logged and
					// replaced by a generic exception.
					stream.Write(answer2.registrationXmlField, 0, answer2.registrationXmlField.Length);
					stream.Seek(0, SeekOrigin.Begin);
					StreamReader sr = new StreamReader(stream, Encoding.UTF8);
					doc.Load(sr);
				}
				catch (Exception ex)
				{
					Log.Add(ex);
					throw new Exception("A termékkódot nem sikerült ellenőrizni!");
				}

				if (doc.SelectSingleNode(string.Format("REG/HARDWAREKEY/PRODUCT[@PRODUCTLICENSE = '{0}']/@PRODUCTLICENSE", ProductLicense)) != null)
				{
					Log.Add("Product node found by product license.");
					return false;
				}

				// The ini is cleared before generating, so a failed generation leaves it with an
				// empty license.
				ProductLicense = "";
				ini.WriteValue("beallitasok", "ProductLicense", ProductLicense);
			}

			var answer = BRIVOTO.PRSmirrorService.GenerateProductLicense();
			if (answer.errorCodeField != 0)
				throw new Exception(answer.errorTextField);

			ProductLicense = answer.productLicenseField;
			ini.WriteValue("beallitasok", "ProductLicense", ProductLicense);
			Log.Add("Product license successfully verified.");
			return true;
        }

        /// <summary>
        /// Sends RegCode and the fingerprint info to GenerateEndCode, then rewrites GEP/FUNKCIOK in
        /// this PC's branch: all its children are removed, and one FUNKCIO with SORSZAM i is added
        /// for each nonzero byte i. For example, bytes {1,0,1} yield SORSZAM 0 and 2. Only the XML
        /// changes; ReadConfig's loading loop turns these into Functions afterwards. Any exception,
        /// such as a missing branch or FUNKCIOK node, returns false with its message.
        /// </summary>
        public bool ProductRegistration(XmlDocument Config, out string ErrorText)
        {
            try
            {
				wcfPRSmirror BRIVOTO = new wcfPRSmirror();
                XmlExtendedElement wslocal = Config.SelectSingleNode(string.Format("KONFIG/LOKALIS[GEP/AZONOSITO/@ERTEK = \"{0}\"]", ID)) as XmlExtendedElement;

                var answer = BRIVOTO.PRSmirrorService.GenerateEndCode(RegCode, "HardwareInfo: " + fingerprint.Info);
                if (answer.errorCodeField == 0)
                {
                    byte[] functions = SoftwareKey.ReadFunctionsFromEndCode(answer.endCodeField);
                    XmlNode funcs = wslocal.SelectSingleNode("GEP/FUNKCIOK");
                    while (funcs.ChildNodes.Count > 0)
                        funcs.RemoveChild(funcs.FirstChild);

                    for (int i = 0; i < functions.Length; i++)
                    {
                        if (functions[i] > 0)   //true
                        {
                            XmlElement func = funcs.OwnerDocument.CreateElement("FUNKCIO");
                            funcs.AppendChild(func);

                            XmlAttribute attrib = funcs.OwnerDocument.CreateAttribute("SORSZAM");
                            attrib.Value = i.ToString();
                            func.Attributes.Append(attrib);
                        }
                    }
                }
                else
                {
                    ErrorText = answer.errorTextField;
                    return false;
                }

                ErrorText = "";
                return true;
            }
            catch (Exception ex)
            {
                ErrorText = ex.Message;
                return false;
            }
        }
    }
}
