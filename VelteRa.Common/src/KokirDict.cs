/*
 * Holds one dictionary as an ID plus a bindable list of entries, and converts it from and to XML.
 * FromXml reads the ID attribute first, then builds an entry for every ELEM child. The entry
 * subclass and its extra attributes depend on that ID, and the common ID and MEGNEVEZES values are
 * filled in last. ToXml writes the ID, drops the element's children and lets each entry write
 * itself into a new ELEM child, so the entry's runtime type decides which attributes appear.
 */
using EldaTo.Log;
using EldaTo.Toolbox;
using System.ComponentModel;
using System.Xml;

namespace VelteRa.Common
{
    /// <summary>
    /// Egy KOKIR szótár
    /// </summary>
    public class KokirDict : DataModel
    {
        #region Private

        /// <summary>
        /// <see cref="ID"/>
        /// </summary>
        private string _ID;

        /// <summary>
        /// <see cref="Elemek"/>
        /// </summary>
        private BindingList<KokirDictEntry> _Elemek;

        /// <summary>
        /// <see cref="Elemek"/> változáskezelője
        /// </summary>
        private ListChangedEventHandler ElemekChanged;

        #endregion

        #region Public

        /// <summary>
        /// Szótár azonosítója
        /// </summary>
        public string ID { get => _ID; set => SetAndNotify(ref value, ref _ID); }

        /// <summary>
        /// Szótár elemei
        /// </summary>
        public BindingList<KokirDictEntry> Elemek { get => _Elemek; set => SetAndNotifyList(ref value, ref _Elemek, "Elemek", ref ElemekChanged); }

        #endregion

        #region Constructor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public KokirDict()
        {
            // Assigns the backing field directly, bypassing the Elemek setter and its
            // SetAndNotifyList call.
            _Elemek = new BindingList<KokirDictEntry>();
        }
        #endregion

        #region Load / Save

        /// <summary>
        /// Szótár beimportálása
        /// </summary>
        /// <param name="szotar">Importálandó szótár XML</param>
        public static KokirDict FromXml(XmlElement szotar)
        {
            var result = new KokirDict();

            // The dictionary ID is read before the loop because it selects the entry type for
            // every element.
            result.ID = (szotar as XmlNode).GetValueAsString("@ID");

            foreach (XmlElement eSzotarElem in szotar.SelectNodes("ELEM"))
            {
                KokirDictEntry eEntry;

                // ELEM nodes are direct children of szotar, so the parent check tests szotar's own
                // name. An ID-less MERESI_PROGRAM element yields description entries, and any
                // other ID-less element yields an empty dictionary.
                if (string.IsNullOrEmpty(result.ID))
                {
                    if (eSzotarElem.ParentNode.Name == "MERESI_PROGRAM")
                        eEntry = new KokirDictEntryWithDescription()
                        {
                            Leiras = eSzotarElem.GetValueAsString("@LEIRAS")
                        };
                    else
                        continue;
                }
                else if (result.ID == "013" || result.ID == "011" || result.ID == "222")
                    eEntry = new KokirDictEntyWithCode()
                    {
                        Kod = eSzotarElem.GetValueAsString("@KOD")
                    };
                else if (result.ID == "232") //ezt a szotarat kulon kezeljuk, mert a CATEGORY attributuma keves!
                    eEntry = new KokirDictEntryWithCategory()
                    {
                        Kategoria = eSzotarElem.GetValueAsString("@KATEGORIA")
                    };
                else if(result.ID == "002")
                {
                    // The numeric vehicle category attributes are read as double and narrowed to
                    // float.
                    eEntry = new KokirDictEntryVehicleCategory()
                    {
                        Leiras = eSzotarElem.GetValueAsString("@LEIRAS"),
                        LSZE = (float)eSzotarElem.GetValueAsDouble("@LSZE"),
                        LSZE_ROGZ = (float)eSzotarElem.GetValueAsDouble("@LSZE_ROGZ"),
                        AE = (float)eSzotarElem.GetValueAsDouble("@AE"),
                        AE_ROGZ = (float)eSzotarElem.GetValueAsDouble("@AE_ROGZ"),
                        KTT = (float)eSzotarElem.GetValueAsDouble("@KTT"),
                        KTD = (float)eSzotarElem.GetValueAsDouble("@KTD"),
                        FFA1 = (float)eSzotarElem.GetValueAsDouble("@FFA1"),
                        FFA2 = (float)eSzotarElem.GetValueAsDouble("@FFA2"),
                        FFA3 = (float)eSzotarElem.GetValueAsDouble("@FFA3"),
                        FFA4 = (float)eSzotarElem.GetValueAsDouble("@FFA4"),
                        FFA5 = (float)eSzotarElem.GetValueAsDouble("@FFA5"),
                        FFA6 = (float)eSzotarElem.GetValueAsDouble("@FFA6")
                    };
                }
                else if(result.ID == "260")
                {
                    // The string attributes are copied as text, while the numeric attributes go
                    // through GetValueAsInt32.
                    eEntry = new KokirDictEntryFhg()    //gojtipusok
                    {
                        Gyartmany = eSzotarElem.GetValueAsString("@GYARTMANY"),
                        Tipus = eSzotarElem.GetValueAsString("@TIPUS"),
                        Kivitel = eSzotarElem.GetValueAsString("@KIVITEL"),
                        Evjarat = eSzotarElem.GetValueAsString("@EVJARAT"),
                        Jarmukategoria = eSzotarElem.GetValueAsString("@JARMUKATEGORIA"),
                        Gorbe = eSzotarElem.GetValueAsString("@GORBE"),
                        Osztomeg = eSzotarElem.GetValueAsInt32("@OSZTOMEG"),
                        Szervos = eSzotarElem.GetValueAsInt32("@SZERVOS"),
                        Rogzito1 = eSzotarElem.GetValueAsInt32("@ROGZITO1"),
                        Rogzito2 = eSzotarElem.GetValueAsInt32("@ROGZITO2"),
                        RugoEroTarolos = eSzotarElem.GetValueAsInt32("@RUGOEROTAROLOS"),
                        Tengelyszam = eSzotarElem.GetValueAsInt32("@TENGELYSZAM")
                    };
                    
                }
                else
                    eEntry = new KokirDictEntry();

                // These common fields are set after the type-specific initializer, so they apply
                // to whichever subclass the branches chose.
                eEntry.ID = eSzotarElem.GetValueAsString("@ID");
                eEntry.Megnevezes = eSzotarElem.GetValueAsString("@MEGNEVEZES");

                result.Elemek.Add(eEntry);
            }

            return result;
        }

        /// <summary>
        /// Szótár exportálása
        /// </summary>
        /// <param name="szotar">Exportálás céljából létrehozott XML elem</param>
        public void ToXml(XmlElement szotar)
        {
            // Setting InnerXml below replaces only child nodes, so this ID attribute and any other
            // attributes on szotar remain.
            szotar.SetAttribute("ID", ID);

            //Elemek törlése
            szotar.InnerXml = "";

            //Adatok berakása
            foreach (var eEntry in Elemek)
            {
                // The element is created from szotar's own document, which AppendChild requires.
                XmlElement eItem = szotar.OwnerDocument.CreateElement("ELEM");
                eEntry.ToXml(eItem);
                szotar.AppendChild(eItem);
            }
        }
        #endregion
    }
}
