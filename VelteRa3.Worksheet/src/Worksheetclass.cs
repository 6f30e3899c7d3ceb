/*
 * Wraps an inspection worksheet XML document whose root MUNKALAP element carries the AZONOSITO
 * identifier, and keeps that identifier read-only except while the class edits it itself. Document
 * change events drive two mechanisms. The "-ing" handlers reject outside edits to the identifier
 * and swap a mutex named after its value. The "-ed" handlers refresh the fromKOKIR and
 * gyartmanyKod properties. Methods that load, reload or assign an identifier set selfModification
 * around their edits so those checks let them through, and reset it in finally. Worksheets are
 * stored as MUNKALAP children of ROOT in a database opened per call and matched by AZONOSITO.
 */
namespace VelteRa3.Worksheet
{
    /// <summary>Inspection worksheet document with a read-only identifier guarded by a named mutex.</summary>
    public class Worksheetclass : EldaTo.Xml.XmlExtendedDocument, System.ComponentModel.INotifyPropertyChanged, System.IDisposable
    {
        private bool selfModification = false;
        /// <summary>
        /// Belongs to the current identifier value: it is replaced when the value changes and
        /// released when the identifier or root is removed or the object is disposed.
        /// </summary>
        private VelteRa3.Utility.Mutex _mutex;

        /// <summary>Gets the mutex.</summary>
        /// <value>The mutex.</value>
        public VelteRa3.Utility.Mutex mutex
        {
            get => this._mutex;
            private set
            {
                // Reference comparison, so PropertyChanged is raised only when a different
                // instance or null is assigned.
                if (this._mutex != value)
                {
                    this._mutex = value;
                    this.NotifyPropertyChanged(nameof(mutex));
                }
            }
        }

        /// <summary>Initializes a new instance of the Worksheetclass class.</summary>
        public Worksheetclass() : base()
        {
            // These handlers run before the edit is applied, so throwing from them blocks changes
            // to the identifier.
            this.NodeChanging += this.Worksheetclass_NodeChanging;
            this.NodeInserting += this.Worksheetclass_NodeInserting;
            this.NodeRemoving += this.Worksheetclass_NodeRemoving;

            // Insert, change and removal all share one handler, because each kind of edit can
            // alter the derived properties.
            this.NodeChanged += this.Worksheetclass_NodeChanged;
            this.NodeInserted += this.Worksheetclass_NodeChanged;
            this.NodeRemoved += this.Worksheetclass_NodeChanged;
        }

        private void Worksheetclass_NodeChanged(object sender, System.Xml.XmlNodeChangedEventArgs e)
        {
            // Both derived properties are recomputed after every edit anywhere in the document;
            // their setters raise PropertyChanged only when the value really differs, so unrelated
            // edits stay silent.
            this.fromKOKIRbinding(e);
            this.gyarmanyKodBinding(e);
        }

        private void Worksheetclass_NodeRemoving(object sender, System.Xml.XmlNodeChangedEventArgs e)
        {
            // Matches two cases: the AZONOSITO attribute leaving a MUNKALAP element, or the
            // MUNKALAP element itself leaving the document, which takes the identifier with it.
            if (e.Node.LocalName == "AZONOSITO" && e.OldParent != null && e.OldParent.LocalName == "MUNKALAP" ||
                e.Node.LocalName == "MUNKALAP" && e.OldParent != null && e.OldParent.NodeType == System.Xml.XmlNodeType.Document)
            {
                if (!this.selfModification)
                {
                    throw new System.Exception("A MUNKALAP/AZONOSITO attributum csak olvasható!");
                }

                // Once the identifier is gone, the mutex named after it is released.
                if (this.mutex != null)
                {
                    this.mutex.Dispose();
                    this.mutex = null;
                }
            }
        }

