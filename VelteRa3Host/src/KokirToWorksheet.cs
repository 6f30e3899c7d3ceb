/*
 * Merges a vehicle response (root kokirmeroxmljarmuvalasz) into a worksheet (MUNKALAP), and turns
 * the worksheet's latest non-diagnostic measurements into a new measurement request
 * (kokirmeroxmlmereskeres). Most field copies follow TETEL rules in the KokirConv document. Rules
 * are selected by CSOPORT, and each names a source XPath (FORRAS), a target path (CEL) and an
 * optional converter (TIPUS); Szotar supplies axle names, brake limit curves and vehicle
 * categories. Most writes go through writeNode, which creates missing path steps and reports
 * whether anything changed, so the worksheet-side helpers can OR their results into one flag. Both
 * public methods also save the documents they handled into a temp folder beside the executable.
 */
using VelteRa3.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using EldaTo.DataBase;
using EldaTo.Log;
using EldaTo.Toolbox;

using System.Xml;
using System.IO;

namespace VelteRa3Host
{
    using EldaTo.Xml;
    /// <summary>
    /// An instance holds the two rule documents and the axle maps built from them in the
    /// constructor; VehicleToWorksheet and WorksheetToMeasure only read that state, so one instance
    /// can serve any number of calls.
    /// </summary>
    public class KokirToWorksheet
    {
        /// <summary>
        /// Földi átlagos gravitációs gyorsulás értéke [m/s2]
        /// </summary>
        private const double g = 9.80665;

        /// <summary>
        /// Rule document queried under KOKIRCONV/JARMU for the vehicle-to-worksheet direction and
        /// under KOKIRCONV/MERES for the worksheet-to-request direction.
        /// </summary>
        private XmlDocument KokirConv;
        /// <summary>
        /// Lookup document read under SZOTAR/TENGELY for axle names, SZOTAR/FEKHATARGORBE for brake
        /// limit curves and SZOTAR/JARMUKATEGORIA for vehicle categories.
        /// </summary>
        private XmlDocument Szotar;

        /// <summary>
        /// Maps an axle ID to its MEGNEVEZES; tengelyListWS needs each name to be a single letter,
        /// which it turns into a 1-based axle number.
        /// </summary>
        private Dictionary<string, string> tengelyKokirSzotar = new Dictionary<string, string>();
        /// <summary>
        /// Reverse map, from MEGNEVEZES to ID, used by the TENGELY converter in
        /// convertValueToKokir.
        /// </summary>
        private Dictionary<string, string> tengelyWorksheetSzotar = new Dictionary<string, string>();

        /// <summary>
        /// Both maps are filled from the same ELEM entries, so Dictionary.Add throws and
        /// construction fails if two entries share an ID or share a MEGNEVEZES.
        /// </summary>
        public KokirToWorksheet(XmlDocument KokirConv, XmlDocument Szotar)
        {
            this.KokirConv   = KokirConv;
            this.Szotar      = Szotar;

            foreach (XmlNode node in Szotar.SelectNodes("SZOTAR/TENGELY/ELEM"))
            {
                // An entry missing either attribute is skipped instead of failing.
                if (node.Attributes["ID"] != null && node.Attributes["MEGNEVEZES"] != null)
                {
                    tengelyKokirSzotar.Add(node.Attributes["ID"].Value, node.Attributes["MEGNEVEZES"].Value);
                    tengelyWorksheetSzotar.Add(node.Attributes["MEGNEVEZES"].Value, node.Attributes["ID"].Value);
                }
            }
        }

        /// <summary>
        /// Walks Path one step at a time, starting from the document node, so the first step must
        /// be the root element name. Each missing step is created, and the final node receives
        /// Value as attribute value or inner text. Returns true when a node was created or the
        /// value changed, and false on any null argument, which lets callers OR the results into a
        /// single changed flag.
        /// </summary>
        private bool writeNode(XmlExtendedDocument TargetDoc, string Path, string Value)
        {
            if (TargetDoc == null || Path == null || Value == null)
            {
                return false;
            }

            bool insert = false;

            XmlNode currrentNode = TargetDoc;
            XmlNode node;
            // Steps are split on '/', so a predicate in Path must not itself contain '/'.
            string[] pathNodes = Path.Split('/');
            foreach (string pathNode in pathNodes)
            {
                // Each step is evaluated as a relative XPath, so it may carry a predicate such as
                // [last()] or [2].
                node = currrentNode.SelectSingleNode(pathNode);
                if (node == null)
                {
                    insert = true;
                    // An "@name" step creates the attribute on the current element.
                    if (pathNode.StartsWith("@"))
                    {
                        node = TargetDoc.CreateAttribute(pathNode.Substring(1));
                        currrentNode.Attributes.Append((XmlAttribute)node);
                    }
                    else
                    {
                        string nodeName = pathNode;
                        // The predicate is cut off to get the element name; for example,
                        // "VIZSGALAT[last()]" gives "VIZSGALAT".
                        if (pathNode.Contains("["))
                        {
                            nodeName = pathNode.Remove(pathNode.IndexOf('['));
                        }
                        // Elements are appended until the full step matches. For "TENGELY[3]" with
                        // one TENGELY present, two are added and the third becomes the current
                        // node; for a [last()] step, one append is enough.
                        do
                        {
                            node = TargetDoc.CreateElement(nodeName);
                            currrentNode.AppendChild(node);
                        } while (currrentNode.SelectSingleNode(pathNode) == null);
                    }
                }
                // The matched node, whether it existed or was just created, becomes the context
                // for the next step.
                currrentNode = node;
            }
            
            // Comparing before assigning keeps the result false when the stored value already
            // equals Value, so rewriting the same data reports no change.
            if (currrentNode is XmlAttribute)
            {
                if (currrentNode.Value != Value)
                {
                    currrentNode.Value = Value;
                    insert = true;
                }
            }
            else
            {
                if (currrentNode.InnerText != Value)
                {
                    currrentNode.InnerText = Value;
                    insert = true;
                }
            }

            return insert;
        }

        /// <summary>
        /// Only the ROUND converter changes the value. A decimal comma becomes a dot, and the text
        /// is parsed with the invariant culture and rounded by Convert.ToInt32, which rounds halves
        /// to even: "12,5" gives "12", "13,5" gives "14" and "7,6" gives "8". Text that does not
        /// parse or does not fit an Int32 is returned unchanged, as is any value under another
        /// TIPUS.
        /// </summary>
        private string convertValueToWorksheet(string ConverterType, string Value)
        {
            string newValue = Value;
            if (ConverterType == "ROUND")
            {
                try
                {
                    newValue = Convert.ToString(Convert.ToInt32(Convert.ToDouble(Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture)));
                }
                catch
                {
                    newValue = Value;
                }
            }
            return newValue;
        }

        /// <summary>
        /// Applies every rule selected by ConvertQueryXPath. FORRAS is evaluated relative to the
        /// vehicle node, its inner text passes through convertValueToWorksheet with the rule's
        /// TIPUS, and the result is written at WorksheetBasePath + CEL. A rule whose source node is
        /// absent leaves that worksheet field as it was. Returns true if any write changed the
        /// worksheet.
        /// </summary>
        private bool writeNodeListWS(XmlNode KokirNode, XmlExtendedDocument WorksheetDoc, string ConvertQueryXPath, string WorksheetBasePath)
        {
            if (KokirNode == null || WorksheetDoc == null || ConvertQueryXPath == null || WorksheetBasePath == null)
            {
                return false;
            }

            bool insert = false;
            XmlNodeList konvNodeLista = KokirConv.SelectNodes(ConvertQueryXPath);

            foreach (XmlNode konvNode in konvNodeLista)
            {
                if (konvNode.Attributes["FORRAS"].Value != null && konvNode.Attributes["CEL"].Value != null)
                {
                    // An empty TIPUS means the value is copied without conversion.
                    string convType = "";
                    if (konvNode.Attributes["TIPUS"] != null)
                    {
                        convType = konvNode.Attributes["TIPUS"].Value;
                    }
                    XmlNode sourceNode = KokirNode.SelectSingleNode(konvNode.Attributes["FORRAS"].Value);
                    if (sourceNode != null)
                    {
                        if (writeNode(WorksheetDoc, WorksheetBasePath + konvNode.Attributes["CEL"].Value, convertValueToWorksheet(convType, sourceNode.InnerText)))
                        {
                            insert = true;
                        }
                    }
                }
            }

            return insert;
        }

