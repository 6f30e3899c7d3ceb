/*
 * A user control holding the settings for one star's animation: the constructor stores its fill,
 * start and end size, start and end margin and end time as properties, and Storyboard_Completed
 * sets IsDied once the storyboard finishes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using EldaTo.Toolbox;

namespace VelteRa3
{
    public partial class UIFallingStar : UserControl
    {
        public bool IsDied { get; set; }
        public double StartSize { get; set; }
        public double EndSize { get; set; }
        public Thickness StartMargin { get; set; }
        public Thickness EndMargin { get; set; }
        public SolidColorBrush FillColor { get; set; }
        public KeyTime EndTime { get; set; }

        public UIFallingStar(SolidColorBrush fill, double left, double top, double startSize, double endSize, int durationMilliSec)
        {
            IsDied = false;

            FillColor       = fill;
            EndSize         = endSize;
            StartSize       = startSize;
            StartMargin     = new Thickness(left, top, 0, 0);
            // Each end coordinate is the start plus Util.Rnd.Next(60) minus 30, so a draw of 45
            // shifts it 15.
            EndMargin       = new Thickness(left + Util.Rnd.Next(60) - 30, top + Util.Rnd.Next(60) - 30, 0, 0);
            // For example, 1500 milliseconds gives a 1.5-second key time.
            EndTime         = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, durationMilliSec));

            // The properties are assigned before this call, so they already hold their values when
            // the component loads.
            InitializeComponent();
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            IsDied = true;
        }
    }
}