        private void Worksheetclass_NodeInserting(object sender, System.Xml.XmlNodeChangedEventArgs e)
        {
            // The node being inserted is either the identifier attribute itself or a text node
            // placed inside it; both cases are resolved to the attribute before the checks.
            var attr = e.Node;

            if (attr.NodeType == System.Xml.XmlNodeType.Text)
            {
                attr = attr.ParentNode;

                // A text node matters only when its parent is the document's MUNKALAP/@AZONOSITO;
                // a parentless text node or one under any other node is ignored.
                if (attr == null || attr != attr.OwnerDocument.SelectSingleNode("MUNKALAP/@AZONOSITO"))
                {
                    return;
                }
            }
            else if (attr.LocalName != "AZONOSITO" || e.NewParent.LocalName != "MUNKALAP")
            {
                return;
            }

            if (!this.selfModification)
            {
                throw new System.Exception("A MUNKALAP/AZONOSITO attributum csak olvasható!");
            }

            // The mutex name embeds the identifier value; for identifier 123 it is
            // $$$WORKSHEET/AZONOSITO123$$$.
            var mutexName = "$$$WORKSHEET/AZONOSITO" + attr.Value + "$$$";

            if (this.mutex != null)
            {
                // The same name keeps the current mutex; a different name first releases the old
                // mutex and then acquires a new one.
                if (this._mutex.Name == mutexName)
                {
                    return;
                }

                this.mutex.Dispose();
                this.mutex = null;
            }

            if (mutexName != "")
            {
                // The configured workstation name is passed together with the identifier-based
                // name.
                this.mutex = new VelteRa3.Utility.Mutex(mutexName, VelteRa3.Config.ConfigProvider.Instance.workstation.Name);
            }
        }

        private void Worksheetclass_NodeChanging(object sender, System.Xml.XmlNodeChangedEventArgs e)
        {
            // An edit counts as an identifier change when the changing node's parent is the
            // document's MUNKALAP/@AZONOSITO attribute, that is, when the attribute's value
            // content is being changed.
            var idAttribute = e.Node.OwnerDocument.SelectSingleNode("MUNKALAP/@AZONOSITO");
            if (e.OldParent == idAttribute)
            {
                if (!this.selfModification)
                {
                    throw new System.Exception("A MUNKALAP/AZONOSITO attributum csak olvasható!");
                }
                // The mutex name is built from e.Node.Value exactly as in
                // Worksheetclass_NodeInserting, followed by the same keep, release and acquire
                // steps.
                var mutexName = "$$$WORKSHEET/AZONOSITO" + e.Node.Value + "$$$";

                if (this.mutex != null)
                {
                    if (this._mutex.Name == mutexName)
                    {
                        return;
                    }

                    this.mutex.Dispose();
                    this.mutex = null;
                }

                if (mutexName != "")
                {
                    this.mutex = new VelteRa3.Utility.Mutex(mutexName, VelteRa3.Config.ConfigProvider.Instance.workstation.Name);
                }
            }
        }

        private void fromKOKIRbinding(System.Xml.XmlNodeChangedEventArgs e)
        {
            var kokirNode = e.Node.OwnerDocument.SelectSingleNode("MUNKALAP/@KOKIR_UGYSZAM");
            // True only when MUNKALAP/@KOKIR_UGYSZAM exists with a non-empty value; a missing
            // attribute and an empty one both give false.
            this.fromKOKIR = kokirNode != null && kokirNode.Value != "";
        }

        private bool _fromKOKIR;

        /// <summary>Gets the from kokir.</summary>
        /// <value>From kokir.</value>
        public bool fromKOKIR
        {
            get => this._fromKOKIR;
            private set
            {
                if (this._fromKOKIR != value)
                {
                    this._fromKOKIR = value;
                    this.NotifyPropertyChanged(nameof(fromKOKIR));
                }
            }
        }

        private void gyarmanyKodBinding(System.Xml.XmlNodeChangedEventArgs e)
        {
            // Mirrors GYARTMANY_KOD of the vehicle in the last VIZSGALAT entry; a missing
            // attribute gives the empty string, so the property is never null.
            System.Xml.XmlNode node =
                this.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@GYARTMANY_KOD");
            if (node != null)
            {
                this.gyartmanyKod = node.Value;
            }
            else
            {
                this.gyartmanyKod = "";
            }
        }

        private string _gyartmanyKod = "";

        /// <summary>Gets the gyartmany kod.</summary>
        /// <value>The gyartmany kod.</value>
        public string gyartmanyKod
        {
            get => this._gyartmanyKod;
            private set
            {
                if (this._gyartmanyKod != value)
                {
                    this._gyartmanyKod = value;
                    this.NotifyPropertyChanged(nameof(gyartmanyKod));
                }
            }
        }

