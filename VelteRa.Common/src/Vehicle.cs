/*
 * Holds the vehicle data of an exam and decides which brake bench each axle uses. FromXml builds a
 * Vehicle from a JARMU element and its FEK and MOTOR children, adding one Axle per FEK/TENGELY
 * element. ToXml writes those values back through the Set overloads and matches axles by their
 * JELZES mark. The category code is looked up in three fixed lists to classify the vehicle.
 * AddTempData uses that classification to give each axle its per-exam working data, and
 * CutTempData removes it again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using EldaTo.Devices;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    /// <summary>
    /// The vehicle of an exam, read from and written back to the worksheet's JARMU element (the
    /// attributes 013 Jarmu reads), with its brake system (FEK) and engine (MOTOR).
    /// </summary>
    public class Vehicle : DataModel
    {
        #region Category codes

        // Worksheet category codes grouped as 013 Jarmu groups them: L3/L5/L7 are measured on one
        // track (motorcycle), L4/L6 on one track at axle A only (trike), L8/L9 are quads.
        private static readonly string[] bikeCodes = { "00201", "20101", "20102", "00203", "20310", "20311", "20312", "20320", "20321", "20322", "20330", "20331", "20332", "00204", "00249", "00250", "00251", "00252", "00253", "00254", "00255", "00256", "00257" };
        private static readonly string[] trikeCodes = { "00202", "20201", "20202", "00229", "22901", "22902" };
        // Quads and the passenger car / light truck / trailer group (M1, M2, O1, O1/1, T, C): every
        // other category goes on the truck bench, as in 013 MeresAdat.
        private static readonly string[] lightCodes = { "00230", "23010", "23021", "23022", "00231", "23111", "23112", "23121", "23122", "23131", "23132", "00205", "00206", "00211", "00212", "00217", "00218" };

        #endregion

        #region FIELDS
        private string _LicenseNo;
        private string _Vin;
        private string _MakeCode;
        private string _Name;
        private string _Model;
        private int _Year;
        private int _Mileage;
        private int _GrossWeight;
        private string _CategoryCode;
        private DriveTrain _DriveTrain;
        private PowerUnit _PowerUnit;
        #endregion

        #region PROPERTIES
        public string LicenseNo { get { return _LicenseNo; } set { SetAndNotify(ref value, ref _LicenseNo); } }
        public string Vin { get { return _Vin; } set { SetAndNotify(ref value, ref _Vin); } }
        public string MakeCode { get { return _MakeCode; } set { SetAndNotify(ref value, ref _MakeCode); } }
        public string Name { get { return _Name; } set { SetAndNotify(ref value, ref _Name); } }
        public string Model { get { return _Model; } set { SetAndNotify(ref value, ref _Model); } }
        public int Year { get { return _Year; } set { SetAndNotify(ref value, ref _Year); } }
        public int Mileage { get { return _Mileage; } set { SetAndNotify(ref value, ref _Mileage); } }
        public int GrossWeight { get { return _GrossWeight; } set { SetAndNotify(ref value, ref _GrossWeight); } }
        public string CategoryCode { get { return _CategoryCode; } set { SetAndNotify(ref value, ref _CategoryCode); } }
        public DriveTrain DriveTrain { get { return _DriveTrain; } set { SetAndNotify(ref value, ref _DriveTrain); } }
        public PowerUnit PowerUnit { get { return _PowerUnit; } set { SetAndNotify(ref value, ref _PowerUnit); } }

        public bool IsBike => bikeCodes.Contains(CategoryCode);
        public bool IsTrike => trikeCodes.Contains(CategoryCode);
        /// <summary>
        /// IsHeavy is what remains: a code in none of the three lists, null included, counts as
        /// heavy. Enumerable.Contains finds no match for null in these arrays, so IsBike and
        /// IsTrike are both false for it.
        /// </summary>
        public bool IsHeavy => !IsBike && !IsTrike && !lightCodes.Contains(CategoryCode);

        /// <summary>
        /// Each of these is false, not null, when DriveTrain or its Axles is null or when there are
        /// no axles. The == true turns the nullable result of the null-conditional chain into a
        /// plain bool.
        /// </summary>
        public bool IsServiceBrakePresent => DriveTrain?.Axles?.Any(a => a.ServiceBrake) == true;
        public bool IsParkingBrakePresent => DriveTrain?.Axles?.Any(a => a.ParkingBrake) == true;
        // The brake codes the certificate prints in bar: service brake without hydraulic line,
        // spring brake with measuring port.
        public bool IsAirServiceBrake => DriveTrain?.ServiceBrakeCode == "01902";
        public bool IsAirParkingBrake => DriveTrain?.ParkingBrakeCode == "02703";
        #endregion

        /// <summary>
        /// An empty DriveTrain and PowerUnit are created here, so FromXml fills them in place and
        /// never assigns new ones.
        /// </summary>
        public Vehicle()
        {
            DriveTrain = new DriveTrain();
            PowerUnit = new PowerUnit();
        }

        /// <summary>
        /// A one-track axle (every axle of a bike, axle A of a trike) goes on the bike bench.
        /// </summary>
        bool IsOneTrack(Axle axle) => IsBike || (IsTrike && axle.Mark == "A");

        /// <summary>
        /// Worked cases: a bike code puts every axle on the bike bench. A trike code puts axle "A"
        /// there and its other axles on the car bench, because IsHeavy excludes trikes. A code from
        /// lightCodes gives Car, and any other code gives Truck.
        /// </summary>
        public BrakeBenchType GetBrakeBenchType(Axle axle)
        {
            if (IsOneTrack(axle)) return BrakeBenchType.Bike;
            return IsHeavy ? BrakeBenchType.Truck : BrakeBenchType.Car;
        }

        /// <summary>
        /// Gives every axle the working data of an exam.
        /// </summary>
        public void AddTempData()
        {
            // Every call replaces any existing Temp with fresh BrakeTemp objects, so working data
            // from an earlier call is dropped. One-track axles get the single Center side and the
            // others get Left and Right. An axle without a parking brake gets a null ParkingBrake
            // slot. DriveTrain.Axles must not be null.
            foreach (var axle in DriveTrain.Axles)
            {
                axle.Temp = new AxleTemp
                {
                    BrakeBench = GetBrakeBenchType(axle),
                    Sides = IsOneTrack(axle) ? new[] { Side.Center } : new[] { Side.Left, Side.Right },
                    ServiceBrake = new BrakeTemp(),
                    ParkingBrake = axle.ParkingBrake ? new BrakeTemp() : null,
                };
            }
        }

        /// <summary>
        /// Undoes AddTempData by setting Temp to null on every axle; like it, it needs a non-null
        /// Axles list.
        /// </summary>
        public void CutTempData()
        {
            foreach (var axle in DriveTrain.Axles)
                axle.Temp = null;
        }

        public static Vehicle FromXml(XmlElement jarmu)
        {
            var v = new Vehicle
            {
                LicenseNo = jarmu.GetValueAsString("@RENDSZAM"),
                Vin = jarmu.GetValueAsString("@ALVAZSZAM"),
                MakeCode = jarmu.GetValueAsString("@GYARTMANY_KOD"),
                Name = jarmu.GetValueAsString("@KERESKEDELMI_MEGNEVEZES"),
                Model = jarmu.GetValueAsString("@TIPUS"),
                Year = jarmu.GetValueAsInt32("@EVJARAT"),
                Mileage = jarmu.GetValueAsInt32("@FUTOTT_KM"),
                GrossWeight = jarmu.GetValueAsInt32("@OSSZTOMEG"),
                CategoryCode = jarmu.GetValueAsString("@JARMUKATEGORIA_KOD"),
            };
            var d = v.DriveTrain;
            d.ServiceBrakeCode = jarmu.GetValueAsString("FEK/@UZEMI_FEK_KOD");
            d.ParkingBrakeCode = jarmu.GetValueAsString("FEK/@ROGZITOFEK_KOD");
            d.BrakeBoosterCode = jarmu.GetValueAsString("FEK/@FEKSZERVO_KOD");
            d.Abs = jarmu.GetValueAsBoolean("FEK/@ABS");
            d.Awd = jarmu.GetValueAsBoolean("FEK/@OSSZKEREKES");
            d.Torsen = jarmu.GetValueAsBoolean("FEK/@SPERR");
            d.DesignPressure = jarmu.GetValueAsDouble("FEK/@TERVEZESI_NYOMAS");
            d.CurveNumber = jarmu.GetValueAsString("FEK/@HATARGORBE_SORSZAM");
            d.NoParkingNipple = jarmu.GetValueAsBoolean("FEK/@NINCS_MEROCSONK");
            d.BrakingRateMinService = jarmu.GetValueAsDouble("FEK/@LSZE");
            d.BrakingRateMinParking = jarmu.GetValueAsDouble("FEK/@LSZE_ROGZ");
            d.DecelerationMinService = jarmu.GetValueAsDouble("FEK/@AE");
            d.DecelerationMinParking = jarmu.GetValueAsDouble("FEK/@AE_ROGZ");
            d.KtDisc = jarmu.GetValueAsDouble("FEK/@KT_TARCSAFEK");
            d.KtDrum = jarmu.GetValueAsDouble("FEK/@KT_DOBFEK");
            // Axles are added in document order, one per TENGELY under any FEK child; a worksheet
            // without them adds no axles, so AddTempData and the brake checks then see none.
            foreach (XmlElement t in jarmu.SelectNodes("FEK/TENGELY"))
            {
                d.Axles.Add(new Axle
                {
                    Mark = t.GetValueAsString("@JELZES"),
                    Steered = t.GetValueAsBoolean("@KORMANYZOTT"),
                    Driven = t.GetValueAsBoolean("@HAJTOTT"),
                    DrumBrake = t.GetValueAsBoolean("@DOBFEKES"),
                    ParkingBrake = t.GetValueAsBoolean("@ROGZITOFEKES"),
                    Ffa = t.GetValueAsDouble("@FEKERO_FELOSZTAS"),
                    P1 = t.GetValueAsDouble("@P1"), F1 = t.GetValueAsInt32("@F1"),
                    P2 = t.GetValueAsDouble("@P2"), F2 = t.GetValueAsInt32("@F2"),
                    P3 = t.GetValueAsDouble("@P3"), F3 = t.GetValueAsInt32("@F3"),
                });
            }
            var p = v.PowerUnit;
            p.EngineNo = jarmu.GetValueAsString("MOTOR/@MOTORSZAM");
            p.Displacement = jarmu.GetValueAsInt32("MOTOR/@HENGERURTARTALOM");
            p.Strokes = jarmu.GetValueAsInt32("MOTOR/@UTEMSZAM");
            p.FuelCode = jarmu.GetValueAsString("MOTOR/@UZEMANYAG_KOD");
            p.EmissionClassCode = jarmu.GetValueAsString("MOTOR/@KORNYEZETVEDELMI_OSZTALY_KOD");
            p.MeasureProgramCode = jarmu.GetValueAsString("MOTOR/@MERESI_PROGRAM_KOD");
            p.Turbo = jarmu.GetValueAsBoolean("MOTOR/@TURBO");
            p.NoObdComm = jarmu.GetValueAsBoolean("MOTOR/@NINCS_KOMMUNIKACIO");
            return v;
        }

        /// <summary>
        /// Writes the values back into the JARMU element. An attribute the element lacks is only
        /// added when its value is not empty, so an unchanged vehicle leaves the element as it was;
        /// attributes the model does not hold stay untouched.
        /// </summary>
        public void ToXml(XmlElement jarmu)
        {
            Set(jarmu, "RENDSZAM", LicenseNo);
            Set(jarmu, "ALVAZSZAM", Vin);
            Set(jarmu, "GYARTMANY_KOD", MakeCode);
            Set(jarmu, "KERESKEDELMI_MEGNEVEZES", Name);
            Set(jarmu, "TIPUS", Model);
            Set(jarmu, "EVJARAT", Year);
            Set(jarmu, "FUTOTT_KM", Mileage);
            Set(jarmu, "OSSZTOMEG", GrossWeight);
            Set(jarmu, "JARMUKATEGORIA_KOD", CategoryCode);

            var d = DriveTrain;
            // Child reuses an existing FEK element or appends one, so writing into the same JARMU
            // twice does not duplicate FEK or MOTOR.
            XmlElement fek = Child(jarmu, "FEK");
            Set(fek, "UZEMI_FEK_KOD", d.ServiceBrakeCode);
            Set(fek, "ROGZITOFEK_KOD", d.ParkingBrakeCode);
            Set(fek, "FEKSZERVO_KOD", d.BrakeBoosterCode);
            Set(fek, "ABS", d.Abs);
            Set(fek, "OSSZKEREKES", d.Awd);
            Set(fek, "SPERR", d.Torsen);
            Set(fek, "TERVEZESI_NYOMAS", d.DesignPressure);
            Set(fek, "HATARGORBE_SORSZAM", d.CurveNumber);
            Set(fek, "NINCS_MEROCSONK", d.NoParkingNipple);
            Set(fek, "LSZE", d.BrakingRateMinService);
            Set(fek, "LSZE_ROGZ", d.BrakingRateMinParking);
            Set(fek, "AE", d.DecelerationMinService);
            Set(fek, "AE_ROGZ", d.DecelerationMinParking);
            Set(fek, "KT_TARCSAFEK", d.KtDisc);
            Set(fek, "KT_DOBFEK", d.KtDrum);
            foreach (var a in d.Axles)
            {
                // Axles are matched by mark: an existing TENGELY with the same JELZES is updated,
                // otherwise a new TENGELY is appended with only its mark set before the Set calls.
                // TENGELY elements whose mark no longer belongs to an axle are left in place.
                XmlElement t = fek.SelectSingleNode("TENGELY[@JELZES = '" + a.Mark + "']") as XmlElement;
                if (t == null)
                {
                    t = fek.AddElement("TENGELY");
                    t.SetAttribute("JELZES", a.Mark);
                }
                Set(t, "KORMANYZOTT", a.Steered);
                Set(t, "HAJTOTT", a.Driven);
                Set(t, "DOBFEKES", a.DrumBrake);
                Set(t, "ROGZITOFEKES", a.ParkingBrake);
                Set(t, "FEKERO_FELOSZTAS", a.Ffa);
                Set(t, "P1", a.P1); Set(t, "F1", a.F1);
                Set(t, "P2", a.P2); Set(t, "F2", a.F2);
                Set(t, "P3", a.P3); Set(t, "F3", a.F3);
            }

            var p = PowerUnit;
            XmlElement motor = Child(jarmu, "MOTOR");
            Set(motor, "MOTORSZAM", p.EngineNo);
            Set(motor, "HENGERURTARTALOM", p.Displacement);
            Set(motor, "UTEMSZAM", p.Strokes);
            Set(motor, "UZEMANYAG_KOD", p.FuelCode);
            Set(motor, "KORNYEZETVEDELMI_OSZTALY_KOD", p.EmissionClassCode);
            Set(motor, "MERESI_PROGRAM_KOD", p.MeasureProgramCode);
            Set(motor, "TURBO", p.Turbo);
            Set(motor, "NINCS_KOMMUNIKACIO", p.NoObdComm);
        }

        /// <summary>
        /// Returns the first child element with that name and adds one only when none exists; the
        /// same AddElement call creates new TENGELY elements in ToXml.
        /// </summary>
        static XmlElement Child(XmlElement parent, string name)
        {
            return parent.SelectSingleNode(name) as XmlElement ?? parent.AddElement(name);
        }

        /// <summary>
        /// The attribute is written when it already exists, even to clear it, or when the new value
        /// is not empty. For example, null on an existing attribute writes "", while null with no
        /// attribute adds nothing.
        /// </summary>
        static void Set(XmlElement element, string name, string value)
        {
            if (element.HasAttribute(name) || !string.IsNullOrEmpty(value))
                element.SetAttribute(name, value ?? "");
        }

        /// <summary>
        /// The numeric overloads turn zero on a missing attribute into null, so the string overload
        /// adds nothing; otherwise the text is written. For example, 0 with an existing attribute
        /// writes "0", and 1500 writes "1500".
        /// </summary>
        static void Set(XmlElement element, string name, int value) => Set(element, name, value == 0 && !element.HasAttribute(name) ? null : value.ToString());
        /// <summary>
        /// Doubles are formatted in the current culture and any comma is then replaced by a dot, so
        /// 7.5 is written as "7.5" even where the culture prints "7,5".
        /// </summary>
        static void Set(XmlElement element, string name, double value) => Set(element, name, value == 0 && !element.HasAttribute(name) ? null : value.ToString().Replace(",", "."));
        /// <summary>
        /// Booleans are written as "true" or "false"; false on a missing attribute adds nothing, so
        /// a false flag never creates an attribute.
        /// </summary>
        static void Set(XmlElement element, string name, bool value) => Set(element, name, !value && !element.HasAttribute(name) ? null : value.ToString().ToLower());
    }
}
