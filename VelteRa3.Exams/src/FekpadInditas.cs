/*
 * Starts the brake tester rollers before a measurement. Inditas sets up the driver for the vehicle
 * and axle and sets a countdown deadline. Vezerles sends Start once that deadline has passed and
 * then times a settling window. Kiertekeles uses the averaged turn signals to decide whether the
 * rollers turned. The start flag and the deadline are shared by Vezerles and Rajzolas, and
 * Rajzolas draws the countdown and the live turn signals.
 */
using System;
using VelteRa;
using VelteRa.Common;
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;

namespace VelteRa3.Exams
{
    public class FekpadInditas : FekMeresiFazis
    {
        /// <summary>
        /// Set once Vezerles has called drv.Start, so the start goes out only once per run; Inditas
        /// clears it.
        /// </summary>
        private bool startKiadva;
        /// <summary>
        /// Vezerles does nothing after the start while this is 0, and this class only ever writes 0
        /// to it, in Inditas.
        /// </summary>
        public int StartedTickCount;
        /// <summary>
        /// App tick after which the start may be issued: 3000 ms after Inditas, or 5000 ms for the
        /// tacho test and for tester types other than car and bike.
        /// </summary>
        private long inditasTickje;

        public FekpadInditas(IBrakeTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Fek fek) : base(drv, rfDrv, jarmu, fek)
        {
            panel = new UcBrakeTesterStarter();
        }
        /// <summary>
        /// A side other than Side.None makes Inditas choose all-wheel drive mode.
        /// </summary>
        public FekpadInditas(IBrakeTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Fek fek, Side osszkerekOldal) : this(drv, rfDrv, jarmu, fek)
        {
            this.osszkerekOldal = osszkerekOldal;
        }
        /// <summary>
        /// With tachoTeszt set, Inditas ignores the axle's tester type and Kiertekeles accepts any
        /// turn signal.
        /// </summary>
        public FekpadInditas(IBrakeTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Fek fek, bool tachoTeszt) : this(drv, rfDrv, jarmu, fek)
        {
            this.tachoTeszt = tachoTeszt;
        }

        /// <summary>
        /// Sets the driver's mechanism type from the axle and labels the panel to match. The bike
        /// tester has only one turn-signal readout, so the right readout and the placeholder are
        /// collapsed.
        /// </summary>
        public override void ResetPanel()
        {
            UcBrakeTesterStarter thisPanel = (UcBrakeTesterStarter)panel;

            (drv as PveBrakeTesterDriver).MechType = tengely.hasznalandoFekpadTipus;

            if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.BikeBrakeTester)
            {
                thisPanel.tbCaption.Text = "MOTORPAD INDÍTÁS";
                thisPanel.tdForgasjelBal.Caption = "Forgásjel";
                thisPanel.gPlaceholder.Visibility = System.Windows.Visibility.Collapsed;
                thisPanel.tdForgasjelJobb.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.CarBrakeTester)
            {
                thisPanel.tbCaption.Text = "SZEMÉLYPAD INDÍTÁS";
            }
            else
            {
                thisPanel.tbCaption.Text = "TEHERPAD INDÍTÁS";
            }

