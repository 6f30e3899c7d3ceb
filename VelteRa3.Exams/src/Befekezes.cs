using EldaTo.Hardware.Drivers;
using System;
using System.Windows;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Roller braking after the last brake of a driven axle: the tester brakes its rollers to a
    /// stop, and the phase ends when the tester reports the braking finished.
    /// </summary>
    public class Befekezes : FekMeresiFazis
    {
        public Befekezes(IBrakeTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Fek fek)
            : base(drv, rfDrv, jarmu, fek)
        {
            panel = new UcBrakeTesterStarter();
            drv.BrakingFinished += drv_BrakingFinished;
        }

        private void drv_BrakingFinished(object sender, EventArgs e)
        {
            if (Statusz != MeresiFazisStatusz.Fut) return;
            Leptetes = LeptetesiMod.KovetkezoreLepes;
            Befejezes();
        }

        public override void ResetPanel()
        {
            var p = (UcBrakeTesterStarter)panel;
            p.tbCaption.Text = "BEFÉKEZÉS";
            p.spForgasJelek.Visibility = Visibility.Collapsed;
            p.rWaning.Visibility = Visibility.Hidden;
        }

        public override bool Indithato(out MeresiFazis koztesFazis)
        {
            koztesFazis = null;
            return true;
        }

        public override void Inditas()
        {
            base.Inditas();
            ((UcBrakeTesterStarter)panel).tbCaption.Text = "BEFÉKEZÉS FOLYAMATBAN";
            drv.Braking();
        }

        public override void Vezerles(object brakeData)
        {
            // Slip checks do not apply while the rollers are braked.
            if (brakeData is BrakeData) data = (BrakeData)brakeData;
        }

        public override void Rajzolas()
        {
            if (Statusz == MeresiFazisStatusz.Fut)
                ((UcBrakeTesterStarter)panel).rWaning.Visibility = App.TickCount % 500 < 250 ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
