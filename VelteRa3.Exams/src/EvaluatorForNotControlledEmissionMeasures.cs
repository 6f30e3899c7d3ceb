/*
 * Grades the last exam's emission results in a worksheet XML and writes the verdicts back into it.
 * Evaluate reads limits from the exam's ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA element and measured
 * values from the last MERES under MERESEK. It then takes the OTTO path or the other path, as
 * reported by MunkalapErtelmezo, and writes a MINOSITES attribute for each checked item. Four
 * verdict strings start as Alkalmas and are only ever lowered to Alkalmatlan, so a failed check
 * sticks. A limit that is missing, unreadable or zero falls back to a built-in default, chosen by
 * catalyst code, stroke count and first registration date.
 */
using System;
using System.Windows;
using EldaTo.Xml;
using VelteRa3.Exams;

namespace VelteRa3.Exams
{
    public class EvaluatorForNotControlledEmissionMeasures
    {
        /// <summary>
        /// The worksheet is both read and written: Evaluate adds and overwrites verdict attributes
        /// in this document in place.
        /// </summary>
        private XmlExtendedDocument worksheet;
        private XmlExtendedDocument konfig;

        /// <summary>
        /// Only stores the two references; nothing is read until Evaluate runs.
        /// </summary>
        public EvaluatorForNotControlledEmissionMeasures(XmlExtendedDocument WorksheetXML, XmlExtendedDocument KonfigXML) 
            {
                worksheet = WorksheetXML;
                konfig = KonfigXML;
            }

        /// <summary>
        /// Parses an XML number by replacing dots with commas and converting with the current
        /// culture. Any failure returns 0, including a null Value, whose Replace call throws inside
        /// the try. Callers then treat that 0 as "not set" through setIfZero.
        /// </summary>
        private double XmlDoubleStringToDouble(string Value)
        {
            double result = 0;
            try{result = Convert.ToDouble(Value.Replace('.',','));}

            catch {}
            return result; 
        }

        /// <summary>
        /// Returns value only when oldValue is exactly 0; any other number, negative ones included,
        /// is kept. For example, (0, 2.5) gives 2.5 and (1.2, 2.5) gives 1.2, so a configured
        /// nonzero limit always beats the default.
        /// </summary>
        private double setIfZero(double oldValue, double value)
        {
            double result = oldValue;
            if(result == 0){result = value;}
            return result;
        }

        /// <summary>
        /// A visual inspection code fails only when it is exactly "0". Null, empty or any other
        /// text counts as passed, so a missing attribute never fails the inspection.
        /// </summary>
        private bool BukottSzemrevetelezesKod(string Kod)
        {
            bool result = false;
            if(Kod == "0")
            {
                result = true;
            }
            return result;
        }



        /// <summary>
        /// Reads whatever MERT values are present at the time of the call; any that are missing or
        /// unreadable count as 0 in the comparisons below.
        /// </summary>
        public void Evaluate()
        {
            // szemrevetelezes collects the visual checks, meres the high-idle measurements,
            // alapjaratLeszabalyozas the idle CO check and osszesites the overall verdict.
            string szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmas);
            string meres = MeresUtil.MinositesToString(Minosites.Alkalmas);
            string alapjaratLeszabalyozas = MeresUtil.MinositesToString(Minosites.Alkalmas);
            string osszesites = MeresUtil.MinositesToString(Minosites.Alkalmas);
            string uzemanyag = "";

