/*
 * Plain data holder for one timestamped reading tied to a vin. It carries km, liter and kWh totals
 * with no validation.
 */
using System;

namespace VelteRa3.Exams
{
    public class ObfcmMeasure
    {
        /// <summary>
        /// Properties start at their defaults: DateTime.MinValue, a null vin and zero totals.
        /// </summary>
        public ObfcmMeasure(){}

        public DateTime time { get; set; }
        public String vin { get; set; }
        public double kmSum { get; set; }
        public double literSum { get; set; }
        public double kmDischargeEngineOff { get; set; }
        public double kmDischargeEngineOn { get; set; }
        public double literDischarge { get; set; }
        public double kmCharge { get; set; }
        public double literCharge { get; set; }

        public double kWhSum { get; set; }
    }
}
