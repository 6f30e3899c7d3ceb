/*
 * User control with a page number and a page count as dependency properties, so markup can bind
 * them; both default to 1.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelteRa.Common
{
    /// <summary>
    /// UcPage.xaml interakciós logikája
    /// </summary>
    public partial class UcPage : UserControl
    {
        public int PageNum
        {
            get { return (int)GetValue(PageNumProperty); }
            set { SetValue(PageNumProperty, value); }
        }

        /// <summary>
        /// Registered without validation, so zero, negative values or a PageNum above PageSum are
        /// accepted as they are.
        /// </summary>
        public static readonly DependencyProperty PageNumProperty = DependencyProperty.Register("PageNum", typeof(int), typeof(UcPage), new UIPropertyMetadata(1));

        public int PageSum
        {
            get { return (int)GetValue(PageSumProperty); }
            set { SetValue(PageSumProperty, value); }
        }

        public static readonly DependencyProperty PageSumProperty = DependencyProperty.Register("PageSum", typeof(int), typeof(UcPage), new UIPropertyMetadata(1));

        public UcPage()
        {
            InitializeComponent();
        }
    }
}
