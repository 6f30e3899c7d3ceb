/*
 * Runs a speedometer check on the brake-tester rollers. Prepare configures and enables the brake
 * driver and queues a single TachoForgatas phase. Each data packet is posted to the
 * synchronization context, where it drives the running phase and turns the hardware buttons into
 * key presses. Phases receive a Csuszas callback that shows or hides a slip bar, and Rajzolas
 * refreshes that bar. SaveAndQuit and Escape both disable the driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using EldaTo.Hardware.Drivers;
using System.Threading;
using EldaTo.Toolbox;
using VelteRa.Common;
using System.Windows.Input;

namespace VelteRa3.Exams
{
    public class TachoMeresVezerlo : MeresVezerlo
    {
        /// <summary>
        /// The slip bar control is created once and added to or removed from the window grid by
        /// Csuszas.
        /// </summary>
        private UcBrakeSlipping ucCsuszas = new UcBrakeSlipping();

        protected IBrakeTesterDriver fekDrv = new PveBrakeTesterDriver();
        /// <summary>
        /// This holds the last slip value set by Csuszas. Rajzolas copies it to the bar.
        /// </summary>
        protected double csuszasPercent = 0;

        public TachoMeresVezerlo(XmlDocument munkalap, XmlDocument konfig, XmlDocument szotar)
            : base(munkalap, konfig, szotar)
        { }

        protected override void Prepare()
        {
            base.Prepare();
            fekDrv.Config = konfig.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD");
            fekDrv.BrakeDataReceived += new BrakeDataReceivedEventHandler(fekDrv_BrakeDataReceived);
            fekDrv.Started += new StartedEventHandler(fekDrv_Started);
            (fekDrv as PveBrakeTesterDriver).MechType = jarmu.tengelyek.First().Value.hasznalandoFekpadTipus;
            // Low-level traffic logging is turned off only when the setting reads "false", in any
            // letter case.
            if (konfig.SelectSingleNode("KONFIG/LOKALIS/DURVA_NAPLOZAS/@ERTEK").Value.ToLower() == "false")
                (fekDrv as PveBrakeTesterDriver).NoTrafficLog();
            // The driver is enabled before the phase is queued.
            fekDrv.Enable();

            AddMeresiFazis(new TachoForgatas(fekDrv, rfDrv, jarmu));
        }

        protected void fekDrv_BrakeDataReceived(object sender, BrakeDataReceivedEventArgs e)
        {
            SendOrPostCallback method = o =>
                {
                    try
                    {
                        // Packets are passed on only while a phase exists and its status is Fut;
                        // otherwise only the buttons are handled.
                        if (aktivFazis != null && aktivFazis.Statusz == MeresiFazisStatusz.Fut)
                        {
                            // With the force source "R" and the pedal/pressure driver enabled,
                            // OperatingPower is overwritten: pedal power takes priority, then air
                            // pressure. If neither is enabled, the value from the brake rig stays.
                            if (rfDrv.IsEnabled && jarmu.fekMeresMukodtetoEroForras == "R")
                            {
                                if (rfDrv.IsPedalPowerEnabled)
                                    e.BrakeData.OperatingPower = rfDrv.PedalPower;
                                else if (rfDrv.IsAirPressureEnabled)
                                    e.BrakeData.OperatingPower = rfDrv.AirPressure;
                            }
                            aktivFazis.Vezerles(e.BrakeData);
                        }
                    }
                    catch (Exception ex)
                    {
                        EldaTo.Log.Log.Add(ex);
                    }
                    // The edge detection matches the track controller. A key fires only when a
                    // button goes from released to pressed, and Start/Stop overrides Next, which
                    // overrides Back.
                    Key key = Key.System;
                    if (e.BrakeData.DinData.ButtonBackPressed)
                    {
                        if (ButtonBackReleased)
                        {
                            ButtonBackReleased = false;
                            key = Key.Left;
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
                            key = Key.Right;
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
                            key = Key.Space;
                        }
                    }
                    else
                    {
                        ButtonStartStopReleased = true;
                    }

                    if (key != Key.System && Keyboard.PrimaryDevice.ActiveSource != null)
                    {
                        var e1 = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, key);
                        e1.RoutedEvent = Keyboard.PreviewKeyDownEvent;
                        InputManager.Current.ProcessInput(e1);
                    }

                };
            Context.Post(method, e);
        }
        private bool ButtonBackReleased;
        private bool ButtonNextReleased;
        private bool ButtonStartStopReleased;

        protected void fekDrv_Started(object sender, EventArgs e)
        {
            // The start time is recorded only while the active phase is a FekpadInditas.
            if (aktivFazis is FekpadInditas)
                (aktivFazis as FekpadInditas).StartedTickCount = App.TickCount;
        }

        protected override void Escape()
        {
            fekDrv.Disable();
            base.Escape();
        }

        protected override void Rajzolas()
        {
            base.Rajzolas();
            // The bar is updated only while it is shown in the window.
            if (winMeasure.gMain.Children.Contains(ucCsuszas))
                ucCsuszas.pbCsuszas.Value = csuszasPercent;
        }

        protected override void SaveAndQuit()
        {
            fekDrv.Disable();
            base.SaveAndQuit();
        }

        private void Csuszas(double percent)
        {
            // A negative percent hides the bar and leaves csuszasPercent unchanged. Zero or more
            // shows the bar and stores the value, which appears at the next Rajzolas.
            if (percent < 0)
            {
                if (winMeasure.gMain.Children.Contains(ucCsuszas))
                    winMeasure.gMain.Children.Remove(ucCsuszas);
            }
            else
            {
                if (!winMeasure.gMain.Children.Contains(ucCsuszas))
                    winMeasure.gMain.Children.Add(ucCsuszas);
                csuszasPercent = percent;
            }
        }

        protected override void InitMeresiFazis(MeresiFazis fazis)
        {
            base.InitMeresiFazis(fazis);
            // For a phase that is not a FekMeresiFazis, the as-cast gives null. The resulting
            // exception is caught, so that phase simply gets no callback.
            try
            {
                (fazis as FekMeresiFazis).Csuszas = Csuszas;
            }
            catch { }
        }
    }
}
