/*
 * UILicenceChecker is a cell control whose IsChecked and IsChangeable dependency properties are
 * set by bindings from outside. A mouse-down flips IsChecked only while IsChangeable is true. The
 * control hides itself while it has no DataContext. UILicenceCheckerConverter turns a bool into a
 * brush: green for true, light gray otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VelteRa3
{
    public partial class UILicenceChecker : UserControl
    {
		/// <summary>
		/// Defaults to false, so an unbound checker or one whose binding finds no value shows as
		/// unchecked.
		/// </summary>
		public static readonly DependencyProperty IsCheckedProperty =
			DependencyProperty.Register("IsChecked", typeof(bool), typeof(UILicenceChecker), new PropertyMetadata(false));

		/// <summary>
		/// Defaults to false, so a checker cannot be toggled unless this is bound or set to true.
		/// </summary>
		public static readonly DependencyProperty IsChangeableProperty =
			DependencyProperty.Register("IsChangeable", typeof(bool), typeof(UILicenceChecker), new PropertyMetadata(false));

		public UILicenceChecker()
        {
            InitializeComponent();
        }

		public bool IsChecked
		{
			get { return (bool)GetValue(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}

		public bool IsChangeable
		{
			get { return (bool)GetValue(IsChangeableProperty); }
			set { SetValue(IsChangeableProperty, value); }
		}

		/// <summary>
		/// Flips IsChecked on a click while IsChangeable is set. A TwoWay binding on IsChecked
		/// carries the change back to its source.
		/// </summary>
		private void tbPipa_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (this.IsChangeable)
				this.IsChecked = !this.IsChecked;
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Hidden rather than Collapsed keeps the control's layout space, so the surrounding
			// cell keeps its size while it is empty.
			if (this.DataContext == null)
			{
				this.Visibility = System.Windows.Visibility.Hidden;
			}
			else
			{
				this.Visibility = System.Windows.Visibility.Visible;
			}
		}
	}


	public class UILicenceCheckerConverter : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// Returns a new brush on every call: null gives light gray, true gives green and false
		/// gives light gray.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush();
			brush.Color = System.Windows.Media.Colors.LightGray;
			if (value == null) { return brush; }    //No value found.

			if (((bool)value) == true)
			{
				brush.Color = System.Windows.Media.Colors.Green;
			}
			else
			{
				brush.Color = System.Windows.Media.Colors.LightGray;
			}
			return brush;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The brush is for display only, so converting back is not supported and any attempt
			// throws.
			throw new NotSupportedException();
		}
	}
}
