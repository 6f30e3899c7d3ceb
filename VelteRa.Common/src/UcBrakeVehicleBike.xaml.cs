/*
 * Brake results panel with a bindable ColumnHeaderVisibility that defaults to Visible. Its
 * Qualification property is stored locally and copied into the embedded qualification control on
 * each set.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelteRa.Common
{
    /// <summary>
    /// Interaction logic for UcBrakeVehicleBike.xaml
    /// </summary>
    public partial class UcBrakeVehicleBike : UserControl
    {
        public Visibility ColumnHeaderVisibility
        {
            get { return (Visibility)GetValue(ColumnHeaderVisibilityProperty); }
            set { SetValue(ColumnHeaderVisibilityProperty, value); }
        }
        /// <summary>
        /// Registered with this class as owner, so it is separate from the property of the same
        /// name on UcBrakeVehicle.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderVisibilityProperty =
            DependencyProperty.Register("ColumnHeaderVisibility", typeof(Visibility), typeof(UcBrakeVehicleBike), new UIPropertyMetadata(Visibility.Visible));

        private string _Qualification;
        public string Qualification
        {
            get
            {
                return _Qualification;
            }
            set
            {
                _Qualification = value;
                uctQualification.Qualification = value;
            }
        }

        public UcBrakeVehicleBike()
        {
            InitializeComponent();
        }
    }
}
