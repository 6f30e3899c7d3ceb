/*
 * Message strip that is built with its text, slides in from above when loaded and then fades out
 * through the stbSlideInFadeOut storyboard. When the storyboard tied to Storyboard_Completed
 * finishes, it raises FadedOut so the owner can react, for example by removing it. DarkMode
 * switches the text and background between black and white. Shrink animates the height down to two
 * thirds of its current value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Interaction logic for MessageBar.xaml
    /// </summary>
    public partial class MessageBar : UserControl
    {
        #region Lifecycle

        public MessageBar(string message)
        {
            InitializeComponent();

            // The text is set only here; no property exposes it for later changes.
            tblMessage.Text = message;
        }

        #endregion


        #region Events

        public event EventHandler FadedOut;

        #endregion

        #region Properties

        public bool DarkMode
        {
            get { return (bool)GetValue(DarkModeProperty); }
            set { SetValue(DarkModeProperty, value); }
        }

        public static readonly DependencyProperty DarkModeProperty =
            DependencyProperty.Register("DarkMode",
              typeof(bool), typeof(MessageBar),
                new UIPropertyMetadata(false, DarkModeChangedHandler));

        public static void DarkModeChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MessageBar Self = (MessageBar)sender;

            bool DarkMode = (bool)e.NewValue;

            // Reads the property itself, which already holds the new value when this callback
            // runs.
            if (Self.DarkMode)
            {
                Self.tblMessage.Foreground = Brushes.White;
                // Colours the control's own Background, while only the text block's Foreground
                // changes.
                Self.Background = Brushes.Black;
            }
            else
            {
                Self.tblMessage.Foreground = Brushes.Black;
                Self.Background = Brushes.White;
            }
        }


        #endregion

        #region Public methods

        /// <summary>
        /// Animates from the current ActualHeight to two thirds of it, e.g. 30 to 19.8; the first
        /// child of stbShrink must be a DoubleAnimation.
        /// </summary>
        public void Shrink()
        {
            Storyboard stbShrink = FindResource("stbShrink") as Storyboard;

            (stbShrink.Children[0] as DoubleAnimation).From = ActualHeight;
            (stbShrink.Children[0] as DoubleAnimation).To = ActualHeight * 0.66;

            stbShrink.Begin();
        }

        #endregion

        #region Event handlers

        private void selfLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded, after layout has set ActualHeight. The second child of the
            // storyboard starts at a top margin of minus that height, e.g. Thickness(0, -40, 0, 0)
            // for a 40-pixel bar, so the bar begins fully above its slot.
            Storyboard stbSlideInFadeOut = FindResource("stbSlideInFadeOut") as Storyboard;

            (stbSlideInFadeOut.Children[1] as ThicknessAnimation).From = new Thickness(0, ActualHeight*-1, 0, 0);

            stbSlideInFadeOut.Begin();
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            FadedOut?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