        /// <summary>
        /// Makes the TENGELY children of the last examination's FEK match the vehicle's
        /// tengelyszam, using letters A, B, C… for axles 1, 2, 3…. Surplus lettered axles are
        /// removed, and missing ones are appended with FEKERO_FELOSZTAS "0". Returns true if any
        /// axle element was added or removed.
        /// </summary>
        private bool tengelySzamKorrekcio(XmlNode KokirNode, XmlExtendedDocument WorksheetDoc)
        {
            bool ret = false;

            int tengelyszam;
            try
            {
                // A missing or non-numeric tengelyszam counts as 0, and then every existing axle
                // element is removed below.
                tengelyszam = Convert.ToInt32(KokirNode.SelectSingleNode("tengelyszam").InnerText);
            }
            catch
            {
                tengelyszam = 0;
            }

            // FEK must already exist under the last VIZSGALAT; otherwise the
            // NullReferenceException propagates up to the catch in VehicleToWorksheet.
            XmlNode FekNode = WorksheetDoc.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK");
            XmlNodeList TengelyekNodeLista = FekNode.SelectNodes("TENGELY");            

            // Every existing JELZES starts as false, meaning "to be removed"; JELZES values must
            // be unique or Add throws.
            Dictionary<string, bool> tengelyLista = new Dictionary<string, bool>();
            foreach (XmlNode tengelyNode in TengelyekNodeLista)
            {
                tengelyLista.Add(tengelyNode.Attributes["JELZES"].Value, false);
            }
            // Letters up to tengelyszam are set true, and added when absent; for tengelyszam 2
            // with A, B and C present, only C stays false.
            for (int i = 1; i <= tengelyszam; i++)
            {
                tengelyLista[Convert.ToChar(i + 64).ToString()] = true;
            }
            // Each entry still false names a lettered axle beyond the count; its element is looked
            // up again by JELZES and removed.
            foreach (var item in tengelyLista)
            {
                if (item.Value == false)
                {
                    XmlNode tengelyNode = FekNode.SelectSingleNode("TENGELY[@JELZES='" + item.Key + "']");
                    tengelyNode.ParentNode.RemoveChild(tengelyNode);
                    ret = true;
                }
            }

            // Missing letters are appended after the existing TENGELY elements; for tengelyszam 3
            // with only A present, B and then C are added.
            for (int i = 1; i <= tengelyszam; i++)
            {
                string tengelyJelzes = Convert.ToChar(i + 64).ToString();
                XmlNode TengelyElem = FekNode.SelectSingleNode("TENGELY[@JELZES='" + tengelyJelzes + "']");
                if (TengelyElem == null)
                {
                    XmlNode ujTengelyNode = WorksheetDoc.CreateElement("TENGELY");
                    FekNode.AppendChild(ujTengelyNode);
                    XmlAttribute attr1 = WorksheetDoc.CreateAttribute("JELZES");
                    ujTengelyNode.Attributes.Append(attr1);
                    attr1.Value = tengelyJelzes;
                    XmlAttribute attr2 = WorksheetDoc.CreateAttribute("FEKERO_FELOSZTAS");
                    ujTengelyNode.Attributes.Append(attr2);
                    attr2.Value = "0";
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Translates axle ID nodes into 1-based axle numbers through tengelyKokirSzotar: a name
        /// "B" is character 66, minus 64 gives 2. IDs not in the map are dropped, so the array can
        /// be shorter than the node list. A name longer than one character makes Convert.ToChar
        /// throw.
        /// </summary>
        private int[] tengelyListWS(XmlNodeList TengelyNodeLista)
        {
            List<int> ret = new List<int>();
            foreach (XmlNode tengelyNode in TengelyNodeLista)
            {
                if (tengelyNode.InnerText != null)
                {
                    if (tengelyKokirSzotar.ContainsKey(tengelyNode.InnerText))
                    {
                        ret.Add(Convert.ToInt32(Convert.ToChar(tengelyKokirSzotar[tengelyNode.InnerText])) - 64);
                    }
                }
            }

            return ret.ToArray();
        }

        private bool writeNodeTengelyListWS(XmlNode KokirNode, XmlExtendedDocument WorksheetDoc, string ConvertQueryXPath, string WorksheetBasePath)
        {
            if (KokirNode == null || WorksheetDoc == null || ConvertQueryXPath == null || WorksheetBasePath == null)
            {
                return false;
            }

            bool insert = false;
            XmlNodeList konvNodeLista = KokirConv.SelectNodes(ConvertQueryXPath);

            int tengelyszam;
            try
            {
                // Parsed the same way as in tengelySzamKorrekcio: a missing or non-numeric count
                // gives 0, and then no axle passes the range check below.
                tengelyszam = Convert.ToInt32(KokirNode.SelectSingleNode("tengelyszam").InnerText);
            }
            catch
            {
                tengelyszam = 0;
            }

            foreach (XmlNode konvNode in konvNodeLista)
            {
                if (konvNode.Attributes["FORRAS"].Value != null && konvNode.Attributes["CEL"].Value != null)
                {
                    XmlNodeList sourceNodeLista = KokirNode.SelectNodes(konvNode.Attributes["FORRAS"].Value);
                    int[] tengelyLista;
                    // A single source node with text "ALL" stands for every axle, so with
                    // tengelyszam 3 the list is 1, 2, 3.
                    if (sourceNodeLista.Count == 1 && sourceNodeLista[0].InnerText == "ALL")
                    {
                        List<int> allListItems = new List<int>();
                        for (int i = 1; i <= tengelyszam; i++)
                        {
                            allListItems.Add(i);
                        }
                        tengelyLista = allListItems.ToArray();
                    }
                    else
                    {
                        tengelyLista = tengelyListWS(sourceNodeLista);
                    }
                    foreach (int tengely in tengelyLista)
                    {
                        // Numbers outside 1..tengelyszam are ignored, so an ID whose letter lies
                        // past the axle count writes nothing.
                        if (tengely > 0 && tengely <= tengelyszam)
                        {
                            string path = WorksheetBasePath + konvNode.Attributes["CEL"].Value;
                            // The index addresses the n-th TENGELY by position; for example,
                            // "A/TENGELY[]/@X" becomes "A/TENGELY[2]/@X" for axle 2, and writeNode
                            // appends TENGELY elements if fewer exist.
                            path = path.Replace("TENGELY[]", "TENGELY[" + tengely.ToString() + "]");
                            if (writeNode(WorksheetDoc, path, "true"))
                            {
                                insert = true;
                            }
                        }
                    }

                    string wsBaseNode = WorksheetBasePath + konvNode.Attributes["CEL"].Value;
                    // Removing from 7 characters past the start of "TENGELY[]" keeps the path up
                    // to "TENGELY", so "…/TENGELY[]/@X" becomes "…/TENGELY" and selects all axle
                    // elements.
                    wsBaseNode = wsBaseNode.Remove(wsBaseNode.IndexOf("TENGELY[]") + 7);
                    XmlNodeList wsTengelyLista = WorksheetDoc.SelectNodes(wsBaseNode);
                    foreach (XmlNode wsTengelyNode in wsTengelyLista)
                    {
                        // The axle number is taken from the element's JELZES letter; for example,
                        // "C" gives 3.
                        int wsTengely = Convert.ToInt32(Convert.ToChar(wsTengelyNode.Attributes["JELZES"].Value)) - 64;
                        string attrName = konvNode.Attributes["CEL"].Value;
                        // attrName is the text after the first '@' in CEL; for example, "X" from
                        // "A/TENGELY[]/@X".
                        attrName = attrName.Remove(0, attrName.IndexOf("@") + 1);
                        bool vanHatargorbe;
                        try
                        {
                            // A missing or non-boolean attribute counts as false and is left as it
                            // is.
                            vanHatargorbe = Convert.ToBoolean(wsTengelyNode.Attributes[attrName].Value);
                        }
                        catch
                        {
                            vanHatargorbe = false;
                        }
                        
                        List<int> tengelyLista2 = new List<int>(tengelyLista);
                        // Only attributes that are currently true and whose axle is not listed are
                        // turned to "false"; listed axles were already set to "true" above.
                        if (vanHatargorbe && !tengelyLista2.Contains(wsTengely))
                        {
                            wsTengelyNode.Attributes[attrName].Value = "false";
                            insert = true;
                        }
                    }
                }
            }

            return insert;
        }

        private bool hatargorbeInsert(XmlExtendedDocument WorkSheetDoc)
        {
            bool insert = false;

            try
            {
                // A missing attribute makes .Value throw, and the catch treats that the same as an
                // empty value.
                if (WorkSheetDoc.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@HATARGORBE_SORSZAM").Value == "")
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            try
            {
                string kokirHatargorbeSzam = WorkSheetDoc.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@HATARGORBE_SORSZAM").Value;

                // The curve's GORBE text holds one entry per axle, separated by ';'.
                string[] gorbeSorok = Szotar.SelectSingleNode("SZOTAR/FEKHATARGORBE/ELEM[@ID='" + kokirHatargorbeSzam + "']").Attributes["GORBE"].Value.Split(';');

                foreach (string tengelyAdat in gorbeSorok)
                {
                    // Each entry is an axle letter followed by six space-separated numbers; "A 1,5
                    // 200 3 400 4,5 600" gives letter A with 1.5, 200, 3, 400, 4.5 and 600,
                    // because commas are turned into dots in every token but the letter.
                    string[] tengelyAdatPontok = tengelyAdat.Split(' ');
                    for (int i = 1; i < tengelyAdatPontok.Length; i++)
                    {
                        tengelyAdatPontok[i] = tengelyAdatPontok[i].Replace(',', '.');
                    }
                    // The letter is turned into a position (A gives 1), and values are written
                    // only when that TENGELY exists, so entries for absent axles are skipped.
                    string tengelyNum = (System.Convert.ToInt32(System.Convert.ToChar(tengelyAdatPontok[0])) - 64).ToString();
                    if (WorkSheetDoc.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[" + tengelyNum + "]") != null)
                    {
                        if (writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[" + tengelyNum + "]/@P1", tengelyAdatPontok[1]))
                        {
                            insert = true;
                        }
                        if (writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[" + tengelyNum + "]/@F1", tengelyAdatPontok[2]))
                        {
                            insert = true;
                        }
                        if (writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[" + tengelyNum + "]/@P2", tengelyAdatPontok[3]))
                        {
                            insert = true;
                        }
                        if (writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[" + tengelyNum + "]/@F2", tengelyAdatPontok[4]))
                        {
                            insert = true;
                        }
                        if (writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[" + tengelyNum + "]/@P3", tengelyAdatPontok[5]))
                        {
                            insert = true;
                        }
                        if (writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[" + tengelyNum + "]/@F3", tengelyAdatPontok[6]))
                        {
                            insert = true;
                        }
                    }
                }

                return insert;
            }
            catch (Exception)
            {
                // Any failure, such as a curve ID missing from Szotar or an entry with too few
                // tokens, clears HATARGORBE_SORSZAM. Writes already made stay in the worksheet,
                // but the return value reflects only this clearing write.
                insert = writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@HATARGORBE_SORSZAM", "");
                return insert;
            }
        }

        /// <summary>
        /// Fills brake constants for the last examination from the KAT table returned by the
        /// database handle: per-axle FEKERO_FELOSZTAS from FFA1..FFA5, KT_TARCSAFEK, KT_DOBFEK, a
        /// default ROGZITOFEK_KOD when none is set, and LSZE, LSZE_ROGZ, AE and AE_ROGZ computed by
        /// MunkalapDataValidator. Any exception ends the method, returning the changed flag as it
        /// stands at that point.
        /// </summary>
        private bool fekAllandokInsert(XmlExtendedDocument WorkSheetDoc)
        {
            bool insert = false;

            IBaseX baseX = DatabaseHost.CreateBaseX();
            try
            {
                string jarmukategoria_kod = WorkSheetDoc.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD").Value;
                // The category code is turned into its name through Szotar; the switch then maps
                // the names ending in G onto their base category, so "N2G" becomes "N2", and
                // leaves other names unchanged.
                string jarmukategoria_megn = Szotar.SelectSingleNode("SZOTAR/JARMUKATEGORIA/ELEM[@ID='" + jarmukategoria_kod + "']/@MEGNEVEZES").Value;

                switch (jarmukategoria_megn)
                {
                    case "M1G":
                        jarmukategoria_megn = "M1";
                        break;
                    case "M2G":
                        jarmukategoria_megn = "M2";
                        break;
                    case "M3G":
                        jarmukategoria_megn = "M3";
                        break;
                    case "N1G":
                        jarmukategoria_megn = "N1";
                        break;
                    case "N2G":
                        jarmukategoria_megn = "N2";
                        break;
                    case "N3G":
                        jarmukategoria_megn = "N3";
                        break;
                }

                // Only the first document returned for ROOT/KAT is used.
                XmlDocument xml = baseX.QueryToXml("ROOT/KAT")[0];
                XmlNode node = xml.SelectSingleNode("KAT/SOR[@MEGNEVEZES='" + jarmukategoria_megn + "']");
                // A category without a SOR row leaves the worksheet untouched and returns false.
                if (node == null)
                {
                    return insert;
                }

                int tengelyszam = Convert.ToInt32(WorkSheetDoc.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@TENGELYSZAM").Value);
                XmlNode node2 = null;
                // When the row's TENGELYSZAM differs from the vehicle's, a row with the category
                // as CSOPORT and the vehicle's axle count is used if one exists. A 3-axle vehicle
                // whose row says 2 leads to a search for TENGELYSZAM='3', and the first row is
                // kept when none matches.
                if (tengelyszam != Convert.ToInt32(node.Attributes["TENGELYSZAM"].Value))
                {
                    node2 = xml.SelectSingleNode("KAT/SOR[@CSOPORT='" + jarmukategoria_megn + "' and @TENGELYSZAM='" + tengelyszam.ToString() + "']");
                }
                if (node2 != null)
                {
                    node = node2;
                }

                // Axles A to E take FFA1 to FFA5, and only axles present under FEK are written, so
                // this loop never sets an axle lettered F or later.
                for (int i = 1; i <= 5; i++)
                {
                    string tengelyjelzes = Convert.ToString(Convert.ToChar(i + 64));
                    if (WorkSheetDoc.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[@JELZES='" + tengelyjelzes + "']") != null)
                    {
                        if (writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[@JELZES='" + tengelyjelzes + "']/@FEKERO_FELOSZTAS", node.Attributes["FFA" + i.ToString()].Value))
                        {
                            insert = true;
                        }
                    }
                }
                if (writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@KT_TARCSAFEK", node.Attributes["KTT"].Value))
                {
                    insert = true;
                }
                if (writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@KT_DOBFEK", node.Attributes["KTD"].Value))
                {
                    insert = true;
                }

                // rögzítőfék KT-s mérőeszköz beírása (alapból beírjuk az első kategóriást)
                try
                {
                    // This inner try lets a failure here skip only the default code, not the rest
                    // of the method.
                    XmlAttribute rogzitofek_mereseszkoz = WorkSheetDoc.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@ROGZITOFEK_KOD") as XmlAttribute;
                    // The default is written only when the attribute is absent or empty, so a code
                    // already set is kept.
                    if (rogzitofek_mereseszkoz == null || rogzitofek_mereseszkoz.Value == null || rogzitofek_mereseszkoz.Value == string.Empty)
                    {
                        if (writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@ROGZITOFEK_KOD", "02701"))
                        {
                            insert = true;
                        }
                    }
                }
                catch
                {
                    ;
                }

                // ABS és biztonsági fék meghatározása
                XmlElement Jarmu = WorkSheetDoc.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU") as XmlElement;

                // These vehicle properties, together with the category name, feed the
                // MunkalapDataValidator calls below.
                DateTime ELSO_NYILVANTARTASBA_VETEL = Jarmu.GetValueAsDateTime("@ELSO_NYILVANTARTASBA_VETEL");
                int NYEREGTERHELES = Jarmu.GetValueAsInt32("@NYEREGTERHELES");                
                bool abs = Jarmu.GetValueAsBoolean("FEK/@ABS");
                bool biztonsagiFek = Jarmu.GetValueAsBoolean("FEK/@BIZTONSAGI_FEK");

                // Each result is turned into text with the current culture, so a decimal comma is
                // replaced by a dot. Because |= always evaluates its right side, every writeNode
                // call runs even after an earlier one reported a change.
                insert |= writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@LSZE",
                    MunkalapDataValidator.getLszeUzemi(ELSO_NYILVANTARTASBA_VETEL, jarmukategoria_megn, NYEREGTERHELES, abs).ToString().Replace(",", ".")
                    );
                insert |= writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@LSZE_ROGZ",
                    MunkalapDataValidator.getLszeRogzito().ToString().Replace(",", ".")
                    );

                insert |= writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@AE",
                    MunkalapDataValidator.getAeUzemi(ELSO_NYILVANTARTASBA_VETEL, jarmukategoria_megn, NYEREGTERHELES).ToString().Replace(",", ".")
                    );
                insert |= writeNode(WorkSheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@AE_ROGZ",
                    MunkalapDataValidator.getAeRogzito(jarmukategoria_megn, biztonsagiFek).ToString().Replace(",", ".")
                    );

                return insert;
            }
            catch
            {
                return insert;
            }
            finally
            {
                // The handle is created before the try, so it is closed here after a normal
                // return, the early return and an exception alike.
                if (baseX != null)
                {
                    baseX.Close();
                }
            }
        }

        private bool meresiProgramInsert(XmlExtendedDocument WorkSheetDoc)
        {
            XmlElement Motor = WorkSheetDoc.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR") as XmlElement;
            if (Motor == null)
            {
                return false;
            }

            string korny_kod = Motor.GetValueAsString("@KORNYEZETVEDELMI_OSZTALY_KOD");
            string mp_kod = Motor.GetValueAsString("@MERESI_PROGRAM_KOD");

            // An existing program code is never overwritten.
            if (mp_kod != "")
            {
                return false;
            }

            string ujKod = "";

            // Several class codes share one program code; for example, 01302, 01303 and 01306 all
            // give "5". A class code not in the table returns false without writing.
            switch (korny_kod)
            {
                case "01301":
                    ujKod = "1";
                    break;
                case "01302":
                    ujKod = "5";
                    break;
                case "01303":
                    ujKod = "5";
                    break;
                case "01304":
                    ujKod = "2";
                    break;
                case "01305":
                    ujKod = "3";
                    break;
                case "01306":
                    ujKod = "5";
                    break;
                case "01394":
                    ujKod = "3";
                    break;
                case "01307":
                    ujKod = "5";
                    break;
                case "01308":
                    ujKod = "3";
                    break;
                case "01309":
                    ujKod = "3";
                    break;
                case "01310":
                    ujKod = "4";
                    break;
                case "01311":
                    ujKod = "5";
                    break;
                case "01312":
                    ujKod = "6";
                    break;
                case "01313":
                    ujKod = "4";
                    break;
                case "01314":
                    ujKod = "6";
                    break;
                case "01315":
                    ujKod = "6";
                    break;
                case "01316":
                    ujKod = "6";
                    break;
                case "01317":
                    ujKod = "6";
                    break;
                case "01318":
                    ujKod = "5";
                    break;
                case "01320":
                    ujKod = "4";
                    break;
                case "01321":
                    ujKod = "6";
                    break;
                case "01322":
                    ujKod = "7";
                    break;
                case "01323":
                    ujKod = "8";
                    break;
                case "01324":
                    ujKod = "7";
                    break;
                case "01325":
                    ujKod = "8";
                    break;
                case "01326":
                    ujKod = "9";
                    break;
                case "01327":
                    ujKod = "7";
                    break;
                case "01328":
                    ujKod = "7";
                    break;
                case "01329":
                    ujKod = "9";
                    break;
                case "01330":
                    ujKod = "8";
                    break;
                case "01331":
                    ujKod = "8";
                    break;
                default:
                    return false;
            }

            Motor.AddAttribute("MERESI_PROGRAM_KOD", ujKod, true);

            return true;
        }

        private bool convertVehicleCore(XmlNode KokirNode, XmlExtendedDocument WorksheetDoc)
        {
            bool insert = false;

            if (writeNodeListWS(KokirNode, WorksheetDoc, "KOKIRCONV/JARMU/TETEL[@CSOPORT='JárműAlap']", "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/"))
            {
                insert = true;
            }
            if (tengelySzamKorrekcio(KokirNode, WorksheetDoc))
            {
                insert = true;
            }
            if (writeNodeTengelyListWS(KokirNode, WorksheetDoc, "KOKIRCONV/JARMU/TETEL[@CSOPORT='JárműTengely']", "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/"))
            {
                insert = true;
            }
            if (hatargorbeInsert(WorksheetDoc))
            {
                insert = true;
            }
            if (fekAllandokInsert(WorksheetDoc))
            {
                insert = true;
            }
            if (meresiProgramInsert(WorksheetDoc))
            {
                insert = true;
            }

            // zöldkártya tölés
            if (writeNode(WorksheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/@MODUSZ", "B"))
            {
                insert = true;
            }
            if (writeNode(WorksheetDoc, "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/@SZONDA", "1"))
            {
                insert = true;
            }

            return insert;
        }

        /// <summary>
        /// Merges a vehicle response into the worksheet and returns true if the worksheet changed.
        /// The case number and FOGADASID root attributes are refreshed first. If the last
        /// examination already holds MERESEK, the vehicle data go into a fresh copy of it;
        /// otherwise they go into the last examination itself, which is created when missing. On an
        /// exception, the error is logged and false is returned, though earlier changes stay in the
        /// worksheet.
        /// </summary>
        public bool VehicleToWorksheet(XmlExtendedDocument Kokir_Vehicle, XmlExtendedDocument Worksheet)
        {
            bool insert = false;

            try
            {
                // The attribute is rewritten only when it differs; the response must contain the
                // ugyszam element, or the exception path is taken.
                if (Worksheet.GetAttributeValue("MUNKALAP/@KOKIR_UGYSZAM") != Kokir_Vehicle.SelectSingleNode("kokirmeroxmljarmuvalasz/azon/ugyszam").InnerText)
                {
                    writeNode(Worksheet, "MUNKALAP/@KOKIR_UGYSZAM", Kokir_Vehicle.SelectSingleNode("kokirmeroxmljarmuvalasz/azon/ugyszam").InnerText);
                    insert = true;
                }
                if (Worksheet.GetAttributeValue("MUNKALAP/@FOGADASID") != Kokir_Vehicle.SelectSingleNode("kokirmeroxmljarmuvalasz/jarmu/fogadasid").InnerText)
                {
                    writeNode(Worksheet, "MUNKALAP/@FOGADASID", Kokir_Vehicle.SelectSingleNode("kokirmeroxmljarmuvalasz/jarmu/fogadasid").InnerText);
                    insert = true;
                }

                if (Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK") != null)
                {
                    // VIZSGALAT node-ot duplikálom, ahhoz, hogy a munkalap és a KÖKIR-ból letöltött járműadatokból egy új VIZSGALAT node jöhessen létre.
                    XmlNode node = Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]").CloneNode(true);
                    // Appending puts the copy last, so every VIZSGALAT[last()] path in
                    // convertVehicleCore targets the copy and leaves the measured examination
                    // untouched.
                    Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK").AppendChild(node);

                    try
                    {
                        // Any exception from schema validation is swallowed, so this call cannot
                        // stop the merge.
                        Worksheet.Validate(null);
                    }
                    catch
                    {
                        ;
                    }

                    // duplikált VIZSGALAT node MERESEK elemének törlése
                    XmlNode vizsgalatNode = Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK");
                    vizsgalatNode.ParentNode.RemoveChild(vizsgalatNode);

                    // When the conversion changed nothing, the copy differs from the previous
                    // examination only by its missing MERESEK, so it is removed again.
                    if (!convertVehicleCore(Kokir_Vehicle.SelectSingleNode("kokirmeroxmljarmuvalasz/jarmu"), Worksheet))
                    {
                        vizsgalatNode = Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]");
                        vizsgalatNode.ParentNode.RemoveChild(vizsgalatNode);
                    }
                    else
                    {
                        insert = true;
                    }
                }
                else
                {
                    // Without measurements, the vehicle data go straight into the last VIZSGALAT;
                    // VIZSGALATOK and VIZSGALAT are created first when absent.
                    XmlNode Vizsgalatok = Worksheet.DocumentElement.SelectSingleNode("VIZSGALATOK");
                    if (Vizsgalatok == null)
                    {
                        Vizsgalatok = Worksheet.CreateElement("VIZSGALATOK");
                        Worksheet.DocumentElement.AppendChild(Vizsgalatok);
                    }

                    XmlNode Vizsgalat = Vizsgalatok.SelectSingleNode("VIZSGALAT[last()]");
                    if (Vizsgalat == null)
                    {
                        Vizsgalat = Worksheet.CreateElement("VIZSGALAT");
                        Vizsgalatok.AppendChild(Vizsgalat);
                    }

                    if (convertVehicleCore(Kokir_Vehicle.SelectSingleNode("kokirmeroxmljarmuvalasz/jarmu"), Worksheet))
                    {
                        insert = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The case number is read again with a null check, since its absence may be what
                // caused the failure.
                XmlNode ugyszamNode = Kokir_Vehicle.SelectSingleNode("kokirmeroxmljarmuvalasz/azon/ugyszam");
                Log.Add("[Hiba a KÖKIR járműadatok áttöltése közben. Ügyszám: {0}.", ugyszamNode != null ? ugyszamNode.InnerText : "");
                Log.Add(ex);
                insert = false;
            }

            try
            {
                // The temp copies are written whether the merge succeeded or failed; any I/O error
                // here is ignored and does not change the result.
                if (!Directory.Exists(App.ExeDir + "\\temp"))
                {
                    Directory.CreateDirectory(App.ExeDir + "\\temp");
                }

                Worksheet.Save(App.ExeDir + "\\temp\\be_ws.xml");
                Kokir_Vehicle.Save(App.ExeDir + "\\temp\\be_kk.xml");
            }
            catch
            {
                ;
            }

            return insert;
        }

        /// <summary>
        /// Maps a worksheet value to its measurement-request form according to TIPUS; any other
        /// TIPUS, including the empty one, returns the value unchanged.
        /// </summary>
        private string convertValueToKokir(string ConverterType, String Value)
        {
            string newValue = Value;
            // Qualification texts become codes; any other text, including empty or null, becomes
            // "1", the same code as "Alkalmatlan".
            if (ConverterType == "MINOSITES")
            {
                switch (Value)
                {
                    case "Alkalmas":
                        newValue = "0";
                        break;
                    case "Alkalmatlan":
                        newValue = "1";
                        break;
                    case "Korlátozottan alkalmas":
                        newValue = "2";
                        break;
                    case "Minősítés nem szükséges":
                        newValue = "8";
                        break;
                    default:
                        newValue = "1";
                        break;
                }

            }
            // Inspection results are compared case-insensitively and mapped to codes: "true" and
            // "1" give "0", "false" and "0" give "1", "2" gives "9", and anything else gives "1".
            if (ConverterType == "SZEMREVETELEZES")
            {
                switch (Value.ToLower())
                {
                    case "true":
                        newValue = "0";
                        break;
                    case "1":
                        newValue = "0";
                        break;
                    case "false":
                        newValue = "1";
                        break;
                    case "0":
                        newValue = "1";
                        break;
                    case "2":
                        newValue = "9";
                        break;
                    default:
                        newValue = "1";
                        break;
                }
            }
            // An axle name is turned back into its Szotar ID; an unknown name gives an empty
            // string, which writeNode still writes.
            if (ConverterType == "TENGELY")
            {
                if (tengelyWorksheetSzotar.ContainsKey(Value))
                {
                    newValue = tengelyWorksheetSzotar[Value];
                }
                else
                {
                    newValue = "";
                }
            }
            // Only the decimal separator changes; for example, "3,75" becomes "3.75".
            if (ConverterType == "FLOAT")
            {
                newValue = Value.Replace(',', '.');
            }
            return newValue;
        }

        /// <summary>
        /// Applies each selected rule from the worksheet to the measurement request. The source is
        /// read through XmlNode.Value, so it carries text when FORRAS selects an attribute. An
        /// element gives null, which writeNode refuses unless the converter turns it into text.
        /// Nothing is reported back to the caller.
        /// </summary>
        private void writeNodeListKokir(XmlNode WorksheetNode, XmlExtendedDocument KokirDoc, string ConvertQueryXPath, string KokirBasePath)
        {
            if (WorksheetNode == null || KokirDoc == null || ConvertQueryXPath == null || KokirBasePath == null)
            {
                return;
            }
            XmlNodeList konvNodeLista = KokirConv.SelectNodes(ConvertQueryXPath);

            foreach (XmlNode konvNode in konvNodeLista)
            {
                if (konvNode.Attributes["FORRAS"].Value != null && konvNode.Attributes["CEL"].Value != null)
                {
                    string convType = "";
                    if (konvNode.Attributes["TIPUS"] != null)
                    {
                        convType = konvNode.Attributes["TIPUS"].Value;
                    }
                    XmlNode sourceNode = WorksheetNode.SelectSingleNode(konvNode.Attributes["FORRAS"].Value);
                    if (sourceNode != null)
                    {
                        writeNode(KokirDoc, KokirBasePath + konvNode.Attributes["CEL"].Value, convertValueToKokir(convType, sourceNode.Value));
                    }
                }
            }
        }

        private void writeNodeHibaListKokir(XmlNode WorksheetNode, XmlExtendedDocument KokirDoc, string ConvertQueryXPath, string KokirBasePath)
        {
            if (WorksheetNode == null || KokirDoc == null || ConvertQueryXPath == null || KokirBasePath == null)
            {
                return;
            }
            XmlNodeList konvNodeLista = KokirConv.SelectNodes(ConvertQueryXPath);

            if (konvNodeLista.Count == 0)
            {
                return;
            }
            string path = konvNodeLista.Item(0).Attributes["FORRAS"].Value;
            // Adding 4 (the length of "HIBA") to the position of "HIBA[]" keeps the text through
            // "HIBA", so "X/HIBA[]/@Y" becomes "X/HIBA"; every rule in the group runs as many
            // times as the first rule's list has entries.
            path = path.Remove(path.IndexOf("HIBA[]") + 4);

            int count = WorksheetNode.SelectNodes(path).Count;
            for (int i = 1; i <= count; i++)
            {
                foreach (XmlNode konvNode in konvNodeLista)
                {
                    if (konvNode.Attributes["FORRAS"].Value != null && konvNode.Attributes["CEL"].Value != null)
                    {
                        string convType = "";
                        if (konvNode.Attributes["TIPUS"] != null && konvNode.Attributes["TIPUS"].Value != null)
                        {
                            convType = konvNode.Attributes["TIPUS"].Value;
                        }

                        string readPath = konvNode.Attributes["FORRAS"].Value;
                        readPath = readPath.Replace("HIBA[]", "HIBA[" + i.ToString() + "]");

                        string writePath = KokirBasePath + konvNode.Attributes["CEL"].Value;
                        writePath = writePath.Replace("hibakod[]", "hibakod[" + i.ToString() + "]");

                        XmlNode sourceNode = WorksheetNode.SelectSingleNode(readPath);
                        // An entry lacking the source attribute is skipped, so that target field
                        // is not created for that entry.
                        if (sourceNode != null && sourceNode.Value != null)
                        {
                            string value = sourceNode.Value;
                            writeNode(KokirDoc, writePath, convertValueToKokir(convType, value));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same per-entry scheme as writeNodeHibaListKokir, for axles. The first rule's
        /// FORRAS, cut after "TENGELY", counts the worksheet axles, and "TENGELY[i]" in the source
        /// pairs with "tengely[i]" in the target, so the i-th worksheet axle fills the i-th request
        /// axle.
        /// </summary>
        private void writeNodeTengelyListKokir(XmlNode WorksheetNode, XmlExtendedDocument KokirDoc, string ConvertQueryXPath, string KokirBasePath)
        {
            if (WorksheetNode == null || KokirDoc == null || ConvertQueryXPath == null || KokirBasePath == null)
            {
                return;
            }
            XmlNodeList konvNodeLista = KokirConv.SelectNodes(ConvertQueryXPath);

            if (konvNodeLista.Count == 0)
            {
                return;
            }
            string path = konvNodeLista.Item(0).Attributes["FORRAS"].Value;
            // Adding 7 (the length of "TENGELY") keeps the path through "TENGELY", so
            // "Z/TENGELY[]/@W" becomes "Z/TENGELY".
            path = path.Remove(path.IndexOf("TENGELY[]") + 7);

            int count = WorksheetNode.SelectNodes(path).Count;
            for (int i = 1; i <= count; i++)
            {
                foreach (XmlNode konvNode in konvNodeLista)
                {
                    if (konvNode.Attributes["FORRAS"].Value != null && konvNode.Attributes["CEL"].Value != null)
                    {
                        string convType = "";
                        if (konvNode.Attributes["TIPUS"] != null && konvNode.Attributes["TIPUS"].Value != null)
                        {
                            convType = konvNode.Attributes["TIPUS"].Value;
                        }

                        string readPath = konvNode.Attributes["FORRAS"].Value;
                        readPath = readPath.Replace("TENGELY[]", "TENGELY[" + i.ToString() + "]");

                        string writePath = KokirBasePath + konvNode.Attributes["CEL"].Value;
                        writePath = writePath.Replace("tengely[]", "tengely[" + i.ToString() + "]");

                        XmlNode sourceNode = WorksheetNode.SelectSingleNode(readPath);
                        if (sourceNode != null && sourceNode.Value != null)
                        {
                            string value = sourceNode.Value;
                            writeNode(KokirDoc, writePath, convertValueToKokir(convType, value));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adjusts the emission part after its rules have been copied. WorksheetToMeasure calls
        /// this before writeMissingKokirEmissionSecondFuelNode, so for dual-fuel vehicles the
        /// adjusted emisszio element is the one that gets duplicated.
        /// </summary>
        private void writeMissingKokirEmissionNodes(XmlExtendedDocument kokirMeasure)
        {
            if (kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio/fustoles") == null)
            {
                // Ha a füstölés elem nem létezik, akkor töröljük az alábbi elemeket
                // leszabályozási fordulatszám
                XmlNode node = kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio/leszabalyozasiford");
                if (node != null)
                {
                    node.ParentNode.RemoveChild(node);
                }
                // tartási idő
                node = kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio/tartasiido");
                if (node != null)
                {
                    node.ParentNode.RemoveChild(node);
                }
                // leszabályozási fordulat ideje
                node = kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio/leszabfordido");
                if (node != null)
                {
                    node.ParentNode.RemoveChild(node);
                }
            }
            else
            {
                // Ha a füstölés elem létezik, akkor töröljük az emelt üresjárati fordulatszám elemet
                XmlNode node = kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio/emelturesjaratiford");
                if (node != null)
                {
                    node.ParentNode.RemoveChild(node);
                }
            }

            // Ha létezik az olajhőmérséklet, de nincs masmodon attribútuma, akkor false értékkel létrehozzuk
            if (kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio/olajhomerseklet") != null && kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio/olajhomerseklet/@masmodon") == null)
            {
                writeNode(kokirMeasure, "kokirmeroxmlmereskeres/mnvizsgalat/emisszio/olajhomerseklet/@masmodon", "false");
            }

            // Ha létezik a zárásszög, de nincs masmodon attribútuma, akkor false értékkel létrehozzuk
            if (kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio/zarasszog") != null && kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio/zarasszog/@masmodon") == null)
            {
                writeNode(kokirMeasure, "kokirmeroxmlmereskeres/mnvizsgalat/emisszio/zarasszog/@masmodon", "false");
            }

            // Létrehozzuk a határértékek node-ot ha nem létezik
            kokirMeasure.AddNodeWithPath("kokirmeroxmlmereskeres/mnvizsgalat/emisszio/hatarertekek");

            // Létrehozzuk az OBD-s vizsgálat node-ot és beírjuk a dolgokat
            XmlElement obdsvzg = kokirMeasure.AddNodeWithPath("kokirmeroxmlmereskeres/mnvizsgalat/emisszio/obdsvizsgalat") as XmlElement;
            // obdsvizsgalat records only whether the rules produced an obd element: "1" if one is
            // present and "0" if not.
            if (kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio/obd") == null)
            {
                obdsvzg.InnerText = "0";
            }
            else
            {
                obdsvzg.InnerText = "1";
            }
        }

        /// <summary>
        /// For the dual-fuel codes listed, the single emisszio element is split into two, tagged
        /// with the primary and secondary fuel codes; for example, "04415" puts "04402" on the
        /// first and "04405" on the second. A code not listed leaves both variables equal, and
        /// nothing changes.
        /// </summary>
        private void writeMissingKokirEmissionSecondFuelNode(string uzemanyag, XmlExtendedDocument kokirMeasure)
        {
            // Hibrid üzemanyagok esetén elsődleges és másodlagos üzemanyag kódja
            string elsodlegesUzemanyagKod = uzemanyag;
            string masodlagosUzemanyagKod = uzemanyag;

            if (uzemanyag == "04406" || uzemanyag == "04422")
            {
                elsodlegesUzemanyagKod = "04402";
                masodlagosUzemanyagKod = "04404";
            }
            if (uzemanyag == "04407" || uzemanyag == "04423")
            {
                elsodlegesUzemanyagKod = "04403";
                masodlagosUzemanyagKod = "04405";
            }
            if (uzemanyag == "04415")
            {
                elsodlegesUzemanyagKod = "04402";
                masodlagosUzemanyagKod = "04405";
            }
            if (uzemanyag == "04416")
            {
                elsodlegesUzemanyagKod = "04402";
                masodlagosUzemanyagKod = "04408";
            }
            if (uzemanyag == "04417")
            {
                elsodlegesUzemanyagKod = "04403";
                masodlagosUzemanyagKod = "04404";
            }
            if (uzemanyag == "04420")
            {
                elsodlegesUzemanyagKod = "04402";
                masodlagosUzemanyagKod = "04410";
            }
            if (uzemanyag == "04421")
            {
                elsodlegesUzemanyagKod = "04403";
                masodlagosUzemanyagKod = "04410";
            }
            if (uzemanyag == "04425")
            {
                elsodlegesUzemanyagKod = "04403";
                masodlagosUzemanyagKod = "04418";
            }

            // Ha eltérnek az üzemanyag kódjai, akkor a már meglévő kokirmeroxmlmereskeres/mnvizsgalat/emisszio node-ból készítünk még egyet
            if (elsodlegesUzemanyagKod != masodlagosUzemanyagKod)
            {
                XmlNode node1 = kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio");
                // The deep copy carries every child of the adjusted emisszio; that element must
                // already have an uzemanyagid attribute for the two assignments below.
                XmlNode node2 = kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio").CloneNode(true);
                kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat").InsertAfter(node2, node1);
                node1.Attributes["uzemanyagid"].Value = elsodlegesUzemanyagKod;
                node2.Attributes["uzemanyagid"].Value = masodlagosUzemanyagKod;

                // Only "04407" gets this step, not "04423", which splits into the same fuel pair:
                // the second emisszio gains szekunderlevego and erzekelok inspection entries when
                // they are missing.
                if (uzemanyag == "04407")
                {
                    XmlNode szemrevetelezes = kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio[2]/szemrevetelezes/kipufogovisszavezeto");

                    if (kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio[2]/szemrevetelezes/szekunderlevego") == null)
                    {
                        XmlNode elem = kokirMeasure.CreateElement("szekunderlevego");
                        // The new element copies the children of kipufogovisszavezeto, which must
                        // include minositesid; that child is then set to "0", the code MINOSITES
                        // gives for "Alkalmas".
                        elem.InnerXml = szemrevetelezes.InnerXml;
                        elem.SelectSingleNode("minositesid").InnerXml = "0";
                        // Each new element goes directly after kipufogovisszavezeto, so when both
                        // are added, erzekelok ends up before szekunderlevego.
                        szemrevetelezes.ParentNode.InsertAfter(elem, szemrevetelezes);
                    }

                    if (kokirMeasure.SelectSingleNode("kokirmeroxmlmereskeres/mnvizsgalat/emisszio[2]/szemrevetelezes/erzekelok") == null)
                    {
                        XmlNode elem = kokirMeasure.CreateElement("erzekelok");
                        elem.InnerXml = szemrevetelezes.InnerXml;
                        elem.SelectSingleNode("minositesid").InnerXml = "0";
                        szemrevetelezes.ParentNode.InsertAfter(elem, szemrevetelezes);
                    }
                }
            }
        }
        
        /// <summary>
        /// Each added fekeroertekeles gets ertek "0" and minositesid "0", the MINOSITES code for
        /// "Alkalmas"; axles without eft, or already evaluated, are left alone.
        /// </summary>
        private void writeMissingKokirEFTBrakeNodes(XmlExtendedDocument kokirMeasure)
        {
            // Azon tengelyeknél, ahol létezik az eft elem, de nincs fékerő-értékelés, alkalmas minősítéssel hozzáadjuk
            foreach (XmlExtendedElement tengely in kokirMeasure.SelectNodes("kokirmeroxmlmereskeres/mnvizsgalat/kerekfekero/tengelyek/tengely"))
            {
                if (tengely.SelectSingleNode("eft") != null && tengely.SelectSingleNode("eft/fekeroertekeles") == null)
                {
                    XmlElement fekerertekeles = tengely.AddNodeWithPath("eft/fekeroertekeles/ertek", "0") as XmlElement;
                    fekerertekeles.InnerText = "0";

                    XmlElement minositesid = tengely.AddNodeWithPath("eft/fekeroertekeles/minositesid", convertValueToKokir("MINOSITES", "Alkalmas")) as XmlElement;
                    minositesid.InnerText = convertValueToKokir("MINOSITES", "Alkalmas");
                }
            }
        }

        /// <summary>
        /// The added code is "8", which MINOSITES gives for "Minősítés nem szükséges"; the wildcard
        /// step matches elteres under any child of a rogzitofek tengely element.
        /// </summary>
        private void writeMissingKokirHandBrakeDifferenceQualificatonNodes(XmlExtendedDocument kokirMeasure)
        {
            // Rögzítőfék tengelyeknél az eltérés minősítésénél ha hiányzik a kód, akkor hozzá kell adni
            foreach (XmlExtendedElement fekKulonbsegNode in kokirMeasure.SelectNodes("kokirmeroxmlmereskeres/mnvizsgalat/rogzitofek/tengelyek/tengely/*/elteres"))
            {
                if (fekKulonbsegNode.SelectSingleNode("minositesid") == null)
                {
                    // A minősítés nem szükséges kód beírása
                    XmlElement minositesid = fekKulonbsegNode.AddNodeWithPath("minositesid", convertValueToKokir("MINOSITES", "Minősítés nem szükséges")) as XmlElement;
                    minositesid.InnerText = convertValueToKokir("MINOSITES", "Minősítés nem szükséges");
                }
            }
        }

        /// <summary>
        /// Builds a new measurement request from the worksheet: first the identifiers, then, for
        /// each measurement kind, the last qualifying MERES copied through its rule groups and
        /// fix-up steps, and finally photos and the collected MEGJEGYZES texts. The worksheet
        /// passed in is modified too, because each used measurement and photo is marked MERES_TIPUS
        /// "Hatósági". An exception returns the request built so far, and both documents are saved
        /// to the temp folder in every case.
        /// </summary>
        public XmlExtendedDocument WorksheetToMeasure(XmlExtendedDocument worksheet)
        {
            XmlExtendedDocument KokirMeasure = new XmlExtendedDocument();

            try
            {
                // sdid is written from KokirModul.ELDATO_ID; the temp copy saved in the finally
                // block has that value replaced.
                writeNode(KokirMeasure, "kokirmeroxmlmereskeres/sdid", KokirModul.ELDATO_ID);

                // Ügyszám beirása
                if (worksheet.SelectSingleNode("MUNKALAP/@KOKIR_UGYSZAM") != null)
                {
                    writeNode(KokirMeasure, "kokirmeroxmlmereskeres/azon/ugyszam", worksheet.SelectSingleNode("MUNKALAP/@KOKIR_UGYSZAM").Value);
                }

                if (worksheet.SelectSingleNode("MUNKALAP/@FOGADASID") != null)
                {
                    writeNode(KokirMeasure, "kokirmeroxmlmereskeres/azon/fogadasid", worksheet.SelectSingleNode("MUNKALAP/@FOGADASID").Value);
                }

                // Emisszió
                XmlNode Merestetel;
                string Megjegyzes = "";

                // The parentheses make [last()] pick the last match in document order across every
                // VIZSGALAT. A MERES without MERES_TIPUS never matches, because != against a
                // missing attribute is false in XPath.
                Merestetel = worksheet.SelectSingleNode("(MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/ZOLDKARTYA/MERES[@MERES_TIPUS != 'Diagnosztika'])[last()]");
                if (Merestetel != null)
                {
                    // Marking the measurement changes the caller's worksheet, and the mark is
                    // included in the worksheet copy saved to temp.
                    Merestetel.Attributes["MERES_TIPUS"].Value = "Hatósági";
                    writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésEmisszió']", "kokirmeroxmlmereskeres/");
                    writeNodeHibaListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésEmisszióHibakod']", "kokirmeroxmlmereskeres/");
                    // The fix-ups run after both emission rule groups, so they see the elements
                    // those rules created.
                    writeMissingKokirEmissionNodes(KokirMeasure);

                    // Four ParentNode steps lead from MERES through ZOLDKARTYA, MUSZAKI_VIZSGA and
                    // MERESEK to its VIZSGALAT, so the fuel code comes from the same examination
                    // as the measurement.
                    writeMissingKokirEmissionSecondFuelNode((Merestetel.ParentNode.ParentNode.ParentNode.ParentNode as XmlExtendedElement).GetAttributeValue("JARMU/MOTOR/@UZEMANYAG_KOD"), KokirMeasure);

                    if (Merestetel.Attributes["MEGJEGYZES"] != null && !string.IsNullOrWhiteSpace(Merestetel.Attributes["MEGJEGYZES"].Value))
                    {
                        // Notes from the measurements are joined with single spaces; "A" and then
                        // "B" gives "A B".
                        Megjegyzes = Megjegyzes + (string.IsNullOrWhiteSpace(Megjegyzes) ? "" : " ") + Merestetel.Attributes["MEGJEGYZES"].Value;
                    }
                }

                // Lengéscsillapító
                Merestetel = worksheet.SelectSingleNode("(MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/LENGESCSILLAPITO/MERES[@MERES_TIPUS != 'Diagnosztika'])[last()]");
                if(Merestetel != null)
                {
                    Merestetel.Attributes["MERES_TIPUS"].Value = "Hatósági";
                    // Axle values are copied first, so the scaling below finds the
                    // statikusterheles elements the rules created.
                    writeNodeTengelyListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésLengésTengely']", "kokirmeroxmlmereskeres/");

                    // A statikus tengelyterheléseket felszorozzuk a g gravitációs gyorsulással
                    foreach (XmlNode tengelyNode in KokirMeasure.SelectNodes("kokirmeroxmlmereskeres/mnvizsgalat/lengescsillapitas/tengelyek/tengely"))
                    {
                        try
                        {
                            // Both sides are parsed before either is written, so a decimal or
                            // missing load on one side throws and leaves both sides of that axle
                            // unchanged.
                            int statikusterhelesBal = Convert.ToInt32(tengelyNode.SelectSingleNode("bal/statikusterheles").InnerText);
                            int statikusterhelesJobb = Convert.ToInt32(tengelyNode.SelectSingleNode("jobb/statikusterheles").InnerText);
                            // "F0" rounds to a whole number: 500 × 9.80665 = 4903.325, written as
                            // "4903".
                            tengelyNode.SelectSingleNode("bal/statikusterheles").InnerText = (statikusterhelesBal * g).ToString("F0");
                            tengelyNode.SelectSingleNode("jobb/statikusterheles").InnerText = (statikusterhelesJobb * g).ToString("F0");
                        }
                        catch
                        {
                            ;
                        }
                    }

                    if (Merestetel.Attributes["MEGJEGYZES"] != null && !string.IsNullOrWhiteSpace(Merestetel.Attributes["MEGJEGYZES"].Value))
                    {
                        Megjegyzes = Megjegyzes + (string.IsNullOrWhiteSpace(Megjegyzes) ? "" : " ") + Merestetel.Attributes["MEGJEGYZES"].Value;
                    }
                }

                // Fék gépkocsi
                Merestetel = worksheet.SelectSingleNode("(MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/FEK/MERES[@MERES_TIPUS != 'Diagnosztika'])[last()]");
                // Only a FEK measurement with a GEPKOCSI child takes this branch. Its MERESI_MOD
                // selects the rule groups; a mode matching none of the four cases copies nothing,
                // but its MEGJEGYZES is still collected.
                if (Merestetel != null && Merestetel.SelectSingleNode("GEPKOCSI") != null)
                {
                    string mod = Merestetel.SelectSingleNode("GEPKOCSI/@MERESI_MOD").Value;
                    if (mod == "Lassulás")
                    {
                        Merestetel.Attributes["MERES_TIPUS"].Value = "Hatósági";

                        // Lassulás uses the deceleration groups plus the mode-independent service
                        // brake and parking brake groups.
                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésÜzemiFékLassulás']", "kokirmeroxmlmereskeres/");
                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésÜzemiFék']", "kokirmeroxmlmereskeres/");

                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésRögzítőFékLassulás']", "kokirmeroxmlmereskeres/");
                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésRögzítőFék']", "kokirmeroxmlmereskeres/");

                        // The eft fix-up runs only for Lassulás and EFT/FT, while the elteres
                        // fix-up runs for all four handled modes.
                        writeMissingKokirEFTBrakeNodes(KokirMeasure);
                        writeMissingKokirHandBrakeDifferenceQualificatonNodes(KokirMeasure);
                    }
                    if (mod == "EFT" || mod == "FT")
                    {
                        Merestetel.Attributes["MERES_TIPUS"].Value = "Hatósági";

                        // EFT and FT share one branch: per-axle and whole-vehicle groups for both
                        // brakes, plus the MérésOktatóFék group.
                        writeNodeTengelyListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésÜzemiFékTengely']", "kokirmeroxmlmereskeres/");
                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésÜzemiFék']", "kokirmeroxmlmereskeres/");

                        writeNodeTengelyListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésRögzítőFékTengely']", "kokirmeroxmlmereskeres/");
                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésRögzítőFék']", "kokirmeroxmlmereskeres/");

                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésOktatóFék']", "kokirmeroxmlmereskeres/");

                        writeMissingKokirEFTBrakeNodes(KokirMeasure);
                        writeMissingKokirHandBrakeDifferenceQualificatonNodes(KokirMeasure);
                    }
                    // Munkapont uses its own per-axle and whole-vehicle groups and runs only the
                    // elteres fix-up.
                    if (mod == "Munkapont")
                    {
                        Merestetel.Attributes["MERES_TIPUS"].Value = "Hatósági";

                        writeNodeTengelyListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésMunkapontÜzemiFékTengely']", "kokirmeroxmlmereskeres/");
                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésMunkapontÜzemiFék']", "kokirmeroxmlmereskeres/");

                        writeNodeTengelyListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésMunkapontRögzítőFékTengely']", "kokirmeroxmlmereskeres/");
                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésMunkapontRögzítőFék']", "kokirmeroxmlmereskeres/");

                        writeMissingKokirHandBrakeDifferenceQualificatonNodes(KokirMeasure);
                    }
                    // Any mode beginning with "Egyéb" takes the Egyéb groups.
                    if (mod.StartsWith("Egyéb"))
                    {
                        Merestetel.Attributes["MERES_TIPUS"].Value = "Hatósági";

                        writeNodeTengelyListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésEgyébÜzemiFékTengely']", "kokirmeroxmlmereskeres/");
                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésEgyébÜzemiFék']", "kokirmeroxmlmereskeres/");

                        writeNodeTengelyListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésEgyébRögzítőFékTengely']", "kokirmeroxmlmereskeres/");
                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésEgyébRögzítőFék']", "kokirmeroxmlmereskeres/");

                        writeMissingKokirHandBrakeDifferenceQualificatonNodes(KokirMeasure);
                    }
                    if (Merestetel.Attributes["MEGJEGYZES"] != null && !string.IsNullOrWhiteSpace(Merestetel.Attributes["MEGJEGYZES"].Value))
                    {
                        Megjegyzes = Megjegyzes + (string.IsNullOrWhiteSpace(Megjegyzes) ? "" : " ") + Merestetel.Attributes["MEGJEGYZES"].Value;
                    }
                }

                // OBFCM
                Merestetel = worksheet.SelectSingleNode("(MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/OBFCM/MERES[@MERES_TIPUS != 'Diagnosztika'])[last()]");
                // The consent flag is read from the last examination: five steps up from MERES
                // reach VIZSGALATOK, then the path continues to VIZSGALAT[last()]/ADATOK. No OBFCM
                // note is added to MEGJEGYZES.
                if (Merestetel != null && Merestetel.GetValueAsBoolean("../../../../../VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/OBFCM/@HOZZAJARULAS"))
                {
                    Merestetel.Attributes["MERES_TIPUS"].Value = "Hatósági";
                    writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésObfcm']", "kokirmeroxmlmereskeres/");
                }
                
                // Fék motorkerékpár
                Merestetel = worksheet.SelectSingleNode("(MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/FEK/MERES[@MERES_TIPUS != 'Diagnosztika'])[last()]");
                // The same FEK measurement is selected again; one with a MOTORKEREKPAR child takes
                // this branch, where Lassulás and Munkapont are the handled modes.
                if (Merestetel != null && Merestetel.SelectSingleNode("MOTORKEREKPAR") != null)
                {
                    string mod = Merestetel.SelectSingleNode("MOTORKEREKPAR/@MERESI_MOD").Value;
                    if (mod == "Lassulás")
                    {
                        Merestetel.Attributes["MERES_TIPUS"].Value = "Hatósági";

                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésMotorkerékpárFékLassulás']", "kokirmeroxmlmereskeres/");
                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésMotorkerékpárFék']", "kokirmeroxmlmereskeres/");
                    }
                    if (mod == "Munkapont")
                    {
                        Merestetel.Attributes["MERES_TIPUS"].Value = "Hatósági";

                        writeNodeListKokir(Merestetel, KokirMeasure, "KOKIRCONV/MERES/TETEL[@CSOPORT='MérésMotorkerékpárFék']", "kokirmeroxmlmereskeres/");
                    }
                    if (Merestetel.Attributes["MEGJEGYZES"] != null && !string.IsNullOrWhiteSpace(Merestetel.Attributes["MEGJEGYZES"].Value))
                    {
                        Megjegyzes = Megjegyzes + (string.IsNullOrWhiteSpace(Megjegyzes) ? "" : " ") + Merestetel.Attributes["MEGJEGYZES"].Value;
                    }
                }

                // Fék képek
                bool foto = false;

                Merestetel = worksheet.SelectSingleNode("(MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/FEK/MERES[@MERES_TIPUS != 'Diagnosztika'])[last()]");
                if (Merestetel != null)
                {
                    XmlNode img = worksheet.SelectSingleNode("(MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/*/FOTOK/FOTO[starts-with(@SZOVEG, 'Fék')])[last()]");
                    if (img != null)
                    {
                        ((XmlExtendedElement)img).AddNodeWithPath("@MERES_TIPUS", "Hatósági");
                        
                        // The image content comes from the FOTO's KEP attribute, and the new kep
                        // element gets tipus "96".
                        XmlExtendedElement kep = (XmlExtendedElement)KokirMeasure.AddNodeWithPath("kokirmeroxmlmereskeres/kepek/kep[new()]");
                        kep.InnerText = img.Attributes["KEP"].Value;
                        kep.AddNodeWithPath("@tipus", "96");

                        foto = true;
                    }
                }

                // Emisszió képek
                Merestetel = worksheet.SelectSingleNode("(MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/ZOLDKARTYA/MERES[@MERES_TIPUS != 'Diagnosztika'])[last()]");
                if (Merestetel != null)
                {
                    // The emission photo is skipped only when frmMain.SkipEmiPhoto is set and a
                    // brake photo was already added; in every other case it is looked for.
                    if (!frmMain.SkipEmiPhoto || !foto)
                    {
                        // FOTOK is taken from the MUSZAKI_VIZSGA that holds the selected emission
                        // measurement, so the photo comes from the same examination.
                        XmlNode fotok = Merestetel.ParentNode.ParentNode.SelectSingleNode("FOTOK");

                        if (fotok != null)
                        {
                            // Only a FOTO with SZOVEG "Emissziómérés" and a MERES_TIPUS other than
                            // "Diagnosztika" qualifies; a FOTO without MERES_TIPUS is not taken.
                            XmlNode kep = fotok.SelectSingleNode("(FOTO[@SZOVEG='Emissziómérés' and @MERES_TIPUS != 'Diagnosztika'])[last()]");
                            if (kep != null)
                            {
                                ((XmlExtendedElement)kep).AddNodeWithPath("@MERES_TIPUS", "Hatósági");

                                XmlExtendedElement kep_elem = (XmlExtendedElement)KokirMeasure.AddNodeWithPath("kokirmeroxmlmereskeres/kepek/kep[new()]");
                                kep_elem.InnerText = kep.Attributes["KEP"].Value;
                                kep_elem.AddNodeWithPath("@tipus", "95");
                            }
                        }
                    }
                }

                // Megjegyzés
                if (Megjegyzes != null && !string.IsNullOrWhiteSpace(Megjegyzes))
                {
                    // The note element is created only when at least one measurement contributed
                    // non-blank text.
                    writeNode(KokirMeasure, "kokirmeroxmlmereskeres/megjegyzes", Megjegyzes);
                }

                return KokirMeasure;
            }
            catch
            {
                // A failure anywhere returns the partly built request; no exception reaches the
                // caller.
                return KokirMeasure;
            }
            finally
            {
                // Runs on both paths. The worksheet, with its new Hatósági marks, is saved to
                // ki_ws.xml, and the request text, with the ELDATO_ID value replaced by fixed
                // marker text, is written to ki_kk.xml. The returned document keeps the real
                // value, and any error here is ignored.
                try
                {
                    string kokirStr = KokirMeasure.OuterXml;
                    string worksheetStr = worksheet.OuterXml;

                    kokirStr = kokirStr.Replace(KokirModul.ELDATO_ID, "eldato_sdid_placeholder");

                    if (!Directory.Exists(App.ExeDir + "\\temp"))
                    {
                        Directory.CreateDirectory(App.ExeDir + "\\temp");
                    }

                    worksheet.Save(App.ExeDir + "\\temp\\ki_ws.xml");
                    File.WriteAllText(App.ExeDir + "\\temp\\ki_kk.xml", kokirStr);
                }
                catch
                {
                    ;
                }
            }
        }
    }
}
