/*
 * Start panel for a brake exam. It shows a rotation value per visible side and a warning text. It
 * also runs a countdown whose end is re-raised as CountdownDone with the panel as sender.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Toolbox = EldaTo.Toolbox;

namespace VelteRa.Exams.Visual {
  /// <summary>
  /// Interaction logic for ClassicBrakeStartPanel.xaml
  /// </summary>
  public partial class ClassicBrakeStartPanel : UserControl, IBrakeStartPanel {

    public event EventHandler CountdownDone;

    public ClassicBrakeStartPanel () {
      InitializeComponent ();
    }

    /// <summary>
    /// sides must not be null. Listed sides show their text boxes, and the rest collapse.
    /// </summary>
    public void SetSides (Toolbox.Side [] sides) {
      vbxSpeedLeft.Visibility = sides.Contains (Toolbox.Side.Left) ? Visibility.Visible : Visibility.Collapsed;
      vbxSpeedCenter.Visibility = sides.Contains (Toolbox.Side.Center) ? Visibility.Visible : Visibility.Collapsed;
      vbxSpeedRight.Visibility = sides.Contains (Toolbox.Side.Right) ? Visibility.Visible : Visibility.Collapsed;
    }
    public void SetWarningText (string text) {
      tblWarning.Text = text;
    }
    public void SetRotationValue (Toolbox.Side side, double value) {
      // N1 gives one decimal with group separators in the current culture; for example, 1234.56
      // shows as "1,234.6" under en-US. Unknown sides discard it.
      var txt = value.ToString ("N1");
      switch (side) {
        case Toolbox.Side.Left:
          vbxSpeedLeft.Text = txt;
          break;
        case Toolbox.Side.Right:
          vbxSpeedRight.Text = txt;
          break;
        case Toolbox.Side.Center:
          vbxSpeedCenter.Text = txt;
          break;
      }
    }

    private void ctdCount_CountdownDone (object sender, EventArgs e) {
      CountdownDone?.Invoke (this, new EventArgs ());
    }
    public void StartCountdown (double seconds) {
      ctdCount.Start (seconds);
    }
    public void AbortCountdown () {
      ctdCount.Stop ();
    }

  }
}
