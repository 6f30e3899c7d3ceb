/*
 * The brake result section for a bike. It offers only column header visibility and a
 * qualification, which is stored and also forwarded to the uctQualification child element.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UcBrakeVehicleBike.xaml
    /// </summary>
    public partial class UcBrakeVehicleBike : UserControl
    {
        private string _Qualification;

        /// <summary>
        /// Registered under the same name as UcBrakeVehicle's property but owned by this type, so
        /// the two are separate properties; it defaults to Visible.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderVisibilityProperty =
            DependencyProperty.Register(
                "ColumnHeaderVisibility",
                typeof(Visibility),
                typeof(UcBrakeVehicleBike),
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

        public string Qualification
        {
            get { return _Qualification; }
            set
            {
                _Qualification = value;
                // The child's setter runs here, so this works only after InitializeComponent has
                // run in the constructor.
                uctQualification.Qualification = value;
            }
        }

        public UcBrakeVehicleBike()
        {
            InitializeComponent();
        }
    }
}
