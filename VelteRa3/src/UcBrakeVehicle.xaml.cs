/*
 * A vehicle-level brake result section whose property setters push values straight into named
 * child elements. BrakeType sets the header text and the qualification caption. Qualification is
 * forwarded to the uctQualification child. FtMode changes one column caption. These setters reach
 * child elements, so they work only after the constructor's InitializeComponent has run.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UcBrakeVehicle.xaml
    /// </summary>
    public partial class UcBrakeVehicle : UserControl
    {
        private string _BrakeType;
        private string _Qualification;
        private bool _FtMode;

        /// <summary>
        /// A dependency property so XAML can style or bind the column headers; it defaults to
        /// Visible.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderVisibilityProperty =
            DependencyProperty.Register(
                "ColumnHeaderVisibility",
                typeof(Visibility),
                typeof(UcBrakeVehicle),
                new UIPropertyMetadata(Visibility.Visible));

        public Visibility ColumnHeaderVisibility
        {
            get
            {
                return (Visibility)base.GetValue(ColumnHeaderVisibilityProperty);
            }
            set
            {
                base.SetValue(ColumnHeaderVisibilityProperty, value);
            }
        }

        public bool FtMode
        {
            get
            {
                return _FtMode;
            }
            set
            {
                _FtMode = value;
                // Only true changes the caption to "lsz"; setting false later does not change it
                // back.
                if (value)
                {
                    tblFszOrLsz.Text = "lsz";
                }
            }
        }

        public string BrakeType
        {
            get { return _BrakeType; }
            set
            {
                _BrakeType = value;
                uctHeader.Text = value;
                // A BrakeType of X gives the caption "X minősítés".
                uctQualification.Text = $"{value} minősítés";
            }
        }

        public string Qualification
        {
            get { return _Qualification; }
            set
            {
                _Qualification = value;
                uctQualification.Qualification = value;
            }
        }

        public UcBrakeVehicle()
        {
            InitializeComponent();
        }
    }
}
