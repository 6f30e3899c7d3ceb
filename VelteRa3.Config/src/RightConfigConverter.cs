/*
 * Adapts configuration documents to the active user's right level, read once at construction (0
 * without a UserManager). ConvertForProvider prunes a working copy in place: nodes whose OJOG
 * exceeds the level are removed, and nodes with IJOG get an IRHATO flag and, when writable, an
 * ORIGI copy of ERTEK. Reconvert merges the working copy back into the full document, finding
 * targets through the supplied pairs and pairing each node it creates.
 */
using System.Xml;

namespace VelteRa3.Config
{
    public class RightConfigConverter : IConfigConverter
    {
        byte Jog = 0;
        ConfigProvider.PairOfNodeList PairList = null;

        public RightConfigConverter()
        {
            if (UserManager.Instance is not null)
                Jog = UserManager.Instance.ActiveUser.RightLevel;
            else
                Jog = 0;
        }
        public void ConvertForProvider(XmlDocument Converted)
        {
            // True means the root itself is hidden or missing, so the whole document is emptied;
            // for example root OJOG 5 with level 3 leaves Converted empty.
            if (ConvertForDP(Converted.DocumentElement, Converted, true))
                Converted.RemoveAll();
        }
        public void Reconvert(XmlDocument FromDocument, XmlDocument ToDocument, ConfigProvider.PairOfNodeList pairOfNodeList)
        {
            PairList = pairOfNodeList;
            ConvertForXSD(ToDocument.DocumentElement, FromDocument.DocumentElement);
        }
        private bool ConvertForDP(XmlNode Node, XmlDocument Document, bool Irhato)
        {
            if (Node == null)
                return true;
            // Nodes without an attribute collection, such as text or comments, are kept as they
            // are.
            if (Node.Attributes == null)
                return false;

            XmlAttribute ojog = Node.Attributes["OJOG"];
            // Hides the node with its whole subtree; a value that does not parse as a byte throws.
            if (ojog != null && byte.Parse(ojog.Value) > Jog)
                return true;

            XmlAttribute ijog = Node.Attributes["IJOG"];
            XmlNode ChildNode;
            if (ijog != null)
            {
                XmlAttribute irhato = Document.CreateAttribute("IRHATO");
                Node.Attributes.Append(irhato);

                // Writability passes down by value: with level 3, a parent with IJOG 5 and its
                // child with IJOG 1 both get IRHATO "false", though the child still gets ORIGI.
                if (byte.Parse(ijog.Value) > Jog)
                {
                    Irhato = false;
                }
                else
                {
                    // Itt menti el a DP és XSD közötti különbséget, tehát, hogy érvényes volt-e a beállítás
                    if (Node.Attributes["ERTEK"] != null)
                    {
                        XmlAttribute origi = Document.CreateAttribute("ORIGI");
                        Node.Attributes.Append(origi);
                        origi.Value = Node.Attributes["ERTEK"].Value;
                    }
                }

                irhato.Value = Irhato.ToString().ToLower();
            }

            for (int i = 0; i < Node.ChildNodes.Count; i++)
            {
                ChildNode = Node.ChildNodes[i];
                if (ConvertForDP(ChildNode, Document, Irhato))
                {
                    Node.RemoveChild(ChildNode);
                    // Removal shifts the next sibling into index i, so the index steps back to
                    // avoid skipping it.
                    i--;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies from the working copy (Node) into the full document (ConfigNode). A node hidden
        /// by OJOG or locked by its own IJOG is left unchanged and its children are not visited.
        /// </summary>
        private void ConvertForXSD(XmlNode ConfigNode, XmlNode Node)
        {
            if (ConfigNode == null || Node == null || ConfigNode.Attributes == null)
                return;

            XmlAttribute ojog = ConfigNode.Attributes["OJOG"];
            if (ojog != null && byte.Parse(ojog.Value) > Jog)
                return;

            bool Irhato = true;
            if (ConfigNode.Attributes["IJOG"] != null && byte.Parse(ConfigNode.Attributes["IJOG"].Value) > Jog)
                Irhato = false;

            if (Irhato)
            {
                foreach (XmlAttribute source in Node.Attributes)
                {
                    bool copy = true;
                    // ORIGI and IRHATO exist only as markers in the working copy and are never
                    // copied back; IJOG and OJOG are copied only when not above the level.
                    if (source.LocalName == "ORIGI"
                        || source.LocalName == "IRHATO")
                    {
                        copy = false;
                    }
                    if (source.LocalName == "IJOG"
                        || source.LocalName == "OJOG")
                    {
                        if (byte.Parse(source.Value) > Jog)
                            copy = false;
                    }

                    if (copy)
                    {
                        XmlAttribute t = ConfigNode.Attributes[source.LocalName];
                        if (t == null)
                        {
                            t = ConfigNode.OwnerDocument.CreateAttribute(source.LocalName);
                            ConfigNode.Attributes.Append(t);
                            PairList.Add(t, source);
                        }

                        t.Value = source.Value;
                    }
                }

                XmlNode target;
                foreach (XmlNode source in Node.ChildNodes)
                {
                    // Children with a partner are merged recursively; those without one were added
                    // in the working copy and are deep-copied.
                    target = PairList.PairOf(source);

                    if (target != null)
                        ConvertForXSD(target, source);
                    else
                        target = XmlCopy(source, ConfigNode);
                }
            }
        }

        /// <summary>
        /// Attributes and elements are copied and paired, elements with their attributes and
        /// children; any other node type, such as text, yields null and is not copied.
        /// </summary>
        private XmlNode XmlCopy(XmlNode Source, XmlNode TargetParentNode)
        {
            if (Source is XmlAttribute)
            {
                XmlAttribute attribute = TargetParentNode.OwnerDocument.CreateAttribute(Source.Name);
                TargetParentNode.Attributes.Append(attribute);
                attribute.Value = Source.Value;

                PairList.Add(attribute, Source);
                return attribute;
            }
            else if (Source is XmlElement)
            {
                XmlElement element = TargetParentNode.OwnerDocument.CreateElement(Source.Name);
                TargetParentNode.AppendChild(element);

                PairList.Add(element, Source);

                foreach (XmlAttribute item in Source.Attributes)
                    XmlCopy(item, element);

                foreach (XmlNode child in Source.ChildNodes)
                    XmlCopy(child, element);

                return element;
            }

            return null;
        }
    }
}
