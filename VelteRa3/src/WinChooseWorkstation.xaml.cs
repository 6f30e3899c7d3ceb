/*
 * Window built from its XAML that receives the names of existing workstations at construction and
 * keeps them in existingWorkstations.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinChooseWorkstation.xaml
    /// </summary>
    public partial class WinChooseWorkstation : Window
    {
        List<string> existingWorkstations;
        public WinChooseWorkstation(List<string> existingWorkstations)
        {
            InitializeComponent();
            this.existingWorkstations = existingWorkstations;
        }
    }
}
