/*
 * Draws one wheel of a chassis diagram as a WPF user control whose look is driven by dependency
 * properties. Side, WheelStyle, Steered, SteerAngle and DrumBrake share one change callback that
 * calls Refresh. Refresh shows either the car/bus canvas or the bike canvas, picks the disc or
 * drum brake parts, mirrors the drawing horizontally for the left side and sets the steering
 * rotation. The constructor must call InitializeComponent before Refresh, because Refresh works on
 * the named XAML elements. The brush properties have no callback, so changing one never runs
 * Refresh.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EldaTo.Toolbox;

namespace VelteRa.Exams.Visual
{
    public partial class ChassisConfigWheel : UserControl
    {
        /// <summary>
        /// Defaults to Right; the left side is drawn as a mirror image, and its steering angle is
        /// negated.
        /// </summary>
        public static readonly DependencyProperty SideProperty =
            DependencyProperty.Register("Side", typeof(Side), typeof(ChassisConfigWheel), new PropertyMetadata(Side.Right, OnVisualPropertyChanged));

        /// <summary>
        /// Car and Bus share one canvas and differ only in the rim plate offset; Bike switches to a
        /// separate canvas.
        /// </summary>
        public static readonly DependencyProperty WheelStyleProperty =
            DependencyProperty.Register("WheelStyle", typeof(WheelStyle), typeof(ChassisConfigWheel), new PropertyMetadata(WheelStyle.Car, OnVisualPropertyChanged));

        public static readonly DependencyProperty SteeredProperty =
            DependencyProperty.Register("Steered", typeof(bool), typeof(ChassisConfigWheel), new PropertyMetadata(false, OnVisualPropertyChanged));

        /// <summary>
        /// Used as the steering rotation angle only while Steered is true; otherwise the rotation
        /// is 0.
        /// </summary>
        public static readonly DependencyProperty SteerAngleProperty =
            DependencyProperty.Register("SteerAngle", typeof(double), typeof(ChassisConfigWheel), new PropertyMetadata(14.0, OnVisualPropertyChanged));

        /// <summary>
        /// True shows the drum parts and hides the disc parts in both the car drawing and the bike
        /// drawing.
        /// </summary>
        public static readonly DependencyProperty DrumBrakeProperty =
            DependencyProperty.Register("DrumBrake", typeof(bool), typeof(ChassisConfigWheel), new PropertyMetadata(false, OnVisualPropertyChanged));

        /// <summary>
        /// The brush properties register no change callback, so setting one does not run Refresh.
        /// </summary>
        public static readonly DependencyProperty TyreBrushProperty =
            DependencyProperty.Register("TyreBrush", typeof(Brush), typeof(ChassisConfigWheel), new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// Each default brush like this one is created once at registration and serves as the
        /// default for every wheel instance.
        /// </summary>
        public static readonly DependencyProperty TyreOutlineBrushProperty =
            DependencyProperty.Register("TyreOutlineBrush", typeof(Brush), typeof(ChassisConfigWheel),
                new PropertyMetadata(new SolidColorBrush(Color.FromRgb(124, 131, 140))));

        public static readonly DependencyProperty RimBrushProperty =
            DependencyProperty.Register("RimBrush", typeof(Brush), typeof(ChassisConfigWheel), new PropertyMetadata(Brushes.Gray));

        public static readonly DependencyProperty BrakeBrushProperty =
            DependencyProperty.Register("BrakeBrush", typeof(Brush), typeof(ChassisConfigWheel),
                new PropertyMetadata(new SolidColorBrush(Color.FromRgb(140, 148, 156))));

        public static readonly DependencyProperty CaliperBrushProperty =
            DependencyProperty.Register("CaliperBrush", typeof(Brush), typeof(ChassisConfigWheel),
                new PropertyMetadata(new SolidColorBrush(Color.FromRgb(207, 90, 60))));

        public static readonly DependencyProperty HubBrushProperty =
            DependencyProperty.Register("HubBrush", typeof(Brush), typeof(ChassisConfigWheel),
                new PropertyMetadata(new SolidColorBrush(Color.FromRgb(107, 114, 121))));

        public static readonly DependencyProperty OutlineBrushProperty =
            DependencyProperty.Register("OutlineBrush", typeof(Brush), typeof(ChassisConfigWheel),
                new PropertyMetadata(new SolidColorBrush(Color.FromRgb(20, 22, 26))));

        public Side Side
        {
            get { return (Side)GetValue(SideProperty); }
            set { SetValue(SideProperty, value); }
        }

        public WheelStyle WheelStyle
        {
            get { return (WheelStyle)GetValue(WheelStyleProperty); }
            set { SetValue(WheelStyleProperty, value); }
        }

        public bool Steered
        {
            get { return (bool)GetValue(SteeredProperty); }
            set { SetValue(SteeredProperty, value); }
        }

        public double SteerAngle
        {
            get { return (double)GetValue(SteerAngleProperty); }
            set { SetValue(SteerAngleProperty, value); }
        }

        public bool DrumBrake
        {
            get { return (bool)GetValue(DrumBrakeProperty); }
            set { SetValue(DrumBrakeProperty, value); }
        }

        /// <summary>
        /// Always the side opposite Side: Left gives Right, and any other value, Right included,
        /// gives Left. It is computed on each read and raises no change notification.
        /// </summary>
        public Side BrakeSide => Side == Side.Left ? Side.Right : Side.Left;

        public Brush TyreBrush
        {
            get { return (Brush)GetValue(TyreBrushProperty); }
            set { SetValue(TyreBrushProperty, value); }
        }

        public Brush TyreOutlineBrush
        {
            get { return (Brush)GetValue(TyreOutlineBrushProperty); }
            set { SetValue(TyreOutlineBrushProperty, value); }
        }

        public Brush RimBrush
        {
            get { return (Brush)GetValue(RimBrushProperty); }
            set { SetValue(RimBrushProperty, value); }
        }

        public Brush BrakeBrush
        {
            get { return (Brush)GetValue(BrakeBrushProperty); }
            set { SetValue(BrakeBrushProperty, value); }
        }

        public Brush CaliperBrush
        {
            get { return (Brush)GetValue(CaliperBrushProperty); }
            set { SetValue(CaliperBrushProperty, value); }
        }

        public Brush HubBrush
        {
            get { return (Brush)GetValue(HubBrushProperty); }
            set { SetValue(HubBrushProperty, value); }
        }

        public Brush OutlineBrush
        {
            get { return (Brush)GetValue(OutlineBrushProperty); }
            set { SetValue(OutlineBrushProperty, value); }
        }

        /// <summary>
        /// This is the shared callback of the five layout-affecting properties; the conditional
        /// cast ignores any object that is not a ChassisConfigWheel.
        /// </summary>
        private static void OnVisualPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChassisConfigWheel)?.Refresh();
        }

        /// <summary>
        /// Rebuilds the whole visual state from the current property values on each call, so the
        /// order in which properties change does not matter.
        /// </summary>
        private void Refresh()
        {
            // Named elements are null until InitializeComponent has run, so a change arriving
            // earlier is skipped; the constructor's own call then applies it.
            if (cnvWheel == null) return;

            bool isLeftSide = Side == Side.Left;
            WheelStyle style = WheelStyle;

            // For any style value other than Car, Bus or Bike, neither branch runs and the canvas
            // visibility stays as it was.
            if (style == WheelStyle.Car || style == WheelStyle.Bus)
            {
                // Car places the rim plate at 125 and Bus at 115 on its canvas; the Bike branch
                // leaves it where it is.
                Canvas.SetLeft(rctRimPlate, style == WheelStyle.Car ? 125 : 115);
                cnvCar.Visibility = Visibility.Visible;
                cnvBike.Visibility = Visibility.Collapsed;
            }
            else if (style == WheelStyle.Bike)
            {
                cnvCar.Visibility = Visibility.Collapsed;
                cnvBike.Visibility = Visibility.Visible;
            }

            // Brake parts are set in both drawings whatever the style, so a later WheelStyle
            // change already shows the right brake without another DrumBrake change.
            cnvCarDisc.Visibility = DrumBrake ? Visibility.Collapsed : Visibility.Visible;
            cnvCarDrum.Visibility = DrumBrake ? Visibility.Visible : Visibility.Collapsed;
            cnvBikeDisc.Visibility = DrumBrake ? Visibility.Collapsed : Visibility.Visible;
            cnvBikeDrum.Visibility = DrumBrake ? Visibility.Visible : Visibility.Collapsed;

            // A horizontal scale of -1 mirrors the wheel for the left side.
            sctMirror.ScaleX = isLeftSide ? -1 : 1;
            // With Steered true and SteerAngle 14, Right gives 14 and Left gives -14; when not
            // steered, both sides give 0.
            rttSteer.Angle = (Steered ? SteerAngle : 0) * (isLeftSide ? -1 : 1);
        }

        /// <summary>
        /// Default values raise no change callback, so Refresh is called here after
        /// InitializeComponent to apply Right, Car, unsteered and disc brake to the drawing.
        /// </summary>
        public ChassisConfigWheel()
        {
            InitializeComponent();
            Refresh();
        }
    }
}
