/*
 * Helpers that create elements and attributes from simple XPath-like paths and read typed values
 * back. AddElement walks the path one segment at a time, reuses existing ancestors, creates
 * missing ones and always appends a new last element. AddAttribute creates or overwrites an
 * attribute. The getters all go through GetString and return "", 0 or false when the node is
 * missing or the value does not parse.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace VelteRa3.Exams
{
    public class XmlUtil
    {
        /// <summary>
        /// For "VIZSGALATOK/VIZSGALAT[last()]/MERESEK/FEK/MERES", each segment before the last is
        /// looked up under the current element and created if absent. MERES is always newly
        /// appended, even if one exists.
        /// </summary>
        public static XmlElement AddElement(XmlElement parent, String name)
        {
            // Leading and trailing spaces and slashes are trimmed, so "/A/B/" is treated as "A/B".
            name = name.Trim(new char[] { ' ', '/' });
            if (name.Contains("/"))
            {
                String parentName = name.Substring(0, name.IndexOf("/"));
                String childName = name.Substring(name.IndexOf("/") + 1);

                XmlElement parentElem = parent.SelectSingleNode(parentName) as XmlElement;

                if (parentElem == null)
                {
                    // A predicate cannot be part of an element name, so when a segment such as
                    // "VIZSGALAT[last()]" is missing, it is created as plain "VIZSGALAT".
                    if (parentName.Contains("["))
                    {
                        parentName = parentName.Substring(0, parentName.IndexOf("["));
                    }
                    parentElem = parent.OwnerDocument.CreateElement(parentName);
                    parent.AppendChild(parentElem);
                }
                return AddElement(parentElem, childName);
            }
            else
            {
                XmlElement xmlElement = parent.OwnerDocument.CreateElement(name);
                parent.AppendChild(xmlElement);
                return xmlElement;
            }
        }

        public static XmlAttribute AddAttribute(XmlElement parent, String name, String value)
        {
            // An existing attribute is reused, so calling this twice with the same name overwrites
            // the value instead of adding a duplicate.
            XmlAttribute xmlAttribute = parent.SelectSingleNode("@" + name) as XmlAttribute;
            if (xmlAttribute == null)
            {
                xmlAttribute = parent.OwnerDocument.CreateAttribute(name);
                parent.Attributes.Append(xmlAttribute);
            }
            xmlAttribute.Value = value;
            return xmlAttribute;
        }

        public static String GetString(XmlNode rootNode, String path)
        {
            try
            {
                string result = "";
                var node = rootNode.SelectSingleNode(path);
                if (node != null)
                {
                    // An attribute yields its value and an element its InnerText, which includes
                    // the text of all descendants. Any other node type yields "".
                    if (node is XmlAttribute)
                    {
                        result = (node as XmlAttribute).Value;
                    }
                    if (node is XmlElement)
                    {
                        result = (node as XmlElement).InnerText;
                    }
                }
                return result;
            }
            catch
            {
                return "";
            }
        }

        public static int GetInteger(XmlNode rootNode, String path)
        {
            try
            {
                // A missing node gives "", which does not parse, so the result is 0. The same
                // applies to text that is not a number.
                return int.Parse(XmlUtil.GetString(rootNode, path));
            }
            catch
            {
                return 0;
            }
        }

        public static double GetDouble(XmlNode rootNode, String path)
        {
            try
            {
                // Parsing uses the current culture, and any failure returns 0.
                return double.Parse(XmlUtil.GetString(rootNode, path));
            }
            catch
            {
                return 0;
            }
        }

        public static bool GetBoolean(XmlNode rootNode, String path)
        {
            try
            {
                // Only text that bool.Parse accepts, such as "true" or "False", gives a value;
                // anything else returns false.
                return bool.Parse(XmlUtil.GetString(rootNode, path));
            }
            catch
            {
                return false;
            }
        }
    }
}
