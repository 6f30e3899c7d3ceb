/*
 * Loads the KONFIG document and SZOTAR dictionary from the database, keeps the full document in
 * the static Config and derives Converted, a copy trimmed and annotated for the active user's
 * rights. Pairs links Config nodes to their Converted counterparts: change events on Config are
 * mirrored into Converted, and Reconvert merges edits made in Converted back into Config before
 * saving. SaveConfigToDB writes only when Config's text differs from the snapshot taken at the
 * last load or save. Initialize must run before Instance is used, and service notifications
 * trigger reloads.
 */
using EldaTo.Hardware;
using EldaTo.Log;
using EldaTo.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Schema;

namespace VelteRa3.Config
{
    public sealed class ConfigProvider : IDisposable
    {
        public delegate void ConfigReloadEventHandler(object sender, EventArgs e);

        public static ConfigResources Resources = new ConfigResources();

        /// <summary>
        /// Shared with the rest of the assembly; LoadConfigs replaces the instance, so a reference
        /// taken earlier keeps pointing at the previous document.
        /// </summary>
        internal static XmlExtendedDocument Config = null;
        /// <summary>
        /// Created by each Convert and reused by Reconvert; the constructor's Convert call ensures
        /// it is set.
        /// </summary>
        private IConfigConverter ConfigConverter = null;
        private ConfigProvider.PairOfNodeList Pairs = null;

        public nint WinMainHandle = 0;
        /// <summary>
        /// Serialized Config from the last load or save; SaveConfigToDB skips the write when Config
        /// still matches it.
        /// </summary>
        private string LoadedConfig = "";

        private ConfigProvider(FingerPrintOfPC FingerPrint)
        {
            Converted = null;
            ConfigConverter = null;
            Szotar = new XmlDocument();

            try
            {
                wcfdatabase = Utility.wcfDatabase.Instance;

                // Service events are subscribed only when Connect succeeds; the loading below runs
                // either way.
                if (wcfdatabase.Connect("ConfigProvider"))
                {
                    Log.Add("Connecting to wcfDatabase...");

                    EldaTo.DataBase.IBaseX? TestConnection = null;
                    // A throwaway connection only proves the database is reachable; it stays null
                    // if the open throws, hence the null-conditional close.
                    try
                    {
                        TestConnection = Utility.AT3DB_Access.OpenAT3DB(wcfdatabase.DatabaseAddress.DataSource);
                        Log.Add("Connedted to database ({0}).", wcfdatabase.DatabaseAddress.DataSource);
                    }
                    catch
                    {
                        Log.Add("Connecting to database failed ({0})!", wcfdatabase.DatabaseAddress.DataSource);
                        MessageBox.Show("Nem sikerült az adatbázishoz csatlakozni, ezért a program nem indítható!", "VelteRa3", MessageBoxButton.OK, MessageBoxImage.Stop);
                        // Caught by the outer handler, which logs and rethrows, so Initialize
                        // fails and Instance is never assigned.
                        throw new Exception("Nem sikerült az adatbázishoz csatlakozni, ezért a program nem indítható!");
                    }
                    finally
                    {
                        TestConnection?.Close();
                    }


                    wcfdatabase.ConfigChangedEvent += new Utility.wcfDatabase.EventHandler(this.wcfdatabase_ConfigChangedEvent);
                    wcfdatabase.KokirDictionaryChangedEvent += new Utility.wcfDatabase.KokirDictionaryChangedEventHandler(this.wcfdatabase_KokirDictionaryChangedEvent);
                    wcfdatabase.DisconnectEvent += new Utility.wcfDatabase.DisconnectEventHandler(this.wcfdatabase_DisconnectEvent);
                }
                else
                    Log.Add("Connecting to wcfDatabase failed.", LogLabel.Error);

                Szotar = LoadSzotarFromDB();
                Config = LoadConfigFromDB();
                LoadedConfig = Config.OuterXml;
                workstation = new Workstation(this, FingerPrint, wcfdatabase.DatabaseAddress.DataSource);
                Utility.wcfMutexCliens.WorkstationID = workstation.ID;

                Convert();

                // From here on, edits to Config are mirrored into Converted; Reconvert detaches
                // these handlers while it writes into Config.
                Config.NodeChanged += NodeChanged;
                Config.NodeRemoved += NodeRemoved;
                Config.NodeInserted += NodeInserted;
            }
            catch (Exception E)
            {
                Log.Add(E);
                MessageBox.Show("Hiba lépett fel a program betöltése közben! A program nem futtatható.", "VelteRa3 Hiba", MessageBoxButton.OK, MessageBoxImage.Stop);
                throw E;
            }
        }

