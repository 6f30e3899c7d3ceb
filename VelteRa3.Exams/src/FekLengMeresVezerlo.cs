/*
 * Runs a combined brake and suspension test. Prepare loads configuration into both tester drivers
 * and the two photo date formats, then subscribes to their data events. Each data packet is posted
 * to Context, where it goes to the active phase's Vezerles while that phase runs, and where
 * hardware buttons that have just been pressed become Left, Right or Space key presses.
 * DriverValtas enables only the tester that matches the phase type. Both data handlers share the
 * three button release flags, and brake phases show, update and hide the slip overlay through the
 * Csuszas callback.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using EldaTo.Hardware.Drivers;
using EldaTo.Log;
using EldaTo.Toolbox;
using VelteRa.Common;

namespace VelteRa3.Exams
{
    public class FekLengMeresVezerlo : MeresVezerlo
    {
        protected IBrakeTesterDriver fekDrv = new PveBrakeTesterDriver();
        protected PhotoDateFormat fotoIdoFormatum;
        /// <summary>
        /// Edge-detection flags for the hardware buttons, shared by both data handlers. They start
        /// false, so a button already held when data first arrives must be released once before it
        /// produces a key.
        /// </summary>
        private bool ButtonBackReleased;
        private bool ButtonNextReleased;
        private bool ButtonStartStopReleased;

        /// <summary>
        /// Axle load from the previous suspension packet, starting at 0. It is compared with the
        /// new load to detect a crossing of the 200 threshold.
        /// </summary>
        private double lastAxleLoadKg;
        protected PhotoDateFormat biziIdoFormatum = PhotoDateFormat.DateOnly;
        protected ISuspensionTesterDriver lengDrv = new PveSuspensionTesterDriver();
        private UcBrakeBraking ucBraking;
        /// <summary>
        /// Set by Csuszas and copied into the overlay's progress bar by Rajzolas.
        /// </summary>
        protected double csuszasPercent;
        private UcBrakeSlipping ucCsuszas = new UcBrakeSlipping();

        public FekLengMeresVezerlo(XmlDocument munkalap, XmlDocument konfig, XmlDocument szotar)
            : base(munkalap, konfig, szotar)
        {
            // Created here rather than beside the other field initializers because a C# field
            // initializer cannot reference another instance field such as fekDrv.
            ucBraking = new UcBrakeBraking(fekDrv);
        }

        protected override void Prepare()
        {
            base.Prepare();
            fekDrv.Config = konfig.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD");
            var orapercBekapcsol =
                konfig.SelectSingleNode("KONFIG/GLOBALIS/KOKIR/ORAPERC_BEKAPCSOL/@ERTEK").Value;
            var datumAFotora = konfig.SelectSingleNode("KONFIG/GLOBALIS/KOKIR/DATUM_A_FOTORA/@ERTEK").Value;

            // A value that matches none of the three cases leaves the field unchanged, so
            // biziIdoFormatum keeps its initial DateOnly.
            switch (orapercBekapcsol)
            {
                case "Semmi":
                    biziIdoFormatum = PhotoDateFormat.None;
                    break;
                case "Csak dátum":
                    biziIdoFormatum = PhotoDateFormat.DateOnly;
                    break;
                case "Dátum és idő":
                    biziIdoFormatum = PhotoDateFormat.DateAndTime;
                    break;
            }

            // As above, an unmatched value leaves fotoIdoFormatum at whatever value it already
            // holds.
            switch (datumAFotora)
            {
                case "Semmi":
                    fotoIdoFormatum = PhotoDateFormat.None;
                    break;
                case "Csak dátum":
                    fotoIdoFormatum = PhotoDateFormat.DateOnly;
                    break;
                case "Dátum és idő":
                    fotoIdoFormatum = PhotoDateFormat.DateAndTime;
                    break;
            }

            fekDrv.BrakeDataReceived += fekDrv_BrakeDataReceived;
            // MechType is taken from the first axle in the vehicle's axle collection, which
            // assumes there is at least one axle.
            fekDrv.Started += fekDrv_Started;
            (fekDrv as PveBrakeTesterDriver).MechType = jarmu.tengelyek.First().Value.hasznalandoFekpadTipus;
            lengDrv.Config = konfig.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/LENGPAD");
            lengDrv.SuspensionDataReceived += lengDrv_SuspensionDataReceived;
            // Traffic logging is turned off when DURVA_NAPLOZAS is "false" in any letter case; the
            // suspension driver is affected only when it is a SerialDriver.
            if (konfig.SelectSingleNode("KONFIG/LOKALIS/DURVA_NAPLOZAS/@ERTEK").Value.ToLower() == "false")
            {
                (fekDrv as PveBrakeTesterDriver).NoTrafficLog();
                if (lengDrv is SerialDriver)
                    (lengDrv as SerialDriver).NoTrafficLog();
            }
        }

        protected void fekDrv_BrakeDataReceived(object sender, BrakeDataReceivedEventArgs e)
        {
            // The work is posted to Context, so phase control and key injection run there instead
            // of inside the driver's callback.
            SendOrPostCallback a = delegate
            {
                try
                {
                    if (aktivFazis != null && aktivFazis.Statusz == MeresiFazisStatusz.Fut)
                    {
                        // When rfDrv is enabled and the operating force source is "R", the
                        // packet's OperatingPower is replaced before the phase sees it: by pedal
                        // force if that is enabled, otherwise by air pressure if that is enabled.
                        if (rfDrv.IsEnabled && jarmu.fekMeresMukodtetoEroForras == "R")
                            if (rfDrv.IsPedalPowerEnabled)
                                e.BrakeData.OperatingPower = rfDrv.PedalPower;
                            else if (rfDrv.IsAirPressureEnabled)
                                e.BrakeData.OperatingPower = rfDrv.AirPressure;
                        aktivFazis.Vezerles(e.BrakeData);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from phase control are logged and swallowed, so button handling
                    // below still runs for this packet.
                    Log.Add(ex);
                }

                // Key.System stands for "no key". When several buttons are newly pressed in one
                // packet, the last check wins: Start/Stop over Next over Back.
                var mappedKey = Key.System;
                // Example: pressed in two consecutive packets gives Left only on the first,
                // because the flag stays false until a packet reports the button released.
                if (e.BrakeData.DinData.ButtonBackPressed)
                {
                    if (ButtonBackReleased)
                    {
                        ButtonBackReleased = false;
                        mappedKey = Key.Left;
                    }
                }
                else
                {
                    ButtonBackReleased = true;
                }

                if (e.BrakeData.DinData.ButtonNextPressed)
                {
                    if (ButtonNextReleased)
                    {
                        ButtonNextReleased = false;
                        mappedKey = Key.Right;
                    }
                }
                else
                {
                    ButtonNextReleased = true;
                }

                if (e.BrakeData.DinData.ButtonStartStopPressed)
                {
                    if (ButtonStartStopReleased)
                    {
                        ButtonStartStopReleased = false;
                        mappedKey = Key.Space;
                    }
                }
                else
                {
                    ButtonStartStopReleased = true;
                }

                // The key is injected as a PreviewKeyDown through InputManager, and only while a
                // presentation source is active, so it follows the normal keyboard input route.
                if (mappedKey != Key.System && Keyboard.PrimaryDevice.ActiveSource != null)
                {
                    var e2 = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, mappedKey)
                    {
                        RoutedEvent = Keyboard.PreviewKeyDownEvent
                    };
                    InputManager.Current.ProcessInput(e2);
                }
            };
            Context.Post(a, e);
        }

        protected void fekDrv_Started(object sender, EventArgs e)
        {
            // Records the start time on a FekpadInditas phase; for any other phase the event is
            // ignored.
            if (aktivFazis is FekpadInditas) (aktivFazis as FekpadInditas).StartedTickCount = App.TickCount;
        }

        protected void lengDrv_SuspensionDataReceived(object sender, SuspensionDataReceivedEventArgs e)
        {
            SendOrPostCallback a = delegate
            {
                try
                {
                    // Negative side weights are clamped to zero before summing, so they cannot
                    // lower the axle load.
                    if (e.SuspensionData.Side[Side.Left].Weight < 0)
                        e.SuspensionData.Side[Side.Left].Weight = 0;
                    if (e.SuspensionData.Side[Side.Right].Weight < 0)
                        e.SuspensionData.Side[Side.Right].Weight = 0;
                    // Example: left 1200 and right -50 become 1200 and 0, and the load is their
                    // sum divided by g.
                    var axleLoadKg = (e.SuspensionData.Side[Side.Left].Weight +
                                      e.SuspensionData.Side[Side.Right].Weight) / g;

                    if (aktivFazis != null && aktivFazis is Lenges)
                    {
                        // Falling below 200 (for example 250 then 150) advances to the next phase.
                        // Rising to 200 or more (for example 0 then 320) starts the phase, unless
                        // it is running or has already run.
                        if (lastAxleLoadKg >= 200 && axleLoadKg < 200 && aktivFazis.Statusz != MeresiFazisStatusz.Fut)
                            KovetkezoFazisraLepes();
                        if (lastAxleLoadKg < 200 && axleLoadKg >= 200 && aktivFazis.Statusz != MeresiFazisStatusz.Fut &&
                            aktivFazis.Statusz != MeresiFazisStatusz.Lefutott)
                            StartStop();
                    }

                    if (aktivFazis != null && aktivFazis.Statusz == MeresiFazisStatusz.Fut)
                        aktivFazis.Vezerles(e.SuspensionData);
                    // Updated only when the phase handling above succeeds; after an exception, the
                    // next packet compares against the older value.
                    lastAxleLoadKg = axleLoadKg;
                }
                catch (Exception ex)
                {
                    Log.Add(ex);
                }

                var mappedKey = Key.System;
                // Suspension packets may carry no button data; in that case the release flags keep
                // their values and no key is produced.
                if (e.SuspensionData.DinData != null)
                {
                    if (e.SuspensionData.DinData.ButtonBackPressed)
                    {
                        if (ButtonBackReleased)
                        {
                            ButtonBackReleased = false;
                            mappedKey = Key.Left;
                        }
                    }
                    else
                    {
                        ButtonBackReleased = true;
                    }

                    if (e.SuspensionData.DinData.ButtonNextPressed)
                    {
                        if (ButtonNextReleased)
                        {
                            ButtonNextReleased = false;
                            mappedKey = Key.Right;
                        }
                    }
                    else
                    {
                        ButtonNextReleased = true;
                    }

                    if (e.SuspensionData.DinData.ButtonStartStopPressed)
                    {
                        if (ButtonStartStopReleased)
                        {
                            ButtonStartStopReleased = false;
                            mappedKey = Key.Space;
                        }
                    }
                    else
                    {
                        ButtonStartStopReleased = true;
                    }
                }

                if (mappedKey != Key.System && Keyboard.PrimaryDevice.ActiveSource != null)
                {
                    var e2 = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, mappedKey)
                    {
                        RoutedEvent = Keyboard.PreviewKeyDownEvent
                    };
                    InputManager.Current.ProcessInput(e2);
                }
            };
            Context.Post(a, e);
        }

        protected override void Rajzolas()
        {
            base.Rajzolas();
            // The bar is updated only while the overlay is attached to the main grid.
            if (winMeasure.gMain.Children.Contains(ucCsuszas)) ucCsuszas.pbCsuszas.Value = csuszasPercent;
        }

        protected override void Escape()
        {
            // Both testers are disabled, whichever one the current phase had enabled, before the
            // base class handles leaving.
            fekDrv.Disable();
            lengDrv.Disable();
            base.Escape();
        }

        protected override void SaveAndQuit()
        {
            fekDrv.Disable();
            lengDrv.Disable();
            base.SaveAndQuit();
        }

        protected override void DriverValtas(MeresiFazis fazis)
        {
            // Brake phases switch to the brake tester, suspension phases to the suspension tester.
            if (typeof(FekMeresiFazis).IsAssignableFrom(fazis.GetType()))
            {
                lengDrv.Disable();
                fekDrv.Enable();
            }

            // A phase matching neither type leaves both drivers as they were. The checks are
            // independent, so a phase matching both ends with the suspension tester enabled.
            if (typeof(LengMeresiFazis).IsAssignableFrom(fazis.GetType()))
            {
                // The simulator is given the phase's axle as a text marker before it is enabled.
                if (lengDrv is SuspensionTesterSimulator)
                    (lengDrv as SuspensionTesterSimulator).AxleMarker = (fazis as LengMeresiFazis).Axle.ToString();
                fekDrv.Disable();
                lengDrv.Enable();
            }
        }

        private void Csuszas(double percent)
        {
            // A negative percent acts as the hide signal. Example: Csuszas(-1) removes the
            // overlay, while Csuszas(12.5) attaches it if needed and Rajzolas later shows 12.5.
            if (percent < 0)
            {
                if (winMeasure.gMain.Children.Contains(ucCsuszas)) winMeasure.gMain.Children.Remove(ucCsuszas);
            }
            else
            {
                if (!winMeasure.gMain.Children.Contains(ucCsuszas)) winMeasure.gMain.Children.Add(ucCsuszas);
                csuszasPercent = percent;
            }
        }

        protected override void InitMeresiFazis(MeresiFazis fazis)
        {
            base.InitMeresiFazis(fazis);
            // For a phase that is not a FekMeresiFazis, the cast yields null and the resulting
            // exception is swallowed, so only brake phases receive the Csuszas callback.
            try
            {
                (fazis as FekMeresiFazis).Csuszas = Csuszas;
            }
            catch
            {
            }
        }

        protected override void HandleKeyPress(KeyEventArgs e)
        {
            // Pressing Down while the active phase is not running adds the single ucBraking
            // instance created in the constructor to the results grid and starts it.
            if (e.Key == Key.Down && aktivFazis.Statusz != MeresiFazisStatusz.Fut)
            {
                winMeasure.gResults.Children.Add(ucBraking);
                ucBraking.go();
            }
        }


        protected override KameraTipus getCamType()
        {
            // The camera type depends on the ipCam flag of axle 'A' alone; without brake photos,
            // no camera is used.
            if (jarmu.fekFoto)
            {
                if (jarmu.tengelyek['A'].ipCam)
                    return KameraTipus.IPkamera;
                return KameraTipus.Webkamera;
            }

            return KameraTipus.Semmi;
        }
    }
}
