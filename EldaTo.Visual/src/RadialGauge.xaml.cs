/*
 * Draws a dial gauge with an inner and an outer scale, plus two text displays, a magnified range
 * and a countdown disc. Each scale spans 270 degrees from −135° to +135°. A value maps to an angle
 * by value / maximum * 270 − 135, and every pin, range edge and tick uses that mapping, either as
 * a RotateTransform or as input to drawSlice, which builds wedge geometry. The maxima, the range
 * middle and size, and the pin values are shared state: changing a scale or the range redraws the
 * dependent range and pins from their stored values. The countdown runs on a 20 ms timer that
 * redraws a shrinking slice until its end tick passes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EldaTo.Visual
{
    public partial class RadialGauge : UserControl
    {
        /// <summary>
        /// Selects which tick grid, multiplier text and tick style keys scale() uses.
        /// </summary>
        public enum ScalePos
        {
            Inner,
            Outer
        }

        #region Properties

        /// <summary>
        /// Hidden rather than Collapsed, so the display keeps its layout space while not shown.
        /// </summary>
        public bool UpperDisplayVisible
        {
            get { return this.gDisplayUpper.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                if(value)
                {
                    this.gDisplayUpper.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.gDisplayUpper.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// The warning state lives only in the plate fill. The getter reads true only for a solid
        /// Maroon brush, and clearing the warning sets the fill to null, not to another color.
        /// </summary>
        public bool UpperDisplayWarning
        {
            get
            {
                SolidColorBrush fill = this.rDisplayBackPlateUpper.Fill as SolidColorBrush;
                return fill != null && fill.Color == Colors.Maroon;
            }
            set
            {
                if(value)
                {
                    this.rDisplayBackPlateUpper.Fill = new SolidColorBrush(Colors.Maroon);
                }
                else
                {
                    this.rDisplayBackPlateUpper.Fill = null;
                }
            }
        }

        public bool LowerDisplayVisible
        {
            get { return this.gDisplayLower.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                if(value)
                {
                    this.gDisplayLower.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.gDisplayLower.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        public bool LowerDisplayWarning
        {
            get
            {
                SolidColorBrush fill = this.rDisplayBackPlateLower.Fill as SolidColorBrush;
                return fill != null && fill.Color == Colors.Maroon;
            }
            set
            {
                if(value)
                {
                    this.rDisplayBackPlateLower.Fill = new SolidColorBrush(Colors.Maroon);
                }
                else
                {
                    this.rDisplayBackPlateLower.Fill = null;
                }
            }
        }

        /// <summary>
        /// Switches both inner needles and both of their shadows together. The getter reads only
        /// the closer needle, so the four stay in step only if they are changed through this
        /// setter.
        /// </summary>
        public bool InnerPinVisible
        {
            get { return this.pPinCloser.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                if(value)
                {
                    this.pPinCloser.Visibility = System.Windows.Visibility.Visible;
                    this.pPinFurther.Visibility = System.Windows.Visibility.Visible;
                    this.pPinShadowCloser.Visibility = System.Windows.Visibility.Visible;
                    this.pPinShadowFurther.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.pPinCloser.Visibility = System.Windows.Visibility.Collapsed;
                    this.pPinFurther.Visibility = System.Windows.Visibility.Collapsed;
                    this.pPinShadowCloser.Visibility = System.Windows.Visibility.Collapsed;
                    this.pPinShadowFurther.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Pins are Collapsed when hidden, unlike the displays, which are Hidden.
        /// </summary>
        public bool OuterPin1Visible
        {
            get { return this.pPinOuter1.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                if(value)
                {
                    this.pPinOuter1.Visibility = System.Windows.Visibility.Visible;
                    this.pPinOuter1Shadow.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.pPinOuter1.Visibility = System.Windows.Visibility.Collapsed;
                    this.pPinOuter1Shadow.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public bool OuterPin2Visible
        {
            get { return this.pPinOuter2.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                if(value)
                {
                    this.pPinOuter2.Visibility = System.Windows.Visibility.Visible;
                    this.pPinOuter2Shadow.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.pPinOuter2.Visibility = System.Windows.Visibility.Collapsed;
                    this.pPinOuter2Shadow.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public bool RangeVisible
        {
            get { return this.pRange.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                if(value)
                {
                    this.pRange.Visibility = System.Windows.Visibility.Visible;
                    this.pMagnifiedRange.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.pRange.Visibility = System.Windows.Visibility.Collapsed;
                    this.pMagnifiedRange.Visibility = System.Windows.Visibility.Collapsed;
                }
                // The closer inner needle is angled differently with and without the range, so it
                // is redrawn from the stored value whenever the range visibility changes.
                SetInnerPinValue(innerPinValue);
            }
        }

        /// <summary>
        /// The inner and outer middle marks share the rotation set in SetRange; these two
        /// properties only toggle their visibility.
        /// </summary>
        public bool MiddlePinVisible
        {
            get { return this.pRangeMiddlePinInner.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                if(value)
                {
                    this.pRangeMiddlePinInner.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.pRangeMiddlePinInner.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public bool MiddlePinExtensionVisible
        {
            get { return this.pRangeMiddlePinOuter.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                if(value)
                {
                    this.pRangeMiddlePinOuter.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.pRangeMiddlePinOuter.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        #endregion Properties

        private double rangeOuterRadius = 0.95;
        private double magnifierInnerRadius = 0.25;
        /// <summary>
        /// Radius of the magnifier wedge as a fraction of the 100-unit center offset, which makes
        /// it 40 units.
        /// </summary>
        private double magnifierOuterRadius = 0.4;
        /// <summary>
        /// Angle in degrees over which the whole range is spread around its middle in the
        /// magnifier. SetRange also uses it to bound the range size.
        /// </summary>
        private double magnifierAngle = 300;
        /// <summary>
        /// Range middle and width in inner-scale units. They change only through SetRange, which
        /// clamps them.
        /// </summary>
        private double rangeMiddle = 0.0;
        private double rangeSize = 20.0;

        private double innerScaleMaximum = 200.0;
        private double innerPinValue = 0.0;
        /// <summary>
        /// Recomputed on every SetInnerPinValue: true while the last value was above the inner
        /// maximum.
        /// </summary>
        public bool InnerPinOverload { get; private set; }

        private double outerScaleMaximum = 2000;
        private double outerPin1Value = 0.0;
        /// <summary>
        /// Same rule as InnerPinOverload, against the outer maximum, for each outer pin.
        /// </summary>
        public bool OuterPin1Overload { get; private set; }
        private double outerPin2Value = 0.0;
        public bool OuterPin2Overload { get; private set; }

        /// <summary>
        /// Countdown start and end as DateTime ticks (100 ns units), set by StartWatch and read by
        /// watch_Tick.
        /// </summary>
        private long watchStartTick = 0;
        private long watchStopTick = 0;
        /// <summary>
        /// Once started, raises Tick every 20 ms; its handler redraws or clears the countdown disc.
        /// </summary>
        private System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer();

        /// <summary>
        /// Wires the countdown timer without starting it.
        /// </summary>
        public RadialGauge()
        {
            InitializeComponent();

            this.watch.Interval = 20;
            this.watch.Tick += new System.EventHandler(watch_Tick);

            InnerPinOverload = false;
            OuterPin1Overload = false;
            OuterPin2Overload = false;
        }

        #region Methods

        #region Displays

        public void SetUpperDisplayCaption(string caption)
        {
            this.tbDisplayCaptionUpper.Text = caption;
        }

        /// <summary>
        /// Unlike the caption, the value text is auto-sized to the block width through
        /// SetTextBlockText.
        /// </summary>
        public void SetUpperDisplayText(string text)
        {
            SetTextBlockText(this.tbDisplayTextUpper, text);
        }

        public void SetLowerDisplayCaption(string caption)
        {
            this.tbDisplayCaptionLower.Text = caption;
        }

        public void SetLowerDisplayText(string text)
        {
            SetTextBlockText(this.tbDisplayTextLower, text);
        }

        #endregion Displays

        #region Scales

        public void SetScaleCaptionInner(string caption)
        {
            this.tbScaleCaptionInner.Text = caption;
        }

        public void SetScaleCaptionOuter(string caption)
        {
            this.tbScaleCaptionOuter.Text = caption;
        }

        /// <summary>
        /// Values below 1 are raised to 1. After the ticks are rebuilt, the range is re-clamped
        /// against the new maximum and the inner needles are redrawn, because all their angles are
        /// fractions of the maximum.
        /// </summary>
        public void SetInnerScale(double maximum)
        {
            if(maximum < 1.0)
            {
                maximum = 1.0;
            }

            innerScaleMaximum = maximum;
            scale(innerScaleMaximum, ScalePos.Inner);

            SetRange(rangeMiddle, rangeSize);
            SetInnerPinValue(innerPinValue);
        }

        /// <summary>
        /// The outer scale has no range, so only its ticks and its two pins are redrawn.
        /// </summary>
        public void SetOuterScale(double maximum)
        {
            if(maximum < 1.0)
            {
                maximum = 1.0;
            }

            outerScaleMaximum = maximum;
            scale(outerScaleMaximum, ScalePos.Outer);

            // The pins' stored values are redrawn against the new maximum, so a pin can become
            // flagged as overloaded, or stop being so, purely from a scale change.
            SetOuterPin1Value(outerPin1Value);
            SetOuterPin2Value(outerPin2Value);
        }

        #endregion Scales

        #region Pins

        /// <summary>
        /// Drives two needles. The further needle always points at the value on the full 270°
        /// scale. The closer needle does the same unless the range is visible, in which case it
        /// points into the magnifier.
        /// </summary>
        public void SetInnerPinValue(double value)
        {
            if(value < 0)
            {
                value = 0;
            }
            // The value is kept unclamped, so a redraw after a scale or range change still sees an
            // overload. Values above the maximum are drawn at the maximum and flagged; negative
            // values are drawn at zero without a flag.
            innerPinValue = value;
            if(value > innerScaleMaximum)
            {
                value = innerScaleMaximum;
                InnerPinOverload = true;
            }
            else
            {
                InnerPinOverload = false;
            }

            // Example: maximum 200 and value 50 give 50/200*270−135 = −67.5°. Value 0 gives −135°
            // and the maximum gives +135°.
            RotateTransform pinTransform = new RotateTransform(value / innerScaleMaximum * 270 - 135);
            this.pPinFurther.RenderTransform = pinTransform;
            this.pPinShadowFurther.RenderTransform = pinTransform;

            if(RangeVisible)
            {
                // The needle's offset from the middle is scaled to −1..1 over half the range size,
                // then spread over half the magnifier angle on either side of the middle angle.
                // Outside the range the needle rests at the magnifier edge. Example: maximum 200,
                // middle 100, size 20 and value 105 give unitDiff 0.5, so the angle is 0° +
                // 0.5*150 = 75°.
                double unitDiff = (value - rangeMiddle) / (rangeSize / 2);
                if(unitDiff < -1)
                {
                    unitDiff = -1;
                }
                if(unitDiff > 1)
                {
                    unitDiff = 1;
                }

                pinTransform = new RotateTransform(rangeMiddle / innerScaleMaximum * 270 - 135 + unitDiff * (magnifierAngle / 2));
            }
            // Without a visible range, pinTransform is still the full-scale rotation, so both
            // needles coincide.
            this.pPinCloser.RenderTransform = pinTransform;
            this.pPinShadowCloser.RenderTransform = pinTransform;
        }

        /// <summary>
        /// Same clamping and overload rules as the inner pin, checked against the outer maximum,
        /// for a single needle and its shadow.
        /// </summary>
        public void SetOuterPin1Value(double value)
        {
            if(value < 0)
            {
                value = 0;
            }
            outerPin1Value = value;
            if(value > outerScaleMaximum)
            {
                value = outerScaleMaximum;
                OuterPin1Overload = true;
            }
            else
            {
                OuterPin1Overload = false;
            }
            RotateTransform pinTransform = new RotateTransform(value / outerScaleMaximum * 270 - 135);
            this.pPinOuter1.RenderTransform = pinTransform;
            this.pPinOuter1Shadow.RenderTransform = pinTransform;
        }

        /// <summary>
        /// Same as SetOuterPin1Value, for the second outer needle.
        /// </summary>
        public void SetOuterPin2Value(double value)
        {
            if(value < 0)
            {
                value = 0;
            }
            outerPin2Value = value;
            if(value > outerScaleMaximum)
            {
                value = outerScaleMaximum;
                OuterPin2Overload = true;
            }
            else
            {
                OuterPin2Overload = false;
            }
            RotateTransform pinTransform = new RotateTransform(value / outerScaleMaximum * 270 - 135);
            this.pPinOuter2.RenderTransform = pinTransform;
            this.pPinOuter2Shadow.RenderTransform = pinTransform;
        }

        #endregion Pins

        #region Range

        /// <summary>
        /// Moves the range to a new middle and keeps its size.
        /// </summary>
        public void SetRange(double middle)
        {
            SetRange(middle, rangeSize);
        }

        /// <summary>
        /// The middle is clamped to 0..maximum. The size is clamped to
        /// 0..maximum/270*magnifierAngle, the value span whose full-scale arc equals the magnifier
        /// angle (200/270*300 ≈ 222.2 with the defaults). The range edges themselves are not
        /// clamped, so near either end the drawn range can reach past 0 or past the maximum.
        /// </summary>
        public void SetRange(double middle, double size)
        {
            if(middle < 0)
            {
                middle = 0;
            }
            if(middle > innerScaleMaximum)
            {
                middle = innerScaleMaximum;
            }

            if(size < 0)
            {
                size = 0;
            }
            if(size > innerScaleMaximum / 270 * magnifierAngle)
            {
                size = innerScaleMaximum / 270 * magnifierAngle;
            }

            rangeMiddle = middle;
            rangeSize = size;

            double angleMiddle = rangeMiddle / innerScaleMaximum * 270 - 135;
            double angleFrom = (rangeMiddle - size / 2) / innerScaleMaximum * 270 - 135;
            double angleTo = (rangeMiddle + size / 2) / innerScaleMaximum * 270 - 135;

            RotateTransform rangeTransform = new RotateTransform(angleMiddle);
            this.pRangeMiddlePinInner.RenderTransform = rangeTransform;
            this.pRangeMiddlePinOuter.RenderTransform = rangeTransform;

            // The range wedge runs from the center out to 90 units, between the angles of its two
            // edges.
            drawSlice(this.pRange, 100, 100, angleFrom, angleTo, 0, 0.9);

            // The magnifier wedge is always magnifierAngle wide and centered on the middle angle,
            // whatever the range size; SetInnerPinValue spreads the range across it.
            angleFrom = angleMiddle - magnifierAngle / 2;
            angleTo = angleMiddle + magnifierAngle / 2;
            drawSlice(this.pMagnifiedRange, 100, 100, angleFrom, angleTo, 0, magnifierOuterRadius);

            // The closer needle depends on the middle and the size, so it is redrawn after they
            // change.
            SetInnerPinValue(innerPinValue);
        }

        #endregion Range

        #region Watch

        /// <summary>
        /// Draws a full disc of radius 20 units and sets the end seconds*10^7 ticks ahead, since
        /// DateTime ticks are 100 ns. A zero or negative duration is cleared on the first timer
        /// tick.
        /// </summary>
        public void StartWatch(double seconds)
        {
            drawSlice(this.pWatch, 100, 100, -180, 180, 0, 0.2);
            watchStartTick = DateTime.Now.Ticks;
            watchStopTick = watchStartTick + Convert.ToInt64((10000000.0 * seconds));
            watch.Start();
        }

        /// <summary>
        /// WatchStopped reads the cleared geometry, so a stop through this method and a natural
        /// expiry look the same.
        /// </summary>
        public void StopWatch()
        {
            watch.Stop();
            this.pWatch.Data = null;
        }

        public bool WatchStopped
        {
            get
            {
                if(this.pWatch.Data == null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private void watch_Tick(object sender, EventArgs e)
        {
            long nowTicks;

            nowTicks = DateTime.Now.Ticks;
            // Once the current time reaches the end tick, the timer stops and the disc is cleared;
            // otherwise the remaining fraction is redrawn.
            if(watchStopTick <= nowTicks)
            {
                watch.Stop();
                this.pWatch.Data = null;
            }
            else
            {
                // The remaining fraction is 1 − elapsed/total. Example: 10 s with 2.5 s elapsed
                // gives 0.75, drawn from −180° to 0.75*360−180 = 90°. Fractions above 0.98 are
                // drawn as a full disc.
                double angleTo = 1 - (double)(nowTicks - watchStartTick) / (watchStopTick - watchStartTick);
                if(angleTo > 0.98)
                {
                    angleTo = 1.0;
                }

                drawSlice(this.pWatch, 100, 100, -180, angleTo * 360 - 180, 0, 0.2);
            }
        }
        #endregion Watch
        #endregion Methods

        #region Local methods

        /// <summary>
        /// Tries font sizes from 30 downward, one point at a time, measuring the text with the
        /// block's typeface and the current DPI until it fits ActualWidth or reaches size 4. The
        /// loop decrements before it measures, so 30 is the largest size used. A block that has not
        /// been laid out has ActualWidth 0, so its text ends at size 4.
        /// </summary>
        private void SetTextBlockText(TextBlock tb, string text)
        {
            Typeface typeface = new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch);
            double fontSize = 31;
            FormattedText formattedText;
            do
            {
                fontSize--;
                formattedText = new FormattedText(text ?? string.Empty, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            }
            while(formattedText.Width > tb.ActualWidth && fontSize > 4);

            tb.FontSize = fontSize;
            tb.Text = text;
        }

        /// <summary>
        /// Returns a label of the given color whose center lies on an ellipse around (centerX,
        /// centerY). The angle is converted as in drawSlice, so 0° is straight up and positive
        /// angles run clockwise. multiX and multiY scale the radii as fractions of the center
        /// offsets. lengthMultiplier adds to the horizontal factor per character, moving longer
        /// labels outward when positive and inward when negative.
        /// </summary>
        private Label labelByAngle(double angle, string text, double centerX, double centerY, double multiX, double multiY, double lengthMultiplier, Color color)
        {
            angle = (angle + 180) * 0.017453292519943295 * -1.0;

            Label label = new Label() { Content = text, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Top };
            // Measuring with unbounded size fills DesiredSize; half of it is subtracted so the
            // top-left margin centers the label on the computed point.
            label.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
            double labelHalfSizeX = label.DesiredSize.Width / 2;
            double labelHalfSizeY = label.DesiredSize.Height / 2;

            double labelX = centerX + Math.Sin(angle) * centerX * (multiX + text.Length * lengthMultiplier) - labelHalfSizeX;
            double labelY = centerY + Math.Cos(angle) * centerY * multiY - labelHalfSizeY;

            label.Margin = new System.Windows.Thickness(labelX, labelY, 0, 0);
            label.Foreground = new SolidColorBrush(color);

            return label;
        }

        /// <summary>
        /// Compares tick positions with tick steps without floating-point drift. If either operand
        /// is under 100, both are multiplied by 10^6 before rounding, so fractional steps survive.
        /// Example: 0.6000000001 and 0.2 become 600000 and 200000, remainder 0. Larger operands are
        /// only rounded to whole numbers.
        /// </summary>
        private double modulus(double dividend, double divider)
        {
            if(dividend < 100 || divider < 100)
            {
                dividend = dividend * 1000000;
                divider = divider * 1000000;
            }

            dividend = Math.Round(dividend);
            divider = Math.Round(divider);

            return dividend % divider;
        }

        /// <summary>
        /// Rebuilds one scale's ticks and labels in its grid. Ticks are placed every tickSmall from
        /// 0 to the maximum, with large labeled ticks at multiples of tickMedium and medium ticks
        /// at multiples of half of it. The angle step spreads the ticks over 270°.
        /// </summary>
        private void scale(double maximum, ScalePos scalePos)
        {
            string resTickSmall = "rpTickSmallInner";
            string resTickMedium = "rpTickMediumInner";
            string resTickLarge = "rpTickLargeInner";
            // The minimum is fixed at 0 here, so the swap and lower clamp below leave it at 0.
            double minimum = 0.0;
            Grid gTicksAndLabels = this.gTicksAndLabelsInner;
            TextBlock tbScaleMultiplier = this.tbScaleMultiplierInner;

            if(scalePos == ScalePos.Outer)
            {
                gTicksAndLabels = this.gTicksAndLabelsOuter;
                tbScaleMultiplier = this.tbScaleMultiplierOuter;

                resTickSmall = "rpTickSmallOuter";
                resTickMedium = "rpTickMediumOuter";
                resTickLarge = "rpTickLargeOuter";
            }

            gTicksAndLabels.Children.Clear();

            if(minimum > maximum)
            {
                double newMaximum = minimum;
                minimum = maximum;
                maximum = newMaximum;
            }
            if(minimum < 0)
            {
                minimum = 0;
            }
            if(maximum < 1)
            {
                maximum = 1;
            }

            // tickMedium starts at the power of ten with one digit fewer than the maximum's
            // integer part, then shrinks so enough labels appear. Example: 200 gives 100; 200/100
            // = 2 is under 5, so labels fall every 50 and small ticks every 10. 150 gives 1.5,
            // which is under 2, so labels fall every 20 and small ticks every 5.
            double tickMedium = Math.Pow(10, Math.Truncate(maximum).ToString().Length - 1);
            double tickSmall = tickMedium / 10;

            if((maximum - minimum) / tickMedium < 2)
            {
                tickMedium = tickMedium / 5;
                tickSmall = tickMedium / 4;
            }
            else if((maximum - minimum) / tickMedium < 5)
            {
                tickMedium = tickMedium / 2;
                tickSmall = tickMedium / 5;
            }

            double tickMultiplier = 1;
            // From 5000 up, labels are divided by 1000 and the multiplier text is shown.
            if(maximum >= 5000)
            {
                tickMultiplier = 1000;
                tbScaleMultiplier.Text = "x 1000";
                tbScaleMultiplier.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                tbScaleMultiplier.Visibility = System.Windows.Visibility.Collapsed;
            }

            double tickI = Math.Truncate(minimum / tickSmall) * tickSmall;
            double tickAngle = -135;
            // Rounding to 4 places keeps the final tick at the maximum despite accumulated
            // addition error.
            while(Math.Round(tickI, 4) <= maximum)
            {
                Label label = null;
                System.Windows.Shapes.Path tickPin = new System.Windows.Shapes.Path();

                if(modulus(tickI, tickMedium) == 0)
                {
                    // Tick styles come from the control's resources by key; each tick shape is
                    // placed by rotation alone.
                    tickPin.Style = (System.Windows.Style)this.Resources[resTickLarge];
                    if(scalePos == ScalePos.Outer)
                    {
                        label = labelByAngle(tickAngle, Math.Round(tickI / tickMultiplier, 4).ToString(), 150, 150, 0.76, 0.79, 0.018, Colors.Yellow);
                    }
                    else
                    {
                        label = labelByAngle(tickAngle, Math.Round(tickI / tickMultiplier, 4).ToString(), 100, 100, 0.81, 0.77, -0.03, Colors.White);
                    }
                }
                else if(modulus(tickI, tickMedium / 2) == 0)
                {
                    tickPin.Style = (System.Windows.Style)this.Resources[resTickMedium];
                }
                else
                {
                    tickPin.Style = (System.Windows.Style)this.Resources[resTickSmall];
                }
                tickPin.RenderTransform = new RotateTransform(tickAngle);
                gTicksAndLabels.Children.Add(tickPin);
                if(label != null)
                {
                    gTicksAndLabels.Children.Add(label);
                }

                tickI = tickI + tickSmall;
                // Each step adds 270 divided by the number of small intervals. Example: maximum
                // 150 with small ticks of 5 gives 30 intervals and 9° per tick, so 31 ticks run
                // from −135° to +135°. If the maximum is not a multiple of tickSmall, the last
                // tick falls short of +135°.
                tickAngle = tickAngle + 270 / ((maximum - minimum) / tickSmall);
            }
        }

        /// <summary>
        /// Sets path.Data to a closed polygon approximating either a wedge (radInner 0) or a band
        /// between two radii, from degreeFrom to degreeTo. Angles use the gauge convention of 0° at
        /// the top with clockwise positive. Radii are fractions of centerX and centerY, so unequal
        /// centers give an ellipse.
        /// </summary>
        private void drawSlice(System.Windows.Shapes.Path path, double centerX, double centerY, double degreeFrom, double degreeTo, double radInner, double radOuter)
        {
            degreeFrom = (degreeFrom + 180) * 0.017453292519943295 * -1.0;
            degreeTo = (degreeTo + 180) * 0.017453292519943295 * -1.0;
            // Negating the angles reverses their order, so the swap makes degreeFrom the smaller
            // radian value and the span positive.
            if(degreeFrom > degreeTo)
            {
                double newAngle = degreeFrom;
                degreeFrom = degreeTo;
                degreeTo = newAngle;
            }
            if(radInner > radOuter)
            {
                double newValue = radInner;
                radInner = radOuter;
                radOuter = newValue;
            }
            if(radInner < 0)
            {
                radInner = 0;
            }
            if(radOuter < 0)
            {
                radOuter = 0;
            }

            // Segments are about 0.0278 radians each, plus one more. Example: a full circle spans
            // 2π ≈ 6.283 rad, giving 226 + 1 = 227 segments.
            int count = Convert.ToInt32(((degreeTo - degreeFrom) / 0.027777777777777776)) + 1;
            double countAngle = (degreeTo - degreeFrom) / count;
            System.Windows.Point startPoint = new System.Windows.Point(centerX, centerY);

            List<System.Windows.Media.PathSegment> coords = new List<System.Windows.Media.PathSegment>();

            // With an inner radius, the inner arc is traced forward and its first point becomes
            // the figure's start; otherwise the start stays at the center.
            if(radInner > 0)
            {
                for(int i = 0; i <= count; i++)
                {
                    double xi = centerX + Math.Sin(degreeFrom + i * countAngle) * centerX * radInner;
                    double yi = centerY + Math.Cos(degreeFrom + i * countAngle) * centerY * radInner;

                    if(i > 0)
                    {
                        coords.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(xi, yi), true));
                    }
                    else
                    {
                        startPoint = new System.Windows.Point(xi, yi);
                    }
                }
            }

            // The outer arc runs backward so the outline does not cross itself; closing the figure
            // joins its last point back to the start.
            for(int i = count; i >= 0; i--)
            {
                double xi = centerX + Math.Sin(degreeFrom + i * countAngle) * centerX * radOuter;
                double yi = centerY + Math.Cos(degreeFrom + i * countAngle) * centerY * radOuter;

                coords.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(xi, yi), true));
            }

            System.Windows.Media.PathGeometry geometry = new System.Windows.Media.PathGeometry(new List<System.Windows.Media.PathFigure>() { new System.Windows.Media.PathFigure(startPoint, coords, true) });
            path.Data = geometry;
        }

        #endregion Local methods
    }
}
