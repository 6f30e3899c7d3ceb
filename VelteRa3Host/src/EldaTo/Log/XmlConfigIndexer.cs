/*
 * Reads and writes string-keyed settings kept as add elements under an appSettings root, in an XML
 * file next to the executable. Every access goes through LoadConfig, which runs the host's
 * validation, loads or starts the document, and makes sure an add element for the key exists in
 * memory. SetValue then saves the whole document. GetValue only reads and converts, so a key
 * created during a read is never written to disk. The indexers wrap these two methods, and the
 * overloads that take a default catch any exception and return that default.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace EldaTo.Log
{
    public class XmlConfigIndexer
    {
        /// <summary>
        /// Az XML config fájlnevének meghatározása
        /// </summary>
        public static string FileName
        {
            get
            {
                // For example, an executable at C:\App\Host.exe gives C:\App\Host.exe.xml.
                return Application.ExecutablePath + ".xml";
            }
        }

        /// <summary>
        /// Returns null, with add left null, when validation fails or the file cannot be parsed.
        /// The callers then throw when they use add, and the indexers that take a default return
        /// that default.
        /// </summary>
        private XmlDocument LoadConfig(string Key, out XmlElement add)
        {
            add = null;

            if (!VelteRa3Host.Program.ValidateConfigXml())
            {
                return null;
            }

            XmlDocument cfgDoc = new XmlDocument();

            if (File.Exists(FileName))
            {
                try
                {
                    cfgDoc.Load(FileName);
                }
                catch
                {
                    return null;
                }
            }

            // When no file exists the document is empty, so the newly created appSettings element
            // becomes the root.
            XmlElement appSettings = cfgDoc.SelectSingleNode("appSettings") as XmlElement;
            if (appSettings == null)
            {
                appSettings = cfgDoc.CreateElement("appSettings");
                cfgDoc.AppendChild(appSettings);
            }

            add = appSettings.SelectSingleNode(string.Format("add[@key = '{0}']", Key)) as XmlElement;
            if (add == null)
            {
                add = cfgDoc.CreateElement("add");
                appSettings.AppendChild(add);
                add.SetAttribute("key", Key);
            }

            return cfgDoc;
        }

        /// <summary>
        /// XML konfig fájl adott kulcsának a módosítása
        /// </summary>
        /// <param name="Key">Adat kulcs</param>
        /// <param name="value">Adat érték</param>
        public void SetValue(string Key, string value)
        {
            XmlElement add;
            XmlDocument cfgDoc = LoadConfig(Key, out add);

            // Replaces or adds the value attribute. Save writes the whole document and creates the
            // file if it did not exist.
            add.SetAttribute("value", value);

            cfgDoc.Save(FileName);
        }

        /// <summary>
        /// XML konfig adott kulcsának lekérdezése
        /// </summary>
        /// <param name="Key">Adat kulcs</param>
        /// <param name="ValueType">Adat típus</param>
        /// <returns>Adat érték</returns>
        public object GetValue(string Key, Type ValueType)
        {
            XmlElement add;
            LoadConfig(Key, out add);

            string strValue = add.GetAttribute("value");

            if (ValueType == typeof(string))
            {
                return strValue;
            }
            // Calls the type's static Parse(string) through reflection. For example, typeof(int)
            // with "42" returns a boxed 42. A parse error reaches the caller as an exception from
            // Invoke, and a type with no such method also throws.
            return ValueType.GetMethod("Parse", new Type[] { strValue.GetType() }).Invoke(ValueType, new object[] { strValue });
        }

        public string this[string Key]
        {
            get
            {
                return (string)GetValue(Key, typeof(string));
            }
            set
            {
                SetValue(Key, value);
            }
        }

        public string this[string Key, string DefaultValue]
        {
            get
            {
                try
                {
                    return (string)GetValue(Key, typeof(string));
                }
                catch
                {
                    return DefaultValue;
                }
            }
        }

        public object this[string Key, Type ValueType]
        {
            get
            {
                return GetValue(Key, ValueType);
            }
        }

        public object this[string Key, Type ValueType, object DefaultValue]
        {
            get
            {
                try
                {
                    return GetValue(Key, ValueType);
                }
                catch
                {
                    return DefaultValue;
                }
            }
        }

        /// <summary>
        /// Returns the parsed value only when Min &lt;= value &lt;= Max, with both ends inclusive,
        /// and DefaultValue otherwise. For example, with ValueType int, Min 1, Max 10 and a stored
        /// "15", the result is DefaultValue.
        /// </summary>
        public IComparable this[string Key, Type ValueType, IComparable DefaultValue, IComparable Min, IComparable Max]
        {
            get
            {
                try
                {
                    IComparable value = GetValue(Key, ValueType) as IComparable;
                    // Min and Max must be the same type as the parsed value, because a mismatched
                    // CompareTo throws and the catch then returns the default.
                    if (value.CompareTo(Min) >= 0 && value.CompareTo(Max) <= 0)
                    {
                        return value;
                    }
                    return DefaultValue;
                }
                catch
                {
                    return DefaultValue;
                }
            }
        }
    }
}
