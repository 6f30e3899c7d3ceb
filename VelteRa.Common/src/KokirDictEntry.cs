/*
 * Models dictionary entries that each carry an ID and a name and write themselves as attributes
 * onto an XML element. ToXml is virtual, and every override calls the base version first. So ID
 * and MEGNEVEZES come first, and then the subclass adds its own code, description or category
 * attribute. The vehicle category entry builds on the description entry and also writes twelve
 * float values, putting their text into dot-decimal form.
 */
using EldaTo.Toolbox;
using System;
using System.Xml;

namespace VelteRa.Common
{
	public class KokirDictEntry : DataModel
	{
		public string ID { get => _ID; set=> SetAndNotify(ref value, ref _ID, nameof(ID)); }
		private string _ID;

		public string Megnevezes { get => _Megnevezes; set=> SetAndNotify(ref value, ref _Megnevezes, nameof(Megnevezes)); }
		private string _Megnevezes;

        /// <summary>
        /// Writes the ID and MEGNEVEZES attributes onto the element passed in, changing it in
        /// place. Overrides call this first and then append their own attributes.
        /// </summary>
        public virtual void ToXml(XmlElement targetElement)
        {
            targetElement.AddAttribute("ID", this.ID, true);
            targetElement.AddAttribute("MEGNEVEZES", Megnevezes, true);
        }


    }

    /// <summary>
    /// Adds a KOD value, which its ToXml writes after ID and MEGNEVEZES.
    /// </summary>
    public class KokirDictEntyWithCode : KokirDictEntry
    {
        public string Kod { get => _Kod; set => SetAndNotify(ref value, ref _Kod, nameof(Kod)); }
        private string _Kod;

        public override void ToXml(XmlElement targetElement)
        {
            base.ToXml(targetElement);
            
            targetElement.AddAttribute("KOD", this.Kod, true);
        }
    }

    /// <summary>
    /// Adds a LEIRAS value, written after the base attributes. The vehicle category entry derives
    /// from this type.
    /// </summary>
    public class KokirDictEntryWithDescription : KokirDictEntry
    {
        public string Leiras { get => _Leiras; set => SetAndNotify(ref value, ref _Leiras, nameof(Leiras)); }
        private string _Leiras;

        public override void ToXml(XmlElement targetElement)
        {
            base.ToXml(targetElement);
            targetElement.AddAttribute("LEIRAS", Leiras, true);
        }


    }

    /// <summary>
    /// Adds a KATEGORIA value, written after ID and MEGNEVEZES.
    /// </summary>
    public class KokirDictEntryWithCategory : KokirDictEntry
    {
        public string Kategoria { get => _Kategoria; set => SetAndNotify(ref value, ref _Kategoria, nameof(Kategoria)); }
        private string _Kategoria;

        public override void ToXml(XmlElement targetElement)
        {
            base.ToXml(targetElement);
            targetElement.AddAttribute("KATEGORIA", Kategoria, true);
        }
    }

    /// <summary>
    /// Extends the description entry with twelve float values that are written to XML as attributes
    /// of the same names.
    /// </summary>
    public class KokirDictEntryVehicleCategory : KokirDictEntryWithDescription
    {
        public float LSZE { get => _LSZE; set => SetAndNotify(ref value, ref _LSZE, nameof(LSZE)); }
        public float LSZE_ROGZ { get => _LSZE_ROGZ; set => SetAndNotify(ref value, ref _LSZE_ROGZ, nameof(LSZE_ROGZ)); }
        public float AE { get => _AE; set => SetAndNotify(ref value, ref _AE, nameof(AE)); }
        public float AE_ROGZ { get => _AE_ROGZ; set => SetAndNotify(ref value, ref _AE_ROGZ, nameof(AE_ROGZ)); }
        public float KTT { get => _KTT; set => SetAndNotify(ref value, ref _KTT, nameof(KTT)); }
        public float KTD { get => _KTD; set => SetAndNotify(ref value, ref _KTD, nameof(KTD)); }
        public float FFA1 { get => _FFA1; set => SetAndNotify(ref value, ref _FFA1, nameof(FFA1)); }
        public float FFA2 { get => _FFA2; set => SetAndNotify(ref value, ref _FFA2, nameof(FFA2)); }
        public float FFA3 { get => _FFA3; set => SetAndNotify(ref value, ref _FFA3, nameof(FFA3)); }
        public float FFA4 { get => _FFA4; set => SetAndNotify(ref value, ref _FFA4, nameof(FFA4)); }
        public float FFA5 { get => _FFA5; set => SetAndNotify(ref value, ref _FFA5, nameof(FFA5)); }
        public float FFA6 { get => _FFA6; set => SetAndNotify(ref value, ref _FFA6, nameof(FFA6)); }

        private float _LSZE;
        private float _LSZE_ROGZ;
        private float _AE;
        private float _AE_ROGZ;
        private float _KTT;
        private float _KTD;
        private float _FFA1;
        private float _FFA2;
        private float _FFA3;
        private float _FFA4;
        private float _FFA5;
        private float _FFA6;
        /// <summary>
        /// Starts from the description entry's attributes, then writes each float value in a fixed
        /// order.
        /// </summary>
        public override void ToXml(XmlElement targetElement)
        {
            base.ToXml(targetElement);
            targetElement.AddAttribute("LEIRAS", Leiras, true);
            // float.ToString uses the current culture, so under a comma-decimal culture 2.5 prints
            // as "2,5". The Replace turns that into "2.5", so the XML gets a dot as the decimal
            // mark in every culture.
            targetElement.AddAttribute("LSZE", LSZE.ToString().Replace(",", "."), true);
            targetElement.AddAttribute("LSZE_ROGZ", LSZE_ROGZ.ToString().Replace(",", "."), true);
            targetElement.AddAttribute("AE", AE.ToString().Replace(",", "."), true);
            targetElement.AddAttribute("AE_ROGZ", AE_ROGZ.ToString().Replace(",", "."), true);
            targetElement.AddAttribute("KTT", KTT.ToString().Replace(",", "."), true);
            targetElement.AddAttribute("KTD", KTD.ToString().Replace(",", "."), true);
            targetElement.AddAttribute("FFA1", FFA1.ToString().Replace(",", "."), true);
            targetElement.AddAttribute("FFA2", FFA2.ToString().Replace(",", "."), true);
            targetElement.AddAttribute("FFA3", FFA3.ToString().Replace(",", "."), true);
            targetElement.AddAttribute("FFA4", FFA4.ToString().Replace(",", "."), true);
            targetElement.AddAttribute("FFA5", FFA5.ToString().Replace(",", "."), true);
            targetElement.AddAttribute("FFA6", FFA6.ToString().Replace(",", "."), true);
            
        }
    }
}
