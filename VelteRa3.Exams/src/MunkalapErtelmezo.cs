/*
 * Reads a vehicle work sheet held as an extended XML document and copies data from its last
 * VIZSGALAT entry into public fields, which callers read after construction. Both constructors go
 * through init, which stores the document and then runs one parse pass. That pass maps string
 * codes through fixed switch tables to a brake bench type, a primary and a secondary fuel, and an
 * emission program with its OBD and OTTO flags. It then downgrades the emission program when the
 * sheet sets NINCS_KOMMUNIKACIO. Last, it looks up the vehicle category in the shared
 * configuration dictionary to fill the numeric fields, and uses one fixed set of values if that
 * lookup throws.
 */
using System;
using VelteRa.Common;
using EldaTo.Hardware.Drivers;
using EldaTo.Visual;
using VelteRa3.Config;
using System.Xml;
using EldaTo.Toolbox;
using EldaTo.Devices;

namespace VelteRa3.Exams
{
    using EldaTo.Xml;

    /// <summary>
    /// Holds the parsed results as public fields. If the document passed in is null, every field
    /// keeps its initializer or type default.
    /// </summary>
    public class MunkalapErtelmezo
    {
        /// <summary>
        /// Integer index set by the kvoKod switch. The table yields values from 0 to 16, and
        /// several codes share a value: 01307 and 01394 both give 4, and 01308, 01309, 01318, 01326
        /// and 01329 all give 5. Unknown codes give 0.
        /// </summary>
        public int KVOkod;
        public bool turbo;
        /// <summary>
        /// Set together with OTTO, KVOkod and EmiPrg by the kvoKod switch. The NINCS_KOMMUNIKACIO
        /// downgrade does not clear it, so it can stay true while EmiPrg holds a non-OBD program.
        /// </summary>
        public bool OBD;
        /// <summary>
        /// True for codes whose emission program is a petrol one, and also for the two codes mapped
        /// to ZeroEmission (01326 and 01329). It is false for diesel programs and for unknown
        /// codes.
        /// </summary>
        public bool OTTO;
        /// <summary>
        /// Set to true only for the two ROGZITOFEK_KOD values tested in the parse. The parse never
        /// assigns false, so in every other case it keeps its default.
        /// </summary>
        public bool elektromosKezifek;
        /// <summary>
        /// Primary fuel from the UZEMANYAG_KOD switch. Unknown or missing codes store the enum's
        /// zero value.
        /// </summary>
        public FuelType uzemanyag;
        /// <summary>
        /// Secondary fuel. Single-fuel codes and unknown codes store the enum's zero value here.
        /// </summary>
        public FuelType masodlagosUzemanyag;
        /// <summary>
        /// Emission program chosen from kvoKod. When the sheet sets NINCS_KOMMUNIKACIO, an OBD
        /// program is replaced by the non-OBD program for the same fuel.
        /// </summary>
        public EmissionProgram EmiPrg;
        /// <summary>
        /// This field, and the others from here down to ffa6, come from attributes of the
        /// dictionary ELEM that matches the vehicle category. Each field ending in _r reads the
        /// matching *_ROGZ attribute.
        /// </summary>
        public double lsze;
        public double lsze_r;
        public double ae;
        public double ae_r;

        public double ktd;
        public double ktt;

        public double ffa1;
        public double ffa2;
        public double ffa3;
        public double ffa4;
        public double ffa5;
        public double ffa6;

        /// <summary>
        /// Brake bench type from the category switch. It is BrakeBenchType.None for any code the
        /// table does not list.
        /// </summary>
        public BrakeBenchType fekpadFajta;

        /// <summary>
        /// Initialized to "" so it is not null even when a null document makes the parse return
        /// early.
        /// </summary>
        public string rendszam = "";
        public string JKkod = "";

        public bool osszkerekes;
        public bool sperrDifis;

        /// <summary>
        /// Document kept from construction. Every XPath read in the parse goes through this field.
        /// </summary>
        XmlExtendedDocument munkalap;

