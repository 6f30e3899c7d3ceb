/*
 * Brings a configuration XML document up to date against a default document. Update first resolves
 * the XPath strings in OverrideList and ExceptionList against the configuration. It then walks
 * both trees from their root elements, pairing child elements by name. Exception subtrees are left
 * alone and override subtrees are replaced from the default. Everywhere else, missing attributes
 * and child elements are copied in. DefaultXml must be set before Update, because the walk starts
 * from its root element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using EldaTo.Xml;

namespace VelteRa3Host
{
    public class ConfigUpdate
    {
        /// <summary>
        /// Grouped attribute names. A true value marks the ones (NEV, OJOG, IJOG, FA) that must all
        /// be on a default element before any grouped attribute is copied.
        /// </summary>
        Dictionary<string, bool> ADATOK;

        /// <summary>
        /// XPath expressions evaluated against the configuration in Update. The matched elements
        /// and their subtrees are skipped by the merge.
        /// </summary>
        public List<string> ExceptionList = new List<string>();
        /// <summary>
        /// XPath expressions whose matched configuration elements are overwritten entirely from the
        /// matching default element.
        /// </summary>
        public List<string> OverrideList = new List<string>();

        List<XmlNode> ExceptionNodes = new List<XmlNode>();
        List<XmlNode> OverrideNodes = new List<XmlNode>();

        XmlExtendedDocument _DefaultXml = new XmlExtendedDocument();
        public XmlDocument DefaultXml
        {
            get { return _DefaultXml; }
            set
            {
                // An extended document is kept as it is. Any other document is copied by reparsing
                // its root element, because the merge needs XmlExtendedElement nodes.
                if (value is XmlExtendedDocument)
                    _DefaultXml = value as XmlExtendedDocument;
                else
                {
                    _DefaultXml = new XmlExtendedDocument();
                    _DefaultXml.LoadXml(value.DocumentElement.OuterXml);
                }
            }
        }

        XmlExtendedDocument ConfigXml;

        public ConfigUpdate()
        {
            ADATOK = new Dictionary<string, bool>();

            ADATOK.Add("NEV", true);
            ADATOK.Add("LEIRAS", false);
            ADATOK.Add("OJOG", true);
            ADATOK.Add("IJOG", true);
            ADATOK.Add("KEP", false);
            ADATOK.Add("TIPUS", false);
            ADATOK.Add("FA", true);
        }

        public void Update(XmlDocument ConfigXml)
        {
            bool ConfigChanged = false;
            // A plain XmlDocument is merged through an extended copy, and the flag makes the
            // result be written back at the end.
            if (ConfigXml is XmlExtendedDocument)
                this.ConfigXml = ConfigXml as XmlExtendedDocument;
            else
            {
                this.ConfigXml = new XmlExtendedDocument();
                this.ConfigXml.LoadXml(ConfigXml.DocumentElement.OuterXml);
                ConfigChanged = true;
            }

            // Nodes are resolved once, before the walk, so UpdateElement can match them by
            // reference.
            foreach (string x in OverrideList)
                foreach (XmlNode node in this.ConfigXml.SelectNodes(x))
                    if (!OverrideNodes.Contains(node))
                        OverrideNodes.Add(node);

            foreach (string x in ExceptionList)
                foreach (XmlNode node in this.ConfigXml.SelectNodes(x))
                    if (!ExceptionNodes.Contains(node))
                        ExceptionNodes.Add(node);

            UpdateElement((XmlExtendedElement)this.ConfigXml.DocumentElement, (XmlExtendedElement)DefaultXml.DocumentElement);

            if (ConfigChanged)
                ConfigXml.LoadXml(this.ConfigXml.DocumentElement.OuterXml);
        }

        /// <summary>
        /// Exception expressions are evaluated again here because the new node did not exist when
        /// Update resolved them. A matching node is removed and null is returned, so nothing is
        /// created under it.
        /// </summary>
        private XmlExtendedElement CreateElement(XmlExtendedElement ConfElement, string NewName)
        {
            XmlNode node = ConfElement.AddNodeWithPath(NewName);
            foreach (string x in ExceptionList)
                foreach (XmlNode E in ConfigXml.SelectNodes(x))
                    if (node == E)
                    {
                        ConfElement.RemoveChild(node);
                        return null;
                    }

            return node as XmlExtendedElement;
        }

        private void UpdateAttributes(XmlExtendedElement ConfElement, XmlExtendedElement DefElement)
        {
            // Example: a default element with NEV, OJOG, IJOG and FA passes this check. If FA is
            // missing, no grouped attribute is copied, not even a non-empty LEIRAS.
            bool ADATOKisSZerepelnek = true;
            foreach (string x in ADATOK.Keys)
                if (ADATOK[x] && DefElement.Attributes[x] == null)
                    ADATOKisSZerepelnek = false;

            if (ADATOKisSZerepelnek)
                foreach (string x in ADATOK.Keys)
                    if (DefElement.GetAttributeValue("@" + x) != "")
                        ConfElement.AddNodeWithPath("@" + x, DefElement.GetAttributeValue("@" + x));

            // Ungrouped attributes are only added where the configuration lacks them, so existing
            // configuration values are kept.
            foreach (XmlNode node in DefElement.Attributes)
                if (!ADATOK.ContainsKey(node.LocalName) && ConfElement.Attributes[node.LocalName] == null)
                    ConfElement.AddNodeWithPath("@" + node.LocalName, node.Value);
        }

        private void UpdateElement(XmlExtendedElement ConfElement, XmlExtendedElement DefElement)
        {
            if (ExceptionNodes.Contains(ConfElement))
                return;

            if (OverrideNodes.Contains(ConfElement))
            {
                ConfElement.Attributes.RemoveAll();
                foreach (XmlNode node in DefElement.Attributes)
                    ConfElement.AddNodeWithPath("@" + node.LocalName, node.Value);

                ConfElement.InnerXml = DefElement.InnerXml;
                return;
            }

            UpdateAttributes(ConfElement, DefElement);

            // The name indexer returns the first default child with that name. Configuration
            // children without a default counterpart stay untouched.
            foreach (XmlExtendedElement node in ConfElement.ChildNodes.OfType<XmlExtendedElement>())
                if (DefElement[node.Name] != null)
                    UpdateElement(node, DefElement[node.Name] as XmlExtendedElement);

            // Van benne olyan ami a konfigban nem
            foreach (XmlExtendedElement node in DefElement.ChildNodes.OfType<XmlExtendedElement>())
                if (ConfElement[node.Name] == null)
                {
                    // Only default children with no same-named configuration child are created,
                    // and each is then filled recursively from its default.
                    XmlExtendedElement elem = CreateElement(ConfElement, node.Name);
                    if (elem != null)
                        UpdateElement(elem, node);
                }
        }
    }
}
