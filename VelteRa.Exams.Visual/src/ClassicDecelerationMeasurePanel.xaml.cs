/*
 * Panel for deceleration measurements that exposes bindable state: the measure list, the selected
 * name, whether the read button is enabled, the read data, throbber and button visibility, and
 * progress text. Each property stores its value through the base class's SetAndNotify helpers. The
 * panel's own button clicks and list selection changes are not handled here. They are forwarded as
 * ReadServiceButtonClick, ReadParkingButtonClick and ListSelectionChanged, so whoever subscribes
 * does the actual reading.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Toolbox = EldaTo.Toolbox;

namespace VelteRa.Exams.Visual {
  /// <summary>
  /// Interaction logic for ClassicDecelerationMeasurePanel.xaml
  /// </summary>
  public partial class ClassicDecelerationExamPanel : Toolbox.UserControlWithNotify, IDecelerationExamPanel
  {
    #region Properties
    /// <summary>
    /// Backing field for MeasureList. Replacing the list passes it to SetAndNotifyList by
    /// reference, together with MeasureListChanged.
    /// </summary>
    BindingList<string> _MeasureList;
    ListChangedEventHandler MeasureListChanged;
    public BindingList<string> MeasureList { get { return _MeasureList; } set { SetAndNotifyList(ref value, ref _MeasureList, "MeasureList", ref MeasureListChanged); } }

    string _SelectedMeasureName;
    public string SelectedMeasureName { get { return _SelectedMeasureName; } set { SetAndNotify(ref value, ref _SelectedMeasureName, "SelectedMeasureName"); } }

    bool _IsReadButtonEnabled;
    public bool IsReadButtonEnabled { get { return _IsReadButtonEnabled; } set { SetAndNotify(ref value, ref _IsReadButtonEnabled, "IsReadButtonEnabled"); } }

    string _ReadedMeasureData;
    public string ReadedMeasureData { get { return _ReadedMeasureData; } set { SetAndNotify(ref value, ref _ReadedMeasureData, "ReadedMeasureData"); } }

    Visibility _ThrobberVisibility;
    public Visibility ThrobberVisibility { get { return _ThrobberVisibility; } set { SetAndNotify(ref value, ref _ThrobberVisibility, "ThrobberVisibility"); } }

    Visibility _ReadParkingButtonVisibility;
    public Visibility ReadParkingButtonVisibility { get { return _ReadParkingButtonVisibility; } set { SetAndNotify(ref value, ref _ReadParkingButtonVisibility, "ReadParkingButtonVisibility"); } }

    string _ProgressText;
    public string ProgressText { get { return _ProgressText; } set { SetAndNotify(ref value, ref _ProgressText, "ProgressText"); } }
    #endregion

    #region Events
    public event RoutedEventHandler ReadServiceButtonClick;
    public event RoutedEventHandler ReadParkingButtonClick;
    public event System.Windows.Controls.SelectionChangedEventHandler ListSelectionChanged;
    #endregion

    #region Constructor
    public ClassicDecelerationExamPanel()
    {
      InitializeComponent();
    }
    #endregion

    #region Eventhandlers
    /// <summary>
    /// Forwards the original sender and arguments, so subscribers see the button, not the panel, as
    /// sender. Nothing happens when no one has subscribed.
    /// </summary>
    private void btnReadOut_Click(object sender, RoutedEventArgs e)
    {
      if (ReadServiceButtonClick != null) ReadServiceButtonClick(sender, e);
    }

    private void btnReadOutParking_Click(object sender, RoutedEventArgs e)
    {
      if (ReadParkingButtonClick != null) ReadParkingButtonClick(sender, e);
    }

    /// <summary>
    /// Passes the list's own selection arguments through unchanged.
    /// </summary>
    private void lsbMeasures_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      if (ListSelectionChanged != null) ListSelectionChanged(sender, e);
    }
    #endregion    
  }
}
