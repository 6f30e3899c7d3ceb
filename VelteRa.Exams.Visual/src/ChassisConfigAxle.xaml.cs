/*
 * Code-behind for a user control that draws one vehicle axle on a canvas laid out in fixed
 * coordinates: wheels, a beam, a drive unit and a badge. Seven dependency properties register a
 * change callback that calls Refresh. The brush properties have no callback, and Refresh does not
 * read them. Refresh works out which wheel elements to show, places them, and then lays out the
 * beam, drive unit and badge around the visible wheel or pair. All positions are computed from the
 * private constants in the nominal coordinate space.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EldaTo.Toolbox;

namespace VelteRa.Exams.Visual;

public partial class ChassisConfigAxle : UserControl
{
    public ChassisConfigAxle()
    {
        InitializeComponent();
        // Default metadata values raise no change callback, so this explicit call applies the
        // layout for the defaults. It runs after InitializeComponent so that the named elements
        // exist.
        this.Refresh();
    }

    /// <summary>
    /// Selects the layout: a left and right pair, a single left or right wheel, or one centre
    /// wheel.
    /// </summary>
    public AxleWheels Wheels
    {
        get { return (AxleWheels)GetValue(WheelsProperty); }
        set { SetValue(WheelsProperty, value); }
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

    public bool Driven
    {
        get { return (bool)GetValue(DrivenProperty); }
        set { SetValue(DrivenProperty, value); }
    }

    public bool ParkingBrake
    {
        get { return (bool)GetValue(ParkingBrakeProperty); }
        set { SetValue(ParkingBrakeProperty, value); }
    }

    public bool DrumBrake
    {
        get { return (bool)GetValue(DrumBrakeProperty); }
        set { SetValue(DrumBrakeProperty, value); }
    }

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

    public Brush BeamBrush
    {
        get { return (Brush)GetValue(BeamBrushProperty); }
        set { SetValue(BeamBrushProperty, value); }
    }

    public Brush DiffBrush
    {
        get { return (Brush)GetValue(DiffBrushProperty); }
        set { SetValue(DiffBrushProperty, value); }
    }

    public Brush BadgeBrush
    {
        get { return (Brush)GetValue(BadgeBrushProperty); }
        set { SetValue(BadgeBrushProperty, value); }
    }

    public Brush BadgeTextBrush
    {
        get { return (Brush)GetValue(BadgeTextBrushProperty); }
        set { SetValue(BadgeTextBrushProperty, value); }
    }

    public Brush OutlineBrush
    {
        get { return (Brush)GetValue(OutlineBrushProperty); }
        set { SetValue(OutlineBrushProperty, value); }
    }

    /// <summary>
    /// Static callback shared by every property that affects layout; any change redoes the whole
    /// layout.
    /// </summary>
    private static void OnVisualPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ChassisConfigAxle)d).Refresh();
    }

    private void Refresh()
    {
        // A callback can fire before InitializeComponent has assigned the named elements; in that
        // case nothing is laid out yet.
        if (this.cnvAxle == null)
        {
            return;
        }

        var wheels = this.Wheels;
        bool pair = wheels == AxleWheels.LeftRight;
        // LeftRight shows both side wheels, Left or Right shows one side wheel, and Center shows
        // only the centre wheel.
        this.whlLeft.Visibility = (pair || wheels == AxleWheels.Left) ? Visibility.Visible : Visibility.Collapsed;
        this.whlRight.Visibility = (pair || wheels == AxleWheels.Right) ? Visibility.Visible : Visibility.Collapsed;
        this.whlCenter.Visibility = wheels == AxleWheels.Center ? Visibility.Visible : Visibility.Collapsed;

        // Every wheel is positioned even when collapsed, because the single-wheel branch reads
        // this position back. With a 200-wide wheel canvas, the left edges are 80, 680 and 380.
        Canvas.SetLeft(this.whlLeft, LeftWheelX - (WheelCanvasWidth / 2.0));
        Canvas.SetLeft(this.whlRight, RightWheelX - (WheelCanvasWidth / 2.0));
        Canvas.SetLeft(this.whlCenter, AxleCenterX - (WheelCanvasWidth / 2.0));

        double diffX;
        double badgeX;
        double beamL;
        double beamR;
        // For a pair, the drive unit and badge sit at the axle centre, 480, and the beam runs from
        // wheel centre to wheel centre, 180 to 780.
        if (pair)
        {
            diffX = badgeX = AxleCenterX;
            beamL = LeftWheelX;
            beamR = RightWheelX;
            this.rctBeam.Visibility = Visibility.Visible;
        }
        else
        {
            // Right and Left pick their side wheel; any other value falls through to the centre
            // wheel.
            var wheel = wheels == AxleWheels.Right ? this.whlRight
                : wheels == AxleWheels.Left ? this.whlLeft
                : this.whlCenter;
            // Recovers the wheel centre from the left edge set above, for example 380 + 100 = 480
            // for the centre wheel, so those SetLeft calls must come first.
            double wheelX = Canvas.GetLeft(wheel) + (WheelCanvasWidth / 2.0);
            // The drive unit is placed on the wheel's brake side and the badge on the opposite
            // side. For example, with a centre wheel whose BrakeSide is Right, the wheel
            // centre is 480, the drive unit is at 630 and the badge at 340.
            double dir = wheel.BrakeSide == Side.Right ? 1.0 : -1.0;
            diffX = wheelX + dir * DiffOffset;
            badgeX = wheelX - dir * BadgeOffset;
            // A centre wheel's beam spans between the drive unit and the badge. With BrakeSide
            // Right that is 340 to 630; with BrakeSide Left the drive unit is at 330 and the badge
            // at 620. A side wheel's beam runs from that wheel to the axle centre, so it is 180 to
            // 480 for the left wheel.
            if (wheels == AxleWheels.Center)
            {
                beamL = System.Math.Min(diffX, badgeX);
                beamR = System.Math.Max(diffX, badgeX);
            }
            else
            {
                beamL = System.Math.Min(wheelX, AxleCenterX);
                beamR = System.Math.Max(wheelX, AxleCenterX);
            }

            this.rctBeam.Visibility = Visibility.Visible;
        }

        // Min and max are taken in both branches, so the span passed here never runs right to
        // left.
        SetSpan(this.rctBeam, beamL, beamR);
        Canvas.SetLeft(this.cnvDiff, diffX - (DiffCanvasWidth / 2.0));
        Canvas.SetLeft(this.cnvBadge, badgeX - (BadgeCanvasWidth / 2.0));
        // The drive unit shows only when Driven is set and Wheels is LeftRight. For single-wheel
        // layouts its position is still computed but it stays collapsed.
        this.cnvDiff.Visibility = this.Driven && pair ? Visibility.Visible : Visibility.Collapsed;
        // The badge's visibility depends only on ParkingBrake, whatever the wheel layout.
        this.cnvBadge.Visibility = this.ParkingBrake ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Sets the element's left edge and width from two x coordinates. WPF rejects a negative Width,
    /// so toX must not be less than fromX.
    /// </summary>
    private static void SetSpan(FrameworkElement element, double fromX, double toX)
    {
        Canvas.SetLeft(element, fromX);
        element.Width = toX - fromX;
    }

    /// <summary>
    /// Public so hosts can size or scale the control to the coordinate space all the constants
    /// below assume.
    /// </summary>
    public const double NominalWidth = 960.0;
    public const double NominalHeight = 300.0;

    private const double WheelCanvasWidth = 200.0;
    private const double BadgeCanvasWidth = 120.0;
    private const double DiffCanvasWidth = 200.0;
    /// <summary>
    /// The axle centre is half the nominal width, and the two side wheels sit 300 on either side of
    /// it.
    /// </summary>
    private const double AxleCenterX = 480.0;
    private const double LeftWheelX = 180.0;
    private const double RightWheelX = 780.0;
    private const double DiffOffset = 150.0;
    private const double BadgeOffset = 140.0;

    /// <summary>
    /// The default layout is a left and right pair.
    /// </summary>
    public static readonly DependencyProperty WheelsProperty =
        DependencyProperty.Register("Wheels", typeof(AxleWheels), typeof(ChassisConfigAxle),
            new PropertyMetadata(AxleWheels.LeftRight, OnVisualPropertyChanged));

    public static readonly DependencyProperty WheelStyleProperty =
        DependencyProperty.Register("WheelStyle", typeof(WheelStyle), typeof(ChassisConfigAxle),
            new PropertyMetadata(WheelStyle.Car, OnVisualPropertyChanged));

    public static readonly DependencyProperty SteeredProperty =
        DependencyProperty.Register("Steered", typeof(bool), typeof(ChassisConfigAxle),
            new PropertyMetadata(false, OnVisualPropertyChanged));

    public static readonly DependencyProperty SteerAngleProperty =
        DependencyProperty.Register("SteerAngle", typeof(double), typeof(ChassisConfigAxle),
            new PropertyMetadata(14.0, OnVisualPropertyChanged));

    public static readonly DependencyProperty DrivenProperty =
        DependencyProperty.Register("Driven", typeof(bool), typeof(ChassisConfigAxle),
            new PropertyMetadata(false, OnVisualPropertyChanged));

    public static readonly DependencyProperty ParkingBrakeProperty =
        DependencyProperty.Register("ParkingBrake", typeof(bool), typeof(ChassisConfigAxle),
            new PropertyMetadata(false, OnVisualPropertyChanged));

    public static readonly DependencyProperty DrumBrakeProperty =
        DependencyProperty.Register("DrumBrake", typeof(bool), typeof(ChassisConfigAxle),
            new PropertyMetadata(false, OnVisualPropertyChanged));

    /// <summary>
    /// Brush properties take no change callback. A default created in metadata is a single brush
    /// instance shared by every ChassisConfigAxle.
    /// </summary>
    public static readonly DependencyProperty TyreBrushProperty =
        DependencyProperty.Register("TyreBrush", typeof(Brush), typeof(ChassisConfigAxle),
            new PropertyMetadata(Brushes.Black));

    public static readonly DependencyProperty TyreOutlineBrushProperty =
        DependencyProperty.Register("TyreOutlineBrush", typeof(Brush), typeof(ChassisConfigAxle),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(124, 131, 140))));

    public static readonly DependencyProperty RimBrushProperty =
        DependencyProperty.Register("RimBrush", typeof(Brush), typeof(ChassisConfigAxle),
            new PropertyMetadata(Brushes.Gray));

    public static readonly DependencyProperty BrakeBrushProperty =
        DependencyProperty.Register("BrakeBrush", typeof(Brush), typeof(ChassisConfigAxle),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(140, 148, 156))));

    public static readonly DependencyProperty CaliperBrushProperty =
        DependencyProperty.Register("CaliperBrush", typeof(Brush), typeof(ChassisConfigAxle),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(207, 90, 60))));

    public static readonly DependencyProperty HubBrushProperty =
        DependencyProperty.Register("HubBrush", typeof(Brush), typeof(ChassisConfigAxle),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(107, 114, 121))));

    public static readonly DependencyProperty BeamBrushProperty =
        DependencyProperty.Register("BeamBrush", typeof(Brush), typeof(ChassisConfigAxle),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(94, 102, 110))));

    public static readonly DependencyProperty DiffBrushProperty =
        DependencyProperty.Register("DiffBrush", typeof(Brush), typeof(ChassisConfigAxle),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(110, 118, 126))));

    public static readonly DependencyProperty BadgeBrushProperty =
        DependencyProperty.Register("BadgeBrush", typeof(Brush), typeof(ChassisConfigAxle),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(28, 30, 34))));

    public static readonly DependencyProperty BadgeTextBrushProperty =
        DependencyProperty.Register("BadgeTextBrush", typeof(Brush), typeof(ChassisConfigAxle),
            new PropertyMetadata(Brushes.White));

    public static readonly DependencyProperty OutlineBrushProperty =
        DependencyProperty.Register("OutlineBrush", typeof(Brush), typeof(ChassisConfigAxle),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(20, 22, 26))));
}