            // The stroke count stays 4 when the attribute is missing or not an integer, so only an
            // explicit 2 selects the two-stroke idle CO defaults.
            int ütem = 4;
            try
            {
                ütem = Convert.ToInt32(worksheet.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/"+("JARMU")+"/"+("MOTOR")+"/@UTEMSZAM")); 
            }
            catch{}

            // An unreadable first registration date stays at DateTime.Now. That is later than
            // every cutoff date below, so the vehicle gets the newest, smallest default limits.
            DateTime elsőForgalombaVétel = DateTime.Now;
            try
            {
                elsőForgalombaVétel = Convert.ToDateTime(worksheet.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/"+("JARMU")+"/@"+("ELSO_NYILVANTARTASBA_VETEL"))); 
            }
            catch{}

            // munkalap supplies OTTO, OBD and KVOkod, which choose the branches and default limits
            // below.
            MunkalapErtelmezo munkalap = new MunkalapErtelmezo(worksheet);

                
            // All limits come from this worksheet element, and each one read from it passes
            // through XmlDoubleStringToDouble and then setIfZero.
            XmlExtendedElement konfigElem = worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/"+("ADATOK")+"/"+("MUSZAKI_VIZSGA")+"/"+("ZOLDKARTYA")) as XmlExtendedElement;
            // The result element of the last MERES: measured MERT attributes are read from it and
            // every verdict of this method is written into it.
            XmlExtendedElement eredmények = worksheet.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/"+("MERESEK")+"/"+("MUSZAKI_VIZSGA")+"/"+("ZOLDKARTYA")+"/"+("MERES")+"[last()]") as XmlExtendedElement;

            // A missing or non-integer temperature reads as 0.
            int motorhomérséklet = 0;
            try
            {
                motorhomérséklet = Convert.ToInt32(eredmények.GetAttributeValue(("MOTORHOMERSEKLET")+"/@"+("MERT"))); 
            }
            catch{}

            // Temperature never fails the exam. Its verdict is always Alkalmas, and a reading
            // below 60 only adds NEM_KELL: 55 or a missing value adds it, 60 does not.
            eredmények.AddNodeWithPath(("MOTORHOMERSEKLET")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmas));
            if(motorhomérséklet < 60){eredmények.AddNodeWithPath(("MOTORHOMERSEKLET")+"/@"+("NEM_KELL"), "true");}


            // OTTO path; uzemanyag is a fixed code that is written to the result at the end.
            if(munkalap.OTTO)
                {
                    uzemanyag = "04402";
                    // Each of these four limits is 0 when absent, and is filled with a default
                    // below only if it is still 0.
                    double alapjaratCO = XmlDoubleStringToDouble(konfigElem.GetAttributeValue(("ALAPJARAT")+"/"+("CO")+"/@"+("MAX"))); 
                    double leszabCO = XmlDoubleStringToDouble(konfigElem.GetAttributeValue(("LESZABALYOZAS")+"/"+("CO")+"/@"+("MAX"))); 
                    double minLambda = XmlDoubleStringToDouble(konfigElem.GetAttributeValue(("LESZABALYOZAS")+"/"+("LAMBDA")+"/@"+("MIN"))); 
                    double maxLambda = XmlDoubleStringToDouble(konfigElem.GetAttributeValue(("LESZABALYOZAS")+"/"+("LAMBDA")+"/@"+("MAX"))); 

                    // Each failed visual code lowers szemrevetelezes. That verdict reaches
                    // osszesites only at the end, after both paths.
                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("KIPUFOGORENDSZER_TOMITETTSEG")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("OLAJSZIVARGAS")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("HUTOVIZSZIVARGAS")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("LEGKONDICIONALO")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}

                    // Without OBD, the extra visual checks and the idle tests apply. With OBD this
                    // whole block is skipped, so ALAPJARAT gets no verdict on this path.
                    if(!munkalap.OBD)
                        {
                            if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("KIPUFOGOGAZ_VISSZAVEZETES")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                            if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("LEGSZURO")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                            if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("SZEKUNDER_LEVEGO")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                            if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("EGYEB_ERZEKELOK")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                            // Dwell angle and idle speed are not compared with anything here; they
                            // are always marked Alkalmas.
                            eredmények.AddNodeWithPath(("ZARASSZOG")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmas));
                            eredmények.AddNodeWithPath(("ALAPJARAT")+"/"+("FORDULATSZAM")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmas));
                            // Catalyst-related visual checks apply for any KVOkod other than 0;
                            // codes 2 and 5 add three more.
                            if(munkalap.KVOkod != 0)
                                {
                                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("KATALIZATOR_SERTETLEN")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("TANK_SZUKITO")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                                    if(munkalap.KVOkod == 2 || munkalap.KVOkod == 5)
                                        {
                                            if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("KARTERGAZ_VISSZAVEZETES")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                                            if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("LAMBDA_SZONDA")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                                            if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("MIL")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                                        }
                                }

                            // For KVOkod 0 or 1 the idle CO default depends on stroke count, and
                            // for KVOkod 0 four-stroke also on registration date. Any other KVOkod
                            // gets 0.5 before its cutoff date and 0.3 after. Example: KVOkod 0,
                            // four-stroke, registered after the second cutoff, no configured limit
                            // gives alapjaratCO = 3.5.
                            if(munkalap.KVOkod == 0 || munkalap.KVOkod == 1)
                                {
                                    if(ütem == 2)
                                        {
                                            if(munkalap.KVOkod == 0){alapjaratCO = setIfZero(alapjaratCO, 2.5);}
                                            else{alapjaratCO = setIfZero(alapjaratCO, 1.5);}
                                        }
                                    else
                                        {
                                            if(munkalap.KVOkod == 0)
                                                {
                                                    if(elsőForgalombaVétel < Convert.ToDateTime(("1978.01.01.")))
                                                    {
                                                        alapjaratCO = setIfZero(alapjaratCO, 6);
                                                    }
                                                    else
                                                        {
                                                            if(elsőForgalombaVétel < Convert.ToDateTime(("1987.01.01.")))
                                                                {alapjaratCO = setIfZero(alapjaratCO, 4.5);}
                                                            else
                                                                {alapjaratCO = setIfZero(alapjaratCO, 3.5);}
                                                        }
                                                }
                                            else{alapjaratCO = setIfZero(alapjaratCO, 1.0);}
                                        }
                                }

