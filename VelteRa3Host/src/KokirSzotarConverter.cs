/*
 * Converts a dictionary response XML into a new XML document of named code lists. konvertal resets
 * the two document fields, then calls parMasolas once per source dictionary id, passing a map from
 * source child element names to target attribute names. Each call copies the matching szotar
 * entries into ELEM elements under the SZOTAR root. Vehicle category entries are enriched from a
 * database lookup, and brake limit curve entries have their packed binary curve rewritten as text.
 * A fixed measurement program list is added last, and the built document is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldaTo.DataBase;
using System.Xml;
using EldaTo.Toolbox;

namespace VelteRa3Host
{
    /// <summary>
    /// konvertal overwrites both fields, so running a second conversion on the same instance while
    /// one is in progress would mix their output.
    /// </summary>
    public class KokirSzotarConverter
    {
        /// <summary>
        /// Source document, only read from; set at the start of konvertal.
        /// </summary>
        XmlDocument kokirSzotarXML;
        /// <summary>
        /// Target document being built; each element and attribute added to it is created by this
        /// document, because XML nodes cannot be appended to a document that does not own them.
        /// </summary>
        XmlDocument sajatSzotarXML;

        /// <summary>
        /// Combines two bytes as a little-endian unsigned 16-bit value in the range 0 to 65535; lo
        /// 0xE8 and hi 0x03 give 3*256+232 = 1000.
        /// </summary>
        int bytesToInt(byte lo, byte hi )
        {
            return (hi * 256) + lo;
        }
        /// <summary>
        /// Rewrites the Base64 GORBE attribute of one curve row in place as readable text. Data is
        /// read as 14-byte records: byte 0 plus 64 gives a letter (1 becomes 'A'), byte 1 is
        /// skipped, and bytes 2 to 13 hold six little-endian values. Records are joined with ';'
        /// and the six values within a record with spaces.
        /// </summary>
        void HatarGorbeConvert(XmlNode hatarSor)
        {
            // Any failure, such as a missing GORBE or SZERVOS attribute, invalid Base64 or a
            // non-numeric SZERVOS, is swallowed. GORBE keeps its old value in that case, since it
            // is only assigned after the whole loop finishes.
            try
            {
                byte[] data = new byte[0];
                data = Convert.FromBase64String(hatarSor.Attributes["GORBE"].Value);
                int szervoElszt = 1;
                // A SZERVOS value above 1 divides the first, third and fifth values by 100;
                // otherwise all values are written unscaled.
                if ( Convert.ToInt32(hatarSor.Attributes["SZERVOS"].Value) > 1)
                {
                    szervoElszt = 100;
                }
                string gorbe = "";
                // Integer division drops a trailing partial record, so fewer than 14 bytes produce
                // an empty string.
                for (int i = 0; i < data.Length / 14; i++)
	            {
                    if (gorbe != "")
                    {
                        gorbe += ";";
                    }
                    gorbe += Convert.ToString(Convert.ToChar(data[i * 14] + 64)) + " ";

                    // Worked record: bytes 03 00 1A 04 with SZERVOS 2 start as "C 10.5 ", since
                    // 0x041A = 1050 and 1050/100 = 10.5. Double.ToString uses the current culture,
                    // so the decimal separator may be a comma.
                    gorbe += (Convert.ToDouble(bytesToInt( data[i * 14 +2], data[i*14+3 ]))/szervoElszt).ToString() + " ";
                    gorbe += Convert.ToDouble(bytesToInt(data[i * 14 + 4], data[i * 14 + 5])).ToString() + " ";
                    gorbe += (Convert.ToDouble(bytesToInt(data[i * 14 + 6], data[i * 14 + 7])) / szervoElszt).ToString() + " ";
                    gorbe += Convert.ToDouble(bytesToInt(data[i * 14 + 8], data[i * 14 + 9])).ToString() + " ";
                    gorbe += (Convert.ToDouble(bytesToInt(data[i * 14 + 10], data[i * 14 + 11])) / szervoElszt).ToString() + " ";
                    gorbe += Convert.ToDouble(bytesToInt(data[i * 14 + 12], data[i * 14 + 13])).ToString();
                }
                hatarSor.Attributes["GORBE"].Value = gorbe;

            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds limit attributes to one JARMUKATEGORIA ELEM by looking up the row with the same
        /// MEGNEVEZES in the database's ROOT/KAT data. The new attributes are created by
        /// sajatSzotarXML, the document that owns katSor.
        /// </summary>
        private void AppendJarmukategoriaInfo(XmlDocument xml, XmlNode katSor)
        {
            // Without a MEGNEVEZES value the element is left unchanged.
            if ( katSor == null || katSor.Attributes["MEGNEVEZES"] == null || katSor.Attributes["MEGNEVEZES"].Value == null  )
            {
                return;
            }
            string megnevezes = katSor.Attributes["MEGNEVEZES"].Value;
            // Names with a trailing G are looked up under their base category, so M1G shares the
            // M1 row; any other name is used as it is.
            switch (megnevezes)
            {
                case "M1G":
                    megnevezes = "M1";
                    break;
                case "M2G":
                    megnevezes = "M2";
                    break;
                case "M3G":
                    megnevezes = "M3";
                    break;
                case "N1G":
                    megnevezes = "N1";
                    break;
                case "N2G":
                    megnevezes = "N2";
                    break;
                case "N3G":
                    megnevezes = "N3";
                    break;
            }
            XmlNode sor;
            // The connection is closed in the finally block on every path out of the lookup,
            // including the early returns.
            IBaseX basex = DatabaseHost.CreateBaseX();
            try
            {
                // No matching row, or any exception from the query, returns early and leaves the
                // element without the extra attributes.
                sor = basex.QueryToXml("ROOT/KAT")[0].SelectSingleNode("KAT/SOR[@MEGNEVEZES='" + megnevezes + "']");
                if ( sor == null)
                {
                    return;
                }
            }
            catch
            {
                return;
            }
            finally
            {
                if (basex != null)
                {
                    basex.Close();
                }
            }
            // These reads are outside the try, so a matched row lacking any copied attribute other
            // than LSZE_ROGZ throws. That exception propagates through parMasolas and out of
            // konvertal.
            XmlAttribute attr;
            attr = sajatSzotarXML.CreateAttribute("LSZE");
            attr.Value = sor.Attributes["LSZE"].Value;
            katSor.Attributes.Append(attr);

            attr = sajatSzotarXML.CreateAttribute("LSZE_ROGZ");
            // LSZE_ROGZ falls back to "16" when the row does not have it.
            if (!sor.Exists("@LSZE_ROGZ" ) )
            {
                attr.Value = "16";
            }
            else
            {
                attr.Value = sor.Attributes["LSZE_ROGZ"].Value;
            }
            katSor.Attributes.Append(attr);

            attr = sajatSzotarXML.CreateAttribute("AE");
            attr.Value = sor.Attributes["AE"].Value;
            katSor.Attributes.Append(attr);

            attr = sajatSzotarXML.CreateAttribute("AE_ROGZ");
            attr.Value = sor.Attributes["AE_ROGZ"].Value;
            katSor.Attributes.Append(attr);

            attr = sajatSzotarXML.CreateAttribute("KTT");
            attr.Value = sor.Attributes["KTT"].Value;
            katSor.Attributes.Append(attr);

            attr = sajatSzotarXML.CreateAttribute("KTD");
            attr.Value = sor.Attributes["KTD"].Value;
            katSor.Attributes.Append(attr);

            attr = sajatSzotarXML.CreateAttribute("FFA1");
            attr.Value = sor.Attributes["FFA1"].Value;
            katSor.Attributes.Append(attr);

            attr = sajatSzotarXML.CreateAttribute("FFA2");
            attr.Value = sor.Attributes["FFA2"].Value;
            katSor.Attributes.Append(attr);

            attr = sajatSzotarXML.CreateAttribute("FFA3");
            attr.Value = sor.Attributes["FFA3"].Value;
            katSor.Attributes.Append(attr);

            attr = sajatSzotarXML.CreateAttribute("FFA4");
            attr.Value = sor.Attributes["FFA4"].Value;
            katSor.Attributes.Append(attr);

            attr = sajatSzotarXML.CreateAttribute("FFA5");
            attr.Value = sor.Attributes["FFA5"].Value;
            katSor.Attributes.Append(attr);

            // FFA6 is always written as "0", whatever the row holds.
            attr = sajatSzotarXML.CreateAttribute("FFA6");
            attr.Value = "0";
            katSor.Attributes.Append(attr);


            return;

        }



        /// <summary>
        /// Copies one source dictionary into the target document. When a szotar with the given id
        /// exists, an element named sajatSzotarNev carrying that ID is appended to the root. Each
        /// source elem then becomes an ELEM whose attributes come from child elements named by the
        /// keys of parok. A missing dictionary adds nothing, and the method returns true either
        /// way.
        /// </summary>
        private bool parMasolas( string  kokirSzotarID, string sajatSzotarNev , Dictionary<string, string> parok)
        {
            string celXpath = "kokirmeroxmlszotarvalasz/szotarak/szotar[@id='" + kokirSzotarID + "']";
            string sajatXpath = "SZOTAR/" + sajatSzotarNev;
            if (  kokirSzotarXML.SelectSingleNode(celXpath) != null )
            {
                XmlNode szotar = sajatSzotarXML.CreateNode(XmlNodeType.Element, sajatSzotarNev, "");
                XmlAttribute attr = sajatSzotarXML.CreateAttribute("ID");
                attr.Value = kokirSzotarID;
                szotar.Attributes.Append(attr);
                sajatSzotarXML.DocumentElement.AppendChild(szotar);
                celXpath += "/elem";
                sajatXpath += "/ELEM";
                foreach (XmlNode kokirelem in kokirSzotarXML.SelectNodes(celXpath))
                {
                    XmlNode elem = sajatSzotarXML.CreateNode(XmlNodeType.Element, "ELEM", "");
                    // Attributes are added in parok's order. Source children not named in parok
                    // are ignored, and a key with no matching child yields no attribute.
                    foreach (KeyValuePair<string, string> par in parok)
                    {
                        foreach (XmlNode parElem in kokirelem.ChildNodes)
                        {
                            if (parElem.Name == par.Key)
                            {
                                attr = sajatSzotarXML.CreateAttribute(par.Value);
                                attr.Value = parElem.InnerText;
                                // For TENGELY only the second character of the name is kept, so
                                // "A2" becomes "2"; a text of length 0 or 1 is kept whole.
                                if (sajatSzotarNev == "TENGELY" && par.Value == "MEGNEVEZES" )
                                {
                                    if ( parElem.InnerText != null && parElem.InnerText.Length > 1 )
                                    {
                                        attr.Value = parElem.InnerText.Substring(1, 1);
                                    }                                    
                                }

                                elem.Attributes.Append(attr);
                            }
                        }
                    }
                    // Category enrichment runs once per element and creates a new database
                    // connection each time.
                    if (sajatSzotarNev == "JARMUKATEGORIA")
                    {
                        AppendJarmukategoriaInfo( sajatSzotarXML, elem );
                    }
                    szotar.AppendChild(elem);
                    // The curve is converted after the element has been appended.
                    // HatarGorbeConvert reads the GORBE and SZERVOS attributes set in the loop
                    // above, so both need entries in parok.
                    if (sajatSzotarNev == "FEKHATARGORBE")
                    {
                        HatarGorbeConvert(elem);
                    }
                    szotar.AppendChild(elem);
                }

            }

            return true;
        }

        /// <summary>
        /// Adds a MERESI_PROGRAM list of eight fixed ELEM rows, each with ID, MEGNEVEZES and
        /// LEIRAS, under the given element. This happens only when no such list exists yet; an
        /// existing list is left untouched, so repeated calls do not duplicate rows.
        /// </summary>
        public static void insertMeresiProgramok( XmlElement szotar )
        {
            XmlElement meresiSzotar = szotar.SelectSingleNode("MERESI_PROGRAM") as System.Xml.XmlElement;
            if ( meresiSzotar == null )
            {
                meresiSzotar = szotar.AddElement("MERESI_PROGRAM");
                // Rows are written in list order, not ID order, so ID 7 comes between IDs 4 and 5.
                foreach (var adat in new List<List<string>>  {
                        new List<string>
                        {
                            "1",
                            "B1",
                            "Hagyományos, benzinmotoros jármű vizsgálata"
                        },
                        new List<string>
                        {
                            "2",
                            "B2",
                            "Szabályozatlan katalizátoros, benzinmotoros jármű vizsgálata"
                        },
                        new List<string>
                        {
                            "3",
                            "B3",
                            "Szabályozott katalizátoros, benzinmotoros jármű vizsgálata"
                        },
                        new List<string>
                        {
                            "4",
                            "B4",
                            "Szabályozott katalizátoros, benzinmotoros, OBD-vel szerelt jármű vizsgálata"
                        },
                        new List<string>
                        {
                            "7",
                            "B5",
                            "Benzinmotoros, OBD-vel szerelt jármű vizsgálata csak OBD kiolvasással"
                        },
                        new List<string>
                        {
                            "5",
                            "D1",
                            "Dízelmotoros jármű vizsgálata"
                        },
                        new List<string>
                        {
                            "6",
                            "D2",
                            "Dízelmotoros, OBD-vel szerelt jármű vizsgálata"
                        },
                        new List<string>
                        {
                            "8",
                            "D3",
                            "Dízelmotoros, OBD-vel szerelt jármű vizsgálata csak OBD kiolvasással"
                        }
                }) {
                    var elem = meresiSzotar.AddElement("ELEM");
                    elem.AddAttribute("ID", adat[0], true);
                    elem.AddAttribute("MEGNEVEZES", adat[1], true);
                    elem.AddAttribute("LEIRAS", adat[2], true);
                }
            }
        }

        /// <summary>
        /// Builds and returns a new document on each call. The source must contain
        /// kokirmeroxmlszotarvalasz/szotarver; otherwise reading its InnerText throws
        /// NullReferenceException before anything is copied.
        /// </summary>
        public XmlDocument konvertal( XmlDocument KokirSzotar )
        {
            kokirSzotarXML = KokirSzotar;
            sajatSzotarXML = new XmlDocument();
            // Szotar gyoker elem
            XmlNode szotar = sajatSzotarXML.CreateElement("SZOTAR");
            sajatSzotarXML.AppendChild(szotar);
            XmlAttribute attr = sajatSzotarXML.CreateAttribute("KOKIR_ID");
            attr.Value = kokirSzotarXML.SelectSingleNode("kokirmeroxmlszotarvalasz/szotarver").InnerText;
            sajatSzotarXML.DocumentElement.Attributes.Append(attr);

            // One map is reused throughout. parMasolas finishes reading it before each Clear, and
            // Clear is needed because Add throws on a key that is already present.
            Dictionary<string, string> parok = new Dictionary<string, string >( );
	        
            // gyarto 
            parok.Add("kod","ID");
            parok.Add("ertek1", "MEGNEVEZES");
            parMasolas( "001", "GYARTMANY", parok);
            // kategoria
            parok.Clear();
            parok.Add("kod","ID");
            parok.Add("ertek1", "LEIRAS");
            parok.Add("ertek2", "MEGNEVEZES");
            // The MEGNEVEZES copied here is the value AppendJarmukategoriaInfo uses for its
            // database lookup.
            parMasolas( "002", "JARMUKATEGORIA", parok);
            // fajta
            parok.Clear();
            parok.Add("kod", "ID");
            parok.Add("ertek1", "MEGNEVEZES");
            parMasolas("003", "JARMUFAJTA", parok);
            // tengely
            parok.Clear();
            parok.Add("kod", "ID");
            parok.Add("ertek1", "MEGNEVEZES");
            // TENGELY names are shortened to their second character inside parMasolas.
            parMasolas("035", "TENGELY", parok);
            // uzemifek
            parok.Clear();
            parok.Add("kod", "ID");
            parok.Add("ertek1", "MEGNEVEZES");
            parMasolas("019", "UZEMI_FEK", parok);
            // feksegedmuko
            parok.Clear();
            parok.Add("kod", "ID");
            parok.Add("ertek1", "MEGNEVEZES");
            parMasolas("021", "FEKSZERVO", parok);
            // rogzitokefe
            parok.Clear();
            parok.Add("kod", "ID");
            parok.Add("ertek1", "MEGNEVEZES");
            parMasolas("027", "ROGZITOFEK", parok);
            // fekhatargorbe
            parok.Clear();
            parok.Add("kod", "ID");
            parok.Add("ertek2", "GYARTMANY");
            parok.Add("ertek3", "TIPUS");
            parok.Add("ertek4", "KIVITEL");
            parok.Add("ertek5", "EVJARAT");
            parok.Add("ertek6", "JARMUKATEGORIA");
            parok.Add("ertek7", "OSSZTOMEG");
            parok.Add("ertek8", "SZERVOS");
            parok.Add("ertek9", "ROGZITO1");
            parok.Add("ertek10", "ROGZITO2");
            parok.Add("ertek11", "RUGOEROTAROLOS");
            parok.Add("ertek12", "TENGELYSZAM");
            parok.Add("ertek13", "GORBE");
            // GORBE and SZERVOS mapped here are the attributes HatarGorbeConvert rewrites and
            // reads.
            parMasolas("260", "FEKHATARGORBE", parok);
            // környeztvédelmi oszt
            parok.Clear();
            parok.Add("kod", "ID");
            parok.Add( "ertek1", "MEGNEVEZES");
            parok.Add( "ertek2", "KOD");
            parMasolas("013", "KORNYEZETVEDELMI_OSZTALY", parok);
            // motoruzemmod
            parok.Clear();
            parok.Add("kod", "ID");
            parok.Add("ertek1", "MEGNEVEZES");
            parok.Add("ertek2", "KATEGORIA");
            parMasolas("232", "MOTOR_UZEMMOD", parok);
            // motormukodestipus
            parok.Clear();
            parok.Add("kod", "ID");
            parok.Add("ertek1", "MEGNEVEZES");
            parMasolas("006", "MOTOR_MUKODES", parok);
            // uzemanyag
            parok.Clear();
            parok.Add("kod", "ID");
            parok.Add("ertek1", "MEGNEVEZES");
            parMasolas("044", "UZEMANYAG", parok);
            // szinkod
            parok.Clear();
            parok.Add("kod", "ID");
            parok.Add("ertek1", "MEGNEVEZES");
            parok.Add("ertek2", "KOD");
            parMasolas("011", "SZIN", parok);
            // vizsgakod
            parok.Clear();
            parok.Add("kod", "ID");
            parok.Add("ertek1", "MEGNEVEZES");
            parok.Add("ertek2", "KOD");
            parMasolas("222", "ALVIZSGA", parok);

            parok.Clear();

            // The fixed measurement program list is added last, after all copied dictionaries.
            insertMeresiProgramok(sajatSzotarXML.DocumentElement);

            return sajatSzotarXML;
        }




    }
}
