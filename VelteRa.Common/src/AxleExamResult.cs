/*
 * Holds editable exam data models built on DataModel. AxleExamTemp keeps a list of BrakeExamTemp
 * entries, each tagged with a BrakeSystem value. Its ServiceBrake and ParkingBrake properties
 * find, replace or remove the entry carrying that tag. Kat is a flat record of text, integer and
 * double values: FromXml builds one from attributes of an element's SOR child, and ToXml writes
 * the values back as attributes, turning decimal commas into points. Stored properties are set
 * through SetAndNotify, and the list through SetAndNotifyList.
 */
using EldaTo.Devices;
using EldaTo.Toolbox;

using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace VelteRa.Common
{
    /// <summary>
    /// One brake entry of an axle; its System value is what ServiceBrake and ParkingBrake match on,
    /// and their setters overwrite it.
    /// </summary>
    public class BrakeExamTemp : DataModel
    {
        #region Properties

        private BrakeSystem _System;
        public BrakeSystem System
        {
            get => _System;
            set => SetAndNotify(ref value, ref _System);
        }

        #endregion
    }

    /// <summary>
    /// The two brake properties expose one entry per brake system, but Brakes itself accepts any
    /// number of entries with any System value.
    /// </summary>
    public class AxleExamTemp : DataModel
    {
        #region Properties

        private BrakeBenchType _BrakeBench;
        public BrakeBenchType BrakeBench
        {
            get => _BrakeBench;
            set => SetAndNotify(ref value, ref _BrakeBench);
        }

        private BindingList<BrakeExamTemp> _Brakes;
        public BindingList<BrakeExamTemp> Brakes
        {
            get => _Brakes;
            // Assigning a new list replaces the whole collection, so ServiceBrake and ParkingBrake
            // read from the new list afterwards.
            set => SetAndNotifyList(ref value, ref _Brakes, "Brakes", ref BrakesChanged);
        }
        public BrakeExamTemp ServiceBrake
        {
            get
            {
                // Returns the first entry tagged Service, or null when there is none; a second
                // Service entry stays hidden until the first is removed.
                return Brakes.FirstOrDefault(x => x.System == BrakeSystem.Service);
            }
            set
            {
                // Swaps the service entry: with Brakes = [S1, P1], assigning S2 removes S1, tags
                // S2 as Service and appends it, giving [P1, S2]; assigning null only removes S1;
                // assigning S1 again changes nothing.
                BrakeExamTemp old = ServiceBrake;
                if(old != value)
                {
                    if(old != null)
                    {
                        Brakes.Remove(old);
                    }

                    if(value != null)
                    {
                        // Tagging before Add lets the getter find the new value even when it
                        // arrived with another System.
                        value.System = BrakeSystem.Service;
                        Brakes.Add(value);
                    }
                }
            }
        }
        public BrakeExamTemp ParkingBrake
        {
            get
            {
                return Brakes.FirstOrDefault(x => x.System == BrakeSystem.Parking);
            }
            set
            {
                // Same steps as ServiceBrake but for Parking; only the first Parking entry is
                // removed, so any second one already in Brakes becomes ParkingBrake afterwards.
                BrakeExamTemp old = ParkingBrake;
                if (old != value)
                {
                    if (old != null)
                    {
                        Brakes.Remove(old);
                    }

                    if (value != null)
                    {
                        value.System = BrakeSystem.Parking;
                        Brakes.Add(value);
                    }
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Passed by reference to SetAndNotifyList in the Brakes setter, which is its only use in
        /// this class.
        /// </summary>
        private ListChangedEventHandler BrakesChanged;
        #endregion

        public AxleExamTemp()
        {
            // Going through the property rather than the field means the list passes through
            // SetAndNotifyList from the start, and the brake getters, which query Brakes, have a
            // list to search.
            Brakes = new BindingList<BrakeExamTemp>();
        }
    }

    /// <summary>
    /// No logic beyond change notification and XML mapping; each of its fifteen properties is read
    /// by FromXml and written by ToXml.
    /// </summary>
    public class Kat : DataModel
    {
        #region Properties
        private string _Csoport;
        public string Csoport
        {
            get => _Csoport;
            set => SetAndNotify(ref value, ref _Csoport);
        }

        private int _Tengelyszam;
        public int Tengelyszam
        {
            get => _Tengelyszam;
            set => SetAndNotify(ref value, ref _Tengelyszam);
        }

        private string _Megnevezes;
        public string Megnevezes
        {
            get => _Megnevezes;
            set => SetAndNotify(ref value, ref _Megnevezes);
        }

        private string _Leiras;
        public string Leiras
        {
            get => _Leiras;
            set => SetAndNotify(ref value, ref _Leiras);
        }

        private double _LSZE;
        public double LSZE
        {
            get => _LSZE;
            set => SetAndNotify(ref value, ref _LSZE);
        }

        private double _LSZE_ROGZ;
        public double LSZE_ROGZ
        {
            get => _LSZE_ROGZ;
            set => SetAndNotify(ref value, ref _LSZE_ROGZ);
        }

        private double _AE;
        public double AE
        {
            get => _AE;
            set => SetAndNotify(ref value, ref _AE);
        }

        private double _AE_ROGZ;
        public double AE_ROGZ
        {
            get => _AE_ROGZ;
            set => SetAndNotify(ref value, ref _AE_ROGZ);
        }

        private double _KTT;
        public double KTT
        {
            get => _KTT;
            set => SetAndNotify(ref value, ref _KTT);
        }

        private double _KTD;
        public double KTD
        {
            get => _KTD;
            set => SetAndNotify(ref value, ref _KTD);
        }

        private double _FFA1;
        public double FFA1
        {
            get => _FFA1;
            set => SetAndNotify(ref value, ref _FFA1);
        }

        private double _FFA2;
        public double FFA2
        {
            get => _FFA2;
            set => SetAndNotify(ref value, ref _FFA2);
        }

        private double _FFA3;
        public double FFA3
        {
            get => _FFA3;
            set => SetAndNotify(ref value, ref _FFA3);
        }

        private double _FFA4;
        public double FFA4
        {
            get => _FFA4;
            set => SetAndNotify(ref value, ref _FFA4);
        }

        private double _FFA5;
        public double FFA5
        {
            get => _FFA5;
            set => SetAndNotify(ref value, ref _FFA5);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads each value from an attribute of the SOR child of the given element through the
        /// toolbox GetValueAs helpers, which decide what a missing or unparsable attribute yields.
        /// </summary>
        public static Kat FromXml(System.Xml.XmlElement kattog)
        {
            return new Kat
            {
                Csoport = kattog.GetValueAsString("SOR/@CSOPORT"),
                Tengelyszam = kattog.GetValueAsInt32("SOR/@TENGELYSZAM"),
                Megnevezes = kattog.GetValueAsString("SOR/@MEGNEVEZES"),
                Leiras = kattog.GetValueAsString("SOR/@LEIRAS"),
                LSZE = kattog.GetValueAsDouble("SOR/@LSZE"),
                LSZE_ROGZ = kattog.GetValueAsDouble("SOR/@LSZE_ROGZ"),
                AE = kattog.GetValueAsDouble("SOR/@AE"),
                AE_ROGZ = kattog.GetValueAsDouble("SOR/@AE_ROGZ"),
                KTT = kattog.GetValueAsDouble("SOR/@KTT"),
                KTD = kattog.GetValueAsDouble("SOR/@KTD"),
                FFA1 = kattog.GetValueAsDouble("SOR/@FFA1"),
                FFA2 = kattog.GetValueAsDouble("SOR/@FFA2"),
                FFA3 = kattog.GetValueAsDouble("SOR/@FFA3"),
                FFA4 = kattog.GetValueAsDouble("SOR/@FFA4"),
                FFA5 = kattog.GetValueAsDouble("SOR/@FFA5"),
            };
        }

        /// <summary>
        /// Writes attributes directly onto the given element rather than onto a SOR child, so for
        /// FromXml to read them back, this element must be the SOR child of the one later passed to
        /// FromXml.
        /// </summary>
        public void ToXml(System.Xml.XmlElement kat)
        {
            kat.SetAttribute("CSOPORT", Csoport);
            kat.SetAttribute("TENGELYSZAM", Tengelyszam.ToString().Replace(',', '.'));
            kat.SetAttribute("MEGNEVEZES", Megnevezes);
            kat.SetAttribute("LEIRAS", Leiras);
            // ToString follows the current culture, so a value of 12.5 may come out as "12,5"; the
            // Replace stores it as "12.5" either way.
            kat.AddAttribute("LSZE", LSZE.ToString().Replace(',', '.'), true);
            kat.AddAttribute("LSZE_ROGZ", LSZE_ROGZ.ToString().Replace(',', '.'), true);
            kat.AddAttribute("AE", AE.ToString().Replace(',', '.'), true);
            kat.AddAttribute("AE_ROGZ", AE_ROGZ.ToString().Replace(',', '.'), true);
            kat.AddAttribute("KTT", KTT.ToString().Replace(',', '.'), true);
            kat.AddAttribute("KTD", KTD.ToString().Replace(',', '.'), true);
            kat.AddAttribute("FFA1", FFA1.ToString().Replace(',', '.'), true);
            kat.AddAttribute("FFA2", FFA2.ToString().Replace(',', '.'), true);
            kat.AddAttribute("FFA3", FFA3.ToString().Replace(',', '.'), true);
            kat.AddAttribute("FFA4", FFA4.ToString().Replace(',', '.'), true);
            kat.AddAttribute("FFA5", FFA5.ToString().Replace(',', '.'), true);
        }
        #endregion
    }
}
