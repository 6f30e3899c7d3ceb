using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace EldaTo.Visual
{
    /// <summary>
    /// A serial port name field; the list offers the ports present when it is opened, and any name
    /// can be typed.
    /// </summary>
    public partial class UIComPortInput : UserControl
    {
        public static readonly DependencyProperty ComPortProperty =
            DependencyProperty.Register("ComPort", typeof(string), typeof(UIComPortInput),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string ComPort
        {
            get { return (string)GetValue(ComPortProperty); }
            set { SetValue(ComPortProperty, value); }
        }

        public UIComPortInput()
        {
            InitializeComponent();
        }

        private void cbPort_DropDownOpened(object sender, EventArgs e)
        {
            string port = ComPort;
            cbPort.ItemsSource = SerialPort.GetPortNames();
            ComPort = port;
        }
    }
}