        private void wcfdatabase_DisconnectEvent(object sender, EventArgs e)
        {
            
        }

        private void wcfdatabase_KokirDictionaryChangedEvent(object sender, EventArgs e)
        {
            Szotar = LoadSzotarFromDB();
        }

        static public ConfigProvider Instance { get; private set; }

        public static void Initialize(FingerPrintOfPC FingerPrint)
        {
            Instance = new ConfigProvider(FingerPrint);
        }

        /// <summary>
        /// Replaces Config with the stored one, including any edits not yet saved, and rebuilds
        /// Converted.
        /// </summary>
        private void wcfdatabase_ConfigChangedEvent(object sender, EventArgs e)
        {
            LoadConfigs();
        }

        public event ConfigReloadEventHandler? ConfigReloadEvent = null;
        private void RaiseConfigReloadEvent()
        {
            ConfigReloadEvent?.Invoke(this, new EventArgs());
        }

        public Utility.wcfDatabase wcfdatabase { get; private set; }

        /// <summary>
        /// Recursively adds ERTEK with its default value wherever the schema supplies a default and
        /// the attribute is absent. Child nodes that are not elements, such as comments, are
        /// skipped.
        /// </summary>
        private void FillERTEKAttribute(XmlExtendedElement element)
        {
            if (element.AttributeDefaultValues.ContainsKey("ERTEK") && element.SelectSingleNode("@ERTEK") == null)
            {
                XmlAttribute newAttribute = element.OwnerDocument.CreateAttribute("ERTEK");
                newAttribute.Value = element.AttributeDefaultValues["ERTEK"];
                element.Attributes.Append(newAttribute);
            }

            foreach (XmlExtendedElement childNode in element.ChildNodes.OfType<XmlExtendedElement>())
            {
                FillERTEKAttribute(childNode);
            }
        }

        /// <summary>
        /// Opens its own connection and closes it in finally. Any failure after the open, including
        /// a null connection, is logged and yields an empty document instead of an exception.
        /// </summary>
        private XmlExtendedDocument LoadConfigFromDB()
        {
            EldaTo.DataBase.IBaseX? OpenedDB = Utility.AT3DB_Access.OpenAT3DB(wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                var xmls = OpenedDB.QueryToXml("ROOT/KONFIG[@AZONOSITO != 'default']");
                XmlDocument ConfigXml = xmls[0];

                XmlExtendedDocument Config = new XmlExtendedDocument();
                Config.LoadXml(ConfigXml.DocumentElement.OuterXml);

                // validáljuk a konfig értéke szerint az xsd-vel
                XmlDocument at3xsd = Utility.AT3DB_Access.GetAT3Schema(OpenedDB, Utility.AT3DB_Table.Konfig);

                Config.Schemas.Add("", new XmlNodeReader(at3xsd));
                try
                {
                    // A null handler makes Validate throw on the first error; that is only logged,
                    // and loading continues with the document as read.
                    Config.Validate(null);
                }
                catch
                {
                    Log.Add("Config validation failed.", LogLabel.Error);
                }

                Config.GeneratePossibleNodes();
                FillERTEKAttribute((XmlExtendedElement)Config.DocumentElement);

                Log.Add("Config loaded.");
                return Config;
            }
            catch (Exception E)
            {
                Log.Add(E);
                return new XmlExtendedDocument();
            }
            finally
            {
                OpenedDB?.Close();
            }
        }

