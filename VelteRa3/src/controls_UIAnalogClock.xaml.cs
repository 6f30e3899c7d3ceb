/*
 * Analog clock control that reads the current time every 200 milliseconds and rotates the hour,
 * minute and second hand elements to match. Each tick also sets a three-letter month label, the
 * day of the month and a tooltip with the full date and time. A Windows Forms timer drives the
 * updates; it is created with the control and started in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VelteRa3 {
    /// <summary>
    /// Interaction logic for UIAnalogClock.xaml
    /// </summary>
    public partial class UIAnalogClock : UserControl {
        System.Windows.Forms.Timer tikker = new System.Windows.Forms.Timer();
        public UIAnalogClock() {
            InitializeComponent();
            tikker.Tick += new EventHandler(tikk);
            // Ticking well under once a second keeps the second hand within a fifth of a second of
            // the wall clock.
            tikker.Interval = 200;
            tikker.Start();
        }

        void tikk(object sender, EventArgs e) {
            double ora, perc, masodperc;
            // Each second is 6 degrees (360 / 60); for example, 15 s gives 90 degrees.
            masodperc = DateTime.Now.Second * 6;
            // Second / 10 is integer division, so the minute hand moves one extra degree per full
            // 10 seconds; for example, 20 min 35 s gives 120 + 3 = 123 degrees.
            perc = DateTime.Now.Minute * 6 + DateTime.Now.Second/10;
            // Hour % 12 gives 0 to 11 at 30 degrees each, plus half a degree per minute by integer
            // division; for example, 15:45 gives 3 * 30 + 22 = 112 degrees.
            ora = DateTime.Now.Hour % 12 * 30 + DateTime.Now.Minute / 2;
            RotateTransform rOra = new RotateTransform(ora);
            rKisMutato.RenderTransform = rOra;
            RotateTransform rPerc = new RotateTransform(perc);
            rNagyMutato.RenderTransform = rPerc;
            RotateTransform rMasodperc = new RotateTransform(masodperc);
            rMasodpercMutato.RenderTransform = rMasodperc;
            // Months map to fixed labels that do not depend on the current culture.
            switch (DateTime.Now.Month) {
                case 1:
                    lHonap.Content = "JAN";
                    break;
                case 2:
                    lHonap.Content = "FEB";
                    break;
                case 3:
                    lHonap.Content = "MAR";
                    break;
                case 4:
                    lHonap.Content = "APR";
                    break;
                case 5:
                    lHonap.Content = "MAJ";
                    break;
                case 6:
                    lHonap.Content = "JUN";
                    break;
                case 7:
                    lHonap.Content = "JUL";
                    break;
                case 8:
                    lHonap.Content = "AUG";
                    break;
                case 9:
                    lHonap.Content = "SEP";
                    break;
                case 10:
                    lHonap.Content = "OKT";
                    break;
                case 11:
                    lHonap.Content = "NOV";
                    break;
                case 12:
                    lHonap.Content = "DEC";
                    break;
            }
            lNap.Content = DateTime.Now.Day;
            // The "F" format is the current culture's full date and long time pattern.
            this.ToolTip = DateTime.Now.ToString("F");

        }

    }
}
