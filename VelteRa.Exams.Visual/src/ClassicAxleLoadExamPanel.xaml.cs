/*
 * Shows an axle-load exam by pairing each axle in the chsResult list with the result axle of the
 * same mark. Vehicle and Result are dependency properties, and a change to either one redoes that
 * pairing. While a Result is set, the panel listens to its PropertyChanged and redoes the pairing
 * when Axles changes. Callers drive the live display through this panel: they choose the visible
 * sides, animate the per-side weights, show an axle mark and a rounded weight, and run a countdown
 * whose end is raised as CountdownDone.
 */
using VelteRa.Common;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Toolbox = EldaTo.Toolbox;
using Media = System.Windows.Media;

namespace VelteRa.Exams.Visual {
  /// <summary>
  /// Interaction logic for ClassicAxleLoadExamPanel.xaml
  /// </summary>
  public partial class ClassicAxleLoadExamPanel : UserControl, IWeightExamPanel {

    public static readonly DependencyProperty VehicleProperty =
      DependencyProperty.Register (nameof (Vehicle), typeof (Vehicle), typeof (ClassicAxleLoadExamPanel),
        new PropertyMetadata (null, OnVehicleChanged));

    public static readonly DependencyProperty ResultProperty =
      DependencyProperty.Register (nameof (Result), typeof (WeightResult), typeof (ClassicAxleLoadExamPanel),
        new PropertyMetadata (null, OnResultChanged));

    private Media.Animation.Storyboard sbLeft;
    private Media.Animation.Storyboard sbCenter;
    private Media.Animation.Storyboard sbRight;

    public Vehicle Vehicle {
      get => (Vehicle)GetValue (VehicleProperty);
      set => SetValue (VehicleProperty, value);
    }
    public WeightResult Result
    {
      get => (WeightResult) GetValue (ResultProperty);
      set => SetValue (ResultProperty, value);
    }


    public ClassicAxleLoadExamPanel () {
      InitializeComponent ();
      // These lookups must come after InitializeComponent, which loads the resources they find.
      sbLeft = FindResource ("stbWeightLeft") as Media.Animation.Storyboard;
      sbCenter = FindResource ("stbWeightCenter") as Media.Animation.Storyboard;
      sbRight = FindResource ("stbWeightRight") as Media.Animation.Storyboard;
    }

    /// <summary>
    /// Remembers the object the handler is attached to, so it can be detached from exactly that
    /// object on the next Result change.
    /// </summary>
    private WeightResult hookedResult = null;

    private static void OnVehicleChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var self = d as ClassicAxleLoadExamPanel;
      self.chsResult.Vehicle = e.NewValue as Vehicle;
      self.RefreshResult ();
    }
    private static void OnResultChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var self = d as ClassicAxleLoadExamPanel;
      // Detaching first stops a replaced result from still refreshing this panel, and a null old
      // or new value is skipped.
      if (self.hookedResult != null) self.hookedResult.PropertyChanged -= self.Result_PropertyChanged;
      self.hookedResult = e.NewValue as WeightResult;
      if (self.hookedResult != null) self.hookedResult.PropertyChanged += self.Result_PropertyChanged;
      self.RefreshResult ();
    }
    private void Result_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      // Only Axles affects the pairing, so other property changes are ignored.
      if (e.PropertyName != nameof (WeightResult.Axles)) return;
      RefreshResult ();
    }

    /// <summary>
    /// Each item's RightContent becomes the first result axle whose Mark equals the item's axle
    /// mark. It is null when there is no result, no axle list, no item axle or no match. For
    /// example, an item marked A against result axles A and B gets axle A.
    /// </summary>
    private void RefreshResult () {
      WeightResult result = Result;
      foreach (var chsItem in chsResult.Items) {
        chsItem.RightContent = result == null || result.Axles == null || chsItem.Axle == null ? null : result.Axles.FirstOrDefault (x => x.Mark == chsItem.Axle.Mark);
      }
    }

    public void SetSides (Toolbox.Side [] sides) {
      // sides must not be null. A side missing from the array collapses its bar, so an empty array
      // hides all three.
      vbrWeightLeft.Visibility = sides.Contains (Toolbox.Side.Left) ? Visibility.Visible : Visibility.Collapsed;
      vbrWeightCenter.Visibility = sides.Contains (Toolbox.Side.Center) ? Visibility.Visible : Visibility.Collapsed;
      vbrWeightRight.Visibility = sides.Contains (Toolbox.Side.Right) ? Visibility.Visible : Visibility.Collapsed;
    }
    public void SetAxleMark (string mark) {
      vbxAxleMark.Text = mark;
    }
    /// <summary>
    /// Retargets the first animation of that side's storyboard and restarts it. Sides other than
    /// Left, Center and Right are ignored.
    /// </summary>
    public void SetWeightValue (Toolbox.Side side, double weightKg) {
      switch (side) {
        case Toolbox.Side.Left:
          (sbLeft.Children [0] as Media.Animation.DoubleAnimation).To = weightKg;
          sbLeft.Begin ();
          break;
        case Toolbox.Side.Center:
          (sbCenter.Children [0] as Media.Animation.DoubleAnimation).To = weightKg;
          sbCenter.Begin ();
          break;
        case Toolbox.Side.Right:
          (sbRight.Children [0] as Media.Animation.DoubleAnimation).To = weightKg;
          sbRight.Begin ();
          break;
      }
    }
    public void SetAxleWeightValue (double weightKg) {
      // Math.Round rounds halves to even, so 1234.5 shows as 1234 and 1235.5 as 1236.
      vbxAxleWeight.Text = Math.Round (weightKg).ToString ();
    }
    public void StartCountdown (double seconds) {
      ctdCounter.Start (seconds);
    }
    public void AbortCountdown () {
      ctdCounter.Stop ();
    }
    public event EventHandler CountdownDone;
    /// <summary>
    /// Re-raises the counter's end with this panel as sender.
    /// </summary>
    private void ctdCounter_Done (object sender, EventArgs e) {
      CountdownDone?.Invoke (this, new EventArgs ());
    }

  }
}
