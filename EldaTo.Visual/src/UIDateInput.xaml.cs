/*
 * A date field whose Date property binds two-way by default and raises DateChanged from its
 * property-changed callback; the pick button edits a copy of the date in a WinDateInput dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EldaTo.Visual
{
    /// <summary>
    /// A date field; the button opens WinDateInput at the cursor, and DateChanged follows every
    /// change of Date.
    /// </summary>
    public partial class UIDateInput : UserControl
    {
        /// <summary>
        /// The callback runs only when the stored value changes, so assigning the same date raises
        /// no DateChanged; the default is the day on which the property was registered.
        /// </summary>
        public static readonly DependencyProperty DateProperty =
            DependencyProperty.Register("Date", typeof(DateTime), typeof(UIDateInput),
                new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => (d as UIDateInput).DateChanged?.Invoke(d, EventArgs.Empty)));

        public DateTime Date
        {
            get { return (DateTime)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        public event EventHandler DateChanged;

        public UIDateInput()
        {
            InitializeComponent();
        }

        private void btnPick_Click(object sender, RoutedEventArgs e)
        {
            WinDateInput winDateInput = new WinDateInput { Date = Date };
            // Date is written back only when the dialog returns true; cancelling or closing the
            // dialog leaves the field unchanged.
            if (winDateInput.ShowDialog() == true)
                Date = winDateInput.Date;
        }
    }
}
