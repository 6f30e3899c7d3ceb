using EldaTo.Toolbox;
using System.Xml;

namespace VelteRa.Common
{
    /// <summary>
    /// KOKIR szótár FHG extra attribútumokkal kiegészített változata
    /// </summary>
    public class KokirDictEntryFhg : KokirDictEntry
    {
        #region Private

        /// <summary>
        /// <see cref="Gyartmany"/>
        /// </summary>
        private string _Gyartmany;

        /// <summary>
        /// <see cref="Tipus"/>
        /// </summary>
        private string _Tipus;

        /// <summary>
        /// <see cref="Kivitel"/>
        /// </summary>
        private string _Kivitel;

        /// <summary>
        /// <see cref="Evjarat"/>
        /// </summary>
        private string _Evjarat;

        /// <summary>
        /// <see cref="Jarmukategoria"/>
        /// </summary>
        private string _Jarmukategoria;

        /// <summary>
        /// <see cref="Gorbe"/>
        /// </summary>
        private string _Gorbe;

        /// <summary>
        /// <see cref="Osztomeg"/>
        /// </summary>
        private int _Osztomeg;

        /// <summary>
        /// <see cref="Szervos"/>
        /// </summary>
        private int _Szervos;

        /// <summary>
        /// <see cref="Rogzito1"/>
        /// </summary>
        private int _Rogzito1;

        /// <summary>
        /// <see cref="Rogzito2"/>
        /// </summary>
        private int _Rogzito2;

        /// <summary>
        /// <see cref="RugoEroTarolos"/>
        /// </summary>
        private int _RugoEroTarolos;

        /// <summary>
        /// <see cref="Tengelyszam"/>
        /// </summary>
        private int _Tengelyszam;
        #endregion

        #region Public

        /// <summary>
        /// Gyártmány
        /// </summary>
        public string Gyartmany { get => _Gyartmany; set => SetAndNotify(ref value, ref _Gyartmany); }

        /// <summary>
        /// Típus
        /// </summary>
        public string Tipus { get => _Tipus; set => SetAndNotify(ref value, ref _Tipus); }

        /// <summary>
        /// Kivitel
        /// </summary>
        public string Kivitel { get => _Kivitel; set => SetAndNotify(ref value, ref _Kivitel); }
        
        /// <summary>
        /// Évjárat
        /// </summary>
        public string Evjarat { get => _Evjarat; set => SetAndNotify(ref value, ref _Evjarat); }
        
        /// <summary>
        /// Járműkategória
        /// </summary>
        public string Jarmukategoria { get => _Jarmukategoria; set => SetAndNotify(ref value, ref _Jarmukategoria); }
        
        /// <summary>
        /// Görbe
        /// </summary>
        public string Gorbe { get => _Gorbe; set => SetAndNotify(ref value, ref _Gorbe); }
        
        /// <summary>
        /// Össztömeg
        /// </summary>
        public int Osztomeg { get => _Osztomeg; set => SetAndNotify(ref value, ref _Osztomeg); }
        
        /// <summary>
        /// Szervos
        /// </summary>
        public int Szervos { get => _Szervos; set => SetAndNotify(ref value, ref _Szervos); }
        
        /// <summary>
        /// Rögzítő (1)
        /// </summary>
        public int Rogzito1 { get => _Rogzito1; set => SetAndNotify(ref value, ref _Rogzito1); }
        
        /// <summary>
        /// Rögzítő (2)
        /// </summary>
        public int Rogzito2 { get => _Rogzito2; set => SetAndNotify(ref value, ref _Rogzito2); }
        
        /// <summary>
        /// Rúgóerő tároló
        /// </summary>
        public int RugoEroTarolos { get => _RugoEroTarolos; set => SetAndNotify(ref value, ref _RugoEroTarolos); }
        
        /// <summary>
        /// Tengelyszám
        /// </summary>
        public int Tengelyszam { get => _Tengelyszam; set => SetAndNotify(ref value, ref _Tengelyszam); }

        #endregion

        #region Constructor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public KokirDictEntryFhg()
            : base()
        {

        }

        #endregion

        #region ToXml

        /// <summary>
        /// Elem XML-be exportálása
        /// </summary>
        /// <param name="targetElement">XML elem</param>
        public override void ToXml(XmlElement targetElement)
        {
            // The base entry writes its own attributes first, so the extra FHG attributes land
            // after the shared ID and name on the same element.
            base.ToXml(targetElement);

            // The attribute names here must stay the ones FromXml reads for dictionary "260",
            // otherwise a save and reload round trip loses these fields.
            targetElement.AddAttribute("GYARTMANY", Gyartmany, true);
            targetElement.AddAttribute("TIPUS", Tipus, true);
            targetElement.AddAttribute("KIVITEL", Kivitel, true);
            targetElement.AddAttribute("EVJARAT", Evjarat, true);
            targetElement.AddAttribute("JARMUKATEGORIA", Jarmukategoria, true);
            targetElement.AddAttribute("GORBE", Gorbe, true);
            // The export writes OSSZTOMEG while FromXml reads OSZTOMEG for the same property, so a
            // saved file read back by FromXml gets a different attribute for the total mass.
            targetElement.AddAttribute("OSSZTOMEG", Osztomeg.ToString(), true);
            // Integer fields are always written, so an entry never set still saves as "0" rather
            // than omitting the attribute.
            targetElement.AddAttribute("SZERVOS", Szervos.ToString(), true);
            targetElement.AddAttribute("ROGZITO1", Rogzito1.ToString(), true);
            targetElement.AddAttribute("ROGZITO2", Rogzito2.ToString(), true);
            targetElement.AddAttribute("RUGOEROTAROLOS", RugoEroTarolos.ToString(), true);
            targetElement.AddAttribute("TENGELYSZAM", Tengelyszam.ToString(), true);
        }

        #endregion
    }
}
