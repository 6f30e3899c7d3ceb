using EldaTo.Log;
using EldaTo.Toolbox;
using EldaTo.Devices;
using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Input;

namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Logika interakcji dla klasy ButtonBar.xaml
    /// </summary>
    public partial class ButtonBar : Grid
    {

        /// <summary>
        /// DepProp for the height of the canvas underneath the buttons.
        /// </summary>
        public static readonly DependencyProperty CanvasHeightProperty =
            DependencyProperty.Register("CanvasHeight", typeof(double), typeof(ButtonBar), new PropertyMetadata(30.0));

        /// <summary>
        /// Height of the canvas underneath the buttons.
        /// </summary>
        public double CanvasHeight
        {
            set { this.SetValue(CanvasHeightProperty, value); }
            get { return (double)this.GetValue(CanvasHeightProperty); }
        }




        /// <summary>
        /// DepProp for the font size property.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(ButtonBar), new PropertyMetadata(48.0));

        /// <summary>
        /// Font size property.
        /// </summary>
        public double FontSize
        {
            set { this.SetValue(FontSizeProperty, value); }
            get { return (double)this.GetValue(FontSizeProperty); }
        }



        /// <summary>
        /// DepProp for the button effect property.
        /// </summary>
        public static readonly DependencyProperty ButtonEffectProperty =
            DependencyProperty.Register("ButtonEffect", typeof(Effect), typeof(ButtonBar), new PropertyMetadata());

        /// <summary>
        /// Effect to apply to underlying buttons.
        /// </summary>
        public Effect ButtonEffect
        {
            set { this.SetValue(ButtonEffectProperty, value); }
            get { return (Effect)this.GetValue(ButtonEffectProperty); }
        }



        /// <summary>
        /// DepProp for the marker brush property.
        /// </summary>
        public static readonly DependencyProperty MarkerBrushProperty =
            DependencyProperty.Register("MarkerBrush", typeof(Brush), typeof(ButtonBar), new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// Brush used by the selection marker.
        /// </summary>
        public Brush MarkerBrush
        {
            set { this.SetValue(MarkerBrushProperty, value); }
            get { return (Brush)this.GetValue(MarkerBrushProperty); }
        }


        /// <summary>
        /// DepProp for the lock brush property.
        /// </summary>
        public static readonly DependencyProperty LockBrushProperty =
            DependencyProperty.Register("LockBrush", typeof(Brush), typeof(ButtonBar), new PropertyMetadata(Brushes.Red));

        /// <summary>
        /// Brush used by the lock marker if ButtonBar is locked.
        /// </summary>
        public Brush LockBrush
        {
            set { this.SetValue(LockBrushProperty, value); }
            get { return (Brush)this.GetValue(LockBrushProperty); }
        }



        /// <summary>
        /// DepProp for the text brush property.
        /// </summary>
        public static readonly DependencyProperty TextBrushProperty =
            DependencyProperty.Register("TextBrush", typeof(Brush), typeof(ButtonBar), new PropertyMetadata(Brushes.White));

        /// <summary>
        /// Brush used by button texts, if they exist.
        /// </summary>
        public Brush TextBrush
        {
            set { this.SetValue(TextBrushProperty, value); }
            get { return (Brush)this.GetValue(TextBrushProperty); }
        }



        /// <summary>
        /// DepProp for the zoom distance property.
        /// </summary>
        public static readonly DependencyProperty ZoomRatioProperty =
            DependencyProperty.Register("ZoomRatio", typeof(double), typeof(ButtonBar), new PropertyMetadata(3.0));

        /// <summary>
        /// Distance of zoom done onto the canvas while the controller is not disabled. 
        /// The greater the number, the lower the icons will slide on the screen.
        /// </summary>
        public double ZoomRatio
        {
            set { this.SetValue(ZoomRatioProperty, value); }
            get { return (double)this.GetValue(ZoomRatioProperty); }
        }


        /// <summary>
        /// DepProp for the manual zoom time.
        /// </summary>
        public static readonly DependencyProperty ZoomTimeSecManualProperty =
            DependencyProperty.Register("ZoomTimeSecManual", typeof(double), typeof(ButtonBar), new UIPropertyMetadata(3.0));

        /// <summary>
        /// Time in seconds for the manual zoom to stay on the canvas. Specify zero for infinite duration. Certain methods override this parameter.
        /// </summary>
        public double ZoomTimeSecManual
        {
            set { this.SetValue(ZoomTimeSecManualProperty, value); }
            get { return (double)this.GetValue(ZoomTimeSecManualProperty); }
        }


        /// <summary>
        /// DepProp for the auto-zoom time.
        /// </summary>
        public static readonly DependencyProperty ZoomTimeSecAutoProperty =
            DependencyProperty.Register("ZoomTimeSecAuto", typeof(double), typeof(ButtonBar), new UIPropertyMetadata(1.5));

        /// <summary>
        /// Time in seconds for the auto zoom to stay on the canvas.
        /// </summary>
        public double ZoomTimeSecAuto
        {
            set { this.SetValue(ZoomTimeSecAutoProperty, value); }
            get { return (double)this.GetValue(ZoomTimeSecAutoProperty); }
        }



        /// <summary>
        /// DepProp for the locked state property.
        /// </summary>
        public static readonly DependencyProperty IsLockedProperty =
            DependencyProperty.Register("IsLocked", typeof(bool), typeof(ButtonBar), new PropertyMetadata(false));


        /// <summary>
        /// If true, this controller is locked at the selected button. 
        /// That means the user may not go anywhere until a button below is pressed with the center key (fire).
        /// </summary>
        public bool IsLocked
        {
            set { this.SetValue(IsLockedProperty, value); }
            get { return (bool)this.GetValue(IsLockedProperty); }
        }




        /// <summary>
        /// DepProp for the enabled property.
        /// </summary>
        public static readonly DependencyProperty IsScrollEnabledProperty =
            DependencyProperty.Register("IsScrollEnabled", typeof(bool), typeof(ButtonBar), new PropertyMetadata(false));

        /// <summary>
        /// If true, controller events will be processed after key presses.
        /// </summary>
        public bool IsScrollEnabled
        {
            set
            {
                // Only changes made through this wrapper run UpdateScrollState. A binding, style
                // or direct SetValue on IsScrollEnabledProperty changes the value without
                // repositioning the buttons or touching the selection.
                if (value != IsScrollEnabled)
                {
                    // The value is stored first because UpdateScrollState and Scroll both read
                    // IsScrollEnabled.
                    this.SetValue(IsScrollEnabledProperty, value);
                    UpdateScrollState();
                }
            }
            get { return (bool)this.GetValue(IsScrollEnabledProperty); }
        }


        private BarButton _SelectedButton = null;
        /// <summary>
        /// Returns or sets the currently selected button.
        /// </summary>
        public BarButton SelectedButton
        {
            get
            {
                return _SelectedButton;
            }
            set
            {
                // Assigning the same button again does nothing, so it neither throws while locked
                // nor restarts the scroll.
                if (_SelectedButton != value)
                {
                    // While IsLocked, any change of selection throws, including clearing it to
                    // null.
                    if (IsLocked) { throw new Exception("Cannot modify selection while locked."); }
                    BarButton oldVal = _SelectedButton;
                    _SelectedButton = value;
                    // The setter always scrolls with the manual zoom time. Scroll does nothing
                    // when either side is null, when scrolling is disabled, or when the new button
                    // is not in the bar.
                    Scroll(oldVal, this.SelectedButton, this.ZoomTimeSecManual);
                }
            }
        }

        /// <summary>
        /// Returns an array of buttons present.
        /// </summary>
        public BarButton[] Buttons
        {
            // This is a snapshot of the items, so buttons added later do not appear in an array
            // already returned. The cast expects every item to be a BarButton, as AddButton adds
            // them.
            get { return itcButtons.Items.Cast<BarButton>().ToList().ToArray(); }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ButtonBar()
        {
            InitializeComponent();
            // Shrink is raised on a timer thread, not on the UI thread.
            shrinkTimer.Elapsed += Shrink;
            grdMain.Loaded += (s, a) =>
            {
                // The base height is taken once at load, so a CanvasHeight set before then is the
                // height Zoom multiplies and Shrink returns to. Before load it is zero.
                OriginalHeight = CanvasHeight;
                // The buttons are not focusable, so keys reach this grid only while it holds
                // keyboard focus.
                Keyboard.Focus(this);

                // With fewer than three buttons the bar is zoomed once with no timer and stays
                // zoomed. Only buttons added before Loaded are counted.
                if (Buttons.Count() < 3)
                {
                    Zoom(0);
                }
            };
        }

        /// <summary>
        /// Method to add a button to this ButtonBar.
        /// </summary>
        /// <param name="button"></param>
        public void AddButton(BarButton button)
        {
            itcButtons.Items.Add(button);

            // All captions share one cell of grdButtonCaptions and start invisible. Only the
            // selected one is faded in and slid to a zero margin.
            Grid buttonCaption = new Grid()
            {
                Opacity = 0.0,
                Width = 800,
                Background = new SolidColorBrush(Colors.Black) { Opacity = 0.7 },
                IsHitTestVisible = false,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom
            };

            // button.Text must not be null, because Contains is called on it. The text is copied
            // here once, so later changes to BarButton.Text do not reach the caption.
            TextBlock myText = new TextBlock()
            {
                Text = button.Text,
                Foreground = TextBrush,
                IsHitTestVisible = false,
                FontSize = 60,
                FontWeight = FontWeights.Black,
                TextAlignment = TextAlignment.Center
            };

            // Only the first line break splits the text. "A\r\nB" shows "A" at size 40 above "B"
            // at size 60, and any further breaks stay in the lower text.
            if (button.Text.Contains("\r\n"))
            {
                TextBlock top = new TextBlock()
                {
                    Text = button.Text.Substring(0, button.Text.IndexOf("\r\n")),
                    Foreground = TextBrush,
                    IsHitTestVisible = false,
                    FontSize = 40,
                    FontWeight = FontWeights.Black,
                    TextAlignment = TextAlignment.Center
                };

                myText.Text = button.Text.Substring(button.Text.IndexOf("\r\n") + 2);
                StackPanel sp = new StackPanel()
                {
                    Orientation = Orientation.Vertical,
                    IsHitTestVisible = false
                };
                sp.Children.Add(top);
                sp.Children.Add(myText);
                buttonCaption.Children.Add(sp);
            }
            else
            {
                buttonCaption.Children.Add(myText);
            }

            grdButtonCaptions.Children.Add(buttonCaption);
            // Scroll, ZoomWithCaption and Shrink animate the caption through this reference.
            button.Caption = buttonCaption;
        }


        private FrameworkElement CaptionToSlideOut = null;
        private double OriginalHeight = 0;
        private Timer shrinkTimer = new Timer();
        private KeyTime Key0p25sec = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, 250));
        private KeyTime Key0sec = KeyTime.FromTimeSpan(TimeSpan.Zero);

        /// <summary>
        /// Simulates a button passed on a controller.
        /// </summary>
        /// <param name="button"></param>
        public void RemoteButtonPress(RemoteControllerButton button, bool autoStepOrStart = false)
        {
            // Other controller buttons are ignored. The flag picks the auto zoom time for a left
            // step. For the center button it skips the shrink that otherwise follows a press while
            // locked.
            switch (button)
            {
                case RemoteControllerButton.Left: leftSideButtonPress(autoStepOrStart); break;
                case RemoteControllerButton.Right: rightSideButtonPress(autoStepOrStart); break;
                case RemoteControllerButton.Start: selectedButtonPress(autoStepOrStart); break;
            }
        }

        /// <summary>
        /// Finds a button by its index.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public BarButton GetButtonByIndex(int i)
        {
            // Returns null when i is at or past the item count.
            if (itcButtons.Items.Count > i)
            {
                return itcButtons.Items[i] as BarButton;
            }
            return null;
        }


        /// <summary>
        /// Updates the scroll state (reposition of icons).
        /// </summary>
        private void UpdateScrollState()
        {
            if (IsScrollEnabled)
            {
                // Enabling selects the first button when none is selected. Scroll skips a null old
                // selection, so the margin is set directly: -30 centers the first 60-wide button
                // on the zero-width canvas, under the markers.
                if (SelectedButton == null && itcButtons.Items.Count > 0)
                {
                    SelectedButton = itcButtons.Items[0] as BarButton;
                }
                itcButtons.Margin = new Thickness(-30, 0, 0, 0);
            }
            else
            {
                // Disabling clears the selection, so re-enabling starts again at the first button.
                _SelectedButton = null;
                // This centers the whole row instead. With 5 buttons the margin is -(5 * 60 / 2) =
                // -150.
                this.itcButtons.Margin = new Thickness(-(itcButtons.Items.Count * 60 / 2), 0, 0, 0);
            }
        }

        /// <summary>
        /// Actual manual zoom process with labels.
        /// </summary>
        private void ZoomWithCaption()
        {
            if (!IsScrollEnabled) { return; }

            // With fewer than three buttons no caption is shown and no zoom is started here.
            if (itcButtons.Items.Count >= 3)
            {
                if (SelectedButton != null)
                {
                    //Fade in caption of the selected button:
                    Storyboard sb = new Storyboard();

                    DoubleAnimationUsingKeyFrames kfFadeIn = new DoubleAnimationUsingKeyFrames();
                    kfFadeIn.KeyFrames.Add(new LinearDoubleKeyFrame(1, Key0p25sec));
                    sb.Children.Add(kfFadeIn);
                    // Fades in over 0.25 s from the caption's current opacity.
                    Storyboard.SetTarget(sb, SelectedButton.Caption);
                    Storyboard.SetTargetProperty(sb, new PropertyPath(Grid.OpacityProperty));

                    sb.Begin();

                    // Remembered so that Shrink fades this caption out and the next Scroll slides
                    // it away.
                    CaptionToSlideOut = SelectedButton.Caption;
                    // A ZoomTimeSecManual of zero zooms with no shrink timer, so the bar stays up
                    // until a later shrink.
                    Zoom(ZoomTimeSecManual);
                }
            }
        }

        /// <summary>
        /// Animated method of scrolling from the specified item of buttons to the specified one.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="labelZoomDurationSec"></param>
        private void Scroll(BarButton from, BarButton to, double labelZoomDurationSec)
        {
            // Nothing moves, and Scrolled is not raised, when scrolling is disabled, either button
            // is null, or the target is not in the bar.
            if (!IsScrollEnabled || from == null || to == null || !itcButtons.Items.Contains(to)) { return; }

            // Before load the position is set without animation, captions, zoom or the Scrolled
            // event.
            if (!this.IsLoaded)
            {
                //If ButtonBar hasn't loaded yet, simply reposition the scrolling canvas.
                itcButtons.Margin = new Thickness(-30 + (itcButtons.Items.IndexOf(to) * -60), 0, 0, 0);
                return;
            }

            //Move canvas:
            Storyboard scrollMov = new Storyboard();
            ThicknessAnimationUsingKeyFrames kfScrollMov = new ThicknessAnimationUsingKeyFrames() { DecelerationRatio = 0.5 };
            // This puts the target button's slot under the markers: index 2 gives -30 + 2 * -60 =
            // -150.
            kfScrollMov.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(-30 + (itcButtons.Items.IndexOf(to) * -60), 0, 0, 0), Key0p25sec));
            scrollMov.Children.Add(kfScrollMov);

            Storyboard.SetTarget(scrollMov, itcButtons);
            Storyboard.SetTargetProperty(scrollMov, new PropertyPath(Grid.MarginProperty));

            scrollMov.Begin();

            //Move out currently active caption:
            if (CaptionToSlideOut != null)
            {
                // The caption on screen leaves on the side opposite the step. Stepping right
                // pushes it out to the left through a right margin of twice the bar width.
                // Stepping left pushes it out to the right.
                Storyboard sbOutMov = new Storyboard();
                ThicknessAnimationUsingKeyFrames kfOutMov = new ThicknessAnimationUsingKeyFrames() { AccelerationRatio = 0.5 };
                if (itcButtons.Items.IndexOf(to) > itcButtons.Items.IndexOf(from))
                {
                    kfOutMov.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 0, 2 * ActualWidth, 0), Key0p25sec));
                }
                else
                {
                    kfOutMov.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(2 * ActualWidth, 0, 0, 0), Key0p25sec));
                }
                sbOutMov.Children.Add(kfOutMov);

                Storyboard.SetTarget(kfOutMov, CaptionToSlideOut);
                Storyboard.SetTargetProperty(kfOutMov, new PropertyPath(Grid.MarginProperty));

                sbOutMov.Begin();
                CaptionToSlideOut = null;
            }

            //Slide in and show label of new button:
            Storyboard sbInMov = new Storyboard();
            ThicknessAnimationUsingKeyFrames sbInMovKFs = new ThicknessAnimationUsingKeyFrames() { DecelerationRatio = 0.5 };
            // The new caption jumps to the side of the step at time 0, then slides to a zero
            // margin over 0.25 s. When stepping right it enters from the right.
            if (itcButtons.Items.IndexOf(to) > itcButtons.Items.IndexOf(from))
            {
                sbInMovKFs.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(2 * ActualWidth, 0, 0, 0), Key0sec));
            }
            else
            {
                sbInMovKFs.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 0, 2 * ActualWidth, 0), Key0sec));
            }
            sbInMovKFs.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 0, 0, 0), Key0p25sec));

            DoubleAnimationUsingKeyFrames sbInMovFadeIn = new DoubleAnimationUsingKeyFrames();
            // Opacity jumps to 1 at once, since captions start at 0 and Shrink fades them back to
            // 0.
            sbInMovFadeIn.KeyFrames.Add(new LinearDoubleKeyFrame(1, Key0sec));

            sbInMov.Children.Add(sbInMovKFs);
            sbInMov.Children.Add(sbInMovFadeIn);

            Storyboard.SetTarget(sbInMovKFs, to.Caption);
            Storyboard.SetTargetProperty(sbInMovKFs, new PropertyPath(Grid.MarginProperty));

            Storyboard.SetTarget(sbInMovFadeIn, to.Caption);
            Storyboard.SetTargetProperty(sbInMovFadeIn, new PropertyPath(Grid.OpacityProperty));

            sbInMov.Begin();

            // Remembered so the next step slides this caption away and Shrink fades it.
            CaptionToSlideOut = to.Caption;

            // Here zero means no zoom at all, whereas Zoom(0) keeps the bar zoomed without a
            // timer.
            if (labelZoomDurationSec > 0)
            {
                Zoom(labelZoomDurationSec);
            }

            //Event trigger:
            Scrolled?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Event arguments when the controller is scrolled to a new button item.
        /// </summary>
        public event EventHandler Scrolled;

        /// <summary>
        /// Zooms the button underneath the canvas.
        /// </summary>
        /// <param name="durationSec"></param>
        private void Zoom(double durationSec)
        {
            // Stopping first makes each new zoom restart the countdown instead of keeping an
            // earlier one.
            shrinkTimer.Stop();

            // With the default height 30 and ratio 3, the canvas grows to 90.
            double newHeight = OriginalHeight * ZoomRatio;

            Storyboard auto = new Storyboard();
            DoubleAnimationUsingKeyFrames auto_anim = new DoubleAnimationUsingKeyFrames() { DecelerationRatio = 0.5 };

            // Animates from the current height, which may already be zoomed. The held animation
            // value overrides a local CanvasHeight until the next animation on it.
            auto_anim.KeyFrames.Add(new LinearDoubleKeyFrame(newHeight, Key0p25sec));
            auto.Children.Add(auto_anim);
            Storyboard.SetTarget(auto, this);
            Storyboard.SetTargetProperty(auto, new PropertyPath(ButtonBar.CanvasHeightProperty));

            auto.Begin();

            // Zero or less leaves the bar zoomed with no timer.
            if (durationSec > 0)
            {
                // Converts seconds to milliseconds: the manual default 3.0 gives 3000 and the auto
                // default 1.5 gives 1500.
                shrinkTimer.Interval = (int)(durationSec * 1000);
                shrinkTimer.Start();
            }

        }

        /// <summary>
        /// Event procedure for shrinking the button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Shrink(object sender, ElapsedEventArgs e)
        {
            // Also called directly with null arguments from the key handler and after a locked
            // press.
            double newHeight = OriginalHeight;
            // The timer keeps its default AutoReset, so it is stopped here to fire only once per
            // zoom.
            shrinkTimer.Stop();

            // Elapsed arrives on a thread-pool thread because the timer has no
            // SynchronizingObject. The storyboards are therefore built inside this UI action
            // rather than on that thread.
            Util.RunUiActionAsync(() =>
            {
                Storyboard auto = new Storyboard();
                DoubleAnimationUsingKeyFrames auto_anim = new DoubleAnimationUsingKeyFrames() { DecelerationRatio = 0.5 };


                auto_anim.KeyFrames.Add(new LinearDoubleKeyFrame(newHeight, Key0p25sec));
                auto.Children.Add(auto_anim);
                Storyboard.SetTarget(auto, this);
                Storyboard.SetTargetProperty(auto, new PropertyPath(ButtonBar.CanvasHeightProperty));

                auto.Begin();

                //Zoom out visible captions:
                if (CaptionToSlideOut != null)
                {
                    // Fades the last shown caption to 0 over 0.25 s. The reference stays set, so
                    // the next Scroll still slides the caption out.
                    Storyboard sbOut = new Storyboard();
                    DoubleAnimationUsingKeyFrames sbOutFade = new DoubleAnimationUsingKeyFrames();
                    sbOutFade.KeyFrames.Add(new LinearDoubleKeyFrame(0, Key0p25sec));
                    sbOut.Children.Add(sbOutFade);

                    Storyboard.SetTarget(sbOut, CaptionToSlideOut);
                    Storyboard.SetTargetProperty(sbOut, new PropertyPath(Grid.OpacityProperty));

                    sbOut.Begin();
                }
            });

        }

        /// <summary>
        /// Handler for controller keys.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grdMain_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys are ignored while scrolling is disabled. Marking them handled stops them from
            // routing further.
            if (IsScrollEnabled)
            {
                // Up shows the caption and zooms for ZoomTimeSecManual.
                if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    ZoomWithCaption();
                }

                if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    // Down shrinks early only while a timed zoom runs. A zoom without a timer
                    // stays up.
                    if (shrinkTimer.Enabled)
                    {
                        Shrink(null, null);
                    }
                }

                // Left and Right are ignored while locked, since changing the selection then
                // throws.
                if (e.Key == Key.Left && !IsLocked)
                {
                    e.Handled = true;
                    leftSideButtonPress();
                }

                if (e.Key == Key.Right && !IsLocked)
                {
                    e.Handled = true;
                    rightSideButtonPress();
                }

                // Space fires the selected button.
                if (e.Key == Key.Space)
                {
                    e.Handled = true;
                    selectedButtonPress();
                }
            }
        }


        /// <summary>
        /// Simulates a left side button press on the controller (or pressing of Left buttons on keyboard)
        /// </summary>
        private void leftSideButtonPress(bool autoStep = false)
        {
            if (!IsScrollEnabled) { return; }

            // oldVal is taken before the selection changes, so Scroll below gets the
            // previous button. Nothing happens at the first button or with no selection (index
            // -1).
            BarButton oldVal = SelectedButton;
            int i = itcButtons.Items.IndexOf(SelectedButton);
            if (i > 0)
            {
                if (IsLocked) { throw new Exception("Cannot modify selection while locked."); }
                _SelectedButton = itcButtons.Items[--i] as BarButton;
                Scroll(oldVal, this.SelectedButton, autoStep ? ZoomTimeSecAuto : ZoomTimeSecManual);
            }
        }

        /// <summary>
        /// Simulates a right side button press on the controller (or pressing of Right buttons on keyboard)
        /// </summary>
        private void rightSideButtonPress(bool autoStep = false)
        {
            if (!IsScrollEnabled) { return; }

            // With no selection the index is -1, so a right step selects the first button. The
            // setter then skips the scroll because there was no previous button.
            int i = itcButtons.Items.IndexOf(SelectedButton);
            if (i < itcButtons.Items.Count - 1)
            {
                SelectedButton = itcButtons.Items[++i] as BarButton;
            }
        }

        /// <summary>
        /// Simulates a selected button press on the controller (or pressing of space key on keyboard)
        /// </summary>
        private void selectedButtonPress(bool autoStart = false)
        {
            if (!IsScrollEnabled) { return; }
            if (SelectedButton == null) { return; }

            // Inactive buttons, the BarButton default, never raise ButtonPressed. The event's
            // sender is the BarButton, not the bar.
            if (SelectedButton.IsActive)
            {
                ButtonPressed?.Invoke(SelectedButton, new EventArgs());
                // A locked press shrinks the bar at once, while an automatic start keeps it
                // zoomed.
                if (IsLocked && !autoStart)
                {
                    Shrink(this, null);
                }
            }
        }

        /// <summary>
        /// Called when this object loses focus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grdMain_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus is taken back whenever it leaves while scrolling is enabled, so controller
            // keys keep reaching this grid.
            if (IsScrollEnabled)
            {
                Keyboard.Focus(this);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The template's Button has the BarButton item as its DataContext.
            if (sender is Button && (sender as Button).DataContext is BarButton)
            {
                BarButton btn = (sender as Button).DataContext as BarButton;
                if (IsScrollEnabled)
                {
                    // A click on the selected button fires it. A click on another button only
                    // selects it, and not at all while locked.
                    if (btn == SelectedButton)
                    {
                        selectedButtonPress();
                    }
                    else
                    {
                        if (!IsLocked)
                        {
                            SelectedButton = btn;
                        }
                    }
                }
                else
                {
                    // Without scrolling there is no selection, so an active button fires on its
                    // first click.
                    if (btn.IsActive)
                    {
                        ButtonPressed?.Invoke(btn, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Event that is triggered when one of the contained buttons was clicked.
        /// </summary>
        public event EventHandler ButtonPressed;
    }
}
