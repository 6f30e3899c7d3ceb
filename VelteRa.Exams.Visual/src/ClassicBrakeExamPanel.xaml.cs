/*
 * Shows a brake exam as animated bars. There is one brake-power bar per side, plus an
 * operating-power bar and a supply-air-pressure bar. Each Set…Value method retargets the first
 * animation of a storyboard loaded in the constructor and restarts it. SetBrakePowerMax changes
 * only the scale of a side's bar. Callers also pick which sides are visible, show an integer
 * difference and run a countdown whose end is raised as CountdownDone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Toolbox = EldaTo.Toolbox;
using Media = System.Windows.Media;

namespace VelteRa.Exams.Visual {
  /// <summary>
  /// Interaction logic for ClassicBrakeExamPanel.xaml
  /// </summary>
  public partial class ClassicBrakeExamPanel : UserControl, IBrakeExamPanel {

    private Media.Animation.Storyboard sbOpera;
    private Media.Animation.Storyboard sbSupply;
    private Media.Animation.Storyboard sbLeft;
    private Media.Animation.Storyboard sbCenter;
    private Media.Animation.Storyboard sbRight;

    public event EventHandler CountdownDone;

    public ClassicBrakeExamPanel () {
      InitializeComponent ();
      // These lookups must follow InitializeComponent, which loads the resources they find.
      sbOpera        = FindResource ("stbOpera")     as Media.Animation.Storyboard;
      sbSupply       = FindResource ("stbSupply")    as Media.Animation.Storyboard;
      sbLeft         = FindResource ("stbBrakeLeft")    as Media.Animation.Storyboard;
      sbCenter       = FindResource ("stbBrakeCenter")  as Media.Animation.Storyboard;
      sbRight        = FindResource ("stbBrakeRight")   as Media.Animation.Storyboard;
    }

    public void AbortCountdown () {
      ctdCounter.Stop ();
    }

    /// <summary>
    /// The int is stored as the animation's double target. Sides other than Left, Center and Right
    /// are ignored.
    /// </summary>
    public void SetBrakePowerValue (Toolbox.Side side, int brakePower) {
      switch (side) {
        case Toolbox.Side.Left:
          (sbLeft.Children [0] as Media.Animation.DoubleAnimation).To = brakePower;
          sbLeft.Begin ();
          break;
        case Toolbox.Side.Center:
          (sbCenter.Children [0] as Media.Animation.DoubleAnimation).To = brakePower;
          sbCenter.Begin ();
          break;
        case Toolbox.Side.Right:
          (sbRight.Children [0] as Media.Animation.DoubleAnimation).To = brakePower;
          sbRight.Begin ();
          break;
      }
    }
    public void SetDifferenceValue (int difference) {
      vbxDifference.Text = difference.ToString ();
    }

    /// <summary>
    /// sides must not be null. Sides not listed collapse their bars, so an empty array hides all of
    /// them.
    /// </summary>
    public void SetSides (Toolbox.Side [] sides) {
      vbrBrakePowerLeft.Visibility = sides.Contains (Toolbox.Side.Left) ? Visibility.Visible : Visibility.Collapsed;
      vbrBrakePowerCenter.Visibility = sides.Contains (Toolbox.Side.Center) ? Visibility.Visible : Visibility.Collapsed;
      vbrBrakePowerRight.Visibility = sides.Contains (Toolbox.Side.Right) ? Visibility.Visible : Visibility.Collapsed;
    }

    public void StartCountdown (double seconds) {
      ctdCounter.Start (seconds);
    }


    /// <summary>
    /// Relays the counter's end with this panel as sender.
    /// </summary>
    private void ctdCounter_Done (object sender, EventArgs e) {
      CountdownDone?.Invoke (this, new EventArgs ());
    }

    /// <summary>
    /// Restarts the storyboard toward the new value, so repeated calls retarget the bar rather than
    /// queue up.
    /// </summary>
    public void SetOperatingPowerValue (double operatingPower) {
      (sbOpera.Children [0] as Media.Animation.DoubleAnimation).To = operatingPower;
      sbOpera.Begin ();
    }
    public void SetSupplyAirPressureValue (double airPressure) {
      (sbSupply.Children [0] as Media.Animation.DoubleAnimation).To = airPressure;
      sbSupply.Begin ();
    }
    /// <summary>
    /// Sets only the bar's Maximum for that side and leaves the current animated value alone.
    /// Unknown sides are ignored.
    /// </summary>
    public void SetBrakePowerMax (Toolbox.Side side, int brakePower) {
      switch (side) {
        case Toolbox.Side.Left:
          vbrBrakePowerLeft.Maximum = brakePower;
          break;
        case Toolbox.Side.Center:
          vbrBrakePowerCenter.Maximum = brakePower;
          break;
        case Toolbox.Side.Right:
          vbrBrakePowerRight.Maximum = brakePower;
          break;
      }
    }
  }
}
