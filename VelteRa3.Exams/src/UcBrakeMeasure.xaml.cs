/*
 * Hosts the brake measurement view and passes a press of its save-and-exit button on to
 * subscribers of SaveAndQuitButtonPressed, with empty event data.
 */
#region using directives

using System;
using System.Resources;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using EldaTo.Hardware.Drivers;
using EldaTo.Log;
using EldaTo.Toolbox;
using EldaTo.Visual;
using EldaTo.Xml;
using System.Windows.Media.Animation;

using WinForms = System.Windows.Forms;

#endregion

namespace VelteRa3.Exams
{
    /// <summary>
    /// Interaction logic for UcBrakeMeasure.xaml
    /// </summary>
    public partial class UcBrakeMeasure : UserControl
    {
        public event EventHandler SaveAndQuitButtonPressed;
        
        public UcBrakeMeasure()
        {
            InitializeComponent();
        }
        
        private void btnSaveAndExit_Click(object sender, RoutedEventArgs e)
        {
            // Raising the event with no subscribers would hit a null delegate, so the click does
            // nothing when no handler is attached.
            if (SaveAndQuitButtonPressed != null)
            {
                SaveAndQuitButtonPressed(this, new EventArgs());        
            }                
        }
    }
}