                            else
                            {
                                if(elsőForgalombaVétel < Convert.ToDateTime(("2002.07.01.")))
                                    {
                                        alapjaratCO = setIfZero(alapjaratCO, 0.5);
                                    }
                                else
                                    {
                                        alapjaratCO = setIfZero(alapjaratCO, 0.3);
                                    }
                            }

                            // Only strictly greater fails, so a reading equal to the limit passes,
                            // and a missing reading is 0 and passes against any non-negative
                            // limit. Example: with limit 3.5, a reading of 3.5 passes, while 3.6
                            // lowers alapjaratLeszabalyozas and osszesites.
                            if(XmlDoubleStringToDouble(eredmények.GetAttributeValue(("ALAPJARAT")+"/"+("CO")+"/@"+("MERT"))) > alapjaratCO)
                                {
                                    osszesites = MeresUtil.MinositesToString(Minosites.Alkalmatlan);
                                    alapjaratLeszabalyozas = MeresUtil.MinositesToString(Minosites.Alkalmatlan);
                                    eredmények.AddNodeWithPath(("ALAPJARAT")+"/"+("CO")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmatlan));
                                }
                            else
                                {
                                    eredmények.AddNodeWithPath(("ALAPJARAT")+"/"+("CO")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmas));
                                }

                            // alapjaratLeszabalyozas is changed only by the idle CO test above, so
                            // this idle verdict mirrors that test.
                            eredmények.AddNodeWithPath(("ALAPJARAT")+"/@"+("MINOSITES"), alapjaratLeszabalyozas);
                        }

                    // High-idle tests run only when there is a catalyst code; on this path KVOkod
                    // 0 gets no LESZABALYOZAS verdicts at all.
                    if(munkalap.KVOkod != 0)
                        {
                            eredmények.AddNodeWithPath(("LESZABALYOZAS")+"/"+("FORDULATSZAM")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmas));
                            // KVOkod 1 skips the high-idle CO and OBD error checks but still goes
                            // through the lambda test below.
                            if(munkalap.KVOkod != 1)
                                {
                                    minLambda = setIfZero(minLambda, 0.97);
                                    maxLambda = setIfZero(maxLambda, 1.03);
                                    if(elsőForgalombaVétel < Convert.ToDateTime(("2002.07.01.")))
                                        {
                                            leszabCO = setIfZero(leszabCO, 0.3);
                                        }
                                    else
                                        {
                                            leszabCO = setIfZero(leszabCO, 0.2);
                                        }

                                    // This uses the same strict comparison as at idle; a failure
                                    // lowers meres as well as osszesites.
                                    if(XmlDoubleStringToDouble(eredmények.GetAttributeValue(("LESZABALYOZAS")+"/"+("CO")+"/@"+("MERT"))) > leszabCO)
                                        {
                                            osszesites = MeresUtil.MinositesToString(Minosites.Alkalmatlan);
                                            meres = MeresUtil.MinositesToString(Minosites.Alkalmatlan);
                                            eredmények.AddNodeWithPath(("LESZABALYOZAS")+"/"+("CO")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmatlan));
                                        }
                                    else
                                        {
                                            eredmények.AddNodeWithPath(("LESZABALYOZAS")+"/"+("CO")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmas));
                                        }

                                    if(munkalap.OBD)
                                        {
                                            // Any stored HIBA node fails the overall verdict but
                                            // leaves meres unchanged, and with it the
                                            // LESZABALYOZAS verdict.
                                            if(eredmények.SelectNodes(("OBD")+"/"+("HIBATAROLO")+"/"+("HIBA")).Count > 0)
                                            {
                                                osszesites = MeresUtil.MinositesToString(Minosites.Alkalmatlan);
                                                eredmények.AddNodeWithPath(("OBD")+"/"+("HIBATAROLO")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmatlan));
                                            }
                                            else
                                                {
                                                    eredmények.AddNodeWithPath(("OBD")+"/"+("HIBATAROLO")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmas));
                                                }
                                        }
                                }

                            // Configured lambda limits win. A missing or zero bound falls back to
                            // 0.97 and 1.03 above, or else to 1 and 99.
                            minLambda = setIfZero(minLambda, 1);
                            maxLambda = setIfZero(maxLambda, 99);

                            // Unlike CO, a missing lambda reads as 0, which is below every
                            // minimum, so it fails. The bounds are inclusive: with defaults 0.97
                            // and 1.03, readings of 0.97 and 1.03 pass and 1.04 fails.
                            double alapjaratLambda = XmlDoubleStringToDouble(eredmények.GetAttributeValue(("LESZABALYOZAS")+"/"+("LAMBDA")+"/@"+("MERT"))); 
                            if(alapjaratLambda < minLambda || alapjaratLambda > maxLambda)
                                    {
                                        osszesites = MeresUtil.MinositesToString(Minosites.Alkalmatlan);
                                        meres = MeresUtil.MinositesToString(Minosites.Alkalmatlan);
                                        eredmények.AddNodeWithPath(("LESZABALYOZAS")+"/"+("LAMBDA")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmatlan));
                                    }
                            else
                                    {
                                        eredmények.AddNodeWithPath(("LESZABALYOZAS")+"/"+("LAMBDA")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmas));
                                    }

                            // On this path meres holds only the high-idle CO and lambda results.
                            eredmények.AddNodeWithPath(("LESZABALYOZAS")+"/@"+("MINOSITES"), meres);
                        }
                }
            else
                {
                    // Non-OTTO path: visual checks, idle and high-idle verdicts set to Alkalmas,
                    // then the smoke test.
                    uzemanyag = "04403";

                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("KIPUFOGORENDSZER_TOMITETTSEG")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("KIPUFOGOGAZ_VISSZAVEZETES")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("LEGSZURO")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("TOLTESSZABALYOZO")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("OLAJSZIVARGAS")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("HUTOVIZSZIVARGAS")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("LEGKONDICIONALO")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                    if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("MIL")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}

                    eredmények.AddNodeWithPath(("ALAPJARAT")+"/"+("FORDULATSZAM")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmas));
                    eredmények.AddNodeWithPath(("ALAPJARAT")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmas));

                    eredmények.AddNodeWithPath(("LESZABALYOZAS")+"/"+("FORDULATSZAM")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmas));

                    // The smoke limit is read from the same element; when it is 0 or absent it
                    // defaults to 2.5 before the cutoff date and 1.5 after.
                    double maxfuzottseg = XmlDoubleStringToDouble(konfigElem.GetAttributeValue(("LESZABALYOZAS")+"/"+("FUSTOLES")+"/@"+("MAX"))); 

                    if(elsőForgalombaVétel < Convert.ToDateTime(("2006.10.01.")))
                        {
                            maxfuzottseg = setIfZero(maxfuzottseg, 2.5);
                        }
                    else
                        {
                            maxfuzottseg = setIfZero(maxfuzottseg, 1.5);
                        }

                    // A reading above the limit fails; an equal reading passes, and a missing one
                    // is 0 and passes. Example: with limit 1.5, a reading of 1.6 lowers meres and
                    // osszesites.
                    if(XmlDoubleStringToDouble(eredmények.GetAttributeValue(("LESZABALYOZAS")+"/"+("FUSTOLES")+"/@"+("MERT"))) > maxfuzottseg)
                        {
                            osszesites = MeresUtil.MinositesToString(Minosites.Alkalmatlan);
                            meres = MeresUtil.MinositesToString(Minosites.Alkalmatlan);
                            eredmények.AddNodeWithPath(("LESZABALYOZAS")+"/"+("FUSTOLES")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmatlan));
                        }
                    else
                        {
                            eredmények.AddNodeWithPath(("LESZABALYOZAS")+"/"+("FUSTOLES")+"/@"+("MINOSITES"), MeresUtil.MinositesToString(Minosites.Alkalmas));
                        }

                    eredmények.AddNodeWithPath(("LESZABALYOZAS")+"/@"+("MINOSITES"), meres);

                    // These OBD-only visual checks run after LESZABALYOZAS is written but still
                    // count, because szemrevetelezes is written afterwards.
                    if(munkalap.OBD)
                        {
                            if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("KARTERGAZ_VISSZAVEZETES")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                            if(BukottSzemrevetelezesKod(eredmények.GetAttributeValue(("SZEMREVETELEZES")+"/@"+("EGYEB_ERZEKELOK")))){szemrevetelezes = MeresUtil.MinositesToString(Minosites.Alkalmatlan);}
                        }
                }

            // This final step is shared by both paths. A failed visual inspection fails the
            // overall result, so osszesites is Alkalmatlan if any visual, CO, lambda, OBD error or
            // smoke check failed.
            eredmények.AddNodeWithPath(("SZEMREVETELEZES")+"/@"+("MINOSITES"), szemrevetelezes);
            if(szemrevetelezes != MeresUtil.MinositesToString(Minosites.Alkalmas)) osszesites = MeresUtil.MinositesToString(Minosites.Alkalmatlan);
            eredmények.AddNodeWithPath(("@"+("MINOSITES")), osszesites);
            // Both the if and the else branch assign uzemanyag, so the value written here is never
            // the empty initial string.
            eredmények.AddNodeWithPath(("@"+("UZEMANYAG")), uzemanyag);

        }


    }
}