        /// <summary>
        /// Passing true for meresiProgramAlapjan derives the emission class code from
        /// MERESI_PROGRAM_KOD instead of taking KORNYEZETVEDELMI_OSZTALY_KOD as written.
        /// </summary>
        public MunkalapErtelmezo(XmlExtendedDocument Munkalap, bool meresiProgramAlapjan)
        {
            init(Munkalap, meresiProgramAlapjan);
        }
        /// <summary>
        /// Same as passing false: the emission class code is taken as written in the sheet.
        /// </summary>
        public MunkalapErtelmezo(XmlExtendedDocument Munkalap)
        {
            init(Munkalap, false);
        }

        /// <summary>
        /// Shared by both constructors. The document must be stored first, because the parse reads
        /// it from the field and not from a parameter.
        /// </summary>
        private void init(XmlExtendedDocument Munkalap, bool meresiProgramAlapjan)
        {
            munkalap = Munkalap;
            MunkalapErtelmezes(meresiProgramAlapjan);
        }

        /// <summary>
        /// Runs the whole parse in a fixed order: plain attribute reads, the optional program-code
        /// override, the three code tables, the NINCS_KOMMUNIKACIO downgrade and the dictionary
        /// lookup. The override must come before the emission table, and the downgrade must come
        /// after it, because each step reads what the one before it wrote.
        /// </summary>
        private void MunkalapErtelmezes(bool meresiProgramAlapjan)
        {
            // A null document skips everything. Strings stay "" and every other field keeps its
            // type's default.
            if (munkalap == null)
            {
                return;
            }            
            // Every path targets VIZSGALAT[last()], so only the last entry under VIZSGALATOK is
            // read even when the sheet holds several.
            rendszam = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM");
            // Read before the override so that the sheet's own code survives whenever the override
            // does not apply.
            string kvoKod = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@KORNYEZETVEDELMI_OSZTALY_KOD");
            // When enabled, a MERESI_PROGRAM_KOD of "1" to "9" replaces the code read above. Any
            // other value, including an empty one, leaves the sheet's own code in place.
            if (meresiProgramAlapjan)
            {
                string meresiProgramKod = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@MERESI_PROGRAM_KOD");
                // Example: program code "4" becomes "01310", which the emission table below turns
                // into OBD true, OTTO true, KVOkod 6 and PetrolWithOBD.
                switch (meresiProgramKod)
                {
                    case "1":                        
                        kvoKod = "01301";
                        break;
                    case "2":                        
                        kvoKod = "01304";
                        break;
                    case "3":                        
                        kvoKod = "01305";
                        break;
                    case "4":                       
                        kvoKod = "01310";
                        break;
                    case "5":                        
                        kvoKod = "01302";
                        break;
                    case "6":                       
                        kvoKod = "01314";
                        break;
                    case "7":                        
                        kvoKod = "01322";
                        break;
                    case "8":                       
                        kvoKod = "01323";
                        break;
                    case "9":                        
                        kvoKod = "01326";
                        break;                    
                }
            }
            // These codes are read once and then only compared with the string literals in the
            // tables below. No trimming or case folding is applied, so a value with stray spaces
            // falls to the default branches.
            string ROGZITOFEK_KOD = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@ROGZITOFEK_KOD");
            string JARMUKATEGORIA_KOD = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD");
            // Because of the ToLower comparison, "True" and "TRUE" count as true. Every other
            // value, including an empty one, gives false.
            osszkerekes = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@OSSZKEREKES").ToLower() == "true";
            sperrDifis = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@SPERR").ToLower() == "true";
            turbo = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@TURBO").ToLower() == "true";
            // The fuel code is kept raw and only used by the fuel switch further down.
            string UZEMANYAG_KOD = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@UZEMANYAG_KOD");

            // Only these two exact codes set the flag; anything else leaves it untouched.
            if (ROGZITOFEK_KOD == "02707" || ROGZITOFEK_KOD == "02708") // Menvill és egyedi
            {
                elektromosKezifek = true;
            }

            // Maps the vehicle category code to a bench type. The None group is listed case by
            // case even though the default gives the same result. Examples: "00207" gives Truck,
            // "00229" gives Car and "22301" gives None.
            switch (JARMUKATEGORIA_KOD)
            {
                case "00205":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "00206":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "00211":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "00212":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "00207":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00208":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00209":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00210":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00213":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00214":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00215":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00216":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00217":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "00218":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "00219":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00220":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00228":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00201":
                    // Codes 00201 to 00204, their 20xxx sub-codes and 00249 to 00257 all give
                    // Bike.
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20101":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20102":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "00202":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20201":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20202":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "00203":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20310":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20311":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20312":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20320":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20321":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20322":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20330":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20331":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "20332":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "00204":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "00249":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "00250":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "00251":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "00252":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "00253":                
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "00254":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "00255":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "00256":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                case "00257":
                    fekpadFajta = BrakeBenchType.Bike;
                    break;
                // Codes 00229 to 00231 and their 22901 to 23132 sub-codes all give Car.
                case "00229":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "22901":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "22902":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "00230":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "23010":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "23021":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "23022":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "00231":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "23111":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "23112":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "23121":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "23122":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "23131":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                case "23132":
                    fekpadFajta = BrakeBenchType.Car;
                    break;
                // Codes 00223 to 00227 and their 22xxx sub-codes give None, the same as the
                // default branch.
                case "00223":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22301":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22302":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "00224":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22401":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22402":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "00225":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22501":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22502":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "00226":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22601":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22602":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22610":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22611":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22612":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22620":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22621":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22622":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22630":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22631":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "22632":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                case "00227":
                    fekpadFajta = BrakeBenchType.None;
                    break;
                // From here to 00248, every listed code gives Truck. This includes both the 002xx
                // forms and the 02xx0 forms that are interleaved with them.
                case "02320":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00232":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "02330":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00233":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "02340":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00234":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "02350":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00235":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "02360":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00236":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "02370":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00237":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "02380":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00238":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "02390":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00239":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "02400":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00240":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "02410":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00241":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "02420":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00242":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "02430":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00243":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;                
                case "00244":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24401":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24402":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00245":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24501":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24502":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00246":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24601":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24602":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00247":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24701":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24702":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24710":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24711":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24712":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24720":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24721":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24722":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24730":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24731":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "24732":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                case "00248":
                    fekpadFajta = BrakeBenchType.Truck;
                    break;
                // Any code not listed above, including an empty value, gives None.
                default:
                    fekpadFajta = BrakeBenchType.None;
                    break;
            }

            

            // Maps the fuel code to a primary and a secondary fuel, and sets both fields in every
            // branch. Several codes share a pair: "04401", "04402", "04426" and "04428" all give
            // Petrol with no secondary fuel, while "04406" and "04422" both give Petrol with LPG.
            switch (UZEMANYAG_KOD)
            {
                case "04401":
                    uzemanyag = FuelType.Petrol;
                    masodlagosUzemanyag = 0;
                    break;
                case "04402":
                    uzemanyag = FuelType.Petrol;
                    masodlagosUzemanyag = 0;
                    break;
                case "04403":
                    uzemanyag = FuelType.Diesel;
                    masodlagosUzemanyag = 0;
                    break;
                case "04404":
                    uzemanyag = FuelType.LPG;
                    masodlagosUzemanyag = 0;
                    break;
                case "04405":
                    uzemanyag = FuelType.CNG;
                    masodlagosUzemanyag = 0;
                    break;
                case "04406":
                    uzemanyag = FuelType.Petrol;
                    masodlagosUzemanyag = FuelType.LPG;
                    break;
                case "04407":
                    uzemanyag = FuelType.Diesel;
                    masodlagosUzemanyag = FuelType.CNG;
                    break;
                case "04408":
                    uzemanyag = FuelType.Ethanol;
                    masodlagosUzemanyag = 0;
                    break;
                // Three codes (04409, 04419 and 04424) give Electricity with no secondary fuel.
                case "04409":
                    uzemanyag = FuelType.Electricity;
                    masodlagosUzemanyag = 0;
                    break;
                case "04410":
                    uzemanyag = FuelType.Hydrogen;
                    masodlagosUzemanyag = 0;
                    break;
                case "04411":
                    uzemanyag = FuelType.Diesel;
                    masodlagosUzemanyag = 0;
                    break;
                case "04412":
                    uzemanyag = FuelType.Petrol;
                    masodlagosUzemanyag = FuelType.Ethanol;
                    break;
                case "04413":
                    uzemanyag = FuelType.Diesel;
                    masodlagosUzemanyag = FuelType.Ethanol;
                    break;
                case "04414":
                    uzemanyag = FuelType.Ethanol;
                    masodlagosUzemanyag = 0;
                    break;
                case "04415":
                    uzemanyag = FuelType.Petrol;
                    masodlagosUzemanyag = FuelType.CNG;
                    break;
                case "04416":
                    uzemanyag = FuelType.Petrol;
                    masodlagosUzemanyag = FuelType.CNG; ;
                    break;
                case "04417":
                    uzemanyag = FuelType.Diesel;
                    masodlagosUzemanyag = FuelType.LPG;
                    break;
                case "04418":
                    uzemanyag = FuelType.VeggieOil;
                    masodlagosUzemanyag = 0;
                    break;
                case "04419":
                    uzemanyag = FuelType.Electricity;
                    masodlagosUzemanyag = 0;
                    break;
                case "04420":
                    uzemanyag = FuelType.Petrol;
                    masodlagosUzemanyag = FuelType.Hydrogen;
                    break;
                case "04421":
                    uzemanyag = FuelType.Diesel;
                    masodlagosUzemanyag = FuelType.Hydrogen;
                    break;
                case "04422":
                    uzemanyag = FuelType.Petrol;
                    masodlagosUzemanyag = FuelType.LPG;
                    break;
                case "04423":
                    uzemanyag = FuelType.Diesel;
                    masodlagosUzemanyag = FuelType.CNG;
                    break;
                case "04424":
                    uzemanyag = FuelType.Electricity;
                    masodlagosUzemanyag = 0;
                    break;
                case "04425":
                    uzemanyag = FuelType.Diesel;
                    masodlagosUzemanyag = FuelType.VeggieOil;
                    break;
                case "04426":
                    uzemanyag = FuelType.Petrol;
                    masodlagosUzemanyag = 0;
                    break;
                case "04427":
                    uzemanyag = FuelType.CNG;
                    masodlagosUzemanyag = 0;
                    break;
                case "04428":
                    uzemanyag = FuelType.Petrol;
                    masodlagosUzemanyag = 0;
                    break;
                case "04429":
                    uzemanyag = FuelType.VeggieOil;
                    masodlagosUzemanyag = 0;
                    break;
                // Unknown fuel codes store the enum's zero value in both fields.
                default:
                    uzemanyag = 0;
                    masodlagosUzemanyag = 0;
                    break;
            }

            // Sets OBD, OTTO, KVOkod and EmiPrg together from the emission class code, so the four
            // always come from a single table row. Example: "01305" gives OBD false, OTTO true,
            // KVOkod 2 and PetrolRegulatedCatalyst.
            switch (kvoKod)
            {
                case "01301":
                    OBD = false;
                    OTTO = true;
                    KVOkod = 0;
                    EmiPrg = EmissionProgram.PetrolNoCatalyst;
                    break;
                case "01302":
                    OBD = false;
                    OTTO = false;
                    KVOkod = 0;
                    EmiPrg = EmissionProgram.Diesel;
                    break;
                case "01303":
                    OBD = false;
                    OTTO = false;
                    KVOkod = 0;
                    EmiPrg = EmissionProgram.Diesel;
                    break;
                case "01304":
                    OBD = false;
                    OTTO = true;
                    KVOkod = 1;
                    EmiPrg = EmissionProgram.PetrolUnregulatedCatalyst;
                    break;
                case "01305":
                    OBD = false;
                    OTTO = true;
                    KVOkod = 2;
                    EmiPrg = EmissionProgram.PetrolRegulatedCatalyst;
                    break;
                case "01306":
                    OBD = false;
                    OTTO = false;
                    KVOkod = 3;
                    EmiPrg = EmissionProgram.Diesel;
                    break;
                // This case sits out of numeric order but matches like any other. It shares KVOkod
                // 4 with 01307, but with a petrol program and OTTO true.
                case "01394":
                    OBD = false;
                    OTTO = true;
                    KVOkod = 4;
                    EmiPrg = EmissionProgram.PetrolRegulatedCatalyst;
                    break;
                case "01307":
                    OBD = false;
                    OTTO = false;
                    KVOkod = 4;
                    EmiPrg = EmissionProgram.Diesel;
                    break;
                case "01308":
                    OBD = false;
                    OTTO = false;
                    KVOkod = 5;
                    EmiPrg = EmissionProgram.Diesel;
                    break;
                case "01309":
                    OBD = false;
                    OTTO = true;
                    KVOkod = 5;
                    EmiPrg = EmissionProgram.PetrolRegulatedCatalyst;
                    break;
                case "01310":
                    OBD = true;
                    OTTO = true;
                    KVOkod = 6;
                    EmiPrg = EmissionProgram.PetrolWithOBD;
                    break;
                case "01311":
                    OBD = false;
                    OTTO = false;
                    KVOkod = 7;
                    EmiPrg = EmissionProgram.Diesel;
                    break;
                case "01312":
                    OBD = true;
                    OTTO = false;
                    KVOkod = 8;
                    EmiPrg = EmissionProgram.DieselWithOBD;
                    break;
                case "01313":
                    OBD = true;
                    OTTO = true;
                    KVOkod = 9;
                    EmiPrg = EmissionProgram.PetrolWithOBD;
                    break;
                case "01314":
                    OBD = true;
                    OTTO = false;
                    KVOkod = 10;
                    EmiPrg = EmissionProgram.DieselWithOBD;
                    break;
                case "01315":
                    OBD = true;
                    OTTO = false;
                    KVOkod = 11;
                    EmiPrg = EmissionProgram.DieselWithOBD;
                    break;
                case "01316":
                    OBD = true;
                    OTTO = false;
                    KVOkod = 12;
                    EmiPrg = EmissionProgram.DieselWithOBD;
                    break;
                case "01317":
                    OBD = true;
                    OTTO = false;
                    KVOkod = 13;
                    EmiPrg = EmissionProgram.DieselWithOBD;
                    break;
                // Gives the same row as 01308: no OBD, diesel, KVOkod 5.
                case "01318":
                    OBD = false;
                    OTTO = false;
                    KVOkod = 5;
                    EmiPrg = EmissionProgram.Diesel;
                    break;
                case "01320":
                    OBD = true;
                    OTTO = true;
                    KVOkod = 14;
                    EmiPrg = EmissionProgram.PetrolWithOBD;
                    break;
                case "01321":
                    OBD = true;
                    OTTO = false;
                    KVOkod = 14;
                    EmiPrg = EmissionProgram.DieselWithOBD;
                    break;
                case "01322":
                    OBD = true;
                    OTTO = true;
                    KVOkod = 15;
                    EmiPrg = EmissionProgram.PetrolOnlyOBD;
                    break;
                case "01323":
                    OBD = true;
                    OTTO = false;
                    KVOkod = 15;
                    EmiPrg = EmissionProgram.DieselOnlyOBD; // SCR
                    break;
                case "01324":
                    OBD = true;
                    OTTO = true;
                    KVOkod = 16;
                    EmiPrg = EmissionProgram.PetrolOnlyOBD;
                    break;
                case "01325":
                    OBD = true;
                    OTTO = false;
                    KVOkod = 16;
                    EmiPrg = EmissionProgram.DieselOnlyOBD;
                    break;
                // This case and 01329 set both flags true with ZeroEmission and KVOkod 5. The
                // downgrade below leaves them alone, because ZeroEmission is neither a petrol nor
                // a diesel OBD program.
                case "01326":
                    OBD = true;
                    OTTO = true;
                    KVOkod = 5;
                    EmiPrg = EmissionProgram.ZeroEmission;
                    break;
                case "01327":
                    OBD = true;
                    OTTO = true;
                    KVOkod = 16;
                    EmiPrg = EmissionProgram.PetrolOnlyOBD;
                    break;
                case "01328":
                    OBD = true;
                    OTTO = true;
                    KVOkod = 16;
                    EmiPrg = EmissionProgram.PetrolOnlyOBD;
                    break;
                case "01329":
                    OBD = true;
                    OTTO = true;
                    KVOkod = 5;
                    EmiPrg = EmissionProgram.ZeroEmission;
                    break;
                case "01330":
                    OBD = true;
                    OTTO = false;
                    KVOkod = 16;
                    EmiPrg = EmissionProgram.DieselOnlyOBD; // SCR
                    break;
                case "01331":
                    OBD = true;
                    OTTO = false;
                    KVOkod = 16;
                    EmiPrg = EmissionProgram.DieselOnlyOBD; // SCR
                    break;
                // Codes missing from the table, such as "01319", or an empty code, set the four
                // values to false, false, 0 and EmissionProgram.None.
                default:
                    OBD = false;
                    OTTO = false;
                    KVOkod = 0x0;
                    EmiPrg = EmissionProgram.None;
                    break;
            }

            // Must run after the emission table, because it inspects the program chosen there.
            // When NINCS_KOMMUNIKACIO reads "true" in any case, both petrol OBD programs fall back
            // to PetrolRegulatedCatalyst, while OBD, OTTO and KVOkod keep their table values.
            // Example: "01322" with the flag set ends as PetrolRegulatedCatalyst with KVOkod 15.
            if (EmiPrg == EmissionProgram.PetrolWithOBD || EmiPrg == EmissionProgram.PetrolOnlyOBD)
            {
                if(munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@NINCS_KOMMUNIKACIO").ToLower() == "true")
                {
                    EmiPrg = EmissionProgram.PetrolRegulatedCatalyst;
                }
            }           

            // Diesel counterpart of the step above: DieselWithOBD and DieselOnlyOBD fall back to
            // Diesel under the same attribute. At most one of the two checks can fire, because the
            // first one never produces a diesel program.
            if (EmiPrg == EmissionProgram.DieselWithOBD || EmiPrg == EmissionProgram.DieselOnlyOBD)
            {
                if (munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@NINCS_KOMMUNIKACIO").ToLower() == "true")
                {
                    EmiPrg = EmissionProgram.Diesel;
                }
            }
            


            // Looks up the ELEM whose @ID equals the raw category code in the configuration
            // dictionary and copies its attributes into the thirteen category fields.
            try
            {
                // The category code is placed inside the quoted @ID test. SelectSingleNode returns
                // the first matching node, or null when none matches.
                XmlNode teljesitmenyN = ConfigProvider.Instance.Szotar.SelectSingleNode("SZOTAR/JARMUKATEGORIA/ELEM[@ID = '" + JARMUKATEGORIA_KOD + "']");
                JKkod = teljesitmenyN.GetValueAsString("@MEGNEVEZES");
                // Each numeric read goes through the GetValueAsDouble helper, and its result is
                // stored straight into the field.
                lsze = teljesitmenyN.GetValueAsDouble("@LSZE");
                lsze_r = teljesitmenyN.GetValueAsDouble("@LSZE_ROGZ");
                ae = teljesitmenyN.GetValueAsDouble("@AE");
                ae_r = teljesitmenyN.GetValueAsDouble("@AE_ROGZ");

                ktt = teljesitmenyN.GetValueAsDouble("@KTT");
                ktd = teljesitmenyN.GetValueAsDouble("@KTD");

                ffa1 = teljesitmenyN.GetValueAsDouble("@FFA1");
                ffa2 = teljesitmenyN.GetValueAsDouble("@FFA2");
                ffa3 = teljesitmenyN.GetValueAsDouble("@FFA3");
                ffa4 = teljesitmenyN.GetValueAsDouble("@FFA4");
                ffa5 = teljesitmenyN.GetValueAsDouble("@FFA5");
                ffa6 = teljesitmenyN.GetValueAsDouble("@FFA6");
            }
            catch
            {
                // Any exception from the block above lands here. Every one of the thirteen fields
                // is assigned again, so a failure partway through the reads never leaves a mix of
                // dictionary and fallback values.
                JKkod = "M1";
                // These values do not depend on the category code, so every failed lookup produces
                // the same set.
                lsze = 59.1;
                lsze_r = 16;

                ae = 5.8;
                ae_r = 2;

                ktt = 0.95;
                ktd = 0.9;

                // Only ffa1 and ffa2 are non-zero in the fallback, and together they add up to
                // 100.
                ffa1 = 63;
                ffa2 = 37;
                ffa3 = 0;
                ffa4 = 0;
                ffa5 = 0;
                ffa6 = 0;
            }

        }

        /// <summary>
        /// Runs the parse without the program-code override, as the one-argument constructor does.
        /// </summary>
        private void MunkalapErtelmezes()
        {
            MunkalapErtelmezes(false);
        }
    }
}