            thisPanel.tdForgasjelBal.Value = "0";
            thisPanel.tdForgasjelJobb.Value = "0";
        }
        /// <summary>
        /// The phase can start only while the driver reports not started, and it never asks for a
        /// phase to run first.
        /// </summary>
        public override bool Indithato(out MeresiFazis koztesFazis)
        {
            koztesFazis = null;
            if (drv.IsStarted)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The driver is disabled, set up and enabled again at the end. The flag, StartedTickCount
        /// and deadline are reset so a repeated run starts fresh.
        /// </summary>
        public override void Inditas()
        {
            base.Inditas();
            drv.Disable();
            StartedTickCount = 0;
            startKiadva = false;
            inditasTickje = App.TickCount + 3000;
            UcBrakeTesterStarter thisPanel = (UcBrakeTesterStarter)panel;
            // A tacho run forces the truck mechanism, pedal power and Tacho mode with a 5000 ms
            // wait, whatever the axle's tester type.
            if (tachoTeszt)
            {
                (drv as PveBrakeTesterDriver).MechType = PveBrakeTesterDriver.MechTypes.TruckBrakeTester;
                (drv as PveBrakeTesterDriver).OperatingPower = PveBrakeTesterDriver.OperatingPowers.PedalPower;
                inditasTickje = App.TickCount + 5000;
                (drv as PveBrakeTesterDriver).DriveMode = PveBrakeTesterDriver.DriveModes.Tacho;
            }
            else
            {
                (drv as PveBrakeTesterDriver).MechType = tengely.hasznalandoFekpadTipus;
                // The bike tester keeps its previous operating power and drive mode.
                if (tengely.hasznalandoFekpadTipus != PveBrakeTesterDriver.MechTypes.BikeBrakeTester)
                {
                    if (fek.mukodteroEro == OperatingPower.AirPressure)
                    {
                        (drv as PveBrakeTesterDriver).OperatingPower = PveBrakeTesterDriver.OperatingPowers.AirPressure;
                    }
                    else
                    {
                        (drv as PveBrakeTesterDriver).OperatingPower = PveBrakeTesterDriver.OperatingPowers.PedalPower;
                    }
                    if (tengely.hasznalandoFekpadTipus != PveBrakeTesterDriver.MechTypes.CarBrakeTester)
                    {
                        inditasTickje = App.TickCount + 5000;
                    }
                    // Side.None gives Sperr mode when the vehicle has sperrDifi set and Normal
                    // mode otherwise.
                    if (osszkerekOldal == Side.None)
                    {
                        if (jarmu.sperrDifi)
                        {
                            (drv as PveBrakeTesterDriver).DriveMode = PveBrakeTesterDriver.DriveModes.Sperr;
                        }
                        else
                        {
                            (drv as PveBrakeTesterDriver).DriveMode = PveBrakeTesterDriver.DriveModes.Normal;
                        }
                    }
                    else
                    {
                        (drv as PveBrakeTesterDriver).DriveMode = PveBrakeTesterDriver.DriveModes.AllWheel;
                        // Left and Right choose the forward side; any other value leaves
                        // AllWheelDirection unchanged.
                        switch (osszkerekOldal)
                        {
                            case Side.Left:
                                (drv as PveBrakeTesterDriver).AllWheelDirection = PveBrakeTesterDriver.AllWheelDirections.LeftForwardRightBackward;
                                break;
                            case Side.Right:
                                (drv as PveBrakeTesterDriver).AllWheelDirection = PveBrakeTesterDriver.AllWheelDirections.RightForwardLeftBackward;
                                break;
                        }
                    }
                }
            }
            drv.Enable();
        }
        public override void Megszakitas()
        {
            base.Megszakitas();
            ((UcBrakeTesterStarter)panel).tbCounter.Text = "MEGSZAKÍTVA";
        }
        /// <summary>
        /// Needs more than 20 samples, so i is never zero. Each side's raw TurnSignal is averaged
        /// with integer division and stored as CN, and 1.2 times that, rounded, as C80: an average
        /// of 1000 gives C80 1200.
        /// </summary>
        protected override void Kiertekeles()
        {
            if (dataList.Count > 20)
            {
                bool megindult = true;
                foreach (var o in fek.oldalak.Values)
                {
                    int sum = 0, i = 0;
                    foreach (var data in dataList)
                    {
                        sum += data.Side[o.oldal].TurnSignal;
                        i++;
                    }
                    sum /= i;
                    o.CN = sum;
                    o.C80 = Convert.ToInt32(sum * 1.2);
                    // An average above 4090 means the side did not turn. One such side fails the
                    // whole start unless this is a tacho run.
                    if (sum > 4090)
                    {
                        megindult = false;
                    }
                }
                if (tachoTeszt)
                {
                    megindult = true;
                }
                if (megindult)
                {
                    Leptetes = LeptetesiMod.Ujrainditas;
                }
                else
                {
                    ((UcBrakeTesterStarter)panel).tbCounter.Text = "NEM INDUL";
                    drv.Stop();
                    Leptetes = LeptetesiMod.Semmi;
                }
            }
            else
            {
                ((UcBrakeTesterStarter)panel).tbCounter.Text = "KOMM. HIBA";
                drv.Stop();
                Leptetes = LeptetesiMod.Semmi;
            }
        }
        public override void Vezerles(object brakeData)
        {
            base.Vezerles(brakeData);
            bool mukodesFigyeleseKielegitve = true;
            // Every side's wheel sensor must be active when lenyomasMukodesZaro is set, or
            // inactive otherwise. One wrong side shows the message and ends the phase through
            // Vege.
            if (tengely.lenyomasFigyeles)
            {
                foreach (var o in fek.oldalak.Values)
                {
                    if (tengely.lenyomasMukodesZaro)
                    {
                        if (!data.DinData.Side[o.oldal].WheelSensorActive)
                        {
                            mukodesFigyeleseKielegitve = false;
                        }
                    }
                    else
                    {
                        if (data.DinData.Side[o.oldal].WheelSensorActive)
                        {
                            mukodesFigyeleseKielegitve = false;
                        }
                    }
                }
            }
            if (mukodesFigyeleseKielegitve)
            {
                // After StartedTickCount becomes nonzero, the samples are emptied on every call
                // during its first 1000 ms and the phase finishes after 2000 ms. With
                // StartedTickCount 10000, samples are cleared until tick 11000 and Befejezes runs
                // after 12000.
                if (startKiadva)
                {
                    if (StartedTickCount != 0)
                    {
                        if (App.TickCount > StartedTickCount + 2000)
                        {
                            Befejezes();
                        }
                        else if (App.TickCount < StartedTickCount + 1000)
                        {
                            clearDataList();
                        }
                    }
                }
                else
                {
                    if (App.TickCount > inditasTickje)
                    {
                        drv.Start();
                        startKiadva = true;
                    }
                }
            }
            else
            {
                Uzenet("NEM ÁLL JÁRMŰ A PADBAN");
                Vege();
            }
        }
        /// <summary>
        /// The warning shape is visible for the first 250 ms of every 500 ms, even before any data
        /// arrives. The countdown shows whole seconds left plus one: 2500 ms left shows 3, and 500
        /// ms shows 1. After the deadline it shows 0 for 100 ms, then goes blank and is left alone.
        /// </summary>
        public override void Rajzolas()
        {
            UcBrakeTesterStarter thisPanel = (UcBrakeTesterStarter)panel;

            long tick = App.TickCount;
            if (tick % 500 < 250)
            {
                thisPanel.rWaning.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                thisPanel.rWaning.Visibility = System.Windows.Visibility.Hidden;
            }

            if (data == null) return;

            if (tick > inditasTickje)
            {
                if (tick < inditasTickje + 100)
                {
                    thisPanel.tbCounter.Text = "0";
                }
                else if (tick < inditasTickje + 200)
                {
                    thisPanel.tbCounter.Text = "";
                }
            }
            else
            {
                thisPanel.tbCounter.Text = ((inditasTickje - tick) / 1000 + 1).ToString();
            }


            // Turn signals are shown as 4095 minus the raw value, so raw 4095 reads 0. Raw values
            // above 4090, which Kiertekeles treats as not turning, read below 5.
            if ((drv as PveBrakeTesterDriver).MechType == PveBrakeTesterDriver.MechTypes.BikeBrakeTester)
            {
                thisPanel.tdForgasjelBal.Value = (4095 - data.Side[Side.Bike].TurnSignal).ToString();
            }
            else
            {
                thisPanel.tdForgasjelBal.Value = (4095 - data.Side[Side.Left].TurnSignal).ToString();
                thisPanel.tdForgasjelJobb.Value = (4095 - data.Side[Side.Right].TurnSignal).ToString();
            }
        }
    }
}
