 /*
  * Subclasses of XmlElement and XmlAttribute that find their parent even when the base property
  * returns null, build XPath expressions to themselves, and borrow schema information from the
  * owning document's NullXml node at the same unindexed path. The element names and attribute
  * names found under that NullXml node drive schema-ordered filling, insertion and path-based
  * creation of nodes. Elements can also prune empty descendants and compare themselves with
  * another node, either unordered (CompareWith) or by position (IsEquivalentTo). The casts
  * throughout assume the owner document is an XmlExtendedDocument and that parents and children
  * are XmlExtendedElement instances. A float converter swaps between comma and dot decimal
  * separators.
  */
 using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Xsl; 
using System.Xml.XPath;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EldaTo.Xml
{
    /// <summary>
    /// Element kiterjesztése metódusokkal:
    /// - lehetséges elemek tulajdonságok kiépítése SchemaInfo alapján
    /// - gyerekek másolása másik Node-ba
    /// - két elem összehasonlítása
    /// </summary>
    public class XmlExtendedElement:XmlElement
    {
        #region Felépítés

        /// <summary>
        /// Lazily filled caches. Null means not yet generated, and GeneratePossibleNodes fills all
        /// three at once.
        /// </summary>
        private IEnumerable<String> _PossibleSubElementNames;
        private IEnumerable<String> _PossibleSubAttributeNames;
        private Dictionary<String, String> _AttributeDefaultValues;

        protected internal XmlExtendedElement
            (String prefix, String localName, String namespaceURI, XmlDocument doc)
            : base(prefix, localName, namespaceURI, doc)
        {
        }

        /// <summary>
        /// Megkeresi a szülő objektumot
        /// </summary>
        public override XmlNode ParentNode
        {
            get
            {
                // When the base parent is null, every element that has a child element named like
                // this one is searched, and the one whose first such child is this very instance
                // is returned. Any exception from the query, such as an invalid XPath built from
                // the name, is swallowed and null returned.
                if (base.ParentNode != null) return base.ParentNode;
                try
                {
                    foreach (XmlNode node in OwnerDocument.SelectNodes("//*[" + Name + "]"))
                  if (node[Name] == this) return node;
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Visszaadja az indexált XPath-t az elemre
        /// </summary>
        public String XPath(bool WithIndexes)
        {
            // The document element, or an element with no parent found, yields just its own name,
            // which ends the recursion.
            if (ParentNode == null || ParentNode == OwnerDocument) return Name;
            else
            {
                // Requires the parent to be an XmlExtendedElement, otherwise the cast throws.
                XmlExtendedElement parent = (XmlExtendedElement)ParentNode;

                if (WithIndexes)
                {
                    // The 1-based position counts only same-named siblings up to and including
                    // this one. For parent children A, B, A, the second A gets "A[2]" appended to
                    // the parent's path.
                    int index = 0;
                    foreach (XmlNode node in parent.ChildNodes)
                    {
                        if (node.Name == Name)index++;
                        if (node == this) return parent.XPath(WithIndexes) + "/" + Name + "[" + index.ToString() + "]";
                    }
                    // Reached only when this instance is not among its parent's children.
                    throw new Exception("XmlExtendedElement.XPath algoritmus hiba. Parent: " + parent.XPath(WithIndexes) + ", ElementName: " + Name);
                }
                else
                {
                    return parent.XPath(WithIndexes) + "/" + Name;
                }
            }
        }

        /// <summary>
        /// Visszaadja a NullXml-ből kapott SchemaInfo-t, ha a sajátja null
        /// </summary>
        public override IXmlSchemaInfo SchemaInfo
        {
            get
            {
                // Schema info is borrowed only when the node has none or it carries no schema
                // type.
                if ((base.SchemaInfo == null) || ((base.SchemaInfo.SchemaType == null)))
                {
                    try
                    {
                        if(((XmlExtendedDocument)OwnerDocument).NullXml==null)return base.SchemaInfo;
                        // The unindexed path is used, so every repeated element maps to the first
                        // matching node in NullXml. Errors such as an invalid path are caught and
                        // give null.
                        return ((XmlExtendedDocument)OwnerDocument).NullXml.SelectSingleNode(XPath(false)).SchemaInfo;
                    }
                    catch { }
                    return null;
                }
                else return base.SchemaInfo;
            }
        }

        /// <summary>
        /// Rebuilds all three caches from NullXml, then recurses into extended child elements so
        /// the whole subtree is refreshed. Without NullXml the lists stay empty but non-null, so
        /// the lazy getters do not retry.
        /// </summary>
        public void GeneratePossibleNodes()
        {
            _PossibleSubElementNames = new Queue<String>();
            _PossibleSubAttributeNames = new Queue<String>();
            _AttributeDefaultValues = new Dictionary<string, string>();

            if (((XmlExtendedDocument)OwnerDocument).NullXml != null)
            foreach (XmlNode child in ((XmlExtendedDocument)OwnerDocument).NullXml.SelectNodes(XPath(false) + "/*"))
              if (child is XmlElement)
                ((Queue<String>)PossibleSubElementNames).Enqueue(child.Name);

            if (((XmlExtendedDocument)OwnerDocument).NullXml != null)
            foreach (XmlNode child in ((XmlExtendedDocument)OwnerDocument).NullXml.SelectNodes(XPath(false) + "/@*"))
              if (child is XmlAttribute)
              {
                  ((Queue<String>)PossibleSubAttributeNames).Enqueue(child.Name);
                  // Dictionary.Add throws if the same attribute name is returned twice, which can
                  // happen when the unindexed path matches several NullXml elements.
                  AttributeDefaultValues.Add(child.Name, child.Value);
              }

            foreach (XmlNode child in ChildNodes)
              if (child is XmlExtendedElement)
                ((XmlExtendedElement)child).GeneratePossibleNodes();
        }

        /// <summary>
        /// Reading any of these three properties generates all three caches and those of every
        /// descendant.
        /// </summary>
        public IEnumerable<String> PossibleSubElementNames
        {
            get
            {
                if (_PossibleSubElementNames == null) GeneratePossibleNodes();
                return _PossibleSubElementNames;
            }
        }

        public IEnumerable<String> PossibleSubAttributeNames
        {
            get
            {
                if (_PossibleSubAttributeNames == null) GeneratePossibleNodes();
                return _PossibleSubAttributeNames;
            }
        }

        public Dictionary<String, String> AttributeDefaultValues
        {
            get
            {
                if (_AttributeDefaultValues == null) GeneratePossibleNodes();
                return _AttributeDefaultValues;
            }
        }

        /// <summary>
        /// Hozzáadja a nézetből gyerekként az összes lehetséges node-ot
        /// </summary>
        public void AddPossibleNodes(bool Deep)
        {
            AddPossibleNodes(Deep, false, false);
        }

        public void AddPossibleNodesWithoutMERESEK(bool Deep)
        {
            AddPossibleNodes(Deep, false, true);
        }

        /// <summary>
        /// Missing attributes are appended with empty values. Missing elements are inserted in
        /// NullXml order, each after the last existing element of the names before it. A null
        /// sibling inserts at the front.
        /// </summary>
        public void AddPossibleNodes(bool Deep, bool WithDefaultValues, bool WithoutMERESEK = false)
        {
            if (PossibleSubElementNames == null) GeneratePossibleNodes();

            // Hozzáadja a gyerekként lehetséges nodokat
            foreach (String childname in PossibleSubAttributeNames)
                if (Attributes[childname] == null)
                {
                    XmlAttribute childnode = OwnerDocument.CreateAttribute(childname);
                    Attributes.Append(childnode);
                }

            XmlNode sibling = null;
            foreach (String childname in PossibleSubElementNames)
            {
                // MERESEK is skipped only at this level, because the recursion below passes false.
                if (WithoutMERESEK && childname == "MERESEK") continue;
                if (this[childname] == null)
                    InsertAfter(OwnerDocument.CreateElement(childname), sibling);
                // After a possible insert, the last element with this name becomes the anchor for
                // the next name, which keeps the order of the name list.
                sibling = SelectSingleNode(childname + "[last()]");
            }
            
            if (Deep)foreach (XmlNode child in ChildNodes)
                if (child is XmlExtendedElement) ((XmlExtendedElement)child).AddPossibleNodes(Deep, WithDefaultValues, false);
        }

        /// <summary>
        /// Sémája alapján gyerekként szúrja be a node-ot, vagy a végére fűzi alapból
        /// </summary>
        public XmlNode AppendChildBySchema(XmlNode newChild)
        {
            // With schema info, the child goes after the last existing element of the same name,
            // or else after the last element of the preceding listed name. For names [A, B, C]
            // with existing A and C, a new B lands between them. Unlisted names, or no schema
            // info, append at the end.
            if (SchemaInfo != null)
            {
                XmlNode sibling = null;
                foreach (String childname in PossibleSubElementNames)
                {
                    if (childname == newChild.Name)
                    {
                        if (this[childname] == null) return InsertAfter(newChild, sibling);
                        else return InsertAfter(newChild, SelectSingleNode(childname + "[last()]"));                        
                    }
                    sibling = SelectSingleNode(childname + "[last()]");
                }
            }
            return AppendChild(newChild);
        }

        /// <summary>
        /// Üres node-okat töröl
        /// </summary>
        /// <returns></returns>
        public bool DeleteEmptyNodes()
        {
            // Works bottom-up. It returns true when this element holds nothing but deletable
            // content and leaves its own removal to the caller. Collected nodes are removed only
            // after enumeration, because changing the collections inside foreach would break the
            // loop.
            Queue<XmlNode> delqueue = new Queue<XmlNode>();

            foreach (XmlNode child in ChildNodes)
                if (child is XmlExtendedElement && ((XmlExtendedElement)child).DeleteEmptyNodes()) delqueue.Enqueue(child);

            // Text and other non-element children are never queued, so an element with text
            // content never counts as empty.
            foreach (XmlAttribute attr in Attributes)
              if(attr.Value=="") delqueue.Enqueue(attr);

            // An element with no children and no attributes gives 0 == 0 and is reported empty.
            // Two empty attributes and no children give 2 == 2. In either case nothing is removed
            // here.
            if (ChildNodes.Count + Attributes.Count == delqueue.Count) return true;

            foreach (XmlNode nodetodel in delqueue)
                if (nodetodel is XmlAttribute) Attributes.Remove((XmlAttribute)nodetodel);
                else RemoveChild(nodetodel);

            return false;
        }

        /// <summary>
        /// Dates use the round-trip "o" format and booleans are lowercase. Floating values are
        /// formatted by the current culture with any comma turned into a dot. Null input throws at
        /// ToString.
        /// </summary>
        public static string ObjectToString(object Value)
        {
            if (Value is DateTime) return ((DateTime)Value).ToString("o");
            if (Value is bool)
            {
                if ((bool)Value == false) return "false";
                else return "true";
            }
            if ((Value is double) || (Value is float)) return Value.ToString().Replace(",", ".");
            return Value.ToString();
        }

        /// <summary>
        /// Elem létrehozása/adott útvonalú elem visszaadása
        /// </summary>
        public XmlNode AddNodeWithPath(string SubPath)
        {
            return AddNodeWithPath(SubPath, "");
        }

        public XmlNode AddNodeWithPath(string SubPath, object Value)
        {
            // An empty path returns this element unchanged, without setting any value.
            if (SubPath.Length == 0) return this;

            XmlNode Actual = this;

            foreach (String sub in SubPath.Split('/'))
            {
                String subclr = sub.Trim();
                if (subclr.StartsWith("@"))
                {
                    XmlAttribute CA = Actual.Attributes[subclr.Substring(1)];
                    if (CA == null)
                    {
                        CA = OwnerDocument.CreateAttribute(subclr.Substring(1));
                        Actual.Attributes.Append(CA);
                    }
                    CA.Value = ObjectToString(Value);
                    return CA;
                }

                String noindexpart = subclr;
                String indexpart = "";

                Boolean MindigNew = false;

                // "NAME[x]" is split into NAME for creation and x for the index check, while the
                // full step is still used for selection.
                if (subclr.Contains("["))
                {
                    String indexmaskpart = subclr.Substring(subclr.IndexOf('[') + 1);
                    indexpart = indexmaskpart.Remove(indexmaskpart.IndexOf(']'));
                    noindexpart = subclr.Remove(subclr.IndexOf('['));
                }

                // "new()" in any case forces one new element, and the step then selects the last
                // one of that name.
                if (indexpart.ToUpper().Trim() == "NEW()")
                {
                    MindigNew = true;
                    subclr = noindexpart + "[last()]";
                }

                // Elements are appended by schema until the step's XPath matches. For "ITEM[3]"
                // with one ITEM present, two more are added.
                while (Actual.SelectSingleNode(subclr) == null || MindigNew)
                {                    
                    XmlElement element = OwnerDocument.CreateElement(noindexpart);
                    ((XmlExtendedElement)Actual).AppendChildBySchema(element);
                    MindigNew = false;
                }

                Actual = Actual.SelectSingleNode(subclr);
            }
            // Setting InnerText replaces the target's children. An empty or null value leaves them
            // intact, which makes the one-argument overload a plain find-or-create.
            if (Value != null && Value.ToString() != "") Actual.InnerText = ObjectToString(Value);
            return Actual;
        }

        /// <summary>
        /// XPath alapján kinyert attribútum érték
        /// </summary>
        public String GetAttributeValue(String Xpath)
        {
            // Yields "" unless exactly one node matches. Query errors also give "".
            try
            {
                XmlNodeList tempval = SelectNodes(Xpath);
                if (tempval.Count != 1) return "";
                return tempval[0].Value;

            }
            catch { return ""; }
        }

        /// <summary>
        /// XPath alapján kinyert elem érték
        /// </summary>
        public String GetElementValue(String Xpath)
        {
            try
            {
                // A missing node throws NullReferenceException here, which the catch turns into
                // "".
                return (SelectSingleNode(Xpath)).InnerText;
            }
            catch { return ""; }
        }

        /// <summary>
        /// Mindent átmásol a cél nodera
        /// </summary>
        public void CopyTo(XmlNode TargetNode) { CopyTo(TargetNode, true); }
        /// <summary>
        /// The target is cleared of children and attributes first. Deep copies the children as
        /// serialized XML parsed into the target's document. Attributes are always recreated by
        /// qualified name in the target's document.
        /// </summary>
        public void CopyTo(XmlNode TargetNode, Boolean Deep)
        {
            TargetNode.RemoveAll();
            if(Deep)TargetNode.InnerXml = this.InnerXml ;
            XmlDocument doc = TargetNode.OwnerDocument;
            foreach (XmlAttribute attr1 in Attributes)
            {
                XmlAttribute attr2 = doc.CreateAttribute(attr1.Name);
                attr2.Value = attr1.Value;
                TargetNode.Attributes.Append(attr2);
            }
        }

        #endregion

        #region Összehasonlítás

        /// <summary>
        /// Order-insensitive comparison. Names, attribute count and values must match. Each child
        /// must equal, recursively, some same-named child of Node, and every child of Node must
        /// have been matched. Children are cast to XmlExtendedElement, so non-element children make
        /// the cast throw.
        /// </summary>
        public bool CompareWith(XmlNode Node)
        {
            if (!(Node is XmlElement)) return false;
            if (Node.Name != this.Name) return false;
            if (Node.Attributes.Count != Attributes.Count) return false;

            foreach (XmlNode node in Node.Attributes)
                if (node.Value != GetAttributeValue("@" + node.Name)) return false;

            List<XmlNode> comparedlist = new List<XmlNode>();

            foreach (XmlNode child in ChildNodes)
            {
                XmlNode child2 = ((XmlExtendedElement)child).CompareWithList(Node.SelectNodes(child.Name)); 
                if (child2 != null) comparedlist.Add(child2);
                else return false ;
            }

            foreach (XmlNode child2 in Node.ChildNodes)
                if (!comparedlist.Contains(child2)) return false;

            return true;                
        }

        /// <summary>
        /// Returns the first node in the list that compares equal, or null.
        /// </summary>
        private XmlNode CompareWithList(XmlNodeList NodeList)
        {
            foreach (XmlNode node in NodeList) if (CompareWith(node)) return node;
            return null;
        }

        /// <summary>
        /// Position-sensitive comparison. Child counts must match and each child is compared only
        /// with the child at the same index. Attributes must match both ways by name and value.
        /// </summary>
        public bool IsEquivalentTo(XmlNode Node)
        {
            if (!(Node is XmlElement)) return false;
            if (Node.Name != this.Name) return false;
            if (Node.Attributes.Count != Attributes.Count) return false;
            if (Node.ChildNodes.Count != ChildNodes.Count) return false;

            List<String> comparedlist = new List<string>();

            foreach (XmlAttribute node in Attributes)
            {
                if (Node.Attributes[node.Name] == null) return false;
                if (Node.Attributes[node.Name].Value != node.Value) return false;
                comparedlist.Add(node.Name);
            }

            foreach (XmlAttribute node in Node.Attributes)
              if (!comparedlist.Contains(node.Name)) return false;

            for(int i=0; i<ChildNodes.Count; i++)
            {
                // Only element and text positions are checked; other node kinds pass unchecked.
                if ((ChildNodes[i].NodeType == XmlNodeType.Element) && !(ChildNodes[i] as XmlExtendedElement).IsEquivalentTo(Node.ChildNodes[i])) return false;
                if ((ChildNodes[i].NodeType == XmlNodeType.Text) && ((Node.ChildNodes[i].NodeType != XmlNodeType.Text)
                  || (ChildNodes[i].Value != Node.ChildNodes[i].Value))) return false;                
            }

            return true;
        }
        #endregion
    }

    /// <summary>
    /// XmlAttribute kiterjesztése szülő megtalálásával
    /// </summary>
    public class XmlExtendedAttribute : XmlAttribute
    {
        protected internal XmlExtendedAttribute(String prefix, String localName, String namespaceURI, XmlDocument doc)
            : base(prefix, localName, namespaceURI, doc)
        {
        }

        /// <summary>
        /// Megkeresi a szülő objektumot
        /// </summary>
        public override XmlNode ParentNode
        {
            get
            {
                // When the base parent is null, elements having an attribute of this name are
                // searched and the one holding this exact instance is returned. Query errors are
                // swallowed and give null.
                if (base.ParentNode != null) return base.ParentNode;
                try
                {
                    foreach (XmlNode node in OwnerDocument.SelectNodes("//*[@" + Name + "]"))
                      if (node.Attributes[Name] == this) return node;
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Visszaadja az indexált XPath-t az elemre
        /// </summary>
        public String XPath(bool WithIndexes)
        {
            // Yields null rather than throwing when no parent is found. The parent must be an
            // XmlExtendedElement for the cast.
            if (ParentNode == null) return null;
            else
            {
                return ((XmlExtendedElement)ParentNode).XPath(WithIndexes) + "/@" + this.Name;
            }
        }

        public override IXmlSchemaInfo SchemaInfo
        {
            get
            {
                // Borrows NullXml's schema info at the unindexed path. A null NullXml or a missing
                // node causes an exception here, which is caught and returns null.
                if ((base.SchemaInfo == null) || ((base.SchemaInfo.SchemaType == null)))
                {
                    try
                    {
                        return ((XmlExtendedDocument)OwnerDocument).NullXml.SelectSingleNode(XPath(false)).SchemaInfo;
                    }
                    catch { }
                    return null;
                }
                else return base.SchemaInfo;
            }
        }
    }

    /// <summary>
    /// Float típus megfeleltetés
    /// </summary>
    public class XmlFloatConverter : IXmlValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, XmlNode Node, System.Globalization.CultureInfo culture)
        {
            // Produces a comma-decimal string from the value's text. A null value throws.
            return value.ToString().Replace(".", ",");
        }

        bool IsNumeric(char num)
        {            
            if (num == '0' || num == '1' || num == '2' || num == '3' || num == '4' || num == '5' || num == '6' || num == '7' || num == '8' || num == '9' || num == '.' || num == '-') return true;
            return false;
        }

        /// <summary>
        /// Commas become dots, then all dots but the last are dropped, then every character other
        /// than a digit, dot or minus is removed. For example, "1.234,5" becomes "1.234.5", then
        /// "1234.5", and "12 kg" becomes "12".
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, XmlNode Node, System.Globalization.CultureInfo culture)
        {
            String returnstring = value.ToString().Replace(",", ".");

            while (returnstring.IndexOf('.') != returnstring.LastIndexOf('.')) returnstring = returnstring.Remove(returnstring.IndexOf('.'), 1);
            int i = 0;
            while (i < returnstring.Length)
                if (!IsNumeric(returnstring[i])) returnstring = returnstring.Remove(i, 1);
                else i++;

            return returnstring;
        }
    }

    /// <summary>
    /// Érték konverter XML node-okhoz kötött értékekhez
    /// </summary>
    public interface IXmlValueConverter
    {
        object Convert(object value, Type targetType, object parameter, XmlNode Node, System.Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, XmlNode Node, System.Globalization.CultureInfo culture);
    }

    /// <summary>
    /// Binding converterek típusai attribútum kiterjesztéshez
    /// </summary>
    public enum XmlBindingConverterKind
    {
        Value,
        Type,
        Hasfacets,
        NumericFacet, PatternFacet, EnumerationFacet, MinInclusiveFacet, MaxInclusiveFacet, MinExclusiveFacet, MaxExclusiveFacet, WhitespaceFacet
    }
}