        /// <summary>
        /// Returns the first SZOTAR result, or an empty document when the query fails or the
        /// connection is null.
        /// </summary>
        private XmlDocument LoadSzotarFromDB()
        {
            XmlDocument szotar = new XmlDocument();

            EldaTo.DataBase.IBaseX? OpenedDB = Utility.AT3DB_Access.OpenAT3DB(wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                szotar = OpenedDB.QueryToXml("ROOT/SZOTAR")[0];

                Log.Add("Dictionary loaded.");
            }
            catch (Exception E)
            {
                Log.Add(E);
                return new XmlDocument();
            }
            finally
            {
                OpenedDB?.Close();
            }

            return szotar;
        }

        internal void LoadConfigs()
        {
            Szotar = LoadSzotarFromDB();
            Config = LoadConfigFromDB();

            LoadedConfig = Config.OuterXml;
            Convert();
            Config.NodeChanged += NodeChanged;
            Config.NodeRemoved += NodeRemoved;
            Config.NodeInserted += NodeInserted;
            RaiseConfigReloadEvent();
        }

        /// <summary>
        /// Returns true when nothing changed or the save succeeded, false when no connection opens
        /// or the query throws.
        /// </summary>
        internal bool SaveConfigToDB()
        {
            if (Config.OuterXml == LoadedConfig)
                return true;

            // KONFIG/@VERZIO, if present, is set to "-1" in Config itself before writing, so the
            // stored text carries that value.
            XmlNode? node = Config.SelectSingleNode("KONFIG/@VERZIO");
            if (node != null)
                node.Value = "-1";

            EldaTo.DataBase.IBaseX? OpenedDB = Utility.AT3DB_Access.OpenAT3DB(wcfdatabase.DatabaseAddress.DataSource);
            if (OpenedDB == null)
                return false;

            try
            {
                XmlDocument loadedConfig = new XmlDocument();
                loadedConfig.LoadXml(LoadedConfig);

                // The whole KONFIG node is replaced with the serialized document; the XML text is
                // spliced into the query with its curly braces doubled so they stay literal.
                OpenedDB.Query("replace node ROOT/KONFIG[@AZONOSITO != 'default'] with " + Config.DocumentElement.OuterXml.Replace("{", "{{").Replace("}", "}}"));
                // The snapshot and notifications follow only a successful replace, so after a
                // failure the edits remain pending for the next call.
                LoadedConfig = Config.OuterXml;

                RaiseConfigReloadEvent();
                wcfdatabase.RaiseConfigChangedToHost();

                Log.Add("Config saved to database.");
            }
            catch (Exception E)
            {
                Log.Add(E);
                MessageBox.Show("Nem sikerült menteni az adatokat az adatbázisba!", "VelteRa3 Hiba", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }
            finally
            {
                OpenedDB?.Close();
            }

            return true;
        }

        /// <summary>
        /// Conversion depends on the active user's right level, so Converted and Pairs are rebuilt;
        /// Config is untouched.
        /// </summary>
        internal void OnActiveUserChanged(object sender, UserManager.ActiveUserChangedEventArgs e)
        {
            Convert();
        }

        public Workstation workstation { get; private set; }
        public XmlDocument Converted { get; private set; }
        public XmlDocument Szotar { get; private set; }

        /// <summary>
        /// When a Text node in Config changes, its parent's value is copied to the parent's partner
        /// in Converted; other node types are ignored, and any exception, such as from a missing
        /// pair, is swallowed.
        /// </summary>
        private void NodeChanged(object sender, XmlNodeChangedEventArgs e)
        {
            // LoadConfigs replaces Config but leaves these handlers on the old documents; their
            // events are ignored here. The same check guards the insert and remove handlers.
            if (Config != sender as XmlDocument)
                return;

            try
            {
                XmlNode node = e.Node;

                if (e.Node.NodeType == XmlNodeType.Text)
                {
                    node = node.ParentNode;
                    Pairs.PairOf(node).Value = node.Value;
                }
            }
            catch { }
        }
        /// <summary>
        /// For non-text nodes, a node of the same type and local name is created under the new
        /// parent's partner, attributes also get the value, and the pair is stored Config node
        /// first. Only the inserted node itself is created.
        /// </summary>
        private void NodeInserted(object sender, XmlNodeChangedEventArgs e)
        {
            if (Config != sender as XmlDocument)
                return;

            try
            {
                XmlNode node = e.Node;
                if (e.Node.NodeType == XmlNodeType.Text)
                {
                    node = node.ParentNode;
                    Pairs.PairOf(node).Value = node.Value;
                }
                else
                {
                    node = Pairs.PairOf(e.NewParent);
                    XmlNode newNode = node.OwnerDocument.CreateNode(e.Node.NodeType, e.Node.LocalName, null);
                    if (e.Node.NodeType == XmlNodeType.Attribute)
                    {
                        node.Attributes.Append((XmlAttribute)newNode);
                        ((XmlAttribute)newNode).Value = e.Node.Value;
                    }
                    else
                        node.AppendChild(newNode);

                    Pairs.Add(e.Node, newNode);
                }
            }
            catch { }
        }
        /// <summary>
        /// Removes the Converted partner of a node removed from Config; the pair is dropped before
        /// that removal is attempted.
        /// </summary>
        private void NodeRemoved(object sender, XmlNodeChangedEventArgs e)
        {
            if (Config != sender as XmlDocument)
                return;

            try
            {
                XmlNode node = Pairs.PairOf(e.Node);
                Pairs.DeletePair(e.Node);
                node.ParentNode.RemoveChild(node);
            }
            catch { }
        }

        /// <summary>
        /// Lookups work both ways: a Config node yields its Converted partner and vice versa, or
        /// null if unpaired.
        /// </summary>
        internal XmlNode PairOf(XmlNode Node)
        {
            return Pairs.PairOf(Node);
        }

        public class PairOfNode
        {
            public XmlNode A, B;

            public PairOfNode()
            {
                
            }

            public PairOfNode(XmlNode A, XmlNode B)
            {
                this.A = A;
                this.B = B;
            }
        }
        /// <summary>
        /// Pairs are kept in a list scanned from the start, so the first pair containing a node
        /// wins and lookups cost linear time.
        /// </summary>
        public class PairOfNodeList
        {
            public List<PairOfNode> List = null;

            public PairOfNodeList(XmlDocument Config, XmlDocument Converted)
            {
                List = new List<PairOfNode>();

                if (Config.DocumentElement == null || Converted.DocumentElement == null)
                    return;

                CollectPairs(Config.DocumentElement, Converted.DocumentElement);
            }

            /// <summary>
            /// Pairs the node, its attributes and its children by position, depth first, so both
            /// documents must have the same structure at this point.
            /// </summary>
            private void CollectPairs(XmlNode ConfigNode, XmlNode ConvertedNode)
            {
                Add(ConfigNode, ConvertedNode);

                if (ConfigNode.Attributes != null)
                for (int i = 0; i < ConfigNode.Attributes.Count; i++)
                {
                    Add(ConfigNode.Attributes[i], ConvertedNode.Attributes[i]);
                }

                for (int i = 0; i < ConfigNode.ChildNodes.Count; i++)
                {
                    CollectPairs(ConfigNode.ChildNodes[i], ConvertedNode.ChildNodes[i]);
                }
            }

            public void Add(XmlNode A, XmlNode B)
            {
                List.Add(new PairOfNode(A, B));
            }

            public XmlNode PairOf(XmlNode Node)
            {
                foreach (PairOfNode item in List)
                {
                    if (Node == item.A)
                        return item.B;
                    if (Node == item.B)
                        return item.A;
                }

                return null;
            }

            /// <summary>
            /// Only the first matching pair is removed; returning right after Remove keeps the
            /// foreach from running on over the modified list.
            /// </summary>
            public void DeletePair(XmlNode Node)
            {
                foreach (PairOfNode item in List)
                {
                    if (Node == item.A || Node == item.B)
                    {
                        List.Remove(item);
                        return;
                    }
                }
            }
        }
        public void Convert()
        {
            Convert(new List<IConfigFilter>());
        }
        public void Convert(IConfigFilter Filter)
        {
            List<IConfigFilter> Filters = new List<IConfigFilter>();
            Filters.Add(Filter);

            Convert(Filters);
        }
        /// <summary>
        /// Rebuilds Converted from Config in a fixed order: clone, validate, pair, convert for
        /// rights, drop users, then the caller's filters; the previous Converted and Pairs are
        /// discarded.
        /// </summary>
        public void Convert(List<IConfigFilter> Filters)
        {
            Converted = Config.Clone() as XmlDocument;
            Converted.Schemas = Config.Schemas;
            
            // Reported errors are ignored, so Validate does not throw for invalid content and the
            // catch sees only other exceptions.
            ValidationEventHandler handler
                = (object sender, ValidationEventArgs e) => { return; };

            try
            {
                Converted.Validate(handler);

                Log.Add("Config validation successful.");
            }
            catch
            {
                Log.Add("Config validation failed.", LogLabel.Error);
            }

            // Must precede the converter and filters, which remove nodes from Converted; pairing
            // needs the clone to still match Config node for node.
            Pairs = new PairOfNodeList(Config, Converted);
            ConfigConverter = new RightConfigConverter();
            ConfigConverter.ConvertForProvider(Converted);
            new UserFilter().RemoveNodes(Converted);

            if (Filters != null)
                foreach (var item in Filters)
                {
                    item.RemoveNodes(Converted);
                }

            Log.Add("Config conversion done.");
        }

        /// <summary>
        /// The change handlers are detached because they would mirror the converter's writes to
        /// Config back into Converted, the document being read; the result is SaveConfigToDB's.
        /// </summary>
        public bool Reconvert()
        {
            Config.NodeChanged -= NodeChanged;
            Config.NodeRemoved -= NodeRemoved;
            Config.NodeInserted -= NodeInserted;

            ConfigConverter.Reconvert(Converted, Config, Pairs);

            Config.NodeChanged += NodeChanged;
            Config.NodeRemoved += NodeRemoved;
            Config.NodeInserted += NodeInserted;

            return SaveConfigToDB();
        }

        /// <summary>
        /// A deep copy of the full, unconverted Config; filters act on the copy only, and a null
        /// filter array is allowed.
        /// </summary>
        public XmlDocument ConfigClone(params IConfigFilter[] Filters)
        {
            XmlDocument doc = (XmlDocument)Config.Clone();

            if (Filters != null)
                foreach (IConfigFilter filter in Filters)
                    filter.RemoveNodes(doc);

            return doc;
        }

        public void Dispose()
        {
            ((Utility.wcfBase)wcfdatabase).Dispose();
        }

        /// <summary>
        /// Removes every user entry whose JOGSZINT is at or above the active user's level, except
        /// the active user's own. Example with level 3 and login "a": JOGSZINT 5 for "b" is
        /// removed, JOGSZINT 2 is kept, JOGSZINT 3 for "a" is kept.
        /// </summary>
        private class UserFilter : IConfigFilter
        {
            public void RemoveNodes(XmlDocument Converted)
            {
                foreach (XmlNode node in Converted.SelectNodes("KONFIG/GLOBALIS/FELHASZNALOK/FELHASZNALO"))
                {
                    if (byte.Parse(node.Attributes["JOGSZINT"].Value) >= UserManager.Instance.ActiveUser.RightLevel &&
                        node.Attributes["LOGIN"].Value != UserManager.Instance.ActiveUser.LoginName)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                }
            }
        }
    }
}
