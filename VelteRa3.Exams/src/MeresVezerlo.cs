using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using EldaTo.Hardware.Drivers;
using EldaTo.Log;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Measuring controller: builds the vehicle from the worksheet, shows the data screen, then
    /// runs the queued phases in WinMeasure. Space starts or stops the active phase, Right and
    /// Left step between phases, Escape quits without saving. Run returns the worksheet to save,
    /// or null.
    /// </summary>
    public abstract class MeresVezerlo
    {
        [DllImport("User32.dll")]
        private static extern int PostMessage(int hWnd, int Msg, int wParam, int lParam);
        [DllImport("User32.dll")]
        private static extern int FindWindow(string className, string windowName);

        /// <summary>
        /// Standard gravity in m/s².
        /// </summary>
        protected const double g = 9.80665;

        protected XmlDocument munkalap;
        protected XmlDocument konfig;
        protected XmlDocument szotar;
        protected Jarmu jarmu;
        protected RFDriver rfDrv = new RFDriver();
        protected WinMeasure winMeasure;
        protected SynchronizationContext Context;
        protected MeresiFazis aktivFazis;
        protected List<MeresiFazis> fazisok = new List<MeresiFazis>();
        protected byte[] fotoByteArray = new byte[0];
        protected System.Windows.Forms.Control CamPreviewWinControl;
        protected WindowsFormsHost CamPreviewWpfControl;

        /// <summary>
        /// The phase that asked for the intermediate phase now running; null when none is.
        /// </summary>
        private MeresiFazis visszaFazis;
        private System.Windows.Forms.Timer rajzolasTimer = new System.Windows.Forms.Timer();
        private XmlDocument eredmeny;
        private bool vege;
        private int kameraAblak;

        public MeresVezerlo(XmlDocument munkalap, XmlDocument konfig, XmlDocument szotar)
        {
            this.munkalap = munkalap;
            this.konfig = konfig;
            this.szotar = szotar;
        }

        public XmlDocument Run()
        {
            jarmu = new Jarmu(munkalap, konfig, szotar);
            if (!ShowDataScreen()) return null;

            Context = SynchronizationContext.Current;
            winMeasure = new WinMeasure();
            winMeasure.gPhotoBackground.Visibility = Visibility.Collapsed;
            winMeasure.PreviewKeyDown += winMeasure_PreviewKeyDown;
            winMeasure.SaveButtonPressed += (s, e) => SaveAndQuit();
            winMeasure.Closing += (s, e) => { if (!vege) { vege = true; Escape(); } };

            Prepare();
            if (fazisok.Count > 0) Aktivalas(fazisok[0]);
            KameraInditas();

            rajzolasTimer.Interval = 100;
            rajzolasTimer.Tick += (s, e) => Rajzolas();
            rajzolasTimer.Start();
            winMeasure.ShowDialog();
            return eredmeny;
        }

        /// <summary>
        /// Turns on the RF receiver when a third-generation remote is configured or the operating
        /// force comes from the radio pedal ("R").
        /// </summary>
        protected virtual void Prepare()
        {
            XmlNode rf = konfig.SelectSingleNode("KONFIG/LOKALIS/GEP/TAVIRANYITO/HARMADIK_GENERACIOS/@ERTEK");
            if ((rf != null && rf.Value.ToLower() == "true") || jarmu.fekMeresMukodtetoEroForras == "R")
                rfDrv.Enable();
        }

        protected virtual bool ShowDataScreen() => true;

        protected virtual void SaveAndQuit()
        {
            eredmeny = munkalap;
            Befejezes();
        }

        protected virtual void Escape()
        {
            eredmeny = null;
            Befejezes();
        }

        private void Befejezes()
        {
            if (aktivFazis != null && aktivFazis.Statusz == MeresiFazisStatusz.Fut) aktivFazis.Megszakitas();
            rajzolasTimer.Stop();
            rfDrv.Disable();
            KameraParancs(1182, 0, 0);
            if (vege) return;
            vege = true;
            winMeasure.Close();
        }

        protected virtual void Rajzolas()
        {
            if (aktivFazis != null) aktivFazis.Rajzolas();
        }

        protected virtual void DriverValtas(MeresiFazis fazis) { }

        protected virtual void HandleKeyPress(KeyEventArgs e) { }

        protected virtual KameraTipus getCamType() => KameraTipus.Semmi;

        protected void AddMeresiFazis(MeresiFazis fazis)
        {
            InitMeresiFazis(fazis);
            fazisok.Add(fazis);
        }

        /// <summary>
        /// Hooks the phase to this controller: end and stepping, messages, photo, result panel and
        /// the save button of its panel.
        /// </summary>
        protected virtual void InitMeresiFazis(MeresiFazis fazis)
        {
            fazis.Vege = () => FazisVege(fazis);
            fazis.Uzenet = s => winMeasure.mmMessage.AddMessage(s);
            fazis.Exponalas = Foto;
            fazis.Result = uc => winMeasure.gResults.Children.Add(uc);
            fazis.SaveAndQuit += (s, e) => SaveAndQuit();
        }

        /// <summary>
        /// Starts the active phase, or stops it while it runs. A phase that needs an intermediate
        /// phase first (e.g. roller start) gets it started in its place.
        /// </summary>
        protected void StartStop()
        {
            if (aktivFazis == null) return;
            if (aktivFazis.Statusz == MeresiFazisStatusz.Fut)
            {
                aktivFazis.Megszakitas();
                return;
            }
            MeresiFazis indul = visszaFazis ?? aktivFazis;
            MeresiFazis koztesFazis;
            if (indul.Indithato(out koztesFazis))
            {
                if (visszaFazis != null) Aktivalas(indul);
            }
            else
            {
                if (koztesFazis == null) return;
                if (koztesFazis.Vege == null) InitMeresiFazis(koztesFazis);
                Aktivalas(koztesFazis);
                visszaFazis = indul;
            }
            aktivFazis.Leptetes = LeptetesiMod.Semmi;
            aktivFazis.Inditas();
        }

        protected void KovetkezoFazisraLepes() => Leptetes(1);

        private void Leptetes(int irany)
        {
            MeresiFazis fazis = visszaFazis ?? aktivFazis;
            if (aktivFazis != null && aktivFazis.Statusz == MeresiFazisStatusz.Fut) aktivFazis.Megszakitas();
            int i = fazisok.IndexOf(fazis) + irany;
            if (i >= fazisok.Count) SaveAndQuit();
            else if (i >= 0) Aktivalas(fazisok[i]);
        }

        private void Aktivalas(MeresiFazis fazis)
        {
            visszaFazis = null;
            aktivFazis = fazis;
            DriverValtas(fazis);
            winMeasure.gMeasure.Children.Clear();
            winMeasure.gMeasure.Children.Add(fazis.Panel());
            fazis.ResetPanel();
        }

        /// <summary>
        /// Applies the phase's stepping once it has ended: Semmi stays, Ujrainditas starts it (or
        /// the phase that waited for it) again, KovetkezoInditas steps on and starts, and
        /// KovetkezoreLepes only steps on.
        /// </summary>
        private void FazisVege(MeresiFazis fazis)
        {
            if (fazis.Statusz == MeresiFazisStatusz.Fut) fazis.Megszakitas();
            switch (fazis.Leptetes)
            {
                case LeptetesiMod.Ujrainditas:
                    StartStop();
                    break;
                case LeptetesiMod.KovetkezoInditas:
                    KovetkezoFazisraLepes();
                    if (!vege) StartStop();
                    break;
                case LeptetesiMod.KovetkezoreLepes:
                    KovetkezoFazisraLepes();
                    break;
            }
        }

        private void winMeasure_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // An open result or braking panel takes the keys through its Tag.
            if (winMeasure.gResults.Children.Count > 0)
            {
                e.Handled = true;
                ((FrameworkElement)winMeasure.gResults.Children[winMeasure.gResults.Children.Count - 1]).Tag = e.Key;
                return;
            }
            try
            {
                switch (e.Key)
                {
                    case Key.Space: StartStop(); break;
                    case Key.Right: Leptetes(1); break;
                    case Key.Left: Leptetes(-1); break;
                    case Key.Escape:
                        if (aktivFazis != null && aktivFazis.Statusz == MeresiFazisStatusz.Fut) aktivFazis.Megszakitas();
                        else Escape();
                        break;
                    default: HandleKeyPress(e); return;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }
        }

        #region Kamera
        /// <summary>
        /// The camera is driven through the "VelteRa 3" main window, which draws the preview into
        /// the given panel and saves shots to inherited\webcam.jpg (ipcam.jpg for an IP camera).
        /// </summary>
        private void KameraInditas()
        {
            if (getCamType() == KameraTipus.Semmi) return;
            try
            {
                kameraAblak = FindWindow(null, "VelteRa 3");
            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }
            if (CamPreviewWinControl != null)
                KameraParancs(1181, (int)CamPreviewWinControl.Handle, CamPreviewWinControl.ClientSize.Width + CamPreviewWinControl.ClientSize.Height * 10000);
        }

        private void KameraParancs(int uzenet, int wParam, int lParam)
        {
            if (kameraAblak == 0) return;
            try
            {
                PostMessage(kameraAblak, uzenet, wParam, lParam);
            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }
        }

        /// <summary>
        /// Takes the photo, then a second later shows it and keeps its bytes for saving.
        /// </summary>
        private void Foto()
        {
            KameraTipus tipus = getCamType();
            if (tipus == KameraTipus.Semmi) return;
            string kep = App.ExeDir + @"\inherited\webcam.jpg";
            try
            {
                File.Delete(kep);
                if (tipus == KameraTipus.IPkamera) File.Copy(App.ExeDir + @"\inherited\ipcam.jpg", kep);
                else KameraParancs(1180, 0, 0);
            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }

            var betoltes = new System.Windows.Forms.Timer { Interval = 1000 };
            var elrejtes = new System.Windows.Forms.Timer { Interval = 3000 };
            betoltes.Tick += (s, e) =>
            {
                betoltes.Stop();
                if (!File.Exists(kep)) return;
                fotoByteArray = File.ReadAllBytes(kep);
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = new MemoryStream(fotoByteArray);
                bi.EndInit();
                winMeasure.iPhoto.Source = bi;
                winMeasure.gPhotoBackground.Visibility = Visibility.Visible;
                elrejtes.Start();
            };
            elrejtes.Tick += (s, e) => { elrejtes.Stop(); winMeasure.gPhotoBackground.Visibility = Visibility.Collapsed; };
            betoltes.Start();
        }
        #endregion
    }
}
