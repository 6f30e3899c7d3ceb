/*
 * Its constructor only loads the XAML layout; no values are set from code and it takes no
 * arguments.
 */
using System.Windows;
using System.Windows.Controls;
using EldaTo.Xml;
using EldaTo.Visual;
using EldaTo.Log;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UcBrakeDiagAxle.xaml
    /// </summary>
    public partial class UcBrakeDiagAxle : UserControl
    {
        public UcBrakeDiagAxle()
        {
            InitializeComponent();
        }
    }
}