        /// <summary>Gets the id.</summary>
        /// <value>The id.</value>
        public string ID
        {
            get
            {
                // Returns null, not an empty string, when the attribute is absent; an empty
                // attribute returns an empty string.
                System.Xml.XmlNode idnode = this.SelectSingleNode("MUNKALAP/@AZONOSITO");
                if (idnode != null)
                {
                    return idnode.Value;
                }

                return null;
            }
        }

        /// <summary>Gets the rendszam.</summary>
        /// <value>The rendszam.</value>
        public string Rendszam
        {
            get
            {
                // Reads the registration of the vehicle in the last VIZSGALAT entry; null when the
                // attribute is absent.
                System.Xml.XmlNode rendszamNode =
                    this.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM");
                if (rendszamNode != null)
                {
                    return rendszamNode.Value;
                }

                return null;
            }
        }

        /// <summary>Gets the rendszam tagolva.</summary>
        /// <value>The rendszam tagolva.</value>
        public string RendszamTagolva
        {
            get
            {
                System.Xml.XmlNode rendszamNode =
                    this.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM");
                if (rendszamNode != null)
                {
                    // The raw registration goes through RendszamTagoloConverter with the current
                    // culture; a non-string result becomes null through the as cast.
                    return new VelteRa3.Utility.RendszamTagoloConverter().Convert(rendszamNode.Value, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
                }

                return null;
            }
        }

        /// <summary>Gets the alvazszam.</summary>
        /// <value>The alvazszam.</value>
        public string Alvazszam
        {
            get
            {
                System.Xml.XmlNode alvazszamNode =
                    this.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@ALVAZSZAM");
                if (alvazszamNode != null)
                {
                    return alvazszamNode.Value;
                }

                return null;
            }
        }

        /// <summary>Gets the gyartmany tipus.</summary>
        /// <value>The gyartmany tipus.</value>
        public string GyartmanyTipus
        {
            get
            {
                var gyartmanykod =
                    this.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@GYARTMANY_KOD");
                try
                {
                    // An empty or whitespace code returns null without looking anything up in the
                    // dictionary.
                    if (string.IsNullOrWhiteSpace(gyartmanykod))
                    {
                        return null;
                    }

                    // Looks up the SZOTAR/GYARTMANY ELEM with the code as ID and appends the trade
                    // name after a space, so MEGNEVEZES "X" with trade name "Y" gives "X Y"; a
                    // missing entry makes .Value throw on null, and the catch returns null.
                    return VelteRa3.Config.ConfigProvider.Instance.Szotar
                               .SelectSingleNode("SZOTAR/GYARTMANY/ELEM[@ID = '" +
                                                 this.GetAttributeValue(
                                                     "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@GYARTMANY_KOD") +
                                                 "']/@MEGNEVEZES").Value + " " + this.GetAttributeValue(
                               "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@KERESKEDELMI_MEGNEVEZES");
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>Gets the kategoria.</summary>
        /// <value>The kategoria.</value>
        public string Kategoria
        {
            get
            {
                try
                {
                    // The category code is looked up in the configuration dictionary's
                    // SZOTAR/JARMUKATEGORIA list, and that entry's MEGNEVEZES is returned; any
                    // failure during the lookup yields null.
                    string kategoriaId =
                        this.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD");

                    return EldaTo.Toolbox.ExtensionMethods.GetValueAsString(
                        VelteRa3.Config.ConfigProvider.Instance.Szotar
                            .SelectSingleNode("SZOTAR/JARMUKATEGORIA/ELEM[@ID = '" + kategoriaId + "']"),
                        "@MEGNEVEZES");
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>Res the build.</summary>
        public void ReBuild()
        {
            try
            {
                // Reloads the document from its own serialized XML with selfModification raised,
                // so the identifier checks in the node-event handlers let the reload through; load
                // errors are ignored and finally always clears the flag.
                this.selfModification = true;
                var node = this.OuterXml;
                this.LoadXml(node);
            }
            catch
            {
            }
            finally
            {
                this.selfModification = false;
            }
        }

        private static string EscapeQueryLiteral(string value)
        {
            // Doubles apostrophes and writes & as &amp; so the value stays inside a quoted XQuery
            // string literal. For example, "O'Neil & Co" becomes "O''Neil &amp; Co". Null stays
            // null.
            return value?.Replace("&", "&amp;").Replace("'", "''");
        }

        /// <summary>Loads the from database.</summary>
        /// <param name="WorksheetID">The worksheet id.</param>
        /// <returns>The bool.</returns>
        public bool LoadFromDatabase(string WorksheetID)
        {
            // The identifier is escaped before it goes into the single-quoted literal of the
            // query.
            string query = string.Format("ROOT/MUNKALAP[@AZONOSITO = '{0}']", EscapeQueryLiteral(WorksheetID));
            // Opened before the try block and closed in finally on every path, including the early
            // false return.
            EldaTo.DataBase.IBaseX db =
                VelteRa3.Utility.AT3DB_Access.OpenAT3DB(VelteRa3.Config.ConfigProvider.Instance.wcfdatabase
                                                              .DatabaseAddress.DataSource);
            try
            {
                // Set before LoadXml so that replacing the current root, and the identifier with
                // it, does not throw.
                this.selfModification = true;
                System.Xml.XmlDocument[] val = db.QueryToXml(query);
                // A null result returns false; otherwise only the first returned document is
                // loaded.
                if (val == null)
                {
                    return false;
                }

                this.LoadXml(val[0].OuterXml);
                EldaTo.Log.Log.Add("Worksheet ({0}) loaded from database.", WorksheetID);
            }
            catch (System.Exception err)
            {
                EldaTo.Log.Log.Add(err);
                return false;
            }
            finally
            {
                this.selfModification = false;
                db?.Close();
            }

            return true;
        }

        /// <summary>Loads the from database.</summary>
        /// <returns>The bool.</returns>
        public bool LoadFromDatabase()
        {
            try
            {
                // Without an identifier, id is null, the access throws and the catch returns
                // false; otherwise the current identifier is reloaded from the database.
                var id = this.SelectSingleNode("MUNKALAP/@AZONOSITO");
                return this.LoadFromDatabase(id.Value);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Generates the worksheet id.</summary>
        /// <returns>The bool.</returns>
        public bool GenerateWorksheetID()
        {
            System.Xml.XmlNode id = this.SelectSingleNode("MUNKALAP/@AZONOSITO");
            // An existing non-empty identifier is kept, and success is reported without touching
            // the database.
            if (id != null && id.Value != "")
            {
                EldaTo.Log.Log.Add("Worksheet ID ({0}) already exists.", id.Value);
                return true;
            }

            EldaTo.DataBase.IBaseX db =
                VelteRa3.Utility.AT3DB_Access.OpenAT3DB(VelteRa3.Config.ConfigProvider.Instance.wcfdatabase
                                                              .DatabaseAddress.DataSource);
            try
            {
                this.selfModification = true;
                System.Xml.XmlNode worksheet = this.SelectSingleNode("MUNKALAP");
                // A missing MUNKALAP root and AZONOSITO attribute are created here; inserting them
                // passes the read-only checks because selfModification is already set.
                if (worksheet == null)
                {
                    worksheet = this.CreateElement("MUNKALAP");
                    this.AppendChild(worksheet);
                }

                id = this.SelectSingleNode("MUNKALAP/@AZONOSITO");
                if (id == null)
                {
                    id = this.CreateAttribute("AZONOSITO");
                    worksheet.Attributes.Append((System.Xml.XmlAttribute)id);
                }

                var _id = VelteRa3.Utility.AT3DB_Access.GenerateNewWorksheetID(db);
                // Assigning the value runs the node-change handlers, which acquire the mutex for
                // the new identifier.
                id.Value = _id.ToString();

                // The whole document element, now carrying the new identifier, is inserted as a
                // new MUNKALAP under ROOT.
                db.Query("insert node {0} into ROOT", this.DocumentElement.OuterXml);
                EldaTo.Log.Log.Add("New worksheet ID ({0}) generated.", id.Value);
            }
            catch (System.Exception err)
            {
                EldaTo.Log.Log.Add(err);
                // The catch runs before finally, so selfModification is still true; removing the
                // assigned identifier therefore passes the read-only check and releases its mutex,
                // leaving the worksheet without an identifier.
                id = this.SelectSingleNode("MUNKALAP/@AZONOSITO");
                if (id != null && id.Value != "")
                {
                    id.ParentNode.Attributes.Remove((System.Xml.XmlAttribute)id);
                }

                return false;
            }
            finally
            {
                this.selfModification = false;
                db?.Close();
            }

            return true;
        }

        /// <summary>Fill with non existing default method.</summary>
        public bool FillWithNonExistingDefaults()
        {
            // Set when any axle or site default below is added; an empty value is treated as
            // missing.
            bool change = false;
            try
            {
                if (this.GetAttributeValue(
                        "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/OBFCM/@HOZZAJARULAS") == "")
                {
                    this.AddNodeWithPath(
                        "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/OBFCM/@HOZZAJARULAS", "true");
                }

                if (this.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@TENGELYSZAM") == "")
                {
                    // A worksheet without an axle count defaults to two axles.
                    this.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@TENGELYSZAM", "2");
                    change = true;
                }

                // Read back after the default, so a given or defaulted count above 1 also fills
                // the second axle; for a count of 3, only axles 1 and 2 get defaults.
                int tengelyszam = EldaTo.Toolbox.ExtensionMethods.GetValueAsInt32(this,
                    "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@TENGELYSZAM");

                // The first axle gets label A and braking split 0; the second gets label B and
                // split 0.
                if (this.GetAttributeValue(
                        "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[1]/@JELZES") == "")
                {
                    this.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[1]/@JELZES", "A");
                    change = true;
                }

                if (this.GetAttributeValue(
                        "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[1]/@FEKERO_FELOSZTAS") == "")
                {
                    this.AddNodeWithPath(
                        "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[1]/@FEKERO_FELOSZTAS", "0");
                    change = true;
                }

                if (tengelyszam > 1)
                {
                    if (this.GetAttributeValue(
                            "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[2]/@JELZES") == "")
                    {
                        this.AddNodeWithPath(
                            "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[2]/@JELZES", "B");
                        change = true;
                    }

                    if (this.GetAttributeValue(
                            "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[2]/@FEKERO_FELOSZTAS") == "")
                    {
                        this.AddNodeWithPath(
                            "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[2]/@FEKERO_FELOSZTAS", "0");
                        change = true;
                    }
                }

                // The inspection site is copied from the company data in the global configuration
                // only when the whole FELULVIZSGALO_HELY element is absent; an existing element is
                // not completed attribute by attribute.
                if (this.SelectSingleNode("MUNKALAP/FELULVIZSGALO_HELY") == null)
                {
                    this.AddNodeWithPath("MUNKALAP/FELULVIZSGALO_HELY/@MEGNEVEZES",
                                         VelteRa3.Config.GlobalisProvider.GetGlobalisNode()
                                             .GetAttributeValue("CEG/ADATOK/@NEV"));
                    this.AddNodeWithPath("MUNKALAP/FELULVIZSGALO_HELY/@IRANYITOSZAM",
                                         VelteRa3.Config.GlobalisProvider.GetGlobalisNode()
                                             .GetAttributeValue("CEG/ADATOK/@IRSZ"));
                    this.AddNodeWithPath("MUNKALAP/FELULVIZSGALO_HELY/@TELEPULES",
                                         VelteRa3.Config.GlobalisProvider.GetGlobalisNode()
                                             .GetAttributeValue("CEG/ADATOK/@TELEPULES"));
                    this.AddNodeWithPath("MUNKALAP/FELULVIZSGALO_HELY/@CIM",
                                         VelteRa3.Config.GlobalisProvider.GetGlobalisNode()
                                             .GetAttributeValue("CEG/ADATOK/@CIM"));
                    this.AddNodeWithPath("MUNKALAP/FELULVIZSGALO_HELY/@MUSZAKI_VIZSGA_KOD",
                                         VelteRa3.Config.GlobalisProvider.GetGlobalisNode()
                                             .GetAttributeValue("CEG/ADATOK/@MV_KOD"));
                    change = true;
                }

                EldaTo.Log.Log.Add("Non existing default values inserted.");
                return change;
            }
            catch (System.Exception err)
            {
                // A failure is logged and reported as no change, but defaults written before it
                // remain in the document.
                EldaTo.Log.Log.Add(err);
                return false;
            }
        }

        /// <summary>Fill with non existing examiner.</summary>
        public void FillWithNonExistingExaminer()
        {
            try
            {
                // Walks every VIZSGALAT entry, not only the last, and fills a blank examiner name
                // and code on each technical-inspection MERES with the active user's data.
                foreach (EldaTo.Xml.XmlExtendedElement node in this.SelectNodes(
                             "MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/*/MERES"))
                {
                    if (node.GetAttributeValue("@TANUSITVANYADO_NEV") == "")
                    {
                        node.AddNodeWithPath("@TANUSITVANYADO_NEV",
                            VelteRa3.Config.UserManager.Instance.ActiveUser.Name);
                    }

                    if (node.GetAttributeValue("@TANUSITVANYADO_KOD") == "")
                    {
                        node.AddNodeWithPath("@TANUSITVANYADO_KOD",
                            VelteRa3.Config.UserManager.Instance.ActiveUser.MOTCode);
                    }
                }

                // Diagnostic measurements receive only the examiner name.
                foreach (EldaTo.Xml.XmlExtendedElement node in this.SelectNodes(
                             "MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/DIAGNOSZTIKA/*/MERES"))
                {
                    if (node.GetAttributeValue("@TANUSITVANYADO_NEV") == "")
                    {
                        node.AddNodeWithPath("@TANUSITVANYADO_NEV",
                            VelteRa3.Config.UserManager.Instance.ActiveUser.Name);
                    }
                }

                EldaTo.Log.Log.Add("Non existing examiner data inserted.");
            }
            catch (System.Exception err)
            {
                // Errors are logged and swallowed; measurements filled before the failure keep
                // their new values.
                EldaTo.Log.Log.Add(err);
            }
        }

        /// <summary>The saved to database event.</summary>
        public event System.EventHandler SavedToDatabaseEvent;

        /// <summary>Raises the saved to database.</summary>
        protected virtual void RaiseSavedToDatabase()
        {
            this.SavedToDatabaseEvent?.Invoke(this, new System.EventArgs());
        }

        /// <summary>Saves the to database.</summary>
        /// <returns>The bool.</returns>
        public bool SaveToDatabase()
        {
            EldaTo.DataBase.IBaseX db = null;
            try
            {
                // Opened inside try, so a failure to open is also logged and shown to the user.
                db = VelteRa3.Utility.AT3DB_Access.OpenAT3DB(VelteRa3.Config.ConfigProvider.Instance.wcfdatabase
                                                                   .DatabaseAddress.DataSource);

                System.Xml.XmlNode id = this.SelectSingleNode("MUNKALAP/@AZONOSITO");
                // Without a non-empty identifier there is no stored record to replace, so nothing
                // is written and SavedToDatabaseEvent is not raised.
                if (id == null || id.Value == "") return false;

                // Replaces the stored MUNKALAP with the same identifier by the current document
                // element; the event fires only after this query returns without an exception.
                db.Query("replace node ROOT/MUNKALAP[@AZONOSITO = '{0}'] with {1}", EscapeQueryLiteral(id.Value),
                    this.DocumentElement.OuterXml);

                this.RaiseSavedToDatabase();
                EldaTo.Log.Log.Add("Worksheet ({0}) saved to database.", id.Value);
                return true;
            }
            catch (System.Exception err)
            {
                EldaTo.Log.Log.Add(err);
                System.Windows.MessageBox.Show("Hiba a munkalap adatbázisba írása közben!\r\n\r\n" + err.Message,
                    "HIBA", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
            finally
            {
                db?.Close();
            }
        }

        /// <summary>Sends the to kokir.</summary>
        public void SendToKOKIR()
        {
            // Only raises SendToKOKIREvent; the transfer itself is left to subscribers, which the
            // internal event limits to this assembly.
            this.RaiseSendToKOKIREvent();
        }

        /// <summary>The send to kokir event.</summary>
        internal event System.EventHandler SendToKOKIREvent;

        /// <summary>Raises the send to kokir.</summary>
        protected virtual void RaiseSendToKOKIREvent()
        {
            this.SendToKOKIREvent?.Invoke(this, new System.EventArgs());
        }

        private void NotifyPropertyChanged(string Info)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(Info));
        }

        /// <summary>Occurs when property changed.</summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Releases the mutex held for the identifier and raises PropertyChanged for mutex; a
        /// second call does nothing, because the field is null by then.
        /// </summary>
        public void Dispose()
        {
            if (this.mutex != null)
            {
                this.mutex.Dispose();
                this.mutex = null;
            }
        }
    }
}
