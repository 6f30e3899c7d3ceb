/*
 * Temporary models for an axle. AxleTemp keeps the bench type, the measured sides and a bindable
 * list of BrakeTemp items, each tagged with a brake system. ServiceBrake and ParkingBrake are
 * views over that list. Each getter finds the first item with its system, and each setter swaps
 * that item out and tags the new value.
 */
using EldaTo.Devices;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    /// <summary>
    /// <see cref="AxleTemp"/> fékmodelljének ideiglenes elmentése
    /// </summary>
    public class BrakeTemp : DataModel
    {
        /// <summary>
        /// <see cref="System"/>
        /// </summary>
        private BrakeSystem _System;

        /// <summary>
        /// Fékrendszer
        /// </summary>
        public BrakeSystem System { get => _System; set => SetAndNotify(ref value, ref _System); }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public BrakeTemp() : base()
        {

        }
    }

    /// <summary>
    /// Tengelymodell ideiglenes elmentése
    /// </summary>
    public class AxleTemp : DataModel
    {
        #region Private

        /// <summary>
        /// <see cref="BrakeBench"/>
        /// </summary>
        private BrakeBenchType _BrakeBench;

        /// <summary>
        /// <see cref="Sides"/>
        /// </summary>
        private Side[] _Sides;

        /// <summary>
        /// <see cref="Brakes"/>
        /// </summary>
        private BindingList<BrakeTemp> _Brakes;

        /// <summary>
        /// <see cref="Brakes"/> változáskezelője
        /// </summary>
        private ListChangedEventHandler BrakesChanged;
        #endregion

        #region Public

        /// <summary>
        /// Fékpad típusa
        /// </summary>
        public BrakeBenchType BrakeBench { get => _BrakeBench; set => SetAndNotify(ref value, ref _BrakeBench); }

        /// <summary>
        /// Felmért oldalak
        /// </summary>
        public Side[] Sides { get => _Sides; set => SetAndNotify(ref value, ref _Sides); }

        /// <summary>
        /// Féktípusok
        /// </summary>
        public BindingList<BrakeTemp> Brakes { get => _Brakes; set => SetAndNotifyList(ref value, ref _Brakes, "Brakes", ref BrakesChanged); }

        /// <summary>
        /// Üzemi fék
        /// </summary>
        public BrakeTemp ServiceBrake
        {
            // Only the first Service item is returned; any further Service items are ignored here
            // and left untouched by the setter.
            get => Brakes.FirstOrDefault(x => x.System == BrakeSystem.Service);
            set
            {
                // Replacing A with B removes A and appends B, so the brake moves to the end of the
                // list. Assigning null only removes the old item, and assigning the current
                // instance does nothing.
                var eTemp = ServiceBrake;

                if (eTemp != value)
                {
                    if (eTemp != null)
                        Brakes.Remove(eTemp);

                    if (value != null)
                    {
                        // The value is tagged before Add so the getter will find it afterwards.
                        value.System = BrakeSystem.Service;
                        Brakes.Add(value);
                    }
                }
            }
        }

        /// <summary>
        /// Rögzítőfék
        /// </summary>
        public BrakeTemp ParkingBrake
        {
            // Same lookup as ServiceBrake, keyed on Parking.
            get => Brakes.FirstOrDefault(x => x.System == BrakeSystem.Parking);
            set
            {
                var eTemp = ParkingBrake;

                if (eTemp != value)
                {
                    if (eTemp != null)
                        Brakes.Remove(eTemp);

                    if (value != null)
                    {
                        // The tag is overwritten with Parking whatever system the value carried
                        // before.
                        value.System = BrakeSystem.Parking;
                        Brakes.Add(value);
                    }
                }
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public AxleTemp() : base()
        {
            // Goes through the Brakes setter so that SetAndNotifyList receives the initial list.
            Brakes = new BindingList<BrakeTemp>();
        }
        #endregion
    }
}
