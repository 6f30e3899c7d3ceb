using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace EldaTo.Xml
{
    /// <summary>
    /// метод расширения для класса XmlNode, XmlElement, XmlAttribute, XmlDocument
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// существует ли узел или элемент или атрибут в рамках xml-документа
        /// </summary>
        /// <param name="node">Exists</param>
        /// <param name="xpath">xpath-выражение</param>
        /// <returns></returns>
        public static Boolean Exists(this XmlNode node, String xpath)
        {
            // Only the first match counts. An invalid XPath expression is not caught here, so it
            // throws from SelectSingleNode instead of returning false.
            if (node == null)
                throw new Exception("Node is null.");

            // A match may be an element, an attribute or any other node type; any non-null result
            // means the path exists.
            return node.SelectSingleNode(xpath) != null;
        }

        //-------------

        /// <summary>
        /// добавить корневой элемент в рамках xml-документа
        /// </summary>
        /// <param name="doc">AddRootElement</param>
        /// <param name="name">имя корневого элемента</param>
        /// <returns></returns>
        public static XmlElement AddRootElement(this XmlDocument doc, String name)
        {
            if (doc == null)
                throw new Exception("Document is null.");
            // A document can hold only one root element, so a second call fails here before
            // anything is created.
            if (doc.DocumentElement != null)
                throw new Exception("Document already have a root element.");
            // The name is checked for "/" and "@" so that it can later be used as a single step in
            // a path. Contains(char) here is the LINQ extension over the string's characters.
            if (name == "")
                throw new Exception("Root element name must not be empty.");
            if (name.Contains('/'))
                throw new Exception("Root element name must not contain /.");
            if (name.Contains('@'))
                throw new Exception("Root element name must not contain @.");

            XmlElement ret = doc.CreateElement(name);
            // The element belongs to the document only after it is appended; CreateElement alone
            // leaves it detached.
            doc.AppendChild(ret);
            return ret;
        }

        //-------------

        /// <summary>
        /// добавить элемент в рамках XmlElement
        /// </summary>
        /// <param name="parent">AddElement</param>
        /// <param name="xpath">относительный xpath-путь к элементу</param>
        /// <returns></returns>
        public static XmlElement AddElement(this XmlElement parent, String xpath)
        {
            if (parent == null)
                throw new Exception("Element is null.");
            // "@" is rejected because every segment becomes an element name. Attributes are added
            // through AddAttribute.
            if (xpath == "")
                throw new Exception("Element path must not be empty.");
            if (xpath.Contains('@'))
                throw new Exception("Element path must not contain @.");

            // Leading and trailing spaces and slashes are removed, so "/a/b/" and "a/b" name the
            // same path. Absolute paths therefore resolve against parent, not the document root.
            xpath = xpath.Trim(new char[] { ' ', '/' });

            String elementName;
            XmlElement elem;
            if (xpath.Contains("/"))
            {
                // The path is consumed one segment per recursive call. For "a/b/c", this call
                // handles "a" and passes "b/c" on.
                elementName = xpath.Substring(0, xpath.IndexOf("/"));
                xpath = xpath.Substring(xpath.IndexOf("/") + 1);

                // Intermediate segments are reused when a matching child exists, so repeated calls
                // with "a/b" and "a/c" share one "a" element. If several children match, the first
                // one is used.
                elem = parent.SelectSingleNode(elementName) as XmlElement;
                if (elem == null)
                {
                    // A predicate such as "item[2]" can select an existing child. When nothing
                    // matches, only the bare name "item" is created, because CreateElement accepts
                    // a plain name only. The new element is appended, so it need not end up as the
                    // second "item".
                    if (elementName.Contains("["))
                        elementName = elementName.Substring(0, elementName.IndexOf("["));

                    elem = parent.OwnerDocument.CreateElement(elementName);
                    parent.AppendChild(elem);
                }

                // The recursion stops once the remaining path has no slash; that call runs the
                // else branch.
                return AddElement(elem, xpath);
            }
            else
            {
                // The last segment is never looked up, so every call appends a new element here,
                // even if a sibling with the same name already exists. Calling "a/b" twice yields
                // one "a" with two "b" children. This segment is passed to CreateElement
                // unchanged, so it must be a valid element name with no predicate.
                XmlElement ret = parent.OwnerDocument.CreateElement(xpath);
                parent.AppendChild(ret);

                return ret;
            }
        }

        /// <summary>
        /// добавить элемент в рамках XmlElement
        /// </summary>
        /// <param name="parent">AddElement</param>
        /// <param name="xpath">относительный xpath-путь к элементу</param>
        /// <param name="value">значение элемента</param>
        /// <returns></returns>
        public static XmlElement AddElement(this XmlElement parent, String xpath, String value)
        {
            if (parent == null)
                throw new Exception("Element is null.");
            // null is rejected, but "" is allowed and clears the text of a newly created element.
            if (value == null)
                throw new Exception("Value is null.");

            XmlElement ret = AddElement(parent, xpath);
            // Assigning InnerText replaces all children of the element with a single text node.
            // Skipping the assignment when the text already matches leaves any existing child
            // markup in place.
            if (ret.InnerText != value)
                ret.InnerText = value;
            return ret;
        }

        //-------------

        /// <summary>
        /// добавить атрибут
        /// </summary>
        /// <param name="parent">AddAttribute</param>
        /// <param name="name">имя атрибута</param>
        /// <param name="value">значение атрибута</param>
        /// <returns></returns>
        public static XmlAttribute AddAttribute(this XmlElement parent, String name, String value)
        {
            if (parent == null)
                throw new Exception("Element is null.");
            if (name == null)
                throw new Exception("Attribute name is null.");
            if (name == "")
                throw new Exception("Attribute name must not be empty.");
            // "@" is rejected because it is prepended for the lookup below, and "/" is rejected so
            // that the lookup stays a single step.
            if (name.Contains('@'))
                throw new Exception("Attribute name must not contain @.");
            if (name.Contains('/'))
                throw new Exception("Attribute name must not contain /.");
            if (value == null)
                throw new Exception("Value is null.");

            // The lookup uses the attribute axis, so an existing attribute with this name is
            // reused rather than duplicated, and its value is overwritten below.
            XmlAttribute ret = parent.SelectSingleNode("@" + name) as XmlAttribute;
            if (ret == null)
            {
                // The attribute is created through the owning document so that it can be appended
                // to this element.
                ret = parent.OwnerDocument.CreateAttribute(name);
                parent.Attributes.Append(ret);
            }

            if (ret.Value != value)
                ret.Value = value;

            return ret;
        }

        //-------------

        /// <summary>
        /// получить значение или текст в виде строки
        /// </summary>
        /// <param name="node">GetValueAsString</param>
        /// <returns>значение или текст</returns>
        public static String GetValueAsString(this XmlNode node)
        {
            if (node == null)
                throw new Exception("Node is null.");

            try
            {
                String ret = "";
                // Only attributes and elements produce a value. Other node types, such as text or
                // comment nodes, return "". For an element, InnerText joins the text of all its
                // descendants.
                if (node is XmlAttribute)
                    ret = (node as XmlAttribute).Value;
                if (node is XmlElement)
                    ret = (node as XmlElement).InnerText;

                return ret;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// получить значение или текст в виде строки
        /// </summary>
        /// <param name="node">GetValueAsString</param>
        /// <param name="xpath">относительный xpath-путь к элементу или атрибуту</param>
        /// <returns>значение или текст</returns>
        public static String GetValueAsString(this XmlNode node, String xpath)
        {
            if (node == null)
                throw new Exception("Node is null.");

            // The catch turns an invalid XPath expression into "", so callers cannot tell it apart
            // from a missing node or an empty value.
            try
            {
                String ret = "";
                // A null xpath is handled by the same catch and also yields "".
                XmlNode node2 = node.SelectSingleNode(xpath);
                if (node2 != null)
                {
                    if (node2 is XmlAttribute)
                        ret = (node2 as XmlAttribute).Value;
                    if (node2 is XmlElement)
                        ret = (node2 as XmlElement).InnerText;
                }
                return ret;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// получить значение или текст в виде Int32
        /// </summary>
        /// <param name="node">GetValueAsInt32</param>
        /// <returns>значение или текст</returns>
        public static Int32 GetValueAsInt32(this XmlNode node)
        {
            try
            {
                // Every failure returns 0: a null node (the exception from GetValueAsString is
                // caught here), empty text, non-numeric text, and values outside the Int32 range
                // such as "3000000000".
                return Int32.Parse(node.GetValueAsString());
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Int32
        /// </summary>
        /// <param name="node">GetValueAsInt32</param>
        /// <param name="path">относительный xpath-путь к элементу или атрибуту</param>
        /// <returns>значение или текст</returns>
        public static Int32 GetValueAsInt32(this XmlNode node, String path)
        {
            try
            {
                // A missing node yields "" from GetValueAsString, so a missing node and the text
                // "0" both return 0.
                return Int32.Parse(node.GetValueAsString(path));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Double
        /// </summary>
        /// <param name="node">GetValueAsDouble</param>
        /// <returns>значение или текст</returns>
        public static Double GetValueAsDouble(this XmlNode node)
        {
            try
            {
                // Every "." and "," is turned into the current culture's decimal separator before
                // parsing with the current culture, so "3.5" and "3,5" both parse as
                // 3.5. A missing node, empty text or unparsable text returns 0, which cannot be
                // told apart from a stored zero.
                return Double.Parse(node.GetValueAsString().Replace(",", ".").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Double
        /// </summary>
        /// <param name="node">GetValueAsDouble</param>
        /// <param name="path">относительный xpath-путь к элементу или атрибуту</param>
        /// <returns>значение или текст</returns>
        public static Double GetValueAsDouble(this XmlNode node, String path)
        {
            try
            {
                // Same conversion as the path-less overload. A path that matches nothing yields
                // "", which fails to parse and returns 0.
                return Double.Parse(node.GetValueAsString(path).Replace(",", ".").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Boolean
        /// </summary>
        /// <param name="node">GetValueAsBoolean</param>
        /// <returns>значение или текст</returns>
        public static Boolean GetValueAsBoolean(this XmlNode node)
        {
            try
            {
                // Boolean.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace. Text such as "1" or "yes" returns false.
                return Boolean.Parse(node.GetValueAsString());
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Boolean
        /// </summary>
        /// <param name="node">GetValueAsBoolean</param>
        /// <param name="path">относительный xpath-путь к элементу или атрибуту</param>
        /// <returns>значение или текст</returns>
        public static Boolean GetValueAsBoolean(this XmlNode node, String path)
        {
            try
            {
                return Boolean.Parse(node.GetValueAsString(path));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// получить значение или текст в виде DateTime
        /// </summary>
        /// <param name="node">GetValueAsDateTime</param>
        /// <returns>значение или текст</returns>
        public static DateTime GetValueAsDateTime(this XmlNode node)
        {
            try
            {
                // Parsing uses the current culture, so the same text can give different dates, or
                // fail, on different machines. Any failure returns DateTime.MinValue.
                return DateTime.Parse(node.GetValueAsString());
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// получить значение или текст в виде DateTime
        /// </summary>
        /// <param name="node">GetValueAsDateTime</param>
        /// <param name="path">относительный xpath-путь к элементу или атрибуту</param>
        /// <returns>значение или текст</returns>
        public static DateTime GetValueAsDateTime(this XmlNode node, String path)
        {
            try
            {
                return DateTime.Parse(node.GetValueAsString(path));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        //-------------

        /// <summary>
        /// получить значение или текст в виде Nullable строки
        /// </summary>
        /// <param name="node">GetValueAsStringNullable</param>
        /// <returns>значение или текст</returns>
        public static String GetValueAsStringNullable(this XmlNode node)
        {
            if (node == null)
                throw new Exception("Node is null.");

            try
            {
                // Unlike GetValueAsString, this starts from null, so node types other than
                // attribute and element give null rather than "".
                String ret = null;
                if (node is XmlAttribute)
                    ret = (node as XmlAttribute).Value;
                if (node is XmlElement)
                    ret = (node as XmlElement).InnerText;

                return ret;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Nullable строки
        /// </summary>
        /// <param name="node">GetValueAsStringNullable</param>
        /// <param name="xpath">относительный xpath-путь к элементу или атрибуту</param>
        /// <returns>значение или текст</returns>
        public static String GetValueAsStringNullable(this XmlNode node, String xpath)
        {
            if (node == null)
                throw new Exception("Node is null.");

            try
            {
                // null here means the path matched nothing, matched a node that is neither an
                // attribute nor an element, or the expression failed. An existing empty value
                // gives "".
                String ret = null;
                XmlNode node2 = node.SelectSingleNode(xpath);
                if (node2 != null)
                {
                    if (node2 is XmlAttribute)
                        ret = (node2 as XmlAttribute).Value;
                    if (node2 is XmlElement)
                        ret = (node2 as XmlElement).InnerText;
                }
                return ret;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Nullable Int32
        /// </summary>
        /// <param name="node">GetValueAsInt32Nullable</param>
        /// <returns>значение или текст</returns>
        public static Int32? GetValueAsInt32Nullable(this XmlNode node)
        {
            try
            {
                // This builds on GetValueAsString, not GetValueAsStringNullable, so a missing node
                // first becomes "" and then fails to parse, which gives null.
                return Int32.Parse(node.GetValueAsString());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Nullable Int32
        /// </summary>
        /// <param name="node">GetValueAsInt32Nullable</param>
        /// <param name="path">относительный xpath-путь к элементу или атрибуту</param>
        /// <returns>значение или текст</returns>
        public static Int32? GetValueAsInt32Nullable(this XmlNode node, String path)
        {
            try
            {
                return Int32.Parse(node.GetValueAsString(path));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Nullable Double
        /// </summary>
        /// <param name="node">GetValueAsDoubleNullable</param>
        /// <returns>значение или текст</returns>
        public static Double? GetValueAsDoubleNullable(this XmlNode node)
        {
            try
            {
                // Same separator conversion as GetValueAsDouble, but a failed parse returns null
                // instead of 0.
                return Double.Parse(node.GetValueAsString().Replace(",", ".").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Nullable Double
        /// </summary>
        /// <param name="node">GetValueAsDoubleNullable</param>
        /// <param name="path">относительный xpath-путь к элементу или атрибуту</param>
        /// <returns>значение или текст</returns>
        public static Double? GetValueAsDoubleNullable(this XmlNode node, String path)
        {
            try
            {
                return Double.Parse(node.GetValueAsString(path).Replace(",", ".").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Nullable Boolean
        /// </summary>
        /// <param name="node">GetValueAsBooleanNullable</param>
        /// <returns>значение или текст</returns>
        public static Boolean? GetValueAsBooleanNullable(this XmlNode node)
        {
            try
            {
                // Only "true" or "false", ignoring case, produce a value; anything else gives
                // null.
                return Boolean.Parse(node.GetValueAsString());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Nullable Boolean
        /// </summary>
        /// <param name="node">GetValueAsBooleanNullable</param>
        /// <param name="path">относительный xpath-путь к элементу или атрибуту</param>
        /// <returns>значение или текст</returns>
        public static Boolean? GetValueAsBooleanNullable(this XmlNode node, String path)
        {
            try
            {
                return Boolean.Parse(node.GetValueAsString(path));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Nullable DateTime
        /// </summary>
        /// <param name="node">GetValueAsDateTimeNullable</param>
        /// <returns>значение или текст</returns>
        public static DateTime? GetValueAsDateTimeNullable(this XmlNode node)
        {
            try
            {
                // The current culture is used, as in GetValueAsDateTime; any failure gives null.
                return DateTime.Parse(node.GetValueAsString());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// получить значение или текст в виде Nullable DateTime
        /// </summary>
        /// <param name="node">GetValueAsDateTimeNullable</param>
        /// <param name="path">относительный xpath-путь к элементу или атрибуту</param>
        /// <returns>значение или текст</returns>
        public static DateTime? GetValueAsDateTimeNullable(this XmlNode node, String path)
        {
            try
            {
                return DateTime.Parse(node.GetValueAsString(path));
            }
            catch
            {
                return null;
            }
        }
    }
}
