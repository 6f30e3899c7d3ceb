/*
 * Keeps the emission-test part of an XML worksheet in step with the vehicle data, and shows only
 * the input groups that apply to it. Every path points at VIZSGALAT[last()], the last exam entry.
 * checkControlsEx collapses the optional groups and then reopens those that fit the
 * MunkalapErtelmezo reading of the document: OBD, OTTO, EmiPrg, KVOkod and the NINCS_KOMMUNIKACIO
 * attribute. checkContentEx reads the same inputs, fills in missing defaults and recomputes limit
 * attributes under ZOLDKARTYA. Both clear the shared checkEnabled flag while they run, so the four
 * change handlers at the end do nothing during these writes; each handler runs the control pass
 * before the content pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using EldaTo.Xml;

using VelteRa.Common;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Interaction logic for UIEmissionData.xaml
    /// </summary>
    public partial class UIEmissionData : UserControlWithXml
    {
        public UIEmissionData()
        {
            
        }

        /// <summary>
        /// The named XAML elements that the check methods use are null until InitializeComponent
        /// has run here, so no check may touch them before init.
        /// </summary>
        protected override void init()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This base-class hook passes true, while checkContent below reaches the overload that
        /// passes false, so the two hooks build the reading with different constructor arguments.
        /// </summary>
        protected override void checkControls()
        {
            checkControlsEx(true);
        }

        /// <summary>
        /// meresiProgramAlapjan only selects which MunkalapErtelmezo constructor argument is used;
        /// it does not change the visibility rules that follow.
        /// </summary>
        private void checkControlsEx(bool meresiProgramAlapjan)
        {
            // Returns at once if a pass is already running; clearing the flag makes any handler
            // fired by the changes below skip its own nested pass.
            if(!checkEnabled) return;
            checkEnabled = false;
            try
            {
                // Starts from a base state: gKornyezetvedelmiOsztaly and gMeresiProgram always
                // show and every other optional group starts collapsed, so the rules below only
                // switch groups on and nothing left visible for an earlier vehicle type remains.
                gKornyezetvedelmiOsztaly.Visibility = Visibility.Visible;
                gMeresiProgram.Visibility = Visibility.Visible;
                gNincsKommunikacio.Visibility = Visibility.Collapsed;
                gUzemanyag.Visibility = Visibility.Collapsed;
                gUtemszam.Visibility = Visibility.Collapsed;
                gElsoNyilvantartasbaVetel.Visibility = Visibility.Collapsed;
                gMotorho.Visibility = Visibility.Collapsed;
                gFordulatokAlap.Visibility = Visibility.Collapsed;
                gFordulatokLeszab.Visibility = Visibility.Collapsed;
                gHatarertekCOalap.Visibility = Visibility.Collapsed;
                gHatarertekCOleszab.Visibility = Visibility.Collapsed;
                gHatarertekLambdaLeszab.Visibility = Visibility.Collapsed;
                gHatarertekDizel.Visibility = Visibility.Collapsed;
                gModuszSzonda.Visibility = Visibility.Collapsed;

                bool nincsKommunikacio = false;
                try
                {
                    // A value Convert.ToBoolean cannot parse falls to the catch and counts as
                    // false.
                    nincsKommunikacio = Convert.ToBoolean(getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@NINCS_KOMMUNIKACIO"));
                }
                catch
                {
                    nincsKommunikacio = false;
                }

                MunkalapErtelmezo mle = new MunkalapErtelmezo(XML, meresiProgramAlapjan);

                // gNincsKommunikacio depends only on the OBD flag, not on the OTTO branch below.
                if (mle.OBD)
                {
                    gNincsKommunikacio.Visibility = Visibility.Visible;
                }

                if (mle.OTTO)
                {
                    // An OBD-only petrol program keeps the measured-value groups hidden unless
                    // NINCS_KOMMUNIKACIO is true. Example: EmiPrg PetrolOnlyOBD with the attribute
                    // false leaves only the two base groups, plus gNincsKommunikacio when OBD is
                    // set.
                    if ((mle.EmiPrg != EmissionProgram.PetrolOnlyOBD) || (nincsKommunikacio))
                    {
                        gUzemanyag.Visibility = Visibility.Visible;
                        gElsoNyilvantartasbaVetel.Visibility = Visibility.Visible;
                        gMotorho.Visibility = Visibility.Visible;
                        gFordulatokAlap.Visibility = Visibility.Visible;
                        gHatarertekCOalap.Visibility = Visibility.Visible;

                        // gUtemszam shows for every KVOkod except 2.
                        if (mle.KVOkod != 2)
                        {
                            gUtemszam.Visibility = Visibility.Visible;
                        }

                        gFordulatokLeszab.Visibility = Visibility.Visible;
                        // The lambda group shows for any KVOkod other than 0; for KVOkod 1 only
                        // tbLambdaMax is hidden, and in that case checkContentEx writes a fixed
                        // 99.0 as the maximum.
                        if (mle.KVOkod != 0)
                        {
                            gHatarertekLambdaLeszab.Visibility = Visibility.Visible;
                            if (mle.KVOkod == 1)
                            {
                                tbLambdaMax.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                tbLambdaMax.Visibility = Visibility.Visible;
                            }
                        }
                        // Shown under the same condition (KVOkod not 1) for which checkContentEx
                        // writes LESZABALYOZAS/CO/@MAX.
                        if (mle.KVOkod != 1)
                        {
                            gHatarertekCOleszab.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // The non-OTTO branch follows the petrol rule: DieselOnlyOBD keeps the
                    // measured groups hidden unless NINCS_KOMMUNIKACIO is true.
                    if ((mle.EmiPrg != EmissionProgram.DieselOnlyOBD) || (nincsKommunikacio))
                    {
                        gUzemanyag.Visibility = Visibility.Visible;
                        gElsoNyilvantartasbaVetel.Visibility = Visibility.Visible;
                        gMotorho.Visibility = Visibility.Visible;
                        gFordulatokAlap.Visibility = Visibility.Visible;
                        gFordulatokLeszab.Visibility = Visibility.Visible;
                        gHatarertekDizel.Visibility = Visibility.Visible;
                        gModuszSzonda.Visibility = Visibility.Visible;
                    }
                }
            }
            catch
            {
            }
            // The empty catch lets control reach this line after any exception as well, so the
            // flag is always restored; a failure part-way leaves the visibilities set so far.
            checkEnabled = true;
        }

        /// <summary>
        /// Passes false; cbSelectionChanged is its only caller here.
        /// </summary>
        private void checkControlsEx()
        {
            checkControlsEx(false);
        }

        /// <summary>
        /// Reaches the overload that passes false, so MERESI_PROGRAM_KOD is rewritten from the
        /// derived program before the limits are computed.
        /// </summary>
        protected override void checkContent()
        {
            checkContentEx();
        }

        /// <summary>
        /// Two kinds of writes follow: defaults guarded by an empty check (engine temperature, rpm
        /// ranges, MODUSZ) keep whatever the user entered, while CO, lambda, smoke, probe and time
        /// limits, and the fuel code in the matching cases, are overwritten on every pass.
        /// </summary>
        private void checkContentEx(bool meresiProgramAlapjan)
        {
            if (!checkEnabled) return;
            checkEnabled = false;
            try
            {
                bool nincsKommunikacio = false;
                try
                {
                    nincsKommunikacio = Convert.ToBoolean(getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@NINCS_KOMMUNIKACIO"));
                }
                catch
                {
                    nincsKommunikacio = false;
                }

                int utemszam;
                try
                {
                    // An UTEMSZAM that fails to convert becomes 4 and is written back, so the
                    // two-stroke test below and later passes see the same value.
                    utemszam = Convert.ToInt32(getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@UTEMSZAM"));
                }
                catch
                {
                    utemszam = 4;
                    setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@UTEMSZAM", "4");
                }

                int ossztomeg;
                try
                {
                    // A total mass that fails to convert becomes 0 without being stored, which
                    // selects the 3500-or-less diesel branch below.
                    ossztomeg = Convert.ToInt32(getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@OSSZTOMEG"));
                }
                catch
                {
                    ossztomeg = 0;
                }

                DateTime firstregdate;
                try
                {
                    // An unreadable date becomes today's date and is written back as yyyy-MM-dd.
                    // Today is later than the cutoff used below, so such a vehicle with KVOkod 0
                    // gets CO 3.5 rather than 4.5.
                    firstregdate = Convert.ToDateTime(getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@ELSO_NYILVANTARTASBA_VETEL"));
                }
                catch
                {
                    firstregdate = DateTime.Now;
                    setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@ELSO_NYILVANTARTASBA_VETEL", firstregdate.ToString("yyyy-MM-dd"));
                }

                MunkalapErtelmezo mle;

                // With the flag true the reading is built with true and MERESI_PROGRAM_KOD is left
                // as it is. Otherwise the single-argument reading supplies EmiPrg, and its code is
                // stored.
                if (meresiProgramAlapjan)
                {
                    mle = new MunkalapErtelmezo(XML, true);
                }
                else
                {
                    mle = new MunkalapErtelmezo(XML);

                    // Maps each EmissionProgram member to its code string. A value not listed
                    // keeps "1", and the codes do not follow the case order here; for example
                    // PetrolOnlyOBD is "7" and Diesel is "5".
                    string temp = "1";
                    switch (mle.EmiPrg)
                    {
                        case EmissionProgram.PetrolNoCatalyst:
                            temp = "1";
                            break;
                        case EmissionProgram.PetrolUnregulatedCatalyst:
                            temp = "2";
                            break;
                        case EmissionProgram.PetrolRegulatedCatalyst:
                            temp = "3";
                            break;
                        case EmissionProgram.PetrolWithOBD:
                            temp = "4";
                            break;
                        case EmissionProgram.PetrolOnlyOBD:
                            temp = "7";
                            break;
                        case EmissionProgram.Diesel:
                            temp = "5";
                            break;
                        case EmissionProgram.DieselWithOBD:
                            temp = "6";
                            break;
                        case EmissionProgram.DieselOnlyOBD:
                            temp = "8";
                            break;
                        case EmissionProgram.ZeroEmission:
                            temp = "9";
                            break;
                    }
                    // Writes only when the stored code differs, so an unchanged value causes no
                    // setNodeValue call.
                    if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@MERESI_PROGRAM_KOD") != temp)
                    {
                        setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@MERESI_PROGRAM_KOD", temp);
                    }
                }

                if (mle.OTTO)
                {
                    if ((mle.EmiPrg != EmissionProgram.PetrolOnlyOBD) || (nincsKommunikacio))
                    {
                        // The petrol minimum engine temperature of 60 is filled only when the
                        // attribute is empty; the diesel branch uses 80.
                        if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/MOTORHOMERSEKLET/@MIN") == "")
                        {
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/MOTORHOMERSEKLET/@MIN", "60");
                        }

                        // Worked cases: KVOkod 0 with UTEMSZAM 2 gives 2.5; KVOkod 1 with UTEMSZAM
                        // 2 gives 1.5; KVOkod 1 otherwise gives 1; KVOkod 0 with any other
                        // UTEMSZAM gives 4.5 if first registered before the cutoff date, else 3.5.
                        // Any other KVOkod gives 0.5, or 0.3 above 4.
                        double CO;
                        if ((mle.KVOkod == 0) || (mle.KVOkod == 1))
                        {
                            if (utemszam == 2)
                            {
                                if (mle.KVOkod == 0)
                                {
                                    CO = 2.5;
                                }
                                else
                                {
                                    CO = 1.5;
                                }
                            }
                            else
                            {
                                if (mle.KVOkod == 1)
                                {
                                    CO = 1;
                                }
                                else
                                {
                                    if (firstregdate < Convert.ToDateTime("1992.01.01."))
                                    {
                                        CO = 4.5;
                                    }
                                    else
                                    {
                                        CO = 3.5;
                                    }
                                }
                            }
                        }
                        else
                        {
                            CO = 0.5;
                            if (mle.KVOkod > 4)
                            {
                                CO = 0.3;
                            }
                        }
                        // ToString follows the current culture, so a comma decimal separator is
                        // replaced with a point before storing; for example 0,5 becomes 0.5.
                        setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/ALAPJARAT/CO/@MAX", CO.ToString().Replace(',', '.'));

                        // The idle rpm bounds 600 and 1000 are each filled only if that bound is
                        // empty.
                        if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/ALAPJARAT/FORDULATSZAM/@MIN") == "")
                        {
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/ALAPJARAT/FORDULATSZAM/@MIN", "600");
                        }

                        if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/ALAPJARAT/FORDULATSZAM/@MAX") == "")
                        {
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/ALAPJARAT/FORDULATSZAM/@MAX", "1000");
                        }

                        // Written for every KVOkod except 1: 3.5 for 0 (or below), 0.3 for 2 to 4,
                        // and 0.2 above 4.
                        if (mle.KVOkod != 1)
                        {
                            double mcoleszab = 3.5;
                            if (mle.KVOkod > 1)
                            {
                                mcoleszab = 0.3;
                                if (mle.KVOkod > 4)
                                {
                                    mcoleszab = 0.2;
                                }
                            }
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/CO/@MAX", mcoleszab.ToString().Replace(',', '.'));
                        }

                        // The range is 1.0 to 99.0 for KVOkod 1 and 0.97 to 1.03 above that; both
                        // bounds are overwritten on each pass.
                        if (mle.KVOkod != 0)
                        {
                            double mlambdamin = 1.0;
                            double mlambdamax = 99.0;
                            if (mle.KVOkod > 1)
                            {
                                mlambdamin = 0.97;
                                mlambdamax = 1.03;
                            }
                            // A JKkod starting with M1 or N1 gets 2500 to 3000 as the default for
                            // empty bounds; any other gets 2000 to 2500.
                            if (mle.JKkod.StartsWith("M1") || mle.JKkod.StartsWith("N1"))
                            {
                                if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MIN") == "")
                                {
                                    setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MIN", "2500");
                                }
                                if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MAX") == "")
                                {
                                    setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MAX", "3000");
                                }
                            }
                            else
                            {
                                if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MIN") == "")
                                {
                                    setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MIN", "2000");
                                }
                                if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MAX") == "")
                                {
                                    setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MAX", "2500");
                                }
                            }
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/LAMBDA/@MIN", mlambdamin.ToString().Replace(',', '.'));
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/LAMBDA/@MAX", mlambdamax.ToString().Replace(',', '.'));
                        }
                    }

                    // This runs outside the OBD-only check, so the fuel code is set even when the
                    // measured groups are hidden; only Petrol or None is replaced, and other
                    // FuelType values keep their stored code.
                    if ((mle.uzemanyag == FuelType.Petrol) || (mle.uzemanyag == FuelType.None))
                    {
                        setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@UZEMANYAG_KOD", "04402");
                    }
                }
                else
                {
                    // Diesel counterpart: measured defaults and limits are skipped for
                    // DieselOnlyOBD unless NINCS_KOMMUNIKACIO is true.
                    if ((mle.EmiPrg != EmissionProgram.DieselOnlyOBD) || (nincsKommunikacio))
                    {
                        if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/MOTORHOMERSEKLET/@MIN") == "")
                        {
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/MOTORHOMERSEKLET/@MIN", "80");
                        }

                        // MODUSZ defaults to B only when empty.
                        if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/@MODUSZ") == "")
                        {
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/@MODUSZ", "B");
                        }

                        // The thresholds are applied in order, so later ones override the turbo
                        // value. Examples: non-turbo KVOkod 3 gives 2.5, turbo KVOkod 3 gives 3.0,
                        // turbo KVOkod 4 gives 2.0, KVOkod 6 gives 1.5, KVOkod 14 gives 0.5. The
                        // result is stored as FUSTOLES/@MAX.
                        double lambdamin = 2.5;
                        if (mle.turbo)
                        {
                            lambdamin = 3.0;
                        }
                        if (mle.KVOkod > 3)
                        {
                            lambdamin = 2.0;
                        }
                        if (mle.KVOkod > 5)
                        {
                            lambdamin = 1.5;
                        }
                        if (mle.KVOkod > 13)
                        {
                            lambdamin = 0.5;
                        }
                        setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FUSTOLES/@MAX", lambdamin.ToString().Replace(',', '.'));

                        // OSSZTOMEG above 3500 gives SZONDA 2 with limits 4 and 2. Exactly 3500,
                        // or a missing mass read as 0, gives SZONDA 1 with 2 and 1. All three
                        // attributes are overwritten on each pass.
                        if (ossztomeg > 3500)
                        {
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/@SZONDA", "2");
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/GYORSITASI_IDO/@MAX", "4");
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/TARTASI_IDO/@MIN", "2");
                        }
                        else
                        {
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/@SZONDA", "1");
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/GYORSITASI_IDO/@MAX", "2");
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/TARTASI_IDO/@MIN", "1");
                        }

                        // These are the same empty-only idle defaults as the petrol branch; the
                        // LESZABALYOZAS rpm defaults below are fixed at 2500 to 3000, with no
                        // JKkod check.
                        if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/ALAPJARAT/FORDULATSZAM/@MIN") == "")
                        {
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/ALAPJARAT/FORDULATSZAM/@MIN", "600");
                        }

                        if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/ALAPJARAT/FORDULATSZAM/@MAX") == "")
                        {
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/ALAPJARAT/FORDULATSZAM/@MAX", "1000");
                        }

                        if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MIN") == "")
                        {
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MIN", "2500");
                        }

                        if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MAX") == "")
                        {
                            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MAX", "3000");
                        }
                    }

                    // As in the petrol branch, only a Diesel or None fuel gets its code replaced.
                    if ((mle.uzemanyag == FuelType.Diesel) || (mle.uzemanyag == FuelType.None))
                    {
                        setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@UZEMANYAG_KOD", "04403");
                    }
                }
            }
            catch
            {
            }
            // Reached after a swallowed exception as well, so later events can run checks again.
            checkEnabled = true;
        }

        private void checkContentEx()
        {
            checkContentEx(false);
        }

        private void cbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both conditions must hold. This handler uses the parameterless overloads, so the
            // program code is derived again from the document and written to MERESI_PROGRAM_KOD.
            if (XMLchanged() && checkEnabled)
            {
                checkControlsEx();
                checkContentEx();
            }
        }

        private void cbSelectionChangedMP(object sender, SelectionChangedEventArgs e)
        {
            // Passes true to both passes, so MERESI_PROGRAM_KOD keeps its current value.
            if (XMLchanged() && checkEnabled)
            {
                checkControlsEx(true);
                checkContentEx(true);
            }
        }

        private void cbClick(object sender, RoutedEventArgs e)
        {
            // Same sequence as cbSelectionChangedMP, for click events.
            if (XMLchanged() && checkEnabled)
            {
                checkControlsEx(true);
                checkContentEx(true);
            }
        }

        private void diDate_DateChanged(object sender, EventArgs e)
        {
            // Same sequence for a date change; a new first-registration date can move the KVOkod 0
            // CO limit between 4.5 and 3.5.
            if (XMLchanged() && checkEnabled)
            {
                checkControlsEx(true);
                checkContentEx(true);
            }
        }
    }
}
