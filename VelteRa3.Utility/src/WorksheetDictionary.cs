/*
 * Replaces code values in a worksheet XML with entries from a dictionary XML laid out as
 * SZOTAR/<name>/ELEM[@ID] elements. ReplaceAllCodeToMegnevezes rewrites a fixed set of attributes
 * in place, while FromDictionary looks up one attribute of one node. If a lookup fails, the first
 * leaves the value unchanged and the second returns "".
 */
using System.Collections.Generic;
using System.Xml;

namespace VelteRa3.Utility
{
    public class WorksheetDictionary
    {
        XmlDocument _Dictionary;
        public XmlDocument Dictionary
        {
            get { return _Dictionary; }
            set { _Dictionary = value; }
        }

        public WorksheetDictionary(XmlDocument Dictionary)
        {
            _Dictionary = Dictionary;
        }

        /// <summary>
        /// These are base paths; "_KOD" is appended when selecting, so each matches a worksheet
        /// attribute such as JARMUFAJTA_KOD.
        /// </summary>
        string[] ConvTable=
        {
            @"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/FEK/@UZEMI_FEK",
            @"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/FEK/@FEKSZERVO",
            @"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/FEK/@ROGZITOFEK",
            @"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/MOTOR/@UZEMANYAG",
	        @"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/MOTOR/@MOTOR_MUKODES",
	        @"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/MOTOR/@MOTOR_UZEMMOD",
            @"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/MOTOR/@KORNYEZETVEDELMI_OSZTALY",
	        @"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/@GYARTMANY",
	        @"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/@JARMUFAJTA",
	        @"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/@JARMUKATEGORIA"
        };

        public void ReplaceAllCodeToMegnevezes(XmlDocument Worksheet)
        {
            foreach (string s in ConvTable)
            {
                // For JARMU/@GYARTMANY, an attribute GYARTMANY_KOD="5" becomes the MEGNEVEZES of
                // SZOTAR/GYARTMANY_KOD/ELEM[@ID = '5'], keeping the _KOD suffix in the element
                // name.
                foreach (XmlNode node in Worksheet.SelectNodes(s + "_KOD"))
                {
                    try
                    {
                        node.Value = _Dictionary.SelectSingleNode(string.Format("SZOTAR/{0}/ELEM[@ID = '{1}']/@MEGNEVEZES", node.Name, node.Value)).Value;
                    }
                    catch
                    { }
                }
            }
        }

        public string FromDictionary(XmlNode WorksheetNode, DictionaryValueType DVT)
        {
            try
            {
                // The last four characters are dropped from the name, so "JARMUFAJTA_KOD" looks
                // under SZOTAR/JARMUFAJTA, and the DVT member's name picks the attribute to
                // return. A name shorter than four characters throws here and yields "".
                return _Dictionary.SelectSingleNode(string.Format("SZOTAR/{0}/ELEM[@ID = '{1}']/@{2}", WorksheetNode.Name.Substring(0, WorksheetNode.Name.Length - 4), WorksheetNode.Value, DVT.ToString())).Value;
            }
            catch
            {
                return "";
            }
        }
    }
}
