using System.Collections.Generic;
using System.Xml;

namespace VelteRa3.Config
{
    public class ConfigResources
    {
        public string GetFunctionName(byte Number)
        {
            // The number is compared as text, so "3" does not match a stored "03".
            if (ConfigProvider.Config.SelectSingleNode("KONFIG/EROFORRASOK/FUNKCIOK/FUNKCIO[@SORSZAM = \"" + Number.ToString() + "\"]/@NEV") is XmlAttribute attribute)
                return attribute.Value;
            else
                throw new System.Exception("A következő funkció nem található meg az erőforrásokban: " + Number.ToString());
        }

        /// Megadja, hogy létezik-e a megadott sorszámú funkció az erőforrások közt.
        public bool FunctionIsExist(byte Number)
        {
            return ConfigProvider.Config.SelectSingleNode("KONFIG/EROFORRASOK/FUNKCIOK/FUNKCIO[@SORSZAM = \"" + Number.ToString() + "\"]/@NEV") is XmlAttribute;
        }

        /// Megadja, hogy a megadott sorszámú funkció globális-e vagy sem.
        public bool FunctionIsGlobal(byte Number)
        {
            if (ConfigProvider.Config.SelectSingleNode("KONFIG/EROFORRASOK/FUNKCIOK/FUNKCIO[@SORSZAM = \"" + Number.ToString() + "\"]/@HATOKOR") is XmlAttribute attribute)
                return attribute.Value == "Globális";
            else
                throw new System.Exception("A következő funkció nem található meg az erőforrásokban: " + Number.ToString());
        }

        /// Felsorolja az összes funkciót, ami létezik. A visszatérési tömb kulcsa a funkció sorszáma, értéke pedig a funkció neve.
        public Dictionary<byte, string> Functions()
        {
            Dictionary<byte, string> dictionary = new Dictionary<byte, string>();
            foreach (XmlNode node in ConfigProvider.Config.SelectNodes("KONFIG/EROFORRASOK/FUNKCIOK/FUNKCIO"))
            {
                // A duplicate SORSZAM throws from Add; a missing attribute or a value over 255
                // throws while parsing.
                dictionary.Add(byte.Parse(node.Attributes["SORSZAM"].Value), node.Attributes["NEV"].Value);
            }
            return dictionary;
        }

        /// Megadja a jogosultsági szint nevét a szint sorszáma alapján.
        public string GetRightLevelName(byte Level)
        {
            if (ConfigProvider.Config.SelectSingleNode("KONFIG/EROFORRASOK/JOGSZINTEK/JOGSZINT[@SZINT = \"" + Level.ToString() + "\"]/@NEV") is XmlAttribute attribute)
                return attribute.Value;
            else
                throw new System.Exception("A következő jogosultsági szint nem található meg az erőforrásokban: " + Level.ToString());
        }

        /// Megadja, hogy a megadott szint létezik-e az erőforrások közt.
        public bool RightLevelIsExist(byte Level)
        {
            return ConfigProvider.Config.SelectSingleNode("KONFIG/EROFORRASOK/JOGSZINTEK/JOGSZINT[@SZINT = \"" + Level.ToString() + "\"]/@NEV") is XmlAttribute;
        }

        /// Felsorolja az összes létező jogosultsági szintet. A visszatérési tömb kulcsa a szint sorszáma, értéke pedig a szint neve.
        public Dictionary<byte, string> RightLevels()
        {
            Dictionary<byte, string> dictionary = new Dictionary<byte, string>();
            foreach (XmlNode node in ConfigProvider.Config.SelectNodes("KONFIG/EROFORRASOK/JOGSZINTEK/JOGSZINT"))
            {
                dictionary.Add(byte.Parse(node.Attributes["SZINT"].Value), node.Attributes["NEV"].Value);
            }
            return dictionary;
        }

        /// Megadja a megadott azonosítójú munkaállomás nevét.
        public string GetWorkstationName(string ID)
        {
            // The ID is inserted into the XPath unescaped; an ID containing a double quote breaks
            // the query.
            if (ConfigProvider.Config.SelectSingleNode("KONFIG/LOKALIS/GEP[AZONOSITO/@ERTEK = \"" + ID + "\"]/NEV/@ERTEK") is XmlAttribute attribute)
                return attribute.Value;
            else
                throw new System.Exception("Ismeretlen munkaállomás azonosító: " + ID);
        }

        /// Megadja, hogy a megadott azonosítójú munkaállomás létezik-e.
        public bool WorkstationIsExist(string ID)
        {
            return ConfigProvider.Config.SelectSingleNode("KONFIG/LOKALIS/GEP[AZONOSITO/@ERTEK = \"" + ID + "\"]/NEV/@ERTEK") is XmlAttribute;
        }

        /// Visszaadja az összes munkaállomás listáját. A visszatérési tömb kulcsa a munkaállomás azonosítója, értéke pedig a munkaállomás neve.
        public Dictionary<string, string> Workstations()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (XmlNode node in ConfigProvider.Config.SelectNodes("KONFIG/LOKALIS/GEP"))
            {
                // The "default" workstation entry is left out of the list; a GEP without AZONOSITO
                // or NEV throws.
                if (node["AZONOSITO"].Attributes["ERTEK"].Value != "default")
                    dictionary.Add(node["AZONOSITO"].Attributes["ERTEK"].Value, node["NEV"].Attributes["ERTEK"].Value);
            }
            return dictionary;
        }
    }
}
