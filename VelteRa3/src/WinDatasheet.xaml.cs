using System.Windows;
using VelteRa.Common;
using VelteRa3.Worksheet;

namespace VelteRa3
{
    /// <summary>
    /// The vehicle datasheet of a worksheet: edits the Vehicle read from the last examination's
    /// JARMU; the caller writes it back when the dialog returns true.
    /// </summary>
    public partial class WinDatasheet : Window
    {
        public WinDatasheet(Worksheetclass worksheet, Vehicle vehicle)
        {
            InitializeComponent();
            Title = "Adatlap - #" + worksheet.ID;
            DataContext = vehicle;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
