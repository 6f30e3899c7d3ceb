/*
 * Its constructor only loads the XAML layout; it takes no arguments and sets no values from code.
 */
using EldaTo.Xml;
using EldaTo.Visual;
using EldaTo.Log;
using System.Windows;
using System.Windows.Controls;
using EldaTo.Toolbox;


namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UcEmiValues.xaml
    /// </summary>
    public partial class UcEmiValues : UserControl
    {
        public UcEmiValues()
        {
            InitializeComponent();
        }
    }
}
