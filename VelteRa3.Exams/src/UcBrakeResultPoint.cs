/*
 * Code-behind that only loads the markup-defined layout and adds no behaviour.
 */
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;
using System.Windows;
using System.Windows.Controls;

namespace VelteRa3.Exams
{
    public partial class ucBrakeResultPoint : UserControl
    {
        public ucBrakeResultPoint()
        {
            InitializeComponent();
        }
    }
}
