using MongoDB.Bson.Serialization.Attributes;
using EldaTo.Devices;
using EldaTo.Toolbox;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace VelteRa.Common
{
	/// <summary>
	/// Company-level configuration: owns the sites, and through them the workstations (clients). It
	/// converts to and from the station's Hungarian-keyed XML configuration tree.
	/// </summary>
	public class Customer : Organization
	{
        #region Sites
        /// <summary>
        /// The backing field is only ever assigned through the property setter, so SetAndNotifyList
        /// can hook the list's change events.
        /// </summary>
        private BindingList<Site> _Sites;
        /// <summary>
        /// This is kept out of XML serialization because the XML layout is written by ToXml
        /// instead.
        /// </summary>
        [XmlIgnore]
        public BindingList<Site> Sites { get { return _Sites; } set { this.SetAndNotifyList(ref value, ref _Sites, "Sites", ref SitesChanged); } }
        private ListChangedEventHandler SitesChanged;
        #endregion
        #region Users
        private BindingList<EldaTo.Toolbox.User> _Users;
        [XmlIgnore]
        public BindingList<EldaTo.Toolbox.User> Users { get { return _Users; } set { this.SetAndNotifyList(ref value, ref _Users, "Users", ref UsersChanged); } }
        private ListChangedEventHandler UsersChanged;
        #endregion

        /// <summary>
        /// The lists are assigned through the setters, not the fields, so the change notification
        /// is wired up from the start and Sites and Users are never null on a new instance.
        /// </summary>
        public Customer()
        {
            Sites = new BindingList<Site>();
            Users = new BindingList<EldaTo.Toolbox.User>();
        }

        /// <summary>
        /// This returns the first client whose Code equals id, searching sites in list order. It
        /// returns null when nothing matches. If codes repeat across sites, the earlier site wins.
        /// </summary>
        public Client GetClientById(string id)
        {
            foreach (var site in Sites)
                foreach (var cli in site.Clients)
                    if (cli.Code == id)
                        return cli;
            return null;
        }
        /// <summary>
        /// This uses the same search order as GetClientById but returns the owning site. Both
        /// methods must use the same match rule so that a client and its site are found together.
        /// </summary>
        public Site GetSiteByClientId(string id)
        {
            foreach (var site in Sites)
                foreach (var cli in site.Clients)
                    if (cli.Code == id)
                        return site;
            return null;
        }

        /// <summary>
        /// This matches on Fingerprint, not Code. A null fingerprint matches a client whose
        /// Fingerprint is also null. The first hit in site order is returned.
        /// </summary>
        public Client GetClientIdByFingerprint(string fingerprint)
        {
            foreach (var site in Sites)
                foreach (var cli in site.Clients)
                    if (cli.Fingerprint == fingerprint)
                        return cli;
            return null;
        }
        /// <summary>
        /// Turns two channel numbers into a ChannelPair enum name, with the lower number always
        /// first. The flag reports whether the left/right order had to be reversed to get there.
        /// Example: left "3", right "2" gives "ChannelPair23" with swap = true. Left "2", right "3"
        /// gives "ChannelPair23" with swap = false.
        /// </summary>
        private static Tuple<EldaToControllerPanelChannels, bool> getChannelEnum(string channelLeft, string channelRight)
        {
            try
            {
                string channelEnumString = "ChannelPair";
                bool swapChannelPowers = false;
                // Equal numbers take the else branch, so swap is true and the name repeats the
                // digit, for example "ChannelPair22".
                if (Convert.ToInt32(channelLeft) < Convert.ToInt32(channelRight))
                    channelEnumString += channelLeft + channelRight;
                else
                {
                    swapChannelPowers = true;
                    channelEnumString += channelRight + channelLeft;
                }
                // If the built name is not a member of EldaToControllerPanelChannels, Enum.Parse
                // throws. A non-numeric input makes Convert.ToInt32 throw. Both cases land in the
                // catch below.
                return new Tuple<EldaToControllerPanelChannels, bool>((EldaToControllerPanelChannels)Enum.Parse(typeof(EldaToControllerPanelChannels), channelEnumString), swapChannelPowers);
            }
            catch
            {
                // Any parse failure degrades to no channel and no swap, instead of aborting the
                // whole configuration load.
                return new Tuple<EldaToControllerPanelChannels, bool>(EldaToControllerPanelChannels.None, false);
            }
        }
        /// <summary>
        /// Maps the Hungarian display texts stored in the XML to braking modes. Matching is exact
        /// and case-sensitive, so any other text, including null, gives Unset.
        /// </summary>
        private static BrakeTesterBrakingMode getBrakingMode(string brakingMode)
        {
            switch (brakingMode)
            {
                case "Forgógörgős, csak hajtott tengelyen":
                    return BrakeTesterBrakingMode.DynamicOnDrivenAxles;
                case "Forgógörgős, hajtott és szabad tengelyen is":
                    return BrakeTesterBrakingMode.DynamicOnAllAxles;
                case "Állógörgős, csak hajtott tengelyen":
                    return BrakeTesterBrakingMode.StaticOnDrivenAxles;
                case "Állógörgős, csak hajtott tengelyen, de összkerekesnél is":
                    return BrakeTesterBrakingMode.StaticOnDrivenAxlesOnAwdAlso;
                case "Állógörgős, hajtott és szabad tengelyen is":
                    return BrakeTesterBrakingMode.StaticOnAllAxles;
                case "Állógörgős, minden esetben, minden tengelyen":
                    return BrakeTesterBrakingMode.StaticOnAllAxlesOnAwdAlso;
                default:
                    return BrakeTesterBrakingMode.None;
            }
        }
        /// <summary>
        /// The display text that getBrakingMode maps back to the mode; None gives "Nincs".
        /// </summary>
        private static string getBrakingModeText(BrakeTesterBrakingMode brakingMode)
        {
            switch (brakingMode)
            {
                case BrakeTesterBrakingMode.DynamicOnDrivenAxles:
                    return "Forgógörgős, csak hajtott tengelyen";
                case BrakeTesterBrakingMode.DynamicOnAllAxles:
                    return "Forgógörgős, hajtott és szabad tengelyen is";
                case BrakeTesterBrakingMode.StaticOnDrivenAxles:
                    return "Állógörgős, csak hajtott tengelyen";
                case BrakeTesterBrakingMode.StaticOnDrivenAxlesOnAwdAlso:
                    return "Állógörgős, csak hajtott tengelyen, de összkerekesnél is";
                case BrakeTesterBrakingMode.StaticOnAllAxles:
                    return "Állógörgős, hajtott és szabad tengelyen is";
                case BrakeTesterBrakingMode.StaticOnAllAxlesOnAwdAlso:
                    return "Állógörgős, minden esetben, minden tengelyen";
                default:
                    return "Nincs";
            }
        }
        /// <summary>
        /// An undefined baud value falls back to 9600 rather than throwing. This includes 0, for
        /// example from an empty attribute. Example: 19200 is kept only if Baud defines it, and
        /// 12345 becomes 9600.
        /// </summary>
        private static Baud getBaud(int baud)
        {
            if (baud == 56600)
                return Baud.b57600;
            if (!Enum.IsDefined(typeof(Baud), baud))
                return Baud.b9600;
            return (Baud)baud;
        }
        /// <summary>
        /// Returns null when the text, trimmed and lowercased, is one of the placeholder texts.
        /// Otherwise it returns the text unchanged, untrimmed. Example: " N/A " gives null, and "
        /// Budapest " is returned with its spaces. text must not be null, because Trim is called on
        /// it.
        /// </summary>
        private static string CheckForNullTexts(string text, string[] nullTexts)
        {            
            // With no placeholder list there is nothing to compare against, so the text passes
            // through as is.
            if (nullTexts == null || nullTexts.Length == 0)
                return text;

            string inputVal = text.Trim().ToLower();
            // This normalises the caller's array in place. The shared nullTexts array in FromXml
            // therefore stays lowercased and trimmed for all later calls, which the comparison
            // relies on.
            for (int i = 0; i < nullTexts.Length; i++)
                nullTexts[i] = nullTexts[i].Trim().ToLower();

            if (nullTexts.Contains(inputVal))
                return null;
            return text;
        }

        /// <summary>
        /// Builds a customer with exactly one site from the configuration root. The GLOBALIS
        /// section feeds the customer and the site. Each LOKALIS element becomes one client with
        /// one of each device type added to its settings.
        /// </summary>
        public static Customer FromXml(XmlElement config)
        {
            // These are placeholder texts that mean "no value". The empty string is included so
            // that missing attributes also become null.
            string[] nullTexts = new string[] { "null", "n/a", "n.a.", "" };

            Customer customer = new Customer();
            // Only one site is ever produced. Every LOKALIS element is added as a client of this
            // site.
            Site site = new Site();

            site.HardwareKey_ID = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/AZONOSITOK/@HARDVERKULCS_ID"), nullTexts);
            site.ProductCode = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/AZONOSITOK/@TERMEKKOD"), nullTexts);
            
            #region Users & Features
            // Users and features are attached to the site, not the customer. customer.Users stays
            // empty here.
            site.Users = new BindingList<User>();
            site.Features = new BindingList<Feature>();
            foreach (XmlElement user in config.SelectNodes("GLOBALIS/FELHASZNALOK/FELHASZNALO"))
            {
                site.Users.Add(new User()
                {
                    Login = user.GetValueAsString("@LOGIN"),
                    Password = user.GetValueAsString("@JELSZO"),
                    Permission = user.GetValueAsInt32("@JOGSZINT"),
                    Name = user.GetValueAsString("@NEV"),
                    MotCode = CheckForNullTexts(user.GetValueAsString("@MUSZAKIKOD"), nullTexts),
                });
            }
            #endregion

            customer.Postal = new Address();
            customer.Contact = new Contact();
            // The customer and the site are filled from the same ADATOK attributes. After loading
            // they hold identical name, address, tax number and phone.
            customer.Name = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/ADATOK/@NEV"), nullTexts);
            customer.Postal.PostalCode = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/ADATOK/@IRSZ"), nullTexts);
            customer.Postal.City = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/ADATOK/@TELEPULES"), nullTexts);
            customer.Postal.StreetNo = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/ADATOK/@CIM"), nullTexts);
            customer.Postal.TaxNo = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/ADATOK/@ADOSZAM"), nullTexts);
            customer.Contact.Phone = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/ADATOK/@TELEFON"), nullTexts);
            
            site.Postal = new Address(); 
            site.Contact = new Contact();
            site.Name = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/ADATOK/@NEV"), nullTexts);
            site.Postal.PostalCode = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/ADATOK/@IRSZ"), nullTexts);
            site.Postal.City = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/ADATOK/@TELEPULES"), nullTexts);
            site.Postal.StreetNo = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/ADATOK/@CIM"), nullTexts);
            site.Postal.TaxNo = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/ADATOK/@ADOSZAM"), nullTexts);
            site.Contact.Phone = CheckForNullTexts(config.GetValueAsString("GLOBALIS/CEG/ADATOK/@TELEFON"), nullTexts);          

            // Non-numeric SORSZAM values are skipped. Any integer is cast to Feature, even one
            // Feature does not name.
            foreach (XmlElement featureXml in config.SelectNodes("GLOBALIS/FUNKCIOK/FUNKCIO"))
            {
                if (int.TryParse(featureXml.GetValueAsString("@SORSZAM"), out int res))
                    site.Features.Add((Feature)res);
            }

            site.AutoPolling = config.GetValueAsBoolean("GLOBALIS/KOKIR/AUTO_POLLING/@ERTEK");
            site.SendOnePic = config.GetValueAsBoolean("GLOBALIS/KOKIR/SZELEKTIV_KEPKULDES/@ERTEK");
            // This is true for every value except the exact text "Csak dátum", including a missing
            // attribute.
            site.TimeOnCert = config.GetValueAsString("GLOBALIS/KOKIR/ORAPERC_BEKAPCSOL/@ERTEK") != "Csak dátum";
            // Unknown or missing texts fall back to None, the same result as "Semmi".
            switch (config.GetValueAsString("GLOBALIS/KOKIR/DATUM_A_FOTORA/@ERTEK"))
            {
                case "Semmi": site.PhotoDate = PhotoDateFormat.None; break;
                case "Csak dátum": site.PhotoDate = PhotoDateFormat.DateOnly; break;
                case "Dátum és idő": site.PhotoDate = PhotoDateFormat.DateAndTime; break;
                default: site.PhotoDate = PhotoDateFormat.None; break;
            }
            site.TeamViewerCleanup = config.GetValueAsBoolean("GLOBALIS/KOKIR/TEAMVIEWER_TORLES/@ERTEK");
            site.ExamResultExport = config.GetValueAsBoolean("GLOBALIS/SYMBOL/ADATCSERE_AKTIV/@ERTEK");
            site.ExamResultPort = config.GetValueAsInt32("GLOBALIS/SYMBOL/ADATCSERE_PORT/@ERTEK");

            XmlElement dummyXml = config.OwnerDocument.CreateElement("NINCS");

            #region Clients
            // Each LOKALIS child becomes one client of the single site, in document order.
            foreach (XmlElement localXml in config.SelectNodes("LOKALIS"))
            {
                Client client = new Client();
                client.Name = CheckForNullTexts(localXml.GetValueAsString("GEP/NEV/@ERTEK"), nullTexts);
                client.Fingerprint = CheckForNullTexts(localXml.GetValueAsString("GEP/AZONOSITO/@ERTEK"), nullTexts);
                client.ProductCode = CheckForNullTexts(localXml.GetValueAsString("GEP/TERMEKKOD/@ERTEK"), nullTexts);
                client.Settings = new Settings();
                // The client's feature list must be filled before the controller panel is built,
                // because the Supported flags below read it.
                client.Settings.Features = new BindingList<Feature>();

                client.Settings.WaterMarkAnimation = localXml.GetValueAsBoolean("VIZJEL_ANIMACIO/@ERTEK");

                client.Settings.HardLogging = localXml.GetValueAsBoolean("DURVA_NAPLOZAS/@ERTEK");
                
                foreach (XmlElement featureXml in localXml.SelectNodes("GEP/FUNKCIOK/FUNKCIO"))
                {
                    if (int.TryParse(featureXml.GetValueAsString("@SORSZAM"), out int res))
                        client.Settings.Features.Add((Feature)res);
                }

                client.Settings.RemoteControlServerName = CheckForNullTexts(localXml.GetValueAsString("GEP/TAVIRANYITO/SZERVER_NEV/@ERTEK"), nullTexts);
                client.Settings.RemoteControlServerPort = CheckForNullTexts(localXml.GetValueAsString("GEP/TAVIRANYITO/SZERVER_PORT/@ERTEK"), nullTexts);
                client.Settings.RemoteControlIsServerRunning = localXml.GetValueAsBoolean("GEP/TAVIRANYITO/SZERVER_FUT/@ERTEK");
                client.Settings.RemoteControl3Generation = localXml.GetValueAsBoolean("GEP/TAVIRANYITO/HARMADIK_GENERACIOS/@ERTEK");
                client.Settings.RemoteControl3GenSlidingSphere = localXml.GetValueAsBoolean("GEP/TAVIRANYITO/HARMADIK_GENERACIOS_CSUSZAS_GOMB/@ERTEK");
                client.Settings.RemoteControlCOMPort = CheckForNullTexts(localXml.GetValueAsString("GEP/TAVIRANYITO/COM_PORT/@ERTEK"), nullTexts);
                client.Settings.MessageTimer = localXml.GetValueAsDouble("MERES/UZENET_IDOZITO/@ERTEK");
                client.Settings.CmsCertExport = localXml.GetValueAsBoolean("MERES/UGYVITELI_EMAIL_KULDES/@ERTEK");
                client.Settings.CmsCertSmtp = CheckForNullTexts(localXml.GetValueAsString("MERES/UGYVITELI_EMAIL_SMTP/@ERTEK"), nullTexts);
                client.Settings.CmsCertEmail = CheckForNullTexts(localXml.GetValueAsString("MERES/UGYVITELI_EMAIL_CIM/@ERTEK"), nullTexts);
                client.Settings.CmsCertExtNo = localXml.GetValueAsBoolean("MERES/UGYVITELI_MUNKALAPSZAM/@ERTEK");
                client.Settings.CmsCertExtNoFormat = CheckForNullTexts(localXml.GetValueAsString("MERES/UGYVITELI_MUNKALAPSZAM_FORMATUM/@ERTEK"), nullTexts);

                client.Settings.LaneExamAlternating = localXml.GetValueAsBoolean("MERES/VIZSGASOR/FEK_LENG_VALTOGATVA/@ERTEK");
                // When neither text matches, LaneOrder keeps whatever value Settings starts with.
                switch (localXml.GetValueAsString("MERES/VIZSGASOR/FEK_LENG_SORREND/@ERTEK"))
                {
                    case "Fékpad": client.Settings.LaneOrder = LaneOrder.BrakeTesterFirst; break;
                    case "Lengpad": client.Settings.LaneOrder = LaneOrder.SuspensionTesterFirst; break;
                }
                
                #region Capelec 9500
                {
                    // A decelerometer entry is always added, even with no COM port configured.
                    // ToXml relies on finding one.
                    client.Settings.Devices.Add(new Capelec9500Decelerometer()
                    {
                        ComPort = CheckForNullTexts(localXml.GetValueAsString("MERES/VIZSGASOR/COM_PORT_CAP9500/@ERTEK"), nullTexts),
                    });
                }
                #endregion

                #region Controller Panel
                EldaToControllerPanel controllerPanel = new EldaToControllerPanel();
                // Missing brake sections resolve to dummyXml, so each chained SelectSingleNode
                // always has an element to work on.
                XmlElement carElement = (localXml.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/SZEMELY") as XmlElement) ?? dummyXml;
                XmlElement carElElement = (carElement.SelectSingleNode("ELEKTRONIKA") as XmlElement) ?? dummyXml;

                // Support comes from the client's licensed features, not from the XML section. A
                // configured section without the feature is still unsupported.
                controllerPanel.CarBrakeTesterSupported = client.Settings.Features.Contains(Feature.BrakeCar);
                controllerPanel.CarBrakeTesterDriveMode = carElElement.GetValueAsBoolean("INVERTERES/@ERTEK") ? EldaToControllerPanelDriveMode.Inverter : EldaToControllerPanelDriveMode.Relay;
                controllerPanel.CarBrakeTesterInverterIdLeft = carElElement.GetValueAsInt32("INVERTER_ID_BAL/@ERTEK");
                controllerPanel.CarBrakeTesterInverterIdRight = carElElement.GetValueAsInt32("INVERTER_ID_JOBB/@ERTEK");
                controllerPanel.CarBrakeTesterInverterSafetyRelays = CheckForNullTexts(carElElement.GetValueAsString("BIZTONSAGI_RELE/@ERTEK"), nullTexts);
                controllerPanel.CarBrakeTesterInverterFrequency = carElElement.GetValueAsInt32("INVERTER_FREKVENCIA/@ERTEK");
                controllerPanel.CarBrakeTesterInverterRotatingTorque = carElElement.GetValueAsInt32("NYOMATEK_FORGATAS/@ERTEK");
                controllerPanel.CarBrakeTesterInverterBrakingTorque = carElElement.GetValueAsInt32("NYOMATEK_BEFEKEZES/@ERTEK");
                controllerPanel.CarBrakeTesterInverterTorqueIncreasingTime = carElElement.GetValueAsInt32("NYOMATEK_FELFUTAS/@ERTEK");
                controllerPanel.CarBrakeTesterInverterFreeStop = carElElement.GetValueAsBoolean("INVERTER_SZABAD_STOP/@ERTEK");
                // Reverse start needs both the XML flag and the AllWheelBrake feature.
                controllerPanel.CarBrakeTesterReverseStartSupported = carElement.GetValueAsBoolean("OSSZKEREKES/@ERTEK") && client.Settings.Features.Contains(Feature.AllWheelBrake);
                Tuple<EldaToControllerPanelChannels, bool> carBrakeChannel = getChannelEnum(
                    carElElement.GetValueAsString("CSATORNA_FEKERO_BAL/@ERTEK"),
                    carElElement.GetValueAsString("CSATORNA_FEKERO_JOBB/@ERTEK"));
                // Item2 records whether left and right were given in descending order. The brake
                // power channels are then swapped to match.
                controllerPanel.CarBrakeTesterChannels = carBrakeChannel.Item1;
                controllerPanel.CarBrakeTesterSwapBrakePowers = carBrakeChannel.Item2;
                // Zero offsets come from an INI file beside the entry executable, with the same
                // name and an .ini extension, not from the XML. Every zero read below defaults to
                // 100 when its key is absent.
                IniFile ini = new IniFile(Path.ChangeExtension(Assembly.GetEntryAssembly().Location, "ini"));
                controllerPanel.CarBrakeTesterMultiplierLeft = (float)carElElement.GetValueAsDouble("SZORZO_FEKERO_BAL/@ERTEK");
                controllerPanel.CarBrakeTesterMultiplierRight = (float)carElElement.GetValueAsDouble("SZORZO_FEKERO_JOBB/@ERTEK");
                controllerPanel.CarBrakeTesterZeroLeft = ini.GetInt32("Nullázás", "FékSzemélyBal", 100);
                controllerPanel.CarBrakeTesterZeroRight = ini.GetInt32("Nullázás", "FékSzemélyJobb", 100);
                controllerPanel.CarBrakeTesterX2 = carElement.GetValueAsBoolean("X2/@ERTEK");
                controllerPanel.CarBrakeTesterWheelSensorsEnabled = carElement.GetValueAsBoolean("LENYOMAS_FIGYELES/@ERTEK");
                // This is set before the try, so the mode is None even if reading or matching
                // below throws.
                controllerPanel.CarBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.None;
                try
                {
                    // Placeholder texts become null here, and null then falls to the default case.
                    switch (CheckForNullTexts(carElement.GetValueAsString("LENYOMAS_MUKODES/@ERTEK"), nullTexts))
                    {
                        case "Záró": controllerPanel.CarBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.Closing; break;
                        case "Nyitó": controllerPanel.CarBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.Opening; break;
                        default: controllerPanel.CarBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.None; break;
                    }
                }
                catch { controllerPanel.CarBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.None; }
                controllerPanel.CarBrakeTesterBrakingMode = getBrakingMode(carElement.GetValueAsString("BEFEKEZES_TIPUSA/@ERTEK"));
                // These hole-spacing and sensor-swap values are fixed here for every tester and
                // are not read from the XML.
                controllerPanel.CarBrakeTesterCircumferenceBetweenSlipSensorHoles = 0;
                // All three brake testers read the same CSUSZASI_IDO_MAX attribute, so they always
                // load the same maximum slip time.
                controllerPanel.CarBrakeTesterMaxSlipTime = (float)localXml.GetValueAsDouble("MERES/VIZSGASOR/FEKPAD/CSUSZASI_IDO_MAX/@ERTEK");
                controllerPanel.CarBrakeTesterSwapTurnSignals = carElement.GetValueAsBoolean("FORGASJEL_CSERE/@ERTEK");
                controllerPanel.CarBrakeTesterSwapWheelSensors = false;
                controllerPanel.CarBrakeTesterSpeed = (float)carElement.GetValueAsDouble("SEBESSEG/@ERTEK");
                controllerPanel.CarBrakeTesterMaxPayload = carElement.GetValueAsInt32("MAX_TERHELHETOSEG/@ERTEK");
                // This is read as an integer and stored as float, so a fractional value in the XML
                // is not kept.
                controllerPanel.CarBrakeTesterMaxWheelCircumference = (float)carElement.GetValueAsInt32("MAX_KEREKKERULET/@ERTEK");
                // A missing relay section falls back to dummyXml, and placeholder texts become
                // null relay sequences.
                XmlElement carElRelays = (carElement.SelectSingleNode("ELEKTRONIKA/RELE_SZEKVENCIAK") as XmlElement) ?? dummyXml;
                controllerPanel.CarBrakeTesterRelaysStart = CheckForNullTexts(carElRelays.GetValueAsString("NORMAL/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.CarBrakeTesterRelaysStartSperr = CheckForNullTexts(carElRelays.GetValueAsString("SPERR/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.CarBrakeTesterRelaysStartLeftForward = CheckForNullTexts(carElRelays.GetValueAsString("BAL_ELORE/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.CarBrakeTesterRelaysStartRightForward = CheckForNullTexts(carElRelays.GetValueAsString("JOBB_ELORE/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.CarBrakeTesterRelaysStartTorqueLeft = CheckForNullTexts(carElRelays.GetValueAsString("NYOMATEK_BAL/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.CarBrakeTesterRelaysStartTorqueRight = CheckForNullTexts(carElRelays.GetValueAsString("NYOMATEK_JOBB/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.CarBrakeTesterRelaysBraking = CheckForNullTexts(carElRelays.GetValueAsString("NORMAL/BEFEKEZES/@ERTEK"), nullTexts);
                controllerPanel.CarBrakeTesterCalibrationValidUntil = carElElement.GetValueAsDateTime("KALIBRALAS_LEJAR/@ERTEK");

                // The truck section mirrors the car section, with its own element, feature and INI
                // keys.
                XmlElement truckElement = (localXml.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/TEHER") as XmlElement) ?? dummyXml;
                XmlElement truckElElement = (truckElement.SelectSingleNode("ELEKTRONIKA") as XmlElement) ?? dummyXml;

                controllerPanel.TruckBrakeTesterSupported = client.Settings.Features.Contains(Feature.BrakeTruck);
                controllerPanel.TruckBrakeTesterDriveMode = truckElElement.GetValueAsBoolean("INVERTERES/@ERTEK") ? EldaToControllerPanelDriveMode.Inverter : EldaToControllerPanelDriveMode.Relay;
                controllerPanel.TruckBrakeTesterInverterIdLeft = truckElElement.GetValueAsInt32("INVERTER_ID_BAL/@ERTEK");
                controllerPanel.TruckBrakeTesterInverterIdRight = truckElElement.GetValueAsInt32("INVERTER_ID_JOBB/@ERTEK");
                controllerPanel.TruckBrakeTesterInverterSafetyRelays = CheckForNullTexts(truckElElement.GetValueAsString("BIZTONSAGI_RELE/@ERTEK"), nullTexts);
                controllerPanel.TruckBrakeTesterInverterFrequency = truckElElement.GetValueAsInt32("INVERTER_FREKVENCIA/@ERTEK");
                controllerPanel.TruckBrakeTesterInverterRotatingTorque = truckElElement.GetValueAsInt32("NYOMATEK_FORGATAS/@ERTEK");
                controllerPanel.TruckBrakeTesterInverterBrakingTorque = truckElElement.GetValueAsInt32("NYOMATEK_BEFEKEZES/@ERTEK");
                controllerPanel.TruckBrakeTesterInverterTorqueIncreasingTime = truckElElement.GetValueAsInt32("NYOMATEK_FELFUTAS/@ERTEK");
                controllerPanel.TruckBrakeTesterInverterFreeStop = truckElElement.GetValueAsBoolean("INVERTER_SZABAD_STOP/@ERTEK");
                controllerPanel.TruckBrakeTesterReverseStartSupported = truckElement.GetValueAsBoolean("OSSZKEREKES/@ERTEK") && client.Settings.Features.Contains(Feature.AllWheelBrake);
                Tuple<EldaToControllerPanelChannels, bool> truckBrakeChannel = getChannelEnum(
                    truckElElement.GetValueAsString("CSATORNA_FEKERO_BAL/@ERTEK"),
                    truckElElement.GetValueAsString("CSATORNA_FEKERO_JOBB/@ERTEK"));
                controllerPanel.TruckBrakeTesterChannels = truckBrakeChannel.Item1;
                controllerPanel.TruckBrakeTesterSwapBrakePowers = truckBrakeChannel.Item2;
                controllerPanel.TruckBrakeTesterMultiplierLeft = (float)truckElElement.GetValueAsDouble("SZORZO_FEKERO_BAL/@ERTEK");
                controllerPanel.TruckBrakeTesterMultiplierRight = (float)truckElElement.GetValueAsDouble("SZORZO_FEKERO_JOBB/@ERTEK");
                controllerPanel.TruckBrakeTesterZeroLeft = ini.GetInt32("Nullázás", "FékTeherBal", 100);
                controllerPanel.TruckBrakeTesterZeroRight = ini.GetInt32("Nullázás", "FékTeherJobb", 100);
                controllerPanel.TruckBrakeTesterX2 = truckElement.GetValueAsBoolean("X2/@ERTEK");
                controllerPanel.TruckBrakeTesterWheelSensorsEnabled = truckElement.GetValueAsBoolean("LENYOMAS_FIGYELES/@ERTEK");
                controllerPanel.TruckBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.None;
                try
                {
                    switch (CheckForNullTexts(truckElement.GetValueAsString("LENYOMAS_MUKODES/@ERTEK"), nullTexts))
                    {
                        case "Záró": controllerPanel.TruckBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.Closing; break;
                        case "Nyitó": controllerPanel.TruckBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.Opening; break;
                        default: controllerPanel.TruckBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.None; break;
                    }
                }
                catch { controllerPanel.TruckBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.None; }
                controllerPanel.TruckBrakeTesterBrakingMode = getBrakingMode(truckElement.GetValueAsString("BEFEKEZES_TIPUSA/@ERTEK"));
                controllerPanel.TruckBrakeTesterCircumferenceBetweenSlipSensorHoles = 0;
                controllerPanel.TruckBrakeTesterMaxSlipTime = (float)localXml.GetValueAsDouble("MERES/VIZSGASOR/FEKPAD/CSUSZASI_IDO_MAX/@ERTEK");
                controllerPanel.TruckBrakeTesterSwapTurnSignals = truckElement.GetValueAsBoolean("FORGASJEL_CSERE/@ERTEK");
                controllerPanel.TruckBrakeTesterSwapWheelSensors = false;
                controllerPanel.TruckBrakeTesterSpeed = (float)truckElement.GetValueAsDouble("SEBESSEG/@ERTEK");
                controllerPanel.TruckBrakeTesterMaxPayload = truckElement.GetValueAsInt32("MAX_TERHELHETOSEG/@ERTEK");
                controllerPanel.TruckBrakeTesterMaxWheelCircumference = (float)truckElement.GetValueAsInt32("MAX_KEREKKERULET/@ERTEK");
                XmlElement truckElRelays = (truckElement.SelectSingleNode("ELEKTRONIKA/RELE_SZEKVENCIAK") as XmlElement) ?? dummyXml;
                controllerPanel.TruckBrakeTesterRelaysStart = CheckForNullTexts(truckElRelays.GetValueAsString("NORMAL/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.TruckBrakeTesterRelaysStartSperr = CheckForNullTexts(truckElRelays.GetValueAsString("SPERR/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.TruckBrakeTesterRelaysStartLeftForward = CheckForNullTexts(truckElRelays.GetValueAsString("BAL_ELORE/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.TruckBrakeTesterRelaysStartRightForward = CheckForNullTexts(truckElRelays.GetValueAsString("JOBB_ELORE/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.TruckBrakeTesterRelaysStartTorqueLeft = CheckForNullTexts(truckElRelays.GetValueAsString("NYOMATEK_BAL/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.TruckBrakeTesterRelaysStartTorqueRight = CheckForNullTexts(truckElRelays.GetValueAsString("NYOMATEK_JOBB/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.TruckBrakeTesterRelaysBraking = CheckForNullTexts(truckElRelays.GetValueAsString("NORMAL/BEFEKEZES/@ERTEK"), nullTexts);
                controllerPanel.TruckBrakeTesterCalibrationValidUntil = truckElElement.GetValueAsDateTime("KALIBRALAS_LEJAR/@ERTEK");

                // The motorcycle tester has a single inverter and a single force channel instead
                // of a left/right pair.
                XmlElement bikeElement = (localXml.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/MOTOR") as XmlElement) ?? dummyXml;
                XmlElement bikeElElement = (bikeElement.SelectSingleNode("ELEKTRONIKA") as XmlElement) ?? dummyXml;

                controllerPanel.BikeBrakeTesterSupported = client.Settings.Features.Contains(Feature.BrakeBike);
                controllerPanel.BikeBrakeTesterDriveMode = bikeElElement.GetValueAsBoolean("INVERTERES/@ERTEK") ? EldaToControllerPanelDriveMode.Inverter : EldaToControllerPanelDriveMode.Relay;
                controllerPanel.BikeBrakeTesterInverterId = bikeElElement.GetValueAsInt32("INVERTER_ID/@ERTEK");
                controllerPanel.BikeBrakeTesterInverterSafetyRelays = CheckForNullTexts(bikeElElement.GetValueAsString("BIZTONSAGI_RELE/@ERTEK"), nullTexts);
                controllerPanel.BikeBrakeTesterInverterFrequency = bikeElElement.GetValueAsInt32("INVERTER_FREKVENCIA/@ERTEK");
                controllerPanel.BikeBrakeTesterInverterRotatingTorque = bikeElElement.GetValueAsInt32("NYOMATEK_FORGATAS/@ERTEK");
                controllerPanel.BikeBrakeTesterInverterBrakingTorque = bikeElElement.GetValueAsInt32("NYOMATEK_BEFEKEZES/@ERTEK");
                controllerPanel.BikeBrakeTesterInverterTorqueIncreasingTime = bikeElElement.GetValueAsInt32("NYOMATEK_FELFUTAS/@ERTEK");
                controllerPanel.BikeBrakeTesterInverterFreeStop = bikeElElement.GetValueAsBoolean("INVERTER_SZABAD_STOP/@ERTEK");
                // Unknown or missing side texts give Side.None.
                switch (bikeElement.GetValueAsString("OLDAL/@ERTEK"))
                {
                    case "Bal": controllerPanel.BikeBrakeTesterSide = Side.Left; break;
                    case "Jobb": controllerPanel.BikeBrakeTesterSide = Side.Right; break;
                    case "Közép": controllerPanel.BikeBrakeTesterSide = Side.Center; break;
                    default: controllerPanel.BikeBrakeTesterSide = Side.None; break;
                }
                // One channel number is expanded to its pair. An even number, 0 included, pairs
                // with the next one up with no swap. An odd number pairs with the one below it
                // with swap = true. Example: 4 gives "ChannelPair45" with swap false, and 7 gives
                // "ChannelPair67" with swap true.
                try
                {
                    int chnl = Convert.ToInt32(bikeElElement.GetValueAsString("CSATORNA_FEKERO/@ERTEK"));
                    string chnlStr = "ChannelPair" + chnl.ToString();
                    if (chnl == 0 || chnl % 2 == 0)
                    {
                        controllerPanel.BikeBrakeTesterSwapBrakePowers = false;
                        chnlStr += (chnl + 1).ToString();
                    }
                    else
                    {
                        controllerPanel.BikeBrakeTesterSwapBrakePowers = true;
                        chnlStr = "ChannelPair" + (chnl - 1).ToString() + chnl.ToString();
                    }
                    // A pair name that is not an enum member, or a non-numeric channel, throws and
                    // ends in None. On that path the swap flag keeps whatever was set before the
                    // throw.
                    controllerPanel.BikeBrakeTesterChannels = (EldaToControllerPanelChannels)Enum.Parse(typeof(EldaToControllerPanelChannels), chnlStr);
                }
                catch { controllerPanel.BikeBrakeTesterChannels = EldaToControllerPanelChannels.None; }
                controllerPanel.BikeBrakeTesterMultiplier = (float)bikeElElement.GetValueAsDouble("SZORZO_FEKERO/@ERTEK");
                controllerPanel.BikeBrakeTesterZero = ini.GetInt32("Nullázás", "FékMotor", 100);
                controllerPanel.BikeBrakeTesterX2 = bikeElement.GetValueAsBoolean("X2/@ERTEK");
                controllerPanel.BikeBrakeTesterWheelSensorsEnabled = bikeElement.GetValueAsBoolean("LENYOMAS_FIGYELES/@ERTEK");
                controllerPanel.BikeBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.None;
                try
                {
                    switch (CheckForNullTexts(bikeElement.GetValueAsString("LENYOMAS_MUKODES/@ERTEK"), nullTexts))
                    {
                        case "Záró": controllerPanel.BikeBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.Closing; break;
                        case "Nyitó": controllerPanel.BikeBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.Opening; break;
                        default: controllerPanel.BikeBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.None; break;
                    }
                }
                catch { controllerPanel.BikeBrakeTesterWheelSensingMode = BrakeTesterWheelSensingMode.None; }
                controllerPanel.BikeBrakeTesterBrakingMode = getBrakingMode(bikeElement.GetValueAsString("BEFEKEZES_TIPUSA/@ERTEK"));
                controllerPanel.BikeBrakeTesterCircumferenceBetweenSlipSensorHoles = 0;
                controllerPanel.BikeBrakeTesterMaxSlipTime = (float)localXml.GetValueAsDouble("MERES/VIZSGASOR/FEKPAD/CSUSZASI_IDO_MAX/@ERTEK");
                controllerPanel.BikeBrakeTesterSwapTurnSignals = bikeElement.GetValueAsBoolean("FORGASJEL_CSERE/@ERTEK");
                controllerPanel.BikeBrakeTesterSwapWheelSensors = false;
                controllerPanel.BikeBrakeTesterSpeed = (float)bikeElement.GetValueAsDouble("SEBESSEG/@ERTEK");
                controllerPanel.BikeBrakeTesterMaxPayload = bikeElement.GetValueAsInt32("MAX_TERHELHETOSEG/@ERTEK");
                controllerPanel.BikeBrakeTesterMaxWheelCircumference = (float)bikeElement.GetValueAsInt32("MAX_KEREKKERULET/@ERTEK");
                XmlElement bikeElRelays = (bikeElement.SelectSingleNode("ELEKTRONIKA/RELE_SZEKVENCIAK") as XmlElement) ?? dummyXml;
                controllerPanel.BikeBrakeTesterRelaysStart = CheckForNullTexts(bikeElRelays.GetValueAsString("NORMAL/INDITAS/@ERTEK"), nullTexts);
                controllerPanel.BikeBrakeTesterRelaysBraking = CheckForNullTexts(bikeElRelays.GetValueAsString("NORMAL/BEFEKEZES/@ERTEK"), nullTexts);
                controllerPanel.BikeBrakeTesterCalibrationValidUntil = bikeElElement.GetValueAsDateTime("KALIBRALAS_LEJAR/@ERTEK");

                // Suspension and axle-weight testers use force-plate channels. Their swap flag is
                // stored as SwapWeights rather than a brake-power swap.
                XmlElement suspensionElement = (localXml.SelectSingleNode("MERES/VIZSGASOR/LENGPAD") as XmlElement) ?? dummyXml;
                XmlElement suspensionElElement = (suspensionElement.SelectSingleNode("ELEKTRONIKA") as XmlElement) ?? dummyXml;

                controllerPanel.SuspensionTesterSupported = client.Settings.Features.Contains(Feature.SuspensionTest);
                Tuple<EldaToControllerPanelChannels, bool> suspChannel = getChannelEnum(
                    suspensionElElement.GetValueAsString("CSATORNA_TALPERO_BAL/@ERTEK"),
                    suspensionElElement.GetValueAsString("CSATORNA_TALPERO_JOBB/@ERTEK"));
                controllerPanel.SuspensionTesterChannels = suspChannel.Item1;
                controllerPanel.SuspensionTesterMultiplierLeft = (float)suspensionElElement.GetValueAsDouble("SZORZO_TALPERO_BAL/@ERTEK");
                controllerPanel.SuspensionTesterMultiplierRight = (float)suspensionElElement.GetValueAsDouble("SZORZO_TALPERO_JOBB/@ERTEK");
                controllerPanel.SuspensionTesterZeroLeft = ini.GetInt32("Nullázás", "LengésBal", 100);
                controllerPanel.SuspensionTesterZeroRight = ini.GetInt32("Nullázás", "LengésJobb", 100);
                controllerPanel.SuspensionTesterX2 = suspensionElement.GetValueAsBoolean("X2/@ERTEK");
                // Item2 from the channel pair becomes the weight swap, so descending left/right
                // numbers swap the plate readings.
                controllerPanel.SuspensionTesterSwapWeights = suspChannel.Item2;
                controllerPanel.SuspensionTesterMinimumPayload = suspensionElement.GetValueAsInt32("MIN_HIHETO_OSSZSULY/@ERTEK");
                controllerPanel.SuspensionTesterFastFurier = suspensionElement.GetValueAsBoolean("FFT_KIERTEKELES/@ERTEK");
                controllerPanel.SuspensionTesterWeightCorrection = (float)suspensionElement.GetValueAsDouble("KORREKCIO/@ERTEK");
                controllerPanel.SuspensionTesterRelaysStartLeft = CheckForNullTexts(suspensionElElement.GetValueAsString("RELE_MOTOR_BAL/@ERTEK"), nullTexts);
                controllerPanel.SuspensionTesterRelaysStartRight = CheckForNullTexts(suspensionElElement.GetValueAsString("RELE_MOTOR_JOBB/@ERTEK"), nullTexts);
                controllerPanel.SuspensionTesterCalibrationValidUntil = suspensionElElement.GetValueAsDateTime("KALIBRALAS_LEJAR/@ERTEK");

                XmlElement weightElement = (localXml.SelectSingleNode("MERES/VIZSGASOR/TENGELYTERHELES_MERO") as XmlElement) ?? dummyXml;
                XmlElement weightElElement = (weightElement.SelectSingleNode("ELEKTRONIKA") as XmlElement) ?? dummyXml;

                controllerPanel.WeightTesterSupported = client.Settings.Features.Contains(Feature.WeightTest);
                Tuple<EldaToControllerPanelChannels, bool> weightChannels = getChannelEnum(
                    weightElElement.GetValueAsString("CSATORNA_TALPERO_BAL/@ERTEK"),
                    weightElElement.GetValueAsString("CSATORNA_TALPERO_JOBB/@ERTEK"));
                controllerPanel.WeightTesterChannels = weightChannels.Item1;
                controllerPanel.WeightTesterMultiplierLeft = (float)weightElElement.GetValueAsDouble("SZORZO_TALPERO_BAL/@ERTEK");
                controllerPanel.WeightTesterMultiplierRight = (float)weightElElement.GetValueAsDouble("SZORZO_TALPERO_JOBB/@ERTEK");
                controllerPanel.WeightTesterZeroLeft = ini.GetInt32("Nullázás", "TengelyterhelésBal", 100);
                controllerPanel.WeightTesterZeroRight = ini.GetInt32("Nullázás", "TengelyterhelésJobb", 100);
                controllerPanel.WeightTesterX2 = weightElement.GetValueAsBoolean("X2/@ERTEK");
                controllerPanel.WeightTesterSwapWeights = weightChannels.Item2;
                controllerPanel.WeightTesterCalibrationValidUntil = weightElElement.GetValueAsDateTime("KALIBRALAS_LEJAR/@ERTEK");
                
                // The side-slip tester has no electronics sub-element read here. Its values come
                // straight from the OLDALCSUSZASMERO element.
                XmlElement trackingElement = (localXml.SelectSingleNode("MERES/VIZSGASOR/OLDALCSUSZASMERO") as XmlElement) ?? dummyXml;
                controllerPanel.TrackTesterSupported = client.Settings.Features.Contains(Feature.WheelAlignmentTest);
                controllerPanel.TrackTesterMultiplier = (float)trackingElement.GetValueAsDouble("SZORZO/@ERTEK");
                controllerPanel.TrackTesterPlateLength = trackingElement.GetValueAsInt32("LAPHOSSZ/@ERTEK");
                // The pedal force meter shares the car brake feature, multiplier section and
                // calibration date with the car brake tester.
                controllerPanel.PedalPowerMeterSupported = client.Settings.Features.Contains(Feature.BrakeCar);
                controllerPanel.PedalPowerMeterMultiplier = (float)carElElement.GetValueAsDouble("SZORZO_PEDALERO/@ERTEK");
                controllerPanel.PedalPowerMeterZero = ini.GetInt32("Nullázás", "Pedálerő", 100);
                // The pedal meter's calibration expiry is read from the same attribute as the car
                // brake tester's, so the two always load equal.
                controllerPanel.PedalPowerMeterCalibrationValidUntil = carElElement.GetValueAsDateTime("KALIBRALAS_LEJAR/@ERTEK");
                client.Settings.Devices.Add(controllerPanel);
                #endregion

                #region GasAnalyzer
                GasAnalyzerTemp emissionGasAnalyzer = new GasAnalyzerTemp();
                emissionGasAnalyzer.IdleMesurementTime = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/IDOALLANDOK/ALAPJARAT_MERESI_IDO/@ERTEK");
                emissionGasAnalyzer.IdleObdMesurementTime = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/IDOALLANDOK/ALAPJARAT_OBD_MERESI_IDO/@ERTEK");
                emissionGasAnalyzer.IdleCoDeviationWaitingTime = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/IDOALLANDOK/ALAPJARAT_CO_SZORAS_VARAKOZASI_IDO/@ERTEK");
                emissionGasAnalyzer.ElevatedRpmMesurementTime = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/IDOALLANDOK/EMELT_FORDULAT_MERESI_IDO/@ERTEK");
                emissionGasAnalyzer.ElevatedRpmCoDeviationMesurementTime = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/IDOALLANDOK/EMELT_FORDULAT_CO_SZORAS_MERESI_IDO/@ERTEK");
                emissionGasAnalyzer.ProbeTestAccelerationTime = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/IDOALLANDOK/SZONDATESZT_GYORSITASI_IDO/@ERTEK");
                emissionGasAnalyzer.ProbeTestMesurementTime = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/IDOALLANDOK/SZONDATESZT_MERESI_IDO/@ERTEK");
                emissionGasAnalyzer.NoAccelerationMesurementTime = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/IDOALLANDOK/NINCS_FORDULAT_MERESI_IDO/@ERTEK");
                emissionGasAnalyzer.DiagnosticElevatedRpmMesurementTime = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/IDOALLANDOK/DIAGNOSZTIKA_EMELT_FORDULAT_MERESI_IDO/@ERTEK");
                emissionGasAnalyzer.SerialNo = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/GAZELEMZO/SERIAL_NO/@ERTEK"), nullTexts);
                // This is kept raw because the switch below matches exact display texts before
                // trying enum parsing.
                string emissionGasAnalyzerDriverName = localXml.GetValueAsString("MERES/EMISSZIO/GAZELEMZO/DLL/@ERTEK");
                try
                {
                    switch (emissionGasAnalyzerDriverName)
                    {
                        case "Ixdalin BEA":
                            emissionGasAnalyzer.DriverName = GasAnalyzerDll.IxdalinBEA;
                            break;
                        case "Külső":
                            emissionGasAnalyzer.DriverName = GasAnalyzerDll.External;
                            break;
                        default:
                            // Dots in the stored name become underscores to form a valid enum
                            // identifier. ToXml does the reverse. A null name throws on Replace,
                            // and an unknown name throws in Enum.Parse, and both fall to None.
                            emissionGasAnalyzer.DriverName = (GasAnalyzerDll)Enum.Parse(typeof(GasAnalyzerDll), emissionGasAnalyzerDriverName.Replace('.', '_'));
                            break;
                    }
                }
                catch { emissionGasAnalyzer.DriverName = GasAnalyzerDll.null_dll; }
                emissionGasAnalyzer.NOXMesurement = localXml.GetValueAsBoolean("MERES/EMISSZIO/GAZELEMZO/NOX_MERES/@ERTEK");
                emissionGasAnalyzer.RemainingChMesurement = localXml.GetValueAsBoolean("MERES/EMISSZIO/GAZELEMZO/MARADEK_CH_MERES/@ERTEK");
                emissionGasAnalyzer.UntightExhaustO2Max = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/TOMITETLEN_KIPUFOGO_O2_MAX/@ERTEK");
                emissionGasAnalyzer.UntightExhaustCo2Min = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/TOMITETLEN_KIPUFOGO_CO2_MIN/@ERTEK");
                emissionGasAnalyzer.BWCV = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/LAMBDA_VISZONYSZAMOK/BWCV/@ERTEK");
                emissionGasAnalyzer.BOCV = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/LAMBDA_VISZONYSZAMOK/BOCV/@ERTEK");
                emissionGasAnalyzer.BHCV = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/LAMBDA_VISZONYSZAMOK/BHCV/@ERTEK");
                emissionGasAnalyzer.FWCV = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/LAMBDA_VISZONYSZAMOK/FWCV/@ERTEK");
                emissionGasAnalyzer.FOCV = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/LAMBDA_VISZONYSZAMOK/FOCV/@ERTEK");
                emissionGasAnalyzer.FHCV = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/LAMBDA_VISZONYSZAMOK/FHCV/@ERTEK");
                emissionGasAnalyzer.PWCV = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/LAMBDA_VISZONYSZAMOK/PWCV/@ERTEK");
                emissionGasAnalyzer.POCV = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/LAMBDA_VISZONYSZAMOK/POCV/@ERTEK");
                emissionGasAnalyzer.PHCV = localXml.GetValueAsDouble("MERES/EMISSZIO/GAZELEMZO/LAMBDA_VISZONYSZAMOK/PHCV/@ERTEK");
                emissionGasAnalyzer.COMPort = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/GAZELEMZO/COM_PORT/@ERTEK"), nullTexts);
                emissionGasAnalyzer.IPAddress = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/GAZELEMZO/IP_CIM/@ERTEK"), nullTexts);
                // Camera texts must match exactly. Anything else, including the "Nincs beállítva"
                // written by ToXml, reads back as None.
                switch (localXml.GetValueAsString("MERES/EMISSZIO/GAZELEMZO/KAMERA_TIPUS/@ERTEK"))
                {
                    case "Web-kamera": emissionGasAnalyzer.CameraType = CameraType.WebCamera; break;
                    case "Web-kamera (snapshot)": emissionGasAnalyzer.CameraType = CameraType.WebCameraSnapshot; break;
                    case "Web-kamera (moniker)": emissionGasAnalyzer.CameraType = CameraType.WebCameraMoniker; break;
                    case "IP-kamera": emissionGasAnalyzer.CameraType = CameraType.IPCamera; break;
                    case "IP-kamera (nincs mjpeg)": emissionGasAnalyzer.CameraType = CameraType.IPCameraWithoutMjpeg; break;
                    default: emissionGasAnalyzer.CameraType = CameraType.None; break;
                }
                emissionGasAnalyzer.IPCameraUrl = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/GAZELEMZO/IP_KAMERA_URL/@ERTEK"), nullTexts);
                emissionGasAnalyzer.CertExpire = localXml.GetValueAsDateTime("MERES/EMISSZIO/GAZELEMZO/KALIBRALAS_LEJAR/@ERTEK");
                client.Settings.Devices.Add(emissionGasAnalyzer);
                #endregion
                #region SmokeMeter
                SmokeMeterTemp smokeMeter = new SmokeMeterTemp();
                smokeMeter.IdleMesurementTime = localXml.GetValueAsDouble("MERES/EMISSZIO/FUSTOLESMERO/IDOALLANDOK/ALAPJARAT_MERESI_IDO/@ERTEK");
                smokeMeter.RegulationMesurementTime = localXml.GetValueAsDouble("MERES/EMISSZIO/FUSTOLESMERO/IDOALLANDOK/LESZABALYZAS_MERESI_IDO/@ERTEK");
                smokeMeter.NoRpmAccelerationTime = localXml.GetValueAsDouble("MERES/EMISSZIO/FUSTOLESMERO/IDOALLANDOK/NINCS_FORDULAT_GYORSITASI_IDO/@ERTEK");
                smokeMeter.VentilationPreparationTime = localXml.GetValueAsDouble("MERES/EMISSZIO/FUSTOLESMERO/IDOALLANDOK/SZELLOZTETES_FELKESZULESI_IDO/@ERTEK");
                smokeMeter.AccelerationPreparationTime = localXml.GetValueAsDouble("MERES/EMISSZIO/FUSTOLESMERO/IDOALLANDOK/GYORSITAS_FELKESZULESI_IDO/@ERTEK");
                smokeMeter.KMaxWaitingTime = localXml.GetValueAsDouble("MERES/EMISSZIO/FUSTOLESMERO/IDOALLANDOK/KMAX_VARAKOZASI_IDO/@ERTEK");
                smokeMeter.SerialNo = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/FUSTOLESMERO/SERIAL_NO/@ERTEK"), nullTexts);
                string smokeMeterDriverName = localXml.GetValueAsString("MERES/EMISSZIO/FUSTOLESMERO/DLL/@ERTEK");
                try
                {
                    switch (smokeMeterDriverName)
                    {
                        case "Ixdalin BEA":
                            smokeMeter.DriverName = SmokeMeterDll.IxdalinBEA;
                            break;
                        case "Külső":
                            smokeMeter.DriverName = SmokeMeterDll.External;
                            break;
                        default:
                            // This uses the same dot-to-underscore mapping and None fallback as
                            // the gas analyser driver.
                            smokeMeter.DriverName = (SmokeMeterDll)Enum.Parse(typeof(SmokeMeterDll), smokeMeterDriverName.Replace('.', '_'));
                            break;
                    }
                }
                catch { smokeMeter.DriverName = SmokeMeterDll.null_dll; }
                smokeMeter.TGYDeviations = localXml.GetValueAsDouble("MERES/EMISSZIO/FUSTOLESMERO/TGY_SZORAS_MAX/@ERTEK");
                smokeMeter.AccelerationAnalysis = localXml.GetValueAsBoolean("MERES/EMISSZIO/FUSTOLESMERO/GYORSITASELEMZES/@ERTEK");
                smokeMeter.COMPort = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/FUSTOLESMERO/COM_PORT/@ERTEK"), nullTexts);
                smokeMeter.IPAddress = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/FUSTOLESMERO/IP_CIM/@ERTEK"), nullTexts);
                smokeMeter.KMultiplier = localXml.GetValueAsDouble("MERES/EMISSZIO/FUSTOLESMERO/SZORZO_K/@ERTEK");
                switch (localXml.GetValueAsString("MERES/EMISSZIO/FUSTOLESMERO/KAMERA_TIPUS/@ERTEK"))
                {
                    case "Web-kamera": smokeMeter.CameraType = CameraType.WebCamera; break;
                    case "Web-kamera (snapshot)": smokeMeter.CameraType = CameraType.WebCameraSnapshot; break;
                    case "Web-kamera (moniker)": smokeMeter.CameraType = CameraType.WebCameraMoniker; break;
                    case "IP-kamera": smokeMeter.CameraType = CameraType.IPCamera; break;
                    case "IP-kamera (nincs mjpeg)": smokeMeter.CameraType = CameraType.IPCameraWithoutMjpeg; break;
                    default: smokeMeter.CameraType = CameraType.None; break;
                }
                smokeMeter.IPCameraUrl = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/FUSTOLESMERO/IP_KAMERA_URL/@ERTEK"), nullTexts);
                smokeMeter.CertExpire = localXml.GetValueAsDateTime("MERES/EMISSZIO/FUSTOLESMERO/KALIBRALAS_LEJAR/@ERTEK");
                client.Settings.Devices.Add(smokeMeter);
                #endregion

                #region RPM Counter
                RpmCounterTemp rpmCounter = new RpmCounterTemp();
                rpmCounter.SerialNo = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/FORDULATSZAMMERO/SERIAL_NO/@ERTEK"), nullTexts);
                string rpmCounterDriver = localXml.GetValueAsString("MERES/EMISSZIO/FORDULATSZAMMERO/DLL/@ERTEK");
                // There are no display-text special cases for this driver. The XML value must be
                // the enum name with dots in place of underscores.
                try { rpmCounter.DriverName = (RpmDll)Enum.Parse(typeof(RpmDll), rpmCounterDriver.Replace('.', '_')); }
                catch { rpmCounter.DriverName = RpmDll.null_dll; }
                rpmCounter.COMPort = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/FORDULATSZAMMERO/COM_PORT/@ERTEK"), nullTexts);
                client.Settings.Devices.Add(rpmCounter);
                #endregion
                #region OBD
                OBDTemp obd = new OBDTemp();
                obd.SerialNo = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/OBD/SERIAL_NO/@ERTEK"), nullTexts);
                string obdDriver = localXml.GetValueAsString("MERES/EMISSZIO/OBD/DLL/@ERTEK");
                try { obd.DriverName = (ObdDll)Enum.Parse(typeof(ObdDll), obdDriver.Replace('.', '_')); }
                catch { obd.DriverName = ObdDll.null_dll; }
                obd.COMPort = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/OBD/COM_PORT/@ERTEK"), nullTexts);
                // The baud is validated against the Baud enum. An undefined or missing value
                // becomes 9600.
                obd.Baud = getBaud(localXml.GetValueAsInt32("MERES/EMISSZIO/OBD/BAUD/@ERTEK"));
                client.Settings.Devices.Add(obd);
                #endregion
                #region Diagnostics
                OBFCMTemp obfcm = new OBFCMTemp();
                obfcm.SerialNo = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/OBFCM/SERIAL_NO/@ERTEK"), nullTexts);
                string obfcmDriver = localXml.GetValueAsString("MERES/EMISSZIO/OBFCM/TIPUS/@ERTEK");
                try
                {
                    // Only these exact texts are recognised. Any other text leaves Type at its
                    // initial value, because there is no default case.
                    switch (obfcmDriver) {
                        case "Nincs": obfcm.Type = ObfcmType.None;  break;
                        case "EldaTo OBD": obfcm.Type = ObfcmType.EldaToOBD; break;
                        case "Capelec CAP4220 (vagy régebbi)": obfcm.Type = ObfcmType.CapelecCAP4220orOlder; break;
                        case "Capelec CAP4250 (vagy újabb)": obfcm.Type = ObfcmType.CapelecCAP4250orNewer; break;
                        case "Texa RC3": obfcm.Type = ObfcmType.TexaRc3; break;
                        case "Ixdalin ESI[tronic]": obfcm.Type = ObfcmType.IxdalinEsiTronic; break;
                    } }
                catch { obfcm.Type = ObfcmType.None; }
                obfcm.COMPort = CheckForNullTexts(localXml.GetValueAsString("MERES/EMISSZIO/OBFCM/COM_PORT/@ERTEK"), nullTexts);
                obfcm.Baud = getBaud(localXml.GetValueAsInt32("MERES/EMISSZIO/OBFCM/BAUD/@ERTEK"));
                client.Settings.Devices.Add(obfcm);
                #endregion
                // The client is added only after all its devices, so a client in the site list is
                // always fully populated.
                site.Clients.Add(client); 
            }
            #endregion
            customer.Sites.Add(site);
            return customer;
        }

        /// <summary>
        /// Writes the model back into an existing configuration tree. Missing elements are created,
        /// and existing elements and attributes are updated in place. Nothing is removed, so users
        /// or features dropped from the model stay in the XML.
        /// </summary>
        public void ToXml(XmlElement config)
        {
            // GLOBALIS and LOKALIS are single elements. With several sites or clients, each
            // iteration overwrites the same attributes and the last one wins.
            foreach (Site site in Sites)
            {
                #region Global
                XmlElement globalXml = (config.SelectSingleNode("GLOBALIS") as XmlElement);
                if (globalXml == null) globalXml = config.AddElement("GLOBALIS");
                XmlElement userXml = (globalXml.SelectSingleNode("FELHASZNALOK") as XmlElement);
                if (userXml == null) userXml = globalXml.AddElement("FELHASZNALOK");
                XmlElement companyXml = (globalXml.SelectSingleNode("CEG") as XmlElement);
                if (companyXml == null) companyXml = globalXml.AddElement("CEG");
                XmlElement companyDataXml = (companyXml.SelectSingleNode("ADATOK") as XmlElement);
                if (companyDataXml == null) companyDataXml = companyXml.AddElement("ADATOK");
                XmlElement companyIdsXml = (companyXml.SelectSingleNode("AZONOSITOK") as XmlElement);
                if (companyIdsXml == null) companyIdsXml = companyXml.AddElement("AZONOSITOK");
                XmlElement featuresXml = (globalXml.SelectSingleNode("FUNKCIOK") as XmlElement);
                if (featuresXml == null) featuresXml = globalXml.AddElement("FUNKCIOK");
                XmlElement kokirXml = (globalXml.SelectSingleNode("KOKIR") as XmlElement);
                if (kokirXml == null) kokirXml = globalXml.AddElement("KOKIR");
                XmlElement examConvertXml = (globalXml.SelectSingleNode("SYMBOL") as XmlElement);
                if (examConvertXml == null) examConvertXml = globalXml.AddElement("SYMBOL");

                companyIdsXml.AddAttribute("HARDVERKULCS_ID", site.HardwareKey_ID);
                companyIdsXml.AddAttribute("TERMEKKOD", site.ProductCode);
                foreach (User user in site.Users)
                {
                    // An existing user element is found by LOGIN, with a null login compared as
                    // empty, and updated. Otherwise a new element is appended, so the login acts
                    // as the key.
                    XmlElement XuserXml = userXml.SelectNodes("FELHASZNALO").OfType<XmlElement>().FirstOrDefault(x => x.GetAttribute("LOGIN") == (user.Login ?? ""));
                    if (XuserXml == null)
                        XuserXml = userXml.AddElement("FELHASZNALO");
                    XuserXml.AddAttribute("LOGIN", user.Login);
                    XuserXml.AddAttribute("JELSZO", user.Password);
                    XuserXml.AddAttribute("JOGSZINT", user.Permission.ToString());
                    XuserXml.AddAttribute("NEV", user.Name);
                    XuserXml.AddAttribute("MUSZAKIKOD", user.MotCode);
                }
                companyDataXml.AddAttribute("NEV", site.Name);
                // Postal and Contact must be non-null here. FromXml always creates them.
                companyDataXml.AddAttribute("IRSZ", site.Postal.PostalCode);
                companyDataXml.AddAttribute("TELEPULES", site.Postal.City);
                companyDataXml.AddAttribute("CIM", site.Postal.StreetNo);
                companyDataXml.AddAttribute("ADOSZAM", site.Postal.TaxNo);
                companyDataXml.AddAttribute("TELEFON", site.Contact.Phone);

                foreach (Feature feature in site.Features)
                {
                    // Features are looked up by number before appending, so rewriting does not
                    // duplicate FUNKCIO elements.
                    XmlElement XfuncXml = (featuresXml.SelectSingleNode("FUNKCIO[@SORSZAM='" + (int)feature + "']") as XmlElement);
                    if (XfuncXml == null) XfuncXml = featuresXml.AddElement("FUNKCIO");
                    XfuncXml.AddAttribute("SORSZAM", ((int)feature).ToString());
                }
                kokirXml.AddAttribute("AUTO_POLLING", site.AutoPolling ? "true" : "false");
                kokirXml.AddAttribute("SZELEKTIV_KEPKULDES", site.SendOnePic ? "true" : "false");
                kokirXml.AddAttribute("ORAPERC_BEKAPCSOL", site.TimeOnCert ? "Dátum és idő" : "Csak dátum");
                switch (site.PhotoDate)
                {
                    case PhotoDateFormat.None:
                        kokirXml.AddAttribute("DATUM_A_FOTORA", "Semmi");
                        break;
                    case PhotoDateFormat.DateOnly:
                        kokirXml.AddAttribute("DATUM_A_FOTORA", "Csak dátum");
                        break;
                    case PhotoDateFormat.DateAndTime:
                        kokirXml.AddAttribute("DATUM_A_FOTORA", "Dátum és idő");
                        break;
                    default:
                        kokirXml.AddAttribute("DATUM_A_FOTORA", "Semmi");
                        break;
                }
                kokirXml.AddAttribute("TEAMVIEWER_TORLES", site.TeamViewerCleanup ? "true" : "false");
                examConvertXml.AddAttribute("ADATCSERE_AKTIV", site.ExamResultExport ? "true" : "false");
                examConvertXml.AddAttribute("ADATCSERE_PORT", site.ExamResultPort.ToString());

                #endregion

                #region Local
                // Every client writes into the same LOKALIS/GEP element.
                XmlElement localXml = (config.SelectSingleNode("LOKALIS") as XmlElement);
                if (localXml == null) localXml = config.AddElement("LOKALIS");
                XmlElement deviceXml = (localXml.SelectSingleNode("GEP") as XmlElement);
                if (deviceXml == null) deviceXml = localXml.AddElement("GEP");
                XmlElement remoteXml = (deviceXml.SelectSingleNode("TAVIRANYITO") as XmlElement);
                if (remoteXml == null) remoteXml = deviceXml.AddElement("TAVIRANYITO");
                XmlElement measurementXml = (localXml.SelectSingleNode("MERES") as XmlElement);
                if (measurementXml == null) measurementXml = localXml.AddElement("MERES");
                XmlElement examLaneXml = (measurementXml.SelectSingleNode("VIZSGASOR") as XmlElement);
                if (examLaneXml == null) examLaneXml = measurementXml.AddElement("VIZSGASOR");
                
                foreach (Client client in site.Clients)
                {
                    deviceXml.AddAttribute("NEV", client.Name);
                    deviceXml.AddAttribute("AZONOSITO", client.Fingerprint);
                    deviceXml.AddAttribute("TERMEKKOD", client.ProductCode);

                    XmlElement deviceFeaturesXml = (deviceXml.SelectSingleNode("FUNKCIOK") as XmlElement);
                    if (deviceFeaturesXml == null) deviceFeaturesXml = deviceXml.AddElement("FUNKCIOK");
                    // FromXml reads these into client.Settings.Features.
                    foreach (Feature feature in client.Settings.Features)
                    {
                        XmlElement XfuncXml = (deviceFeaturesXml.SelectSingleNode("FUNKCIO[@SORSZAM='" + (int)feature + "']") as XmlElement);
                        if (XfuncXml == null) XfuncXml = deviceFeaturesXml.AddElement("FUNKCIO");
                        XfuncXml.AddAttribute("SORSZAM", ((int)feature).ToString());
                    }
                    
                    remoteXml.AddAttribute("SZERVER_NEV", client.Settings.RemoteControlServerName);
                    remoteXml.AddAttribute("SZERVER_PORT", client.Settings.RemoteControlServerPort);
                    remoteXml.AddAttribute("SZERVER_FUT", client.Settings.RemoteControlIsServerRunning ? "true" : "false");
                    remoteXml.AddAttribute("HARMADIK_GENERACIOS", client.Settings.RemoteControl3Generation ? "true" : "false");
                    remoteXml.AddAttribute("HARMADIK_GENERACIOS_CSUSZAS_GOMB", client.Settings.RemoteControl3GenSlidingSphere ? "true" : "false");
                    remoteXml.AddAttribute("COM_PORT", client.Settings.RemoteControlCOMPort);
                    measurementXml.AddAttribute("UZENET_IDOZITO", client.Settings.MessageTimer.ToString());
                    measurementXml.AddAttribute("UGYVITELI_EMAIL_KULDES", client.Settings.CmsCertExport ? "true" : "false");
                    measurementXml.AddAttribute("UGYVITELI_EMAIL_SMTP", client.Settings.CmsCertSmtp);
                    measurementXml.AddAttribute("UGYVITELI_EMAIL_CIM", client.Settings.CmsCertEmail);
                    measurementXml.AddAttribute("UGYVITELI_MUNKALAPSZAM", client.Settings.CmsCertExtNo ? "true" : "false");
                    measurementXml.AddAttribute("UGYVITELI_MUNKALAPSZAM_FORMATUM", client.Settings.CmsCertExtNoFormat);
                    // If LaneOrder is neither value, no attribute is written and any previous
                    // value remains.
                    switch (client.Settings.LaneOrder)
                    {
                        case LaneOrder.BrakeTesterFirst: examLaneXml.AddAttribute("FEK_LENG_SORREND", "Fékpad"); break;
                        case LaneOrder.SuspensionTesterFirst: examLaneXml.AddAttribute("FEK_LENG_SORREND", "Lengpad"); break;
                    }

                    // This expects a decelerometer in the device list. FromXml always adds one.
                    examLaneXml.AddAttribute("COM_PORT_CAP9500", client.Settings.Devices.OfType<Capelec9500Decelerometer>().FirstOrDefault().ComPort);
                    #region Controller Panel
                    XmlElement examLaneBrakeXml = (examLaneXml.SelectSingleNode("FEKPAD") as XmlElement);
                    if (examLaneBrakeXml == null) examLaneBrakeXml = examLaneXml.AddElement("FEKPAD");

                    // Everything in this region dereferences the panel directly, so every client
                    // must carry a EldaToControllerPanel, as FromXml guarantees.
                    EldaToControllerPanel controllerPanel = client.Settings.Devices.OfType<EldaToControllerPanel>().FirstOrDefault();
                    XmlElement carXml = (examLaneBrakeXml.SelectSingleNode("SZEMELY") as XmlElement);
                    if (carXml == null) carXml = examLaneBrakeXml.AddElement("SZEMELY");
                    XmlElement carElectronicsXml = (carXml.SelectSingleNode("ELEKTRONIKA") as XmlElement);
                    if (carElectronicsXml == null) carElectronicsXml = carXml.AddElement("ELEKTRONIKA");
                    XmlElement carRelaysXml = (carElectronicsXml.SelectSingleNode("RELE_SZEKVENCIAK") as XmlElement);
                    if (carRelaysXml == null) carRelaysXml = carElectronicsXml.AddElement("RELE_SZEKVENCIAK");
                    carElectronicsXml.AddAttribute("INVERTERES", controllerPanel.CarBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter ? "true" : "false");
                    carElectronicsXml.AddAttribute("INVERTER_ID_BAL", controllerPanel.CarBrakeTesterInverterIdLeft.ToString());
                    carElectronicsXml.AddAttribute("INVERTER_ID_JOBB", controllerPanel.CarBrakeTesterInverterIdRight.ToString());
                    carElectronicsXml.AddAttribute("BIZTONSAGI_RELE", controllerPanel.CarBrakeTesterInverterSafetyRelays);
                    carElectronicsXml.AddAttribute("INVERTER_FREKVENCIA", controllerPanel.CarBrakeTesterInverterFrequency.ToString());
                    carElectronicsXml.AddAttribute("NYOMATEK_FORGATAS", controllerPanel.CarBrakeTesterInverterRotatingTorque.ToString());
                    carElectronicsXml.AddAttribute("NYOMATEK_BEFEKEZES", controllerPanel.CarBrakeTesterInverterBrakingTorque.ToString());
                    carElectronicsXml.AddAttribute("NYOMATEK_FELFUTAS", controllerPanel.CarBrakeTesterInverterTorqueIncreasingTime.ToString());
                    carElectronicsXml.AddAttribute("INVERTER_SZABAD_STOP", controllerPanel.CarBrakeTesterInverterFreeStop ? "true" : "false");
                    carXml.AddAttribute("OSSZKEREKES", controllerPanel.CarBrakeTesterReverseStartSupported ? "true" : "false");
                    string carChannelLeft = controllerPanel.CarBrakeTesterChannels.ToString().Substring(11, 1);
                    string carChannelRight = controllerPanel.CarBrakeTesterChannels.ToString().Substring(12, 1);
                    carElectronicsXml.AddAttribute("CSATORNA_FEKERO_BAL", controllerPanel.CarBrakeTesterSwapBrakePowers ? carChannelRight : carChannelLeft);
                    carElectronicsXml.AddAttribute("CSATORNA_FEKERO_JOBB", controllerPanel.CarBrakeTesterSwapBrakePowers ? carChannelLeft : carChannelRight);
                    carElectronicsXml.AddAttribute("SZORZO_FEKERO_BAL", controllerPanel.CarBrakeTesterMultiplierLeft.ToString());
                    carElectronicsXml.AddAttribute("SZORZO_FEKERO_JOBB", controllerPanel.CarBrakeTesterMultiplierRight.ToString());
                    carXml.AddAttribute("X2", controllerPanel.CarBrakeTesterX2 ? "true" : "false");
                    carXml.AddAttribute("LENYOMAS_FIGYELES", controllerPanel.CarBrakeTesterWheelSensorsEnabled ? "true" : "false");
                    switch (controllerPanel.CarBrakeTesterWheelSensingMode)
                    {
                        case BrakeTesterWheelSensingMode.Closing: carXml.AddAttribute("LENYOMAS_MUKODES", "Záró"); break;
                        case BrakeTesterWheelSensingMode.Opening: carXml.AddAttribute("LENYOMAS_MUKODES", "Nyitó"); break;
                        default: carXml.AddAttribute("LENYOMAS_MUKODES", "Nincs beállítva"); break;
                    }
                    carXml.AddAttribute("BEFEKEZES_TIPUSA", getBrakingModeText(controllerPanel.CarBrakeTesterBrakingMode));
                    // The car, truck and bike testers all write the same CSUSZASI_IDO_MAX
                    // attribute in that order, so the bike value is what remains.
                    examLaneBrakeXml.AddAttribute("CSUSZASI_IDO_MAX", controllerPanel.CarBrakeTesterMaxSlipTime.ToString());
                    carXml.AddAttribute("FORGASJEL_CSERE", controllerPanel.CarBrakeTesterSwapTurnSignals ? "true" : "false");
                    carXml.AddAttribute("SEBESSEG", controllerPanel.CarBrakeTesterSpeed.ToString());
                    carXml.AddAttribute("MAX_TERHELHETOSEG", controllerPanel.CarBrakeTesterMaxPayload.ToString());
                    carXml.AddAttribute("MAX_KEREKKERULET", controllerPanel.CarBrakeTesterMaxWheelCircumference.ToString());
                    XmlElement XcarRelayStart = (carRelaysXml.SelectSingleNode("NORMAL") as XmlElement);
                    if (XcarRelayStart == null) XcarRelayStart = carRelaysXml.AddElement("NORMAL");
                    XmlElement XcarRelaySperr = (carRelaysXml.SelectSingleNode("SPERR") as XmlElement);
                    if (XcarRelaySperr == null) XcarRelaySperr = carRelaysXml.AddElement("SPERR");
                    XmlElement XcarRelayLeftForward = (carRelaysXml.SelectSingleNode("BAL_ELORE") as XmlElement);
                    if (XcarRelayLeftForward == null) XcarRelayLeftForward = carRelaysXml.AddElement("BAL_ELORE");
                    XmlElement XcarRelayRightForward = (carRelaysXml.SelectSingleNode("JOBB_ELORE") as XmlElement);
                    if (XcarRelayRightForward == null) XcarRelayRightForward = carRelaysXml.AddElement("JOBB_ELORE");
                    XmlElement XcarRelayTorqueLeft = (carRelaysXml.SelectSingleNode("NYOMATEK_BAL") as XmlElement);
                    if (XcarRelayTorqueLeft == null) XcarRelayTorqueLeft = carRelaysXml.AddElement("NYOMATEK_BAL");
                    XmlElement XcarRelayTorqueRight = (carRelaysXml.SelectSingleNode("NYOMATEK_JOBB") as XmlElement);
                    if (XcarRelayTorqueRight == null) XcarRelayTorqueRight = carRelaysXml.AddElement("NYOMATEK_JOBB");
                    XcarRelayStart.AddAttribute("INDITAS", controllerPanel.CarBrakeTesterRelaysStart);
                    XcarRelaySperr.AddAttribute("INDITAS", controllerPanel.CarBrakeTesterRelaysStartSperr);
                    XcarRelayLeftForward.AddAttribute("INDITAS", controllerPanel.CarBrakeTesterRelaysStartLeftForward);
                    XcarRelayRightForward.AddAttribute("INDITAS", controllerPanel.CarBrakeTesterRelaysStartRightForward);
                    XcarRelayTorqueLeft.AddAttribute("INDITAS", controllerPanel.CarBrakeTesterRelaysStartTorqueLeft);
                    XcarRelayTorqueRight.AddAttribute("INDITAS", controllerPanel.CarBrakeTesterRelaysStartTorqueRight);
                    XcarRelayStart.AddAttribute("BEFEKEZES", controllerPanel.CarBrakeTesterRelaysBraking);
                    carElectronicsXml.AddAttribute("KALIBRALAS_LEJAR", controllerPanel.CarBrakeTesterCalibrationValidUntil.ToString());

                    XmlElement loadXml = (examLaneBrakeXml.SelectSingleNode("TEHER") as XmlElement);
                    if (loadXml == null) loadXml = examLaneBrakeXml.AddElement("TEHER");
                    XmlElement loadElectronicsXml = (loadXml.SelectSingleNode("ELEKTRONIKA") as XmlElement);
                    if (loadElectronicsXml == null) loadElectronicsXml = loadXml.AddElement("ELEKTRONIKA");
                    XmlElement loadRelaysXml = (loadElectronicsXml.SelectSingleNode("RELE_SZEKVENCIAK") as XmlElement);
                    if (loadRelaysXml == null) loadRelaysXml = loadElectronicsXml.AddElement("RELE_SZEKVENCIAK");
                    loadElectronicsXml.AddAttribute("INVERTERES", controllerPanel.TruckBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter ? "true" : "false");
                    loadElectronicsXml.AddAttribute("INVERTER_ID_BAL", controllerPanel.TruckBrakeTesterInverterIdLeft.ToString());
                    loadElectronicsXml.AddAttribute("INVERTER_ID_JOBB", controllerPanel.TruckBrakeTesterInverterIdRight.ToString());
                    loadElectronicsXml.AddAttribute("BIZTONSAGI_RELE", controllerPanel.TruckBrakeTesterInverterSafetyRelays);
                    loadElectronicsXml.AddAttribute("INVERTER_FREKVENCIA", controllerPanel.TruckBrakeTesterInverterFrequency.ToString());
                    loadElectronicsXml.AddAttribute("NYOMATEK_FORGATAS", controllerPanel.TruckBrakeTesterInverterRotatingTorque.ToString());
                    loadElectronicsXml.AddAttribute("NYOMATEK_BEFEKEZES", controllerPanel.TruckBrakeTesterInverterBrakingTorque.ToString());
                    loadElectronicsXml.AddAttribute("NYOMATEK_FELFUTAS", controllerPanel.TruckBrakeTesterInverterTorqueIncreasingTime.ToString());
                    loadElectronicsXml.AddAttribute("INVERTER_SZABAD_STOP", controllerPanel.TruckBrakeTesterInverterFreeStop ? "true" : "false");
                    loadXml.AddAttribute("OSSZKEREKES", controllerPanel.TruckBrakeTesterReverseStartSupported ? "true" : "false");
                    string loadChannelLeft = controllerPanel.TruckBrakeTesterChannels.ToString().Substring(11, 1);
                    string loadChannelRight = controllerPanel.TruckBrakeTesterChannels.ToString().Substring(12, 1);
                    loadElectronicsXml.AddAttribute("CSATORNA_FEKERO_BAL", controllerPanel.TruckBrakeTesterSwapBrakePowers ? loadChannelRight : loadChannelLeft);
                    loadElectronicsXml.AddAttribute("CSATORNA_FEKERO_JOBB", controllerPanel.TruckBrakeTesterSwapBrakePowers ? loadChannelLeft : loadChannelRight);
                    loadElectronicsXml.AddAttribute("SZORZO_FEKERO_BAL", controllerPanel.TruckBrakeTesterMultiplierLeft.ToString());
                    loadElectronicsXml.AddAttribute("SZORZO_FEKERO_JOBB", controllerPanel.TruckBrakeTesterMultiplierRight.ToString());
                    loadXml.AddAttribute("X2", controllerPanel.TruckBrakeTesterX2 ? "true" : "false");
                    loadXml.AddAttribute("LENYOMAS_FIGYELES", controllerPanel.TruckBrakeTesterWheelSensorsEnabled ? "true" : "false");
                    switch (controllerPanel.TruckBrakeTesterWheelSensingMode)
                    {
                        case BrakeTesterWheelSensingMode.Closing: loadXml.AddAttribute("LENYOMAS_MUKODES", "Záró"); break;
                        case BrakeTesterWheelSensingMode.Opening: loadXml.AddAttribute("LENYOMAS_MUKODES", "Nyitó"); break;
                        default: loadXml.AddAttribute("LENYOMAS_MUKODES", "Nincs beállítva"); break;
                    }
                    loadXml.AddAttribute("BEFEKEZES_TIPUSA", getBrakingModeText(controllerPanel.TruckBrakeTesterBrakingMode));
                    examLaneBrakeXml.AddAttribute("CSUSZASI_IDO_MAX", controllerPanel.TruckBrakeTesterMaxSlipTime.ToString());
                    loadXml.AddAttribute("FORGASJEL_CSERE", controllerPanel.TruckBrakeTesterSwapTurnSignals ? "true" : "false");
                    loadXml.AddAttribute("SEBESSEG", controllerPanel.TruckBrakeTesterSpeed.ToString());
                    loadXml.AddAttribute("MAX_TERHELHETOSEG", controllerPanel.TruckBrakeTesterMaxPayload.ToString());
                    loadXml.AddAttribute("MAX_KEREKKERULET", controllerPanel.TruckBrakeTesterMaxWheelCircumference.ToString());
                    XmlElement XloadRelayStart = (loadRelaysXml.SelectSingleNode("NORMAL") as XmlElement);
                    if (XloadRelayStart == null) XloadRelayStart = loadRelaysXml.AddElement("NORMAL");
                    XmlElement XloadRelaySperr = (loadRelaysXml.SelectSingleNode("SPERR") as XmlElement);
                    if (XloadRelaySperr == null) XloadRelaySperr = loadRelaysXml.AddElement("SPERR");
                    XmlElement XloadRelayLeftForward = (loadRelaysXml.SelectSingleNode("BAL_ELORE") as XmlElement);
                    if (XloadRelayLeftForward == null) XloadRelayLeftForward = loadRelaysXml.AddElement("BAL_ELORE");
                    XmlElement XloadRelayRightForward = (loadRelaysXml.SelectSingleNode("JOBB_ELORE") as XmlElement);
                    if (XloadRelayRightForward == null) XloadRelayRightForward = loadRelaysXml.AddElement("JOBB_ELORE");
                    XmlElement XloadRelayTorqueLeft = (loadRelaysXml.SelectSingleNode("NYOMATEK_BAL") as XmlElement);
                    if (XloadRelayTorqueLeft == null) XloadRelayTorqueLeft = loadRelaysXml.AddElement("NYOMATEK_BAL");
                    XmlElement XloadRelayTorqueRight = (loadRelaysXml.SelectSingleNode("NYOMATEK_JOBB") as XmlElement);
                    if (XloadRelayTorqueRight == null) XloadRelayTorqueRight = loadRelaysXml.AddElement("NYOMATEK_JOBB");
                    XloadRelayStart.AddAttribute("INDITAS", controllerPanel.TruckBrakeTesterRelaysStart);
                    XloadRelaySperr.AddAttribute("INDITAS", controllerPanel.TruckBrakeTesterRelaysStartSperr);
                    XloadRelayLeftForward.AddAttribute("INDITAS", controllerPanel.TruckBrakeTesterRelaysStartLeftForward);
                    XloadRelayRightForward.AddAttribute("INDITAS", controllerPanel.TruckBrakeTesterRelaysStartRightForward);
                    XloadRelayTorqueLeft.AddAttribute("INDITAS", controllerPanel.TruckBrakeTesterRelaysStartTorqueLeft);
                    XloadRelayTorqueRight.AddAttribute("INDITAS", controllerPanel.TruckBrakeTesterRelaysStartTorqueRight);
                    XloadRelayStart.AddAttribute("BEFEKEZES", controllerPanel.TruckBrakeTesterRelaysBraking);
                    loadElectronicsXml.AddAttribute("KALIBRALAS_LEJAR", controllerPanel.TruckBrakeTesterCalibrationValidUntil.ToString());

                    XmlElement motorXml = (examLaneBrakeXml.SelectSingleNode("MOTOR") as XmlElement);
                    if (motorXml == null) motorXml = examLaneBrakeXml.AddElement("MOTOR");
                    XmlElement motorElectronicsXml = (motorXml.SelectSingleNode("ELEKTRONIKA") as XmlElement);
                    if (motorElectronicsXml == null) motorElectronicsXml = motorXml.AddElement("ELEKTRONIKA");
                    XmlElement motorRelaysXml = (motorElectronicsXml.SelectSingleNode("RELE_SZEKVENCIAK") as XmlElement);
                    if (motorRelaysXml == null) motorRelaysXml = motorElectronicsXml.AddElement("RELE_SZEKVENCIAK");
                    motorElectronicsXml.AddAttribute("INVERTERES", controllerPanel.BikeBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter ? "true" : "false");
                    motorElectronicsXml.AddAttribute("INVERTER_ID", controllerPanel.BikeBrakeTesterInverterId.ToString());
                    motorElectronicsXml.AddAttribute("BIZTONSAGI_RELE", controllerPanel.BikeBrakeTesterInverterSafetyRelays);
                    motorElectronicsXml.AddAttribute("INVERTER_FREKVENCIA", controllerPanel.BikeBrakeTesterInverterFrequency.ToString());
                    motorElectronicsXml.AddAttribute("NYOMATEK_FORGATAS", controllerPanel.BikeBrakeTesterInverterRotatingTorque.ToString());
                    motorElectronicsXml.AddAttribute("NYOMATEK_BEFEKEZES", controllerPanel.BikeBrakeTesterInverterBrakingTorque.ToString());
                    motorElectronicsXml.AddAttribute("NYOMATEK_FELFUTAS", controllerPanel.BikeBrakeTesterInverterTorqueIncreasingTime.ToString());
                    motorElectronicsXml.AddAttribute("INVERTER_SZABAD_STOP", controllerPanel.BikeBrakeTesterInverterFreeStop ? "true" : "false");
                    switch (controllerPanel.BikeBrakeTesterSide)
                    {
                        case Side.Left: motorXml.AddAttribute("OLDAL", "Bal"); break;
                        case Side.Right: motorXml.AddAttribute("OLDAL", "Jobb"); break;
                        case Side.Center: motorXml.AddAttribute("OLDAL", "Közép"); break;
                        default: motorXml.AddAttribute("OLDAL", "Nincs beállítva"); break;
                    }
                    string bikeChannelLeft = controllerPanel.BikeBrakeTesterChannels.ToString().Substring(11, 1);
                    string bikeChannelRight = controllerPanel.BikeBrakeTesterChannels.ToString().Substring(12, 1);
                    motorElectronicsXml.AddAttribute("CSATORNA_FEKERO", controllerPanel.BikeBrakeTesterSwapBrakePowers ? bikeChannelRight : bikeChannelLeft);
                    motorElectronicsXml.AddAttribute("SZORZO_FEKERO", controllerPanel.BikeBrakeTesterMultiplier.ToString());
                    motorXml.AddAttribute("X2", controllerPanel.BikeBrakeTesterX2 ? "true" : "false");
                    motorXml.AddAttribute("LENYOMAS_FIGYELES", controllerPanel.BikeBrakeTesterWheelSensorsEnabled ? "true" : "false");
                    switch (controllerPanel.BikeBrakeTesterWheelSensingMode)
                    {
                        case BrakeTesterWheelSensingMode.Closing: motorXml.AddAttribute("LENYOMAS_MUKODES", "Záró"); break;
                        case BrakeTesterWheelSensingMode.Opening: motorXml.AddAttribute("LENYOMAS_MUKODES", "Nyitó"); break;
                        default: motorXml.AddAttribute("LENYOMAS_MUKODES", "Nincs beállítva"); break;
                    }
                    motorXml.AddAttribute("BEFEKEZES_TIPUSA", getBrakingModeText(controllerPanel.BikeBrakeTesterBrakingMode));
                    examLaneBrakeXml.AddAttribute("CSUSZASI_IDO_MAX", controllerPanel.BikeBrakeTesterMaxSlipTime.ToString());
                    motorXml.AddAttribute("FORGASJEL_CSERE", controllerPanel.BikeBrakeTesterSwapTurnSignals ? "true" : "false");
                    motorXml.AddAttribute("SEBESSEG", controllerPanel.BikeBrakeTesterSpeed.ToString());
                    motorXml.AddAttribute("MAX_TERHELHETOSEG", controllerPanel.BikeBrakeTesterMaxPayload.ToString());
                    motorXml.AddAttribute("MAX_KEREKKERULET", controllerPanel.BikeBrakeTesterMaxWheelCircumference.ToString());
                    XmlElement XmotorRelayStart = (motorRelaysXml.SelectSingleNode("NORMAL") as XmlElement);
                    if (XmotorRelayStart == null) XmotorRelayStart = motorRelaysXml.AddElement("NORMAL");
                    XmotorRelayStart.AddAttribute("INDITAS", controllerPanel.BikeBrakeTesterRelaysStart);
                    XmotorRelayStart.AddAttribute("BEFEKEZES", controllerPanel.BikeBrakeTesterRelaysBraking);
                    motorElectronicsXml.AddAttribute("KALIBRALAS_LEJAR", controllerPanel.BikeBrakeTesterCalibrationValidUntil.ToString());

                    XmlElement suspensionXml = (examLaneXml.SelectSingleNode("LENGPAD") as XmlElement);
                    if (suspensionXml == null) suspensionXml = examLaneXml.AddElement("LENGPAD");
                    XmlElement suspensionElectronicsXml = (suspensionXml.SelectSingleNode("ELEKTRONIKA") as XmlElement);
                    if (suspensionElectronicsXml == null) suspensionElectronicsXml = suspensionXml.AddElement("ELEKTRONIKA");
                    string suspChannelLeft = controllerPanel.SuspensionTesterChannels.ToString().Substring(11, 1);
                    string suspChannelRight = controllerPanel.SuspensionTesterChannels.ToString().Substring(12, 1);
                    suspensionElectronicsXml.AddAttribute("CSATORNA_TALPERO_BAL", controllerPanel.SuspensionTesterSwapWeights ? suspChannelRight : suspChannelLeft);
                    suspensionElectronicsXml.AddAttribute("CSATORNA_TALPERO_JOBB", controllerPanel.SuspensionTesterSwapWeights ? suspChannelLeft : suspChannelRight);
                    suspensionElectronicsXml.AddAttribute("SZORZO_TALPERO_BAL", controllerPanel.SuspensionTesterMultiplierLeft.ToString());
                    suspensionElectronicsXml.AddAttribute("SZORZO_TALPERO_JOBB", controllerPanel.SuspensionTesterMultiplierRight.ToString());
                    suspensionXml.AddAttribute("X2", controllerPanel.SuspensionTesterX2 ? "true" : "false");
                    suspensionXml.AddAttribute("MIN_HIHETO_OSSZSULY", controllerPanel.SuspensionTesterMinimumPayload.ToString());
                    suspensionXml.AddAttribute("FFT_KIERTEKELES", controllerPanel.SuspensionTesterFastFurier ? "true" : "false");
                    suspensionXml.AddAttribute("KORREKCIO", controllerPanel.SuspensionTesterWeightCorrection.ToString());
                    suspensionElectronicsXml.AddAttribute("RELE_MOTOR_BAL", controllerPanel.SuspensionTesterRelaysStartLeft);
                    suspensionElectronicsXml.AddAttribute("RELE_MOTOR_JOBB", controllerPanel.SuspensionTesterRelaysStartRight);
                    suspensionElectronicsXml.AddAttribute("KALIBRALAS_LEJAR", controllerPanel.SuspensionTesterCalibrationValidUntil.ToString());

                    XmlElement weightXml = (examLaneXml.SelectSingleNode("TENGELYTERHELES_MERO") as XmlElement);
                    if (weightXml == null) weightXml = examLaneXml.AddElement("TENGELYTERHELES_MERO");
                    XmlElement weightElectronicsXml = (weightXml.SelectSingleNode("ELEKTRONIKA") as XmlElement);
                    if (weightElectronicsXml == null) weightElectronicsXml = weightXml.AddElement("ELEKTRONIKA");
                    string weightChannelLeft = controllerPanel.WeightTesterChannels.ToString().Substring(11, 1);
                    string weightChannelRight = controllerPanel.WeightTesterChannels.ToString().Substring(12, 1);
                    weightElectronicsXml.AddAttribute("CSATORNA_TALPERO_BAL", controllerPanel.WeightTesterSwapWeights ? weightChannelRight : weightChannelLeft);
                    weightElectronicsXml.AddAttribute("CSATORNA_TALPERO_JOBB", controllerPanel.WeightTesterSwapWeights ? weightChannelLeft : weightChannelRight);
                    weightElectronicsXml.AddAttribute("SZORZO_TALPERO_BAL", controllerPanel.WeightTesterMultiplierLeft.ToString());
                    weightElectronicsXml.AddAttribute("SZORZO_TALPERO_JOBB", controllerPanel.WeightTesterMultiplierRight.ToString());
                    weightXml.AddAttribute("X2", controllerPanel.WeightTesterX2 ? "true" : "false");
                    weightElectronicsXml.AddAttribute("KALIBRALAS_LEJAR", controllerPanel.WeightTesterCalibrationValidUntil.ToString());

                    XmlElement trackingXml = (examLaneXml.SelectSingleNode("OLDALCSUSZASMERO") as XmlElement);
                    if (trackingXml == null) trackingXml = examLaneXml.AddElement("OLDALCSUSZASMERO");
                    if (!(trackingXml.SelectSingleNode("ELEKTRONIKA") is XmlElement)) trackingXml.AddElement("ELEKTRONIKA");
                    trackingXml.AddAttribute("SZORZO", controllerPanel.TrackTesterMultiplier.ToString());
                    trackingXml.AddAttribute("LAPHOSSZ", controllerPanel.TrackTesterPlateLength.ToString());
                    // The pedal multiplier goes into the car tester's electronics, where FromXml reads
                    // it.
                    carElectronicsXml.AddAttribute("SZORZO_PEDALERO", controllerPanel.PedalPowerMeterMultiplier.ToString());
                    #endregion

                    #region Emission
                    // The emission devices must each exist in the device list, since their members
                    // are read without a null check.
                    XmlElement emissionXml = (measurementXml.SelectSingleNode("EMISSZIO") as XmlElement);
                    if (emissionXml == null) emissionXml = measurementXml.AddElement("EMISSZIO");

                    #region Gas 
                    GasAnalyzerTemp emissionGasAnalyzer = client.Settings.Devices.OfType<GasAnalyzerTemp>().FirstOrDefault();
                    XmlElement gasanalyzerXml = (emissionXml.SelectSingleNode("GAZELEMZO") as XmlElement);
                    if (gasanalyzerXml == null) gasanalyzerXml = emissionXml.AddElement("GAZELEMZO");
                    XmlElement timeXml = (gasanalyzerXml.SelectSingleNode("IDOALLANDOK") as XmlElement);
                    if (timeXml == null) timeXml = gasanalyzerXml.AddElement("IDOALLANDOK");

                    timeXml.AddAttribute("ALAPJARAT_MERESI_IDO", emissionGasAnalyzer.IdleMesurementTime.ToString());
                    timeXml.AddAttribute("ALAPJARAT_OBD_MERESI_IDO", emissionGasAnalyzer.IdleObdMesurementTime.ToString());
                    timeXml.AddAttribute("ALAPJARAT_CO_SZORAS_VARAKOZASI_IDO", emissionGasAnalyzer.IdleCoDeviationWaitingTime.ToString());
                    timeXml.AddAttribute("EMELT_FORDULAT_MERESI_IDO", emissionGasAnalyzer.ElevatedRpmMesurementTime.ToString());
                    timeXml.AddAttribute("EMELT_FORDULAT_CO_SZORAS_MERESI_IDO", emissionGasAnalyzer.ElevatedRpmCoDeviationMesurementTime.ToString());
                    timeXml.AddAttribute("SZONDATESZT_GYORSITASI_IDO", emissionGasAnalyzer.ProbeTestAccelerationTime.ToString());
                    timeXml.AddAttribute("SZONDATESZT_MERESI_IDO", emissionGasAnalyzer.ProbeTestMesurementTime.ToString());
                    timeXml.AddAttribute("NINCS_FORDULAT_MERESI_IDO", emissionGasAnalyzer.NoAccelerationMesurementTime.ToString());
                    timeXml.AddAttribute("DIAGNOSZTIKA_EMELT_FORDULAT_MERESI_IDO", emissionGasAnalyzer.DiagnosticElevatedRpmMesurementTime.ToString());
                    gasanalyzerXml.AddAttribute("SERIAL_NO", emissionGasAnalyzer.SerialNo);
                    switch (emissionGasAnalyzer.DriverName)
                    {
                        case GasAnalyzerDll.IxdalinBEA: gasanalyzerXml.AddAttribute("DLL", "Ixdalin BEA"); break;
                        case GasAnalyzerDll.External: gasanalyzerXml.AddAttribute("DLL", "Külső"); break;
                        // For other drivers this reverses FromXml's mapping, turning underscores
                        // back into dots.
                        default: gasanalyzerXml.AddAttribute("DLL", emissionGasAnalyzer.DriverName.ToString().Replace('_', '.')); break;
                    }
                    gasanalyzerXml.AddAttribute("NOX_MERES", emissionGasAnalyzer.NOXMesurement ? "true" : "false");
                    gasanalyzerXml.AddAttribute("MARADEK_CH_MERES", emissionGasAnalyzer.RemainingChMesurement ? "true" : "false");
                    gasanalyzerXml.AddAttribute("TOMITETLEN_KIPUFOGO_O2_MAX", emissionGasAnalyzer.UntightExhaustO2Max.ToString());
                    gasanalyzerXml.AddAttribute("TOMITETLEN_KIPUFOGO_CO2_MIN", emissionGasAnalyzer.UntightExhaustCo2Min.ToString());
                    XmlElement lambdaXml = (gasanalyzerXml.SelectSingleNode("LAMBDA_VISZONYSZAMOK") as XmlElement);
                    if (lambdaXml == null) lambdaXml = gasanalyzerXml.AddElement("LAMBDA_VISZONYSZAMOK");
                    lambdaXml.AddAttribute("BWCV", emissionGasAnalyzer.BWCV.ToString());
                    lambdaXml.AddAttribute("BOCV", emissionGasAnalyzer.BOCV.ToString());
                    lambdaXml.AddAttribute("BHCV", emissionGasAnalyzer.BHCV.ToString());
                    lambdaXml.AddAttribute("FWCV", emissionGasAnalyzer.FWCV.ToString());
                    lambdaXml.AddAttribute("FOCV", emissionGasAnalyzer.FOCV.ToString());
                    lambdaXml.AddAttribute("FHCV", emissionGasAnalyzer.FHCV.ToString());
                    lambdaXml.AddAttribute("PWCV", emissionGasAnalyzer.PWCV.ToString());
                    lambdaXml.AddAttribute("POCV", emissionGasAnalyzer.POCV.ToString());
                    lambdaXml.AddAttribute("PHCV", emissionGasAnalyzer.PHCV.ToString());
                    gasanalyzerXml.AddAttribute("COM_PORT", emissionGasAnalyzer.COMPort);
                    gasanalyzerXml.AddAttribute("IP_CIM", emissionGasAnalyzer.IPAddress);
                    switch (emissionGasAnalyzer.CameraType)
                    {
                        case CameraType.WebCamera: gasanalyzerXml.AddAttribute("KAMERA_TIPUS", "Web-kamera"); break;
                        case CameraType.WebCameraSnapshot: gasanalyzerXml.AddAttribute("KAMERA_TIPUS", "Web-kamera (snapshot)"); break;
                        case CameraType.WebCameraMoniker: gasanalyzerXml.AddAttribute("KAMERA_TIPUS", "Web-kamera (moniker)"); break;
                        case CameraType.IPCamera: gasanalyzerXml.AddAttribute("KAMERA_TIPUS", "IP-kamera"); break;
                        case CameraType.IPCameraWithoutMjpeg: gasanalyzerXml.AddAttribute("KAMERA_TIPUS", "IP-kamera (nincs mjpeg)"); break;
                        default: gasanalyzerXml.AddAttribute("KAMERA_TIPUS", "Nincs beállítva"); break;
                    }
                    gasanalyzerXml.AddAttribute("IP_KAMERA_URL", emissionGasAnalyzer.IPCameraUrl);
                    gasanalyzerXml.AddAttribute("KALIBRALAS_LEJAR", emissionGasAnalyzer.CertExpire.ToString());
                    #endregion
                    #region Smoke meter
                    SmokeMeterTemp smokeMeter = client.Settings.Devices.OfType<SmokeMeterTemp>().FirstOrDefault();
                    XmlElement smokeMeterXml = (emissionXml.SelectSingleNode("FUSTOLESMERO") as XmlElement);
                    if (smokeMeterXml == null) smokeMeterXml = emissionXml.AddElement("FUSTOLESMERO");
                    XmlElement timeXml2 = (smokeMeterXml.SelectSingleNode("IDOALLANDOK") as XmlElement);
                    if (timeXml2 == null) timeXml2 = smokeMeterXml.AddElement("IDOALLANDOK");

                    timeXml2.AddAttribute("ALAPJARAT_MERESI_IDO", smokeMeter.IdleMesurementTime.ToString());
                    timeXml2.AddAttribute("LESZABALYZAS_MERESI_IDO", smokeMeter.RegulationMesurementTime.ToString());
                    timeXml2.AddAttribute("NINCS_FORDULAT_GYORSITASI_IDO", smokeMeter.NoRpmAccelerationTime.ToString());
                    timeXml2.AddAttribute("SZELLOZTETES_FELKESZULESI_IDO", smokeMeter.VentilationPreparationTime.ToString());
                    timeXml2.AddAttribute("GYORSITAS_FELKESZULESI_IDO", smokeMeter.AccelerationPreparationTime.ToString());
                    timeXml2.AddAttribute("KMAX_VARAKOZASI_IDO", smokeMeter.KMaxWaitingTime.ToString());
                    smokeMeterXml.AddAttribute("SERIAL_NO", smokeMeter.SerialNo);
                    switch (smokeMeter.DriverName)
                    {
                        case SmokeMeterDll.IxdalinBEA: smokeMeterXml.AddAttribute("DLL", "Ixdalin BEA"); break;
                        case SmokeMeterDll.External: smokeMeterXml.AddAttribute("DLL", "Külső"); break;
                        default: smokeMeterXml.AddAttribute("DLL", smokeMeter.DriverName.ToString().Replace('_', '.')); break;
                    }
                    smokeMeterXml.AddAttribute("TGY_SZORAS_MAX", smokeMeter.TGYDeviations.ToString());
                    smokeMeterXml.AddAttribute("GYORSITASELEMZES", smokeMeter.AccelerationAnalysis ? "true" : "false");
                    smokeMeterXml.AddAttribute("COM_PORT", smokeMeter.COMPort);
                    smokeMeterXml.AddAttribute("IP_CIM", smokeMeter.IPAddress);
                    smokeMeterXml.AddAttribute("SZORZO_K", smokeMeter.KMultiplier.ToString());

                    switch (smokeMeter.CameraType)
                    {
                        case CameraType.WebCamera: smokeMeterXml.AddAttribute("KAMERA_TIPUS", "Web-kamera"); break;
                        case CameraType.WebCameraSnapshot: smokeMeterXml.AddAttribute("KAMERA_TIPUS", "Web-kamera (snapshot)"); break;
                        case CameraType.WebCameraMoniker: smokeMeterXml.AddAttribute("KAMERA_TIPUS", "Web-kamera (moniker)"); break;
                        case CameraType.IPCamera: smokeMeterXml.AddAttribute("KAMERA_TIPUS", "IP-kamera"); break;
                        case CameraType.IPCameraWithoutMjpeg: smokeMeterXml.AddAttribute("KAMERA_TIPUS", "IP-kamera (nincs mjpeg)"); break;
                        default: smokeMeterXml.AddAttribute("KAMERA_TIPUS", "Nincs beállítva"); break;
                    }
                    smokeMeterXml.AddAttribute("IP_KAMERA_URL", smokeMeter.IPCameraUrl);
                    smokeMeterXml.AddAttribute("KALIBRALAS_LEJAR", smokeMeter.CertExpire.ToString());
                    #endregion
                    #region RPM Counter
                    RpmCounterTemp rpmCounter = client.Settings.Devices.OfType<RpmCounterTemp>().FirstOrDefault();
                    XmlElement rpmCounterXml = (emissionXml.SelectSingleNode("FORDULATSZAMMERO") as XmlElement);
                    if (rpmCounterXml == null) rpmCounterXml = emissionXml.AddElement("FORDULATSZAMMERO");

                    rpmCounterXml.AddAttribute("SERIAL_NO", rpmCounter.SerialNo);
                    rpmCounterXml.AddAttribute("DLL", rpmCounter.DriverName.ToString().Replace('_', '.'));
                    rpmCounterXml.AddAttribute("COM_PORT", rpmCounter.COMPort);
                    #endregion
                    #region OBD
                    OBDTemp OBD = client.Settings.Devices.OfType<OBDTemp>().FirstOrDefault();
                    XmlElement OBDXml = (emissionXml.SelectSingleNode("OBD") as XmlElement);
                    if (OBDXml == null) OBDXml = emissionXml.AddElement("OBD");

                    OBDXml.AddAttribute("SERIAL_NO", OBD.SerialNo);
                    OBDXml.AddAttribute("DLL", OBD.DriverName.ToString().Replace('_', '.'));
                    OBDXml.AddAttribute("COM_PORT", OBD.COMPort);
                    OBDXml.AddAttribute("BAUD", ((int)OBD.Baud).ToString());
                    #endregion
                    #region Diagnostics
                    OBFCMTemp OBFCM = client.Settings.Devices.OfType<OBFCMTemp>().FirstOrDefault();
                    XmlElement OBFCMXml = (emissionXml.SelectSingleNode("OBFCM") as XmlElement);
                    if (OBFCMXml == null) OBFCMXml = emissionXml.AddElement("OBFCM");

                    OBFCMXml.AddAttribute("SERIAL_NO", OBFCM.SerialNo);
                    // This first writes the enum name. Each type in the switch then overwrites it
                    // with the display text FromXml expects.
                    OBFCMXml.AddAttribute("TIPUS", OBFCM.Type.ToString().Replace('_', '.'));
                    switch (OBFCM.Type)
                    {
                        case ObfcmType.None: OBFCMXml.AddAttribute("TIPUS", "Nincs"); OBFCM.Type = ObfcmType.None; break;
                        case ObfcmType.EldaToOBD: OBFCMXml.AddAttribute("TIPUS", "EldaTo OBD"); break;
                        case ObfcmType.CapelecCAP4220orOlder: OBFCMXml.AddAttribute("TIPUS", "Capelec CAP4220 (vagy régebbi)"); break;
                        case ObfcmType.CapelecCAP4250orNewer: OBFCMXml.AddAttribute("TIPUS", "Capelec CAP4250 (vagy újabb)"); break;
                        case ObfcmType.TexaRc3: OBFCMXml.AddAttribute("TIPUS", "Texa RC3"); break;
                        case ObfcmType.IxdalinEsiTronic: OBFCMXml.AddAttribute("TIPUS", "Ixdalin ESI[tronic]"); break;
                    }
                    OBFCMXml.AddAttribute("COM_PORT", OBFCM.COMPort);
                    OBFCMXml.AddAttribute("BAUD", ((int)OBFCM.Baud).ToString());
                    #endregion
                    #endregion
                }
                #endregion
            }
        }
        /// <summary>
        /// Serialises the points as "x,y;x,y;…" and encrypts the result with the stage key.
        /// Example: (1,2),(3,4) becomes "1,2;3,4" before encryption.
        /// </summary>
        public static string EncodePasscode(Point[] Passcode, int stagePass)
        {
            return Security.EncryptToString(string.Join(";", Passcode.Select(p => string.Format("{0},{1}", p.X, p.Y))), stagePass, false);
        }
        /// <summary>
        /// This is the inverse of EncodePasscode. The result always has four slots. Fewer stored
        /// points leave default Points in the remaining slots, and more than four throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static Point[] DecodePasscode(string PasscodeString, int stagePass)
        {
            string decrypted = Security.DecryptToString(PasscodeString, stagePass, false);
            Point[] passcode = new Point[4];
            var points = decrypted.Split(';');
            int currentPointCounter = 0;
            foreach (var p in points)
            {
                var coords = p.Split(',');
                // Each segment must be "x,y" with integers. A malformed segment makes int.Parse or
                // the index throw, and this method does not catch it.
                int x = int.Parse(coords[0]);
                int y = int.Parse(coords[1]);
                Point P = new Point(x, y);
                passcode[currentPointCounter] = P;
                currentPointCounter++;
            }
            return passcode;
        }
    }
}
