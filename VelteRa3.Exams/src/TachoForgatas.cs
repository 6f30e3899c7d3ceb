using EldaTo.Hardware.Drivers;
using System.Linq;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Tachograph test: the rollers turn the driven wheels in TACHO mode until the operator
    /// stops them. The rollers are started by the tacho variant of FekpadInditas.
    /// </summary>
    public class TachoForgatas : FekMeresiFazis
    {
        private FekpadInditas fekpadInditas;
        private Fek inditoFek;

        public TachoForgatas(IBrakeTesterDriver drv, RFDriver rfDrv, Jarmu jarmu)
        {
            this.drv = drv;
            this.rfDrv = rfDrv;
            this.jarmu = jarmu;
            tachoTeszt = true;
            panel = new UcTachoMeasure();
            // The rollers are started for the brake of the first driven axle, or axle A.
            Tengely hajtott = jarmu.tengelyek.Values.FirstOrDefault(t => t.hajtott && t.fekek.Count > 0) ?? jarmu.tengelyek.Values.First();
            inditoFek = hajtott.fekek.Values.First();
        }

        public override void ResetPanel() => ((UcTachoMeasure)panel).tbMessage.Text = "TACHOGRÁF VIZSGÁLAT\nIndítás: szóköz";

        public override bool Indithato(out MeresiFazis koztesFazis)
        {
            koztesFazis = null;
            if (drv.IsStarted) return true;
            if (fekpadInditas == null) fekpadInditas = new FekpadInditas(drv, rfDrv, jarmu, inditoFek, true);
            koztesFazis = fekpadInditas;
            return false;
        }

        public override void Megszakitas()
        {
            base.Megszakitas();
            ((UcTachoMeasure)panel).tbMessage.Text = "LEÁLLÍTVA";
        }

        public override void Rajzolas()
        {
            if (Statusz == MeresiFazisStatusz.Fut)
                ((UcTachoMeasure)panel).tbMessage.Text = "FORGATÁS\n" + (getDataTime() / 1000) + " s";
        }
    }
}
