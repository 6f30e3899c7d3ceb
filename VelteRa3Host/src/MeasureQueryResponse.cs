/*
 * Shapes the JSON body of the measurement query service: a list of vehicles, each with its
 * measurements, or an error text in hiba with no vehicle list.
 */
using System.Collections.Generic;

namespace VelteRa3Host
{
    public class MeasureQueryResponse
    {
        public List<Jarmu> jarmuvek { get; set; }
        /// <summary>
        /// Set only on error responses; a successful response leaves it null and fills jarmuvek
        /// instead.
        /// </summary>
        public string hiba { get; set; }

        public class Jarmu
        {
            public string rendszam { get; set; }
            public string alvazszam { get; set; }
            public string gyartmany { get; set; }
            public string tipus { get; set; }
            public string kerMegnev { get; set; }
            public string kategoria { get; set; }
            public List<Meres> meresek { get; set; }
        }

        public class Meres
        {
            public string hatosagi { get; set; }
            public string fajta { get; set; }
            public string tipus { get; set; }
            public string minosites { get; set; }
            public string datum { get; set; }
        }
    }
}
