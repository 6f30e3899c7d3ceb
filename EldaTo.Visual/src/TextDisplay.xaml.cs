/*
 * Shows a caption and a value text on a back plate whose fill reports state. Warning sets the fill
 * to maroon or black, and the feedback settings light or darken it from the numeric value. Setting
 * Value or changing ColorOn, ColorOff, FeedBackOn or FeedBackOff re-runs showFeedBack. The margin,
 * text size and radius callbacks write straight into the named elements.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EldaTo.Visual
{
    public partial class TextDisplay : System.Windows.Controls.UserControl
    {
        public TextDisplay()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Applies one brush to both the value and the caption; the getter returns the value text's
        /// brush.
        /// </summary>
        public Brush TextColor
        {
            get { return tbText.Foreground; }
            set
            {
                tbText.Foreground = value;
                tbCaption.Foreground = value;
            }
        }

        /// <summary>
        /// Warning and showFeedBack both write the plate fill, so whichever ran last decides the
        /// color.
        /// </summary>
        public bool Warning
        {
            get { return ((SolidColorBrush)this.rBackPlate.Fill).Color == Colors.Maroon; }
            set
            {
                if(value)
                {
                    this.rBackPlate.Fill = new SolidColorBrush(Colors.Maroon);
                }
                else
                {
                    this.rBackPlate.Fill = new SolidColorBrush(Colors.Black);
                }
            }
        }

        public string Caption
        {
            get { return tbCaption.Text; }
            set { tbCaption.Text = value; }
        }

        public string Value
        {
            get { return tbText.Text; }
            set
            {
                tbText.Text = value;
                // Each new text re-evaluates the feedback color.
                showFeedBack();
            }
        }

        #endregion Properties

        #region FeedBack

        // A feedback display (e.g. the roller rotation signal) lights its plate with ColorOn from
        // FeedBackOn upwards and darkens it with ColorOff at FeedBackOff and below.
        public static readonly DependencyProperty ColorOnProperty = DependencyProperty.Register("ColorOn", typeof(Brush), typeof(TextDisplay), new PropertyMetadata(null, (d, e) => (d as TextDisplay).showFeedBack()));
        public static readonly DependencyProperty ColorOffProperty = DependencyProperty.Register("ColorOff", typeof(Brush), typeof(TextDisplay), new PropertyMetadata(null, (d, e) => (d as TextDisplay).showFeedBack()));
        public static readonly DependencyProperty FeedBackOnProperty = DependencyProperty.Register("FeedBackOn", typeof(double), typeof(TextDisplay), new PropertyMetadata(1.0, (d, e) => (d as TextDisplay).showFeedBack()));
        public static readonly DependencyProperty FeedBackOffProperty = DependencyProperty.Register("FeedBackOff", typeof(double), typeof(TextDisplay), new PropertyMetadata(0.0, (d, e) => (d as TextDisplay).showFeedBack()));
        /// <summary>
        /// WPF calls these change callbacks only when a value changes, not for the defaults. The
        /// margin, font size and corner radii therefore stay as laid out until a property is set.
        /// </summary>
        public static readonly DependencyProperty FeedBackMarginProperty = DependencyProperty.Register("FeedBackMargin", typeof(double), typeof(TextDisplay), new PropertyMetadata(double.NaN, (d, e) => (d as TextDisplay).border.Margin = new Thickness((double)e.NewValue)));
        public static readonly DependencyProperty FeedBackTextSizeProperty = DependencyProperty.Register("FeedBackTextSize", typeof(double), typeof(TextDisplay), new PropertyMetadata(16.0, (d, e) => (d as TextDisplay).tbText.FontSize = (double)e.NewValue));
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(TextDisplay), new PropertyMetadata(3.0, (d, e) => (d as TextDisplay).setRadius((double)e.NewValue)));

        public Brush ColorOn { get { return (Brush)GetValue(ColorOnProperty); } set { SetValue(ColorOnProperty, value); } }
        public Brush ColorOff { get { return (Brush)GetValue(ColorOffProperty); } set { SetValue(ColorOffProperty, value); } }
        public double FeedBackOn { get { return (double)GetValue(FeedBackOnProperty); } set { SetValue(FeedBackOnProperty, value); } }
        public double FeedBackOff { get { return (double)GetValue(FeedBackOffProperty); } set { SetValue(FeedBackOffProperty, value); } }
        public double FeedBackMargin { get { return (double)GetValue(FeedBackMarginProperty); } set { SetValue(FeedBackMarginProperty, value); } }
        public double FeedBackTextSize { get { return (double)GetValue(FeedBackTextSizeProperty); } set { SetValue(FeedBackTextSizeProperty, value); } }
        public double Radius { get { return (double)GetValue(RadiusProperty); } set { SetValue(RadiusProperty, value); } }

        /// <summary>
        /// Parsing uses the current culture. Text that is not a number leaves the plate unchanged,
        /// as do values strictly between FeedBackOff and FeedBackOn, which keep the last color.
        /// When the thresholds overlap, ColorOn is tested first and wins. With the defaults, 1
        /// lights the plate, 0 darkens it and 0.5 changes nothing.
        /// </summary>
        private void showFeedBack()
        {
            double value;
            if (!double.TryParse(tbText.Text, out value))
                return;
            if (value >= FeedBackOn && ColorOn != null)
                rBackPlate.Fill = ColorOn;
            else if (value <= FeedBackOff && ColorOff != null)
                rBackPlate.Fill = ColorOff;
        }

        /// <summary>
        /// Gives the plate, glass, glass cover and border rectangles the same corner radius on both
        /// axes.
        /// </summary>
        private void setRadius(double radius)
        {
            foreach (Rectangle r in new[] { rBackPlate, rGlass, rGlassBorderCover, rBorder })
            {
                r.RadiusX = radius;
                r.RadiusY = radius;
            }
        }

        #endregion FeedBack
    }
}
