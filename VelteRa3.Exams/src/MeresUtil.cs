/*
 * Static helpers used by the brake evaluation. They give the display text of a Minosites value,
 * the Pemax limit for an operating power, the Pt tolerance for a measured value, and a short label
 * for a BrakeSystem. None of them keeps any state.
 */
using VelteRa.Common;
using EldaTo.Visual;
using System;

namespace VelteRa3.Exams
{
    public static class MeresUtil
    {
        /// <summary>
        /// Any value not listed, as well as Semmi itself, gives "Semmi".
        /// </summary>
        public static string MinositesToString(Minosites minosites)
        {
            switch (minosites)
            {
                case Minosites.Semmi: return "Semmi";
                case Minosites.Alkalmatlan: return "Alkalmatlan";
                case Minosites.Alkalmas: return "Alkalmas";
                case Minosites.KorlatozottanAlkalmas: return "Korlátozottan alkalmas";
                default: return "Semmi";
            }
        }

        /// <summary>
        /// Categories are matched by the "M1" prefix of kategoria.ToString(), so any category name
        /// beginning with M1 gets the lower limit. Operating powers other than the three handled
        /// here return 0.
        /// </summary>
        public static double SzamitPemax(Jarmu jarmu, OperatingPower me, BrakeLine ft)
        {
            double Pemax = 0;
            if (me == OperatingPower.PedalPower)
            {
                if (jarmu.kategoria.ToString().StartsWith("M1"))
                    Pemax = 500;
                else
                    Pemax = 700;
            }
            if (me == OperatingPower.MusclePower)
            {
                if (jarmu.kategoria.ToString().StartsWith("M1"))
                    Pemax = 400;
                else
                    Pemax = 600;
            }
            if (me == OperatingPower.AirPressure)
            {
                // For air pressure only the brake line matters: Hydraulic gives 4.5 and any other
                // line gives 6.
                if (ft == BrakeLine.Hydraulic)
                    Pemax = 4.5;
                else
                    Pemax = 6;
            }

            return Pemax;
        }

        /// <summary>
        /// Picks the tolerance for value P. Air pressure uses a fixed value that depends only on
        /// the brake system. Otherwise allando uses 5 below 50, 10% from 50 to 100, and 6% above
        /// 100 with a floor of 10. Without allando it uses 5 below 50 and 10% capped at 20. For
        /// example, allando with P = 150 gives 9, raised to 10. Without allando, P = 300 gives 30,
        /// capped to 20.
        /// </summary>
        public static double SzamitPT(Jarmu jarmu, Fek fek, double P, bool allando)
        {
            double Pt = 0;

            if (allando)
            {
                if (fek.mukodteroEro == OperatingPower.AirPressure)
                {
                    if (fek.fekrendszer == BrakeSystem.Service)
                        Pt = 0.10;
                    else
                        Pt = 0.25;
                }
                else
                {
                    if (P < 50)
                        Pt = 5;
                    else if (P > 100)
                    {
                        Pt = 0.06 * P;
                        if (Pt < 10)
                            Pt = 10;
                    }
                    else
                        Pt = P * 0.1;
                }
            }
            else
            {
                if (fek.mukodteroEro == OperatingPower.AirPressure)
                {
                    if (fek.fekrendszer == BrakeSystem.Service)
                        Pt = 0.15;
                    else
                        Pt = 0.25;
                }
                else
                {
                    if (P < 50)
                        Pt = 5;
                    else
                    {
                        Pt = 0.1 * P;
                        if (Pt > 20)
                            Pt = 20;
                    }
                }
            }

            if (fek.mukodteroEro == OperatingPower.AirPressure)
                Pt = Math.Round(Pt * 100) / 100;
            else
                Pt = Math.Round(Pt);

            return Pt;
        }

        /// <summary>
        /// None and any unlisted system both give "---".
        /// </summary>
        public static string FekRendszerToInitials(BrakeSystem fekRendszer)
        {
            string rendszerInitial = "";
            switch (fekRendszer)
            {
                case BrakeSystem.None: rendszerInitial = "---"; break;
                case BrakeSystem.Service: rendszerInitial = "ÜZ"; break;
                case BrakeSystem.Parking: rendszerInitial = "RÖG"; break;
                default: rendszerInitial = "---"; break;
            }
            return rendszerInitial;
        }
    }
}
