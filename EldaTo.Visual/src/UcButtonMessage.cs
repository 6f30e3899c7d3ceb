/*
 * A white wrapping text label, invisible at start, that ShowMessage makes fully opaque for three
 * seconds and then fades out linearly over one more second.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EldaTo.Visual
{
    /// <summary>
    /// Shows the message of the button a ButtonBar has scrolled to, then fades it out.
    /// </summary>
    public class UcButtonMessage : UserControl
    {
        private readonly TextBlock tbMessage = new TextBlock { Foreground = Brushes.White, FontSize = 16, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };

        public UcButtonMessage()
        {
            Content = tbMessage;
            Opacity = 0;
        }

        public void ShowMessage(string message)
        {
            tbMessage.Text = message ?? "";
            // Each call starts a new animation that replaces any running one. The discrete first
            // key snaps opacity straight to 1, even in the middle of a fade, so a fresh message
            // restarts the full four-second cycle.
            var fade = new DoubleAnimationUsingKeyFrames();
            fade.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3))));
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(4))));
            BeginAnimation(OpacityProperty, fade);
        }
    }
}
