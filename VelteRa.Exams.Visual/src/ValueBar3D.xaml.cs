/*
 * Shows a value as a vertical bar that fills from Minimum to Maximum, with a number, a caption, an
 * optional marker line and a magnifier view centred on the marker. Property callbacks route into
 * three methods. SetBar scales the bar to the clamped value. SetMarkerPosAndZoom places the marker
 * line and the magnifier viewbox using the laid-out bar size. SetZoomVisibility fades the
 * magnifier in or out with two storyboards taken from resources, and shares the zoomVisible flag
 * so that each storyboard starts only on a transition. RoundConverter formats a double with a
 * given number of decimals.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VelteRa.Exams.Visual
{
    public partial class ValueBar3D : UserControl
    {
        public static readonly DependencyProperty DecimalsProperty =
            DependencyProperty.Register("Decimals", typeof(int), typeof(ValueBar3D), new UIPropertyMetadata(0));
        public int Decimals
        {
            get { return (int)GetValue(DecimalsProperty); }
            set { SetValue(DecimalsProperty, value); }
        }

        /// <summary>
        /// Minimum and Maximum both move the marker and rescale the bar; when they are equal, every
        /// division by the range uses 0.0000001 instead of zero.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(ValueBar3D), new UIPropertyMetadata(0.0, MinimumChangedHandler));
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static void MinimumChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ValueBar3D)sender).SetMarkerPosAndZoom();
            ((ValueBar3D)sender).SetBar();
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(ValueBar3D), new UIPropertyMetadata(100.0, MaximumChangedHandler));
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static void MaximumChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ValueBar3D)sender).SetMarkerPosAndZoom();
            ((ValueBar3D)sender).SetBar();
        }

        /// <summary>
        /// A Value change re-checks the magnifier and rescales the bar, but leaves the marker line
        /// and viewbox in place, because their position does not depend on Value.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ValueBar3D), new UIPropertyMetadata(88.0, ValueChangedHandler));
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public static void ValueChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ValueBar3D)sender).SetZoomVisibility();
            ((ValueBar3D)sender).SetBar();
        }

        public static readonly DependencyProperty ValueSizeProperty =
            DependencyProperty.Register("ValueSize", typeof(double), typeof(ValueBar3D), new PropertyMetadata(32.0));
        public double ValueSize
        {
            get { return (double)GetValue(ValueSizeProperty); }
            set { SetValue(ValueSizeProperty, value); }
        }

        public static readonly DependencyProperty ValueWeightProperty =
            DependencyProperty.Register("ValueWeight", typeof(FontWeight), typeof(ValueBar3D), new PropertyMetadata(FontWeights.Bold));
        public FontWeight ValueWeight
        {
            get { return (FontWeight)GetValue(ValueWeightProperty); }
            set { SetValue(ValueWeightProperty, value); }
        }

        public static readonly DependencyProperty ValueBrushProperty =
            DependencyProperty.Register("ValueBrush", typeof(Brush), typeof(ValueBar3D), new PropertyMetadata(Brushes.White));
        public Brush ValueBrush
        {
            get { return (Brush)GetValue(ValueBrushProperty); }
            set { SetValue(ValueBrushProperty, value); }
        }

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(ValueBar3D), new PropertyMetadata(null));
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public static readonly DependencyProperty CaptionSizeProperty =
            DependencyProperty.Register("CaptionSize", typeof(double), typeof(ValueBar3D), new PropertyMetadata(12.0));
        public double CaptionSize
        {
            get { return (double)GetValue(CaptionSizeProperty); }
            set { SetValue(CaptionSizeProperty, value); }
        }

        public static readonly DependencyProperty CaptionWeightProperty =
            DependencyProperty.Register("CaptionWeight", typeof(FontWeight), typeof(ValueBar3D), new PropertyMetadata(FontWeights.Normal));
        public FontWeight CaptionWeight
        {
            get { return (FontWeight)GetValue(CaptionWeightProperty); }
            set { SetValue(CaptionWeightProperty, value); }
        }

        public static readonly DependencyProperty CaptionBrushProperty =
            DependencyProperty.Register("CaptionBrush", typeof(Brush), typeof(ValueBar3D), new PropertyMetadata(Brushes.White));
        public Brush CaptionBrush
        {
            get { return (Brush)GetValue(CaptionBrushProperty); }
            set { SetValue(CaptionBrushProperty, value); }
        }

        public static readonly DependencyProperty BarBrushProperty =
            DependencyProperty.Register("BarBrush", typeof(Brush), typeof(ValueBar3D), new PropertyMetadata(Brushes.White));
        public Brush BarBrush
        {
            get { return (Brush)GetValue(BarBrushProperty); }
            set { SetValue(BarBrushProperty, value); }
        }

        /// <summary>
        /// Null hides the marker line and fades out the magnifier; the position math then uses the
        /// midpoint of the range instead.
        /// </summary>
        public static readonly DependencyProperty MarkerProperty =
            DependencyProperty.Register("Marker", typeof(double?), typeof(ValueBar3D), new UIPropertyMetadata(null, MarkerChangedHandler));
        public double? Marker
        {
            get { return (double?)GetValue(MarkerProperty); }
            set { SetValue(MarkerProperty, value); }
        }
        public static void MarkerChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ValueBar3D)sender).SetMarkerPosAndZoom();
        }

        public static readonly DependencyProperty MarkerBrushProperty =
            DependencyProperty.Register("MarkerBrush", typeof(Brush), typeof(ValueBar3D), new PropertyMetadata(Brushes.Red));
        public Brush MarkerBrush
        {
            get { return (Brush)GetValue(MarkerBrushProperty); }
            set { SetValue(MarkerBrushProperty, value); }
        }

        /// <summary>
        /// The viewbox shows 1/Zoom of the bar height, and auto mode opens the magnifier when Value
        /// lies within 0.7/Zoom of the range from the marker.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(ValueBar3D), new PropertyMetadata(10.0, ZoomPropertyChangedHandler));
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            // The setter also recomputes directly; bindings, styles and animations call SetValue
            // without going through this setter, so they rely on ZoomPropertyChangedHandler
            // instead.
            set { SetValue(ZoomProperty, value); SetMarkerPosAndZoom(); }
        }
        public static void ZoomPropertyChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ValueBar3D)sender).SetMarkerPosAndZoom();
        }

        public static readonly DependencyProperty ZoomRadiusProperty =
            DependencyProperty.Register("ZoomRadius", typeof(double), typeof(ValueBar3D), new PropertyMetadata(200.0));
        public double ZoomRadius
        {
            get { return (double)GetValue(ZoomRadiusProperty); }
            set { SetValue(ZoomRadiusProperty, value); }
        }

        /// <summary>
        /// Auto decides from the distance between Value and Marker; On and Off force the magnifier,
        /// and a disabled control behaves as Off.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty =
            DependencyProperty.Register("ZoomMode", typeof(ZoomMode), typeof(ValueBar3D), new UIPropertyMetadata(ZoomMode.Auto, ZoomModeChangedHandler));
        public ZoomMode ZoomMode
        {
            get { return (ZoomMode)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }
        public static void ZoomModeChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ValueBar3D)sender).SetMarkerPosAndZoom();
        }

        public static readonly DependencyProperty GlassShieldProperty =
            DependencyProperty.Register("GlassShield", typeof(bool), typeof(ValueBar3D), new UIPropertyMetadata(false));
        public bool GlassShield
        {
            get { return (bool)GetValue(GlassShieldProperty); }
            set { SetValue(GlassShieldProperty, value); }
        }

        /// <summary>
        /// Fetched from resources in the constructor; SetZoomVisibility starts them, so they must
        /// be assigned before it runs.
        /// </summary>
        Storyboard stbFadeInMagnifier;
        Storyboard stbFadeOutMagnifier;
        /// <summary>
        /// True from the start of a fade-in until a fade-out is started; this keeps each storyboard
        /// from restarting on every call.
        /// </summary>
        bool zoomVisible = false;

        public ValueBar3D()
        {
            InitializeComponent();

            //Storyboards from resources
            stbFadeInMagnifier = FindResource("stbFadeInMagnifier") as Storyboard;
            stbFadeOutMagnifier = FindResource("stbFadeOutMagnifier") as Storyboard;

            IsEnabledChanged += ValueBar3D_IsEnabledChanged;
        }

        private void ValueBar3D_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Disabled dims the display to 0.2; SetZoomVisibility then treats the control as
            // ZoomMode.Off and fades the magnifier out.
            dcpDisplay.Opacity = IsEnabled ? 1.0 : 0.2;
            SetZoomVisibility();
        }

        /// <summary>
        /// ActualWidth and ActualHeight are 0 before the first layout pass, so the marker and
        /// viewbox are computed again once the control loads.
        /// </summary>
        private void uctMain_Loaded(object sender, RoutedEventArgs e)
        {
            SetMarkerPosAndZoom();
        }

        private void SetMarkerPosAndZoom()
        {
            SetZoomVisibility();

            linMarker.Visibility = Marker == null ? Visibility.Hidden : Visibility.Visible;

            double value = Value;
            double barTop = rctBar.Margin.Top;
            // The bar width excludes the left and right margins; the height is the full
            // ActualHeight, and barTop shifts positions down by the top margin.
            double barWidth = rctBar.ActualWidth - rctBar.Margin.Left - rctBar.Margin.Right;
            double barheight = rctBar.ActualHeight;
            double marker = Marker == null ? (Minimum + Maximum) / 2.0 : (double)Marker;
            // Example: with Minimum 0, Maximum 100, Marker 75, bar height 200 and top margin 10,
            // the result is (1 - 0.75) * 200 + 10 = 60, measured from the top so that higher
            // values sit higher.
            double markerPos = ((1 - (marker - Minimum) / (Maximum - Minimum == 0 ? .0000001 : Maximum - Minimum)) * barheight) + barTop;
            // With Zoom 10 and height 200, the viewbox is 20 tall and starts at 60 - 10 = 50,
            // which puts the marker in its vertical middle.
            double zoomHeight = 1 / Zoom * barheight;
            double zoomPos = markerPos - zoomHeight / 2;

            // The top margin is pulled up half a unit so the line straddles markerPos.
            linMarker.Margin = new Thickness(0, markerPos - .5, 0, 0);
            vbrZoom.Viewbox = new Rect(0, zoomPos, barWidth, zoomHeight);
        }
        private void SetZoomVisibility()
        {
            // Uses the same midpoint fallback as SetMarkerPosAndZoom, though a null Marker ends in
            // a fade-out below anyway.
            double marker = Marker == null ? (Minimum + Maximum) / 2.0 : (double)Marker;
            ZoomMode mode = ZoomMode;
            if (!IsEnabled) mode = ZoomMode.Off;
            if (mode == ZoomMode.Auto)
            {
                // With range 100 and Zoom 10 the threshold is 7: Value 88 against Marker 90
                // differs by 2 and turns the magnifier on, while Value 97 differs by 7, is not
                // below it, and turns it off.
                bool auto = Math.Abs(marker - Value) < 1 / Zoom * 0.7 * (Maximum - Minimum == 0 ? .0000001 : Maximum - Minimum);
                // Auto changes mode only when the result disagrees with the current visibility;
                // otherwise mode stays Auto and neither branch below runs.
                if (!zoomVisible && auto) mode = ZoomMode.On;
                if (zoomVisible && !auto) mode = ZoomMode.Off;
            }

            // A fade-in needs a marker, and the early return means at most one storyboard starts
            // per call.
            if (!zoomVisible && mode == ZoomMode.On && Marker != null)
            {
                zoomVisible = true;
                stbFadeInMagnifier.Begin();
                return;
            }

            // Fades out when the mode is off, when the control is disabled, or when the marker is
            // removed, even in On mode.
            if (zoomVisible && (mode == ZoomMode.Off || Marker == null))
            {
                zoomVisible = false;
                stbFadeOutMagnifier.Begin();
                return;
            }
        }

        private void SetBar()
        {
            // Clamping comes first, so Value 120 with Maximum 100 fills the bar fully and a value
            // below Minimum empties it; the default Value 88 on a 0 to 100 range gives ScaleY
            // 0.88.
            double value = Value;
            if (value > Maximum) value = Maximum;
            if (value < Minimum) value = Minimum;

            sctBarHeight.ScaleY = (value - Minimum) / (Maximum - Minimum == 0 ? .0000001 : Maximum - Minimum);
        }
    }

    /// <summary>
    /// Multi-binding converter that takes a double and an int count of decimals; ToString with "N"
    /// uses the current thread culture, so 1234.5 with 1 decimal reads 1,234.5 under an English
    /// culture.
    /// </summary>
    public class RoundConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Fewer than two values, a first value that is not a double, or a second that is not
            // an int (such as an unset binding value) returns null.
            if (values != null && values.Length > 1)
                if (values[0] is Double && values[1] is int)
                {
                    return ((double)values[0]).ToString("N" + ((int)values[1]).ToString());
                }
            return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
