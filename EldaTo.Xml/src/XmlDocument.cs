/*
 * An XmlDocument whose factory methods produce XmlExtendedElement and XmlExtendedAttribute nodes,
 * paired with an implementation whose CreateDocument returns this document class. From the
 * document's schema set it builds and caches a sample document. That sample supplies schema info
 * when this document has none, and it supplies the element names that may be added under the
 * document. Those names drive the adding of missing elements, recursively through extended
 * elements, while DeleteEmptyNodes prunes children that report themselves empty. Helpers read
 * values by XPath and create chains of elements from slash-separated paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Xml.XPath;
using Microsoft.Xml.XMLGen;

namespace EldaTo.Xml
{
    public class XmlExtendedImplementation : XmlImplementation
    {
        public XmlExtendedImplementation():base()
        {

        }

        public XmlExtendedImplementation(XmlNameTable nt):base(nt)
        {
        }

        public override XmlDocument CreateDocument()
        {
            return new XmlExtendedDocument(this);
        }
    }

    public class XmlExtendedDocument : XmlDocument
    {
        public XmlExtendedDocument():base(new XmlExtendedImplementation())
        {
            Initialize();
        }

        protected internal XmlExtendedDocument(XmlExtendedImplementation imp):base(imp)
        {
            Initialize();
        }

        public XmlExtendedDocument(XmlNameTable nt):base(new XmlExtendedImplementation(nt))
        {
            Initialize();
        }

        private XmlDocument _NullXml;

        public void Initialize()
        {
            NodeChanged += new XmlNodeChangedEventHandler(XmlExtendedDocument_NodeChanged);
        }

        /// <summary>
        /// When the text inside an attribute changes to a different value, the attribute is removed
        /// from its element and appended again, which leaves it last in the element's attribute
        /// list.
        /// </summary>
        void XmlExtendedDocument_NodeChanged(object sender, XmlNodeChangedEventArgs e)
        {
            if(e.Node.NodeType==XmlNodeType.Text && e.OldParent!=null && 
                e.OldParent.NodeType==XmlNodeType.Attribute && e.NewValue!=e.OldValue)
            {
                XmlAttribute attr = e.OldParent as XmlAttribute;
                XmlElement owner = attr.OwnerElement;
                owner.RemoveAttribute(attr.Name);
                owner.Attributes.Append(attr);
            }
        }

        private XmlDocument GenerateSampleXml(XmlSchemaSet schemas)
        {
            if ((schemas == null) || (schemas.Count == 0))
                return null;

            // The sample is written into memory and reloaded into a plain XmlDocument, so its
            // nodes are ordinary nodes rather than extended ones.
            MemoryStream memoryStream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(memoryStream, null);
            writer.Formatting = Formatting.Indented;

            XmlSampleGenerator generator = new XmlSampleGenerator(schemas,XmlQualifiedName.Empty);

            generator.ListLength = 1;
            generator.MaxThreshold = 1;

            generator.WriteXml(writer);
            writer.Flush();

            XmlDocument emulateRoottag = new XmlDocument();

            memoryStream.Seek(0, SeekOrigin.Begin);
            emulateRoottag.Load(memoryStream);
            // Validating against the same schemas fills in schema info on the sample's nodes,
            // which the SchemaInfo override relies on; any failure is rethrown as a new exception
            // that carries the original message.
            emulateRoottag.Schemas.Add(schemas);
            try
            {
                emulateRoottag.Validate(null);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Minta xml generálási hiba: " + ex.Message);
            }
            return emulateRoottag;
        }

        internal XmlDocument NullXml
        {
            get
            {
                // An empty or missing schema set leaves the cache null, so generation is retried
                // on every access; schemas added after a successful build are not picked up.
                if (_NullXml == null)
                {
                    _NullXml = GenerateSampleXml(Schemas);
                }
                return _NullXml;
            }
        }
        private void DeleteValues(XmlNode node)
        {
            if (node == null)
                return;
            // Clears every attribute value in the subtree; text nodes are visited but left as they
            // are.
            if (node.Attributes != null)
                foreach (XmlAttribute attr in node.Attributes)
                    attr.Value = "";
            foreach (XmlNode ch in node.ChildNodes)
                DeleteValues(ch);
        }

        public void GeneratePossibleNodes()
        {
            _PossibleSubElementNames = new Queue<string>();
            if (NullXml != null)
            foreach (XmlNode n in NullXml.SelectNodes("*"))
            {
                if (n is XmlElement)
                    ((Queue<string>)PossibleSubElementNames).Enqueue(n.Name);
            }
            // Each extended element child then builds its own list of possible names as well.
            foreach (XmlNode ch in this.ChildNodes)
            {
                if (ch is XmlExtendedElement)
                {
                    (ch as XmlExtendedElement).GeneratePossibleNodes();
                }
            }
        }

        public IEnumerable<string> _PossibleSubElementNames;

        public IEnumerable<string> PossibleSubElementNames
        {
            get
            {
                if (_PossibleSubElementNames == null)
                    GeneratePossibleNodes();
                return _PossibleSubElementNames;
            }
        }

        public void AddPossibleNodes(bool Deep)
        {
            if (PossibleSubElementNames == null)
                GeneratePossibleNodes();
            foreach (string n in PossibleSubElementNames)
            {
                // The indexer finds the first child element with that name, so only absent names
                // are appended, each of them once.
                if (this[n] == null)
                {
                    this.AppendChild(base.CreateElement(n));
                }
            }
            if (!Deep)
                return;
            // With Deep set, the same filling is repeated under every extended element child.
            foreach (XmlNode ch in this.ChildNodes)
            {
                if (ch is XmlExtendedElement)
                {
                    (ch as XmlExtendedElement).AddPossibleNodes(Deep);
                }
            }
        }

        public void DeleteEmptyNodes()
        {
            for (int i = 0; i < ChildNodes.Count; i++)
            {
                if (ChildNodes[i] is XmlExtendedElement)
                {
                    XmlExtendedElement elem = (XmlExtendedElement)ChildNodes[i];
                    // A child that reports itself empty is removed and i steps back, so the next
                    // child, now shifted into slot i, is not skipped. Example: with children A and
                    // B, removing A moves B to index 0, where it is checked next.
                    if (elem.DeleteEmptyNodes())
                    {
                        this.RemoveChild(elem);
                        i--;
                    }
                }
            }
        }

        public override XmlElement CreateElement(string prefix, string localName, string namespaceURI)
        {
            return new XmlExtendedElement(prefix, localName, namespaceURI, this);
        }

        public override XmlAttribute CreateAttribute(string prefix, string localName, string namespaceURI)
        {
            return new XmlExtendedAttribute(prefix, localName, namespaceURI, this);
        }

        /// <summary>
        /// Routing element and attribute creation through the overrides makes generic node creation
        /// produce extended nodes too; all other node types use the base implementation.
        /// </summary>
        public override XmlNode CreateNode(XmlNodeType type, string prefix, string name, string namespaceURI)
        {
            switch (type)
            {
                case XmlNodeType.Element:
                    return CreateElement(prefix, name, namespaceURI);
                case XmlNodeType.Attribute:
                    return CreateAttribute(prefix, name, namespaceURI);
                default:
                    break;
            }
            return base.CreateNode(type, prefix, name, namespaceURI);
        }

        public override System.Xml.Schema.IXmlSchemaInfo SchemaInfo
        {
            get
            {
                // Until this document has been validated, its schema info falls back to that of
                // the sample built from the schemas.
                if ((base.SchemaInfo == null) || (base.SchemaInfo.SchemaType == null))
                    return NullXml != null ? NullXml.SchemaInfo : base.SchemaInfo;
                return base.SchemaInfo;
            }
        }

        public string GetAttributeValue(string Xpath)
        {
            try
            {
                XmlNodeList node = SelectNodes(Xpath);
                // Any count other than exactly one match, and any XPath error, gives an empty
                // string. Example: two matching attributes return an empty string. For an element
                // match, Value is null.
                if (node.Count != 1)
                    return "";
                return node[0].Value;
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        public string GetElementValue(string Xpath)
        {
            try
            {
                // With no match SelectSingleNode returns null, and the resulting exception is
                // turned into an empty string as well.
                return SelectSingleNode(Xpath).InnerText;
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        public XmlNode AddNodeWithPath(string SubPath)
        {
            return AddNodeWithPath(SubPath,"");
        }

        /// <summary>
        /// Example: "a/b/c" finds or creates a under the document, then passes "b/c" to that
        /// element to continue the walk. An empty path returns the document itself, and the default
        /// empty value sets no text.
        /// </summary>
        public XmlNode AddNodeWithPath(string SubPath, object Value)
        {
            if(SubPath.Length==0)
                return this;
            XmlExtendedElement n;

            string[] path=SubPath.Split('/');
            if (path.Length > 0)
            {
                if (this[path[0]] == null)
                {
                    n = this.CreateElement(path[0]) as XmlExtendedElement;
                    AppendChild(n);
                }
                else
                {
                    n = this[path[0]] as XmlExtendedElement;
                }
                if (path.Length > 1)
                {
                    return n.AddNodeWithPath(SubPath.Substring(SubPath.IndexOf('/') + 1), Value);
                }
                // A one-step path takes the value as the element's text, as the element's own walk
                // does for its last step.
                if (Value != null && Value.ToString() != "") n.InnerText = XmlExtendedElement.ObjectToString(Value);
                return n;
            }
            else
            {
                return this;
            }
        }
    }
}
