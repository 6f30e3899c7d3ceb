/*
 * Panel that holds the bindable state for a read-out step: the read button's enabled state and
 * visibility, a throbber, progress text, the chosen dataset, and the VIN plus nullable distance,
 * litre and kWh totals that are read back. Every property setter goes through SetAndNotify. The
 * panel subscribes to its own PropertyChanged, so a change to Dataset re-runs UpdateDataset to
 * show or hide the matching rows and then raises DatasetChanged. Clicks on the read button are
 * passed on as ReadButtonClick, so callers never handle the inner button directly.
 */
using VelteRa.Common;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Interaction logic for ClassicObfcmExamPanel.xaml
    /// </summary>
    public partial class ClassicObfcmExamPanel : EldaTo.Toolbox.UserControlWithNotify, IObfcmExamPanel
    {
        #region Backing fields

        private bool _IsReadButtonEnabled;
        private Visibility _ReadButtonVisibility;
        private Visibility _ThrobberVisibility;
        private string _ProgressText;

        /// <summary>
        /// Holds the enum's default value until a caller assigns one; the constructor applies the
        /// rows for that default.
        /// </summary>
        private ObfcmDataset _Dataset;

        private bool _ReadSuccessful;
        private string _VIN;
        /// <summary>
        /// Nullable so that "no value read" stays distinct from a reading of zero.
        /// </summary>
        private double? _KmSum;
        private double? _LiterSum;
        private double? _KmDischargeEngineOff;
        private double? _KmDischargeEngineOn;
        private double? _LiterDischarge;
        private double? _KmCharge;
        private double? _LiterCharge;
        private double? _KWhSum;

        #endregion
        #region Interface properties

        /// <summary>
        /// Raised from btnRead_Click with the panel, not the button, as sender.
        /// </summary>
        public event RoutedEventHandler ReadButtonClick;

        /// <summary>
        /// Raised only after UpdateDataset has already switched the rows.
        /// </summary>
        public event RoutedEventHandler DatasetChanged;

        /// <summary>
        /// These setters rely on SetAndNotify reporting the property name, which
        /// ClassicObfcmExamPanel_PropertyChanged matches against nameof(Dataset).
        /// </summary>
        public bool IsReadButtonEnabled { get => _IsReadButtonEnabled; set => SetAndNotify(ref value, ref _IsReadButtonEnabled); }

        public Visibility ReadButtonVisibility { get => _ReadButtonVisibility; set => SetAndNotify(ref value, ref _ReadButtonVisibility); }

        public Visibility ThrobberVisibility { get => _ThrobberVisibility; set => SetAndNotify(ref value, ref _ThrobberVisibility); }

        public string ProgressText { get => _ProgressText; set => SetAndNotify(ref value, ref _ProgressText); }

        public ObfcmDataset Dataset { get => _Dataset; set => SetAndNotify(ref value, ref _Dataset); }

        public bool ReadSuccessful { get => _ReadSuccessful; set => SetAndNotify(ref value, ref _ReadSuccessful); }
        public string VIN { get => _VIN; set => SetAndNotify(ref value, ref _VIN); }
        public double? KmSum { get => _KmSum; set => SetAndNotify(ref value, ref _KmSum); }
        public double? LiterSum { get => _LiterSum; set => SetAndNotify(ref value, ref _LiterSum); }
        public double? KmDischargeEngineOff { get => _KmDischargeEngineOff; set => SetAndNotify(ref value, ref _KmDischargeEngineOff); }
        public double? KmDischargeEngineOn { get => _KmDischargeEngineOn; set => SetAndNotify(ref value, ref _KmDischargeEngineOn); }
        public double? LiterDischarge { get => _LiterDischarge; set => SetAndNotify(ref value, ref _LiterDischarge); }
        public double? KmCharge { get => _KmCharge; set => SetAndNotify(ref value, ref _KmCharge); }
        public double? LiterCharge { get => _LiterCharge; set => SetAndNotify(ref value, ref _LiterCharge); }
        public double? KWhSum { get => _KWhSum; set => SetAndNotify(ref value, ref _KWhSum); }

        #endregion

        #region Lifecycle

        public ClassicObfcmExamPanel()
        {
            InitializeComponent();

            // Subscribed after InitializeComponent, because UpdateDataset uses the stp* elements
            // that exist only once the markup is loaded.
            this.PropertyChanged += ClassicObfcmExamPanel_PropertyChanged;

            // Applies row visibility once for the initial Dataset, since no PropertyChanged fires
            // until Dataset is assigned.
            UpdateDataset();
        }

        #endregion


        #region Dataset change logic

        /// <summary>
        /// Shows rows by drive type: the litre row is hidden only for Electric, the
        /// plugin-only row is shown only for PluginHybrid, and the kWh row is hidden only for
        /// NonHybridOrMildHybrid.
        /// </summary>
        private void UpdateDataset()
        {
            // For example, PluginHybrid shows all three rows, while NonHybridOrMildHybrid shows
            // only the litre row.
            stpLiter.Visibility = Dataset == ObfcmDataset.Electric ? 
                Visibility.Collapsed : 
                Visibility.Visible;

            stpPluginOnly.Visibility = Dataset == ObfcmDataset.PluginHybrid ?
                Visibility.Visible : 
                Visibility.Collapsed;

            stpKWh.Visibility = Dataset == ObfcmDataset.NonHybridOrMildHybrid ?
                    Visibility.Collapsed :
                    Visibility.Visible;

        }

        private void ClassicObfcmExamPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Dataset has a case here; changes to any other property are ignored by this
            // handler.
            switch(e.PropertyName)
            {
                case nameof(Dataset):
                    UpdateDataset();
                    // Runs after UpdateDataset, so listeners see the new row layout.
                    this.DatasetChanged?.Invoke(this, new RoutedEventArgs());
                    break;
            }
        }

        #endregion

        #region Event handlers

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // Passes on the button's original event args unchanged.
            this.ReadButtonClick?.Invoke(this, e);
        }

        #endregion
    }
}
