/*
 * Countdown control that drives the stbStart storyboard for Duration seconds and writes the
 * remaining time into tblSec on every time tick. Start sets the first animation's length and
 * begins it. Stop cancels it, plays stbReset and shows the full duration again. When the
 * storyboard finishes by itself, the control resets and raises Done. Changing Duration or
 * AlwaysInteger stops any running countdown through Init. TextVisibility decides whether the label
 * is shown at all times or only while IsRunning is true.
 */
using EldaTo.Toolbox;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Interaction logic for Countdown3D.xaml
    /// </summary>
    public partial class Countdown3D : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Has no change callback, so it takes effect only through bindings in the markup.
        /// </summary>
        public static readonly DependencyProperty GlassVisibilityProperty =
            DependencyProperty.Register("GlassVisibility",
              typeof(Visibility), typeof(Countdown3D),
                new PropertyMetadata(Visibility.Hidden));

        /// <summary>
        /// Changing it stops and resets the countdown, which rewrites the label in the new format.
        /// </summary>
        public static readonly DependencyProperty AlwaysIntegerProperty =
            DependencyProperty.Register("AlwaysInteger",
              typeof(bool), typeof(Countdown3D),
                new UIPropertyMetadata(false, AlwaysIntegerChangedHandler));

		/// <summary>
		/// Defaults to 10 seconds and is read when Start begins the storyboard.
		/// </summary>
		public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration",
              typeof(double), typeof(Countdown3D),
                new UIPropertyMetadata(10.0, DurationChangedHandler));

		public static readonly DependencyProperty TextSizeProperty =
            DependencyProperty.Register("TextSize",
              typeof(double), typeof(Countdown3D),
                new UIPropertyMetadata(32.0, TextSizeChangedHandler));

		public static readonly DependencyProperty TextBrushProperty =
            DependencyProperty.Register("TextBrush",
              typeof(Brush), typeof(Countdown3D),
                new UIPropertyMetadata(Brushes.White, TextBrushChangedHandler));

		public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke",
              typeof(Brush), typeof(Countdown3D),
                new UIPropertyMetadata(Brushes.Tomato, StrokeChangedHandler));

		public static readonly DependencyProperty TextVisibilityProperty =
            DependencyProperty.Register("TextVisibility",
              typeof(CountdownTextVisibility), typeof(Countdown3D),
                new UIPropertyMetadata(CountdownTextVisibility.Always, TextVisibilityChangedHandler));
		#endregion

		#region Dependency Properties Handling Code

		public Visibility GlassVisibility
		{
			get { return (Visibility)GetValue(GlassVisibilityProperty); }

			set { SetValue(GlassVisibilityProperty, value); }
		}

		public bool AlwaysInteger
		{
			get { return (bool)GetValue(AlwaysIntegerProperty); }
			set { SetValue(AlwaysIntegerProperty, value); }
		}

		public static void AlwaysIntegerChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			Countdown3D Self = (Countdown3D)sender;

			bool alwaysInteger = (bool)e.NewValue;

			// Init stops any run in progress, so the label is reformatted at once.
			Self.Init();
		}


		public double Duration
		{
			get { return (double)GetValue(DurationProperty); }
			set { SetValue(DurationProperty, value); }
		}

		public static void DurationChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			Countdown3D Self = (Countdown3D)sender;

			double duration = (double)e.NewValue;

			// A change while running stops the countdown, because the storyboard's length is fixed
			// only when Start runs.
			Self.Init();
		}

		public double TextSize
		{
			get { return (double)GetValue(TextSizeProperty); }
			set { SetValue(TextSizeProperty, value); }
		}

		public static void TextSizeChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			Countdown3D Self = (Countdown3D)sender;

			double textSize = (double)e.NewValue;
		}

		public Brush TextBrush
		{
			get { return (Brush)GetValue(TextBrushProperty); }
			set { SetValue(TextBrushProperty, value); }
		}

		public static void TextBrushChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			Countdown3D Self = (Countdown3D)sender;

			Brush textBrush = (Brush)e.NewValue;
		}

		public Brush Stroke
		{
			get { return (Brush)GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}

		public static void StrokeChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			Countdown3D Self = (Countdown3D)sender;

			Brush stroke = (Brush)e.NewValue;
		}

		public CountdownTextVisibility TextVisibility
		{
			get { return (CountdownTextVisibility)GetValue(TextVisibilityProperty); }
			set { SetValue(TextVisibilityProperty, value); }
		}

		public static void TextVisibilityChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			Countdown3D Self = (Countdown3D)sender;

			CountdownTextVisibility visibility = (CountdownTextVisibility)e.NewValue;

			// Applies the new visibility immediately, without waiting for Start or Stop.
			Self.SetTextVisibility();
		}

        #endregion

        #region Event callbacks

        /// <summary>
        /// Raised only when the storyboard completes on its own, after the reset; Stop does not
        /// raise it.
        /// </summary>
        public event EventHandler Done;

        #endregion

        #region Fields

        Storyboard stbGo;
        Storyboard stbReset;

		/// <summary>
		/// Set by Start and cleared by Stop and by Storyboard_Completed; Start ignores calls while
		/// it is true.
		/// </summary>
		public bool IsRunning { get; private set; }

        #endregion

        #region Constructors

		public Countdown3D()
		{
			this.InitializeComponent();

			stbGo = FindResource("stbStart") as Storyboard;
			stbReset = FindResource("stbReset") as Storyboard;
		}

        #endregion

        #region Public methods

		/// <summary>
		/// A seconds value of zero or less keeps the current Duration. A call made while running is
		/// ignored entirely, including its seconds.
		/// </summary>
		public void Start(double seconds = 0)
		{
			if (IsRunning)
				return;

			if (seconds > 0)
				Duration = seconds;
			// Needed because assigning a new Duration goes through DurationChangedHandler, which
			// calls Stop and begins stbReset. For example, Start(5) after Duration 10 would
			// otherwise leave the reset animation running.
			stbReset.Stop();

			IsRunning = true;

			// Only the first child animation is retimed; any other children keep the timings from
			// the markup.
			stbGo.Children[0].Duration = new Duration(TimeSpan.FromSeconds(Duration));

			stbGo.Begin();

			// Called after IsRunning is set, so the OnlyDuringCountown mode shows the label.
			SetTextVisibility();
		}

		public void Stop()
		{
			stbGo.Stop();
			stbReset.Stop();
			// Begins stbReset as controllable against this control, so the next Stop can halt it.
			stbReset.Begin(this, true);

			// Shows the full time, e.g. Duration 10 gives "10", or the AlwaysInteger form.
			tblSec.Text = FormatSec(Duration);

			if (IsRunning)
				IsRunning = false;

			SetTextVisibility();
		}

        #endregion

        #region Private methods

        private void Init()
		{
			this.Stop();
		}

        private void Storyboard_Completed(object sender, EventArgs e)
        {
			// Cleared before Init and before Done, so a Done handler can call Start again straight
			// away.
			IsRunning = false;
			Init();

			Done?.Invoke(this, new EventArgs());
        }

        private void Storyboard_CurrentTimeInvalidated(object sender, EventArgs e)
        {
			try
			{
                // Remaining time is Duration minus the elapsed time, e.g. 10 - 3.26 = 6.74, which
                // FormatSec shows as "6.7". Any exception here is swallowed, and the label keeps
                // its previous text.
                tblSec.Text = FormatSec(this.Duration - stbGo.GetCurrentTime().TotalSeconds);
            }
			catch
			{ }
		}

		private void SetTextVisibility()
		{
			// Uses Hidden rather than Collapsed, so the label keeps its layout space while it is
			// not shown.
			tblSec.Visibility = (TextVisibility == CountdownTextVisibility.Always || (TextVisibility == CountdownTextVisibility.OnlyDuringCountown && IsRunning)) ? Visibility.Visible : Visibility.Hidden;
		}
		
		private string FormatSec(double sec)
		{
			if (AlwaysInteger)
			{
                // Uses the toolbox's Ceiling extension before converting to an integer.
                return Convert.ToInt32(sec.Ceiling(1)).ToString();
			}
			else
			{ 
			// Below 10 seconds, subtracting 0.05 before rounding to one decimal drops the value
			// toward the lower tenth: 6.74 becomes 6.69 and shows "6.7", and 9.99 becomes 9.94 and
			// shows "9.9". N1 formatting follows the current culture's decimal separator.
			if (sec < 10)
				return Math.Round(sec - 0.05, 1).ToString("N1");
			else
                    return Convert.ToInt32(sec.Floor(1)).ToString();
			}
        }

        #endregion


    }
}
