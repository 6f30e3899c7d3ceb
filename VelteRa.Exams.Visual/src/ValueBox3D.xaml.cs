/*
 * Backs a user control that shows a main text above a smaller caption, each styled through its own
 * dependency properties. Each static field registers one value on the control, and the matching
 * CLR property reads and writes it through GetValue and SetValue. Unless a caller overrides them,
 * the defaults give bold white text at size 32, a white caption at size 12 in normal weight, and a
 * hidden glass layer. No change callbacks are registered, so the code itself reacts to no value
 * change, and the constructor only loads the XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EldaTo.Toolbox;

namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Interaction logic for ValueBox3D.xaml
    /// </summary>
    public partial class ValueBox3D : UserControl
    {
        #region ---------- String Text-creator ----------
        /// <summary>
        /// No default is registered, so Text, like Caption, starts as null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ValueBox3D));
        public string Text { get { return (string)(GetValue(TextProperty)); } set { SetValue(TextProperty, value); } }
        #endregion
        #region ---------- Double TextSize-creator ----------
        /// <summary>
        /// The default is written as 32.0 because a default boxed as an int would not match the
        /// registered double type, and registration would throw.
        /// </summary>
        public static readonly DependencyProperty TextSizeProperty = DependencyProperty.Register("TextSize", typeof(double), typeof(ValueBox3D), new PropertyMetadata(32.0));
        public double TextSize { get { return (double)(GetValue(TextSizeProperty)); } set { SetValue(TextSizeProperty, value); } }
        #endregion
        #region ---------- FontWeight TextWeight-creator ----------
        public static readonly DependencyProperty TextWeightProperty = DependencyProperty.Register("TextWeight", typeof(FontWeight), typeof(ValueBox3D), new PropertyMetadata(FontWeights.Bold));
        public FontWeight TextWeight { get { return (FontWeight)(GetValue(TextWeightProperty)); } set { SetValue(TextWeightProperty, value); } }
        #endregion
        #region ---------- Brush TextBrush-creator ----------
        /// <summary>
        /// Brushes.White is a frozen shared brush, which lets one default instance serve every
        /// control without being changed through any of them.
        /// </summary>
        public static readonly DependencyProperty TextBrushProperty = DependencyProperty.Register("TextBrush", typeof(System.Windows.Media.Brush), typeof(ValueBox3D), new PropertyMetadata(System.Windows.Media.Brushes.White));
        public System.Windows.Media.Brush TextBrush { get { return (System.Windows.Media.Brush)(GetValue(TextBrushProperty)); } set { SetValue(TextBrushProperty, value); } }
        #endregion

        #region ---------- String Caption-creator ----------
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(ValueBox3D));
        public string Caption { get { return (string)(GetValue(CaptionProperty)); } set { SetValue(CaptionProperty, value); } }
        #endregion
        #region ---------- Double CaptionSize-creator ----------
        /// <summary>
        /// The caption default of 12 is a double for the same reason as TextSize.
        /// </summary>
        public static readonly DependencyProperty CaptionSizeProperty = DependencyProperty.Register("CaptionSize", typeof(double), typeof(ValueBox3D), new PropertyMetadata(12.0));
        public double CaptionSize { get { return (double)(GetValue(CaptionSizeProperty)); } set { SetValue(CaptionSizeProperty, value); } }
        #endregion
        #region ---------- FontWeight CaptionWeight-creator ----------
        public static readonly DependencyProperty CaptionWeightProperty = DependencyProperty.Register("CaptionWeight", typeof(FontWeight), typeof(ValueBox3D), new PropertyMetadata(FontWeights.Normal));
        public FontWeight CaptionWeight { get { return (FontWeight)(GetValue(CaptionWeightProperty)); } set { SetValue(CaptionWeightProperty, value); } }
        #endregion
        #region ---------- Brush CaptionBrush-creator ----------
        public static readonly DependencyProperty CaptionBrushProperty = DependencyProperty.Register("CaptionBrush", typeof(System.Windows.Media.Brush), typeof(ValueBox3D), new PropertyMetadata(System.Windows.Media.Brushes.White));
        public System.Windows.Media.Brush CaptionBrush { get { return (System.Windows.Media.Brush)(GetValue(CaptionBrushProperty)); } set { SetValue(CaptionBrushProperty, value); } }
        #endregion

        /// <summary>
        /// The default is Hidden rather than Collapsed; in WPF a Hidden element keeps its layout
        /// space but is not drawn.
        /// </summary>
        public static readonly DependencyProperty GlassVisibilityProperty = DependencyProperty.Register("GlassVisibility", typeof(Visibility), typeof(ValueBox3D), new PropertyMetadata(Visibility.Hidden));
        public Visibility GlassVisibility
        {
            get { return (Visibility)(GetValue(GlassVisibilityProperty)); }
            set { SetValue(GlassVisibilityProperty, value); }
        }

        /// <summary>
        /// Only loads the XAML; all state lives in the dependency properties above.
        /// </summary>
        public ValueBox3D()
        {
            InitializeComponent();
        }
    }
}
