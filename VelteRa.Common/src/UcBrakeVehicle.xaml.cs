/*
 * Brake results panel with a heading, a qualification panel and a column header row. Only the
 * header visibility is a dependency property, so only it can be styled or bound. The other
 * properties are plain fields whose setters copy values into named child controls, and whose
 * getters return the stored field.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace VelteRa.Common
{
    /// <summary>
    /// Interaction logic for UcBrakeVehicle.xaml
    /// </summary>
    public partial class UcBrakeVehicle : UserControl
    {
        public Visibility ColumnHeaderVisibility
        {
            get { return (Visibility)GetValue(ColumnHeaderVisibilityProperty); }
            set { SetValue(ColumnHeaderVisibilityProperty, value); }
        }
        /// <summary>
        /// Defaults to Visible; registered with this class as owner.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderVisibilityProperty =
            DependencyProperty.Register("ColumnHeaderVisibility", typeof(Visibility), typeof(UcBrakeVehicle), new UIPropertyMetadata(Visibility.Visible));

        private bool _FtMode;
        public bool FtMode
        {
            get
            {
                return _FtMode;
            }
            set
            {
                _FtMode = value;
                // Only a true value writes the caption; setting false leaves the caption as it is.
                if (value)
                {
                    tblFszOrLsz.Text = "lsz";
                }
            }
        }

        private string _BrakeType;
        public string BrakeType
        {
            get
            {
                return _BrakeType;
            }
            set
            {
                _BrakeType = value;
                uctHeader.Text = value;
                // The qualification caption is the brake type plus a fixed suffix; a null type
                // gives just the suffix.
                uctQualification.Text = value + " minősítés";
            }
        }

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
                // Copies the value into the embedded control's own Qualification property on every
                // set.
                uctQualification.Qualification = value;
            }
        }

        public UcBrakeVehicle()
        {
            InitializeComponent();
        }
    }
}
