/*
 * Runs one on-board fuel consumption read through an EldaTo-level Reader and shows the result in a
 * window. The Start button clears the previous values and calls reader.Start with the stored
 * connection settings. The reader's status, message and measure-ended events are passed back to
 * the UI thread through the dispatcher, where they update the status text, the message list and
 * the displayed values. Save keeps the received ObfcmData in measure after the window closes. Any
 * other way of closing disposes the reader and sets measure to null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EldaTo.Toolbox;
using EldaTo.Log;
using static EldaTo.OBFCM.Language;

namespace EldaTo.OBFCM
{
    /// <summary>
    /// Interaction logic for MeasureWindow.xaml
    /// </summary>
    public partial class MeasureWindow : Window
    {
        #region Nyilvános

        /// <summary>
        /// Owned by this window: its events are handled from the constructor on, and Window_Closing
        /// disposes it.
        /// </summary>
        private Reader reader;
        /// <summary>
        /// Last result received from the reader, or null. Start clears it, a non-null MeasureEnded
        /// result sets it, and an ordinary close sets it to null again, so a caller that reads it
        /// after the window closes gets a value only through Save.
        /// </summary>
        public ObfcmData measure = null;

        /// <summary>
        /// These three and plugin are passed unchanged to reader.Start. UpdateSettings can replace
        /// them at any time, and the new values take effect on the next Start.
        /// </summary>
        private ObdType obd;
        private string port;
        private int baud;

        public static readonly DependencyProperty pluginProperty = DependencyProperty.Register("plugin", typeof(bool), typeof(MeasureWindow), new UIPropertyMetadata(false));
        public bool plugin
        {
            get { return (bool)GetValue(pluginProperty); }
            set { SetValue(pluginProperty, value); }
        }
        /// <summary>
        /// This and the following dependency properties are display copies of the result.
        /// MeasureToLocal sets them on the UI thread, and Start resets them to null or 0.
        /// </summary>
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("time", typeof(DateTime?), typeof(MeasureWindow), new UIPropertyMetadata(null));
        public DateTime? time
        {
            get { return (DateTime?)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }
        public static readonly DependencyProperty vinProperty = DependencyProperty.Register("vin", typeof(string), typeof(MeasureWindow), new UIPropertyMetadata(null));
        public string vin
        {
            get { return (string)GetValue(vinProperty); }
            set { SetValue(vinProperty, value); }
        }
        public static readonly DependencyProperty kmSumProperty = DependencyProperty.Register("kmSum", typeof(double), typeof(MeasureWindow), new UIPropertyMetadata(0.0));
        public double kmSum
        {
            get { return (double)GetValue(kmSumProperty); }
            set { SetValue(kmSumProperty, value); }
        }
        public static readonly DependencyProperty literSumProperty = DependencyProperty.Register("literSum", typeof(double), typeof(MeasureWindow), new UIPropertyMetadata(0.0));
        public double literSum
        {
            get { return (double)GetValue(literSumProperty); }
            set { SetValue(literSumProperty, value); }
        }
        public static readonly DependencyProperty kmDischargeEngineOffProperty = DependencyProperty.Register("kmDischargeEngineOff", typeof(double), typeof(MeasureWindow), new UIPropertyMetadata(0.0));
        public double kmDischargeEngineOff
        {
            get { return (double)GetValue(kmDischargeEngineOffProperty); }
            set { SetValue(kmDischargeEngineOffProperty, value); }
        }
        public static readonly DependencyProperty kmDischargeEngineOnProperty = DependencyProperty.Register("kmDischargeEngineOn", typeof(double), typeof(MeasureWindow), new UIPropertyMetadata(0.0));
        public double kmDischargeEngineOn
        {
            get { return (double)GetValue(kmDischargeEngineOnProperty); }
            set { SetValue(kmDischargeEngineOnProperty, value); }
        }
        public static readonly DependencyProperty literDischargeProperty = DependencyProperty.Register("literDischarge", typeof(double), typeof(MeasureWindow), new UIPropertyMetadata(0.0));
        public double literDischarge
        {
            get { return (double)GetValue(literDischargeProperty); }
            set { SetValue(literDischargeProperty, value); }
        }
        public static readonly DependencyProperty kmChargeProperty = DependencyProperty.Register("kmCharge", typeof(double), typeof(MeasureWindow), new UIPropertyMetadata(0.0));
        public double kmCharge
        {
            get { return (double)GetValue(kmChargeProperty); }
            set { SetValue(kmChargeProperty, value); }
        }
        public static readonly DependencyProperty literChargeProperty = DependencyProperty.Register("literCharge", typeof(double), typeof(MeasureWindow), new UIPropertyMetadata(0.0));
        public double literCharge
        {
            get { return (double)GetValue(literChargeProperty); }
            set { SetValue(literChargeProperty, value); }
        }
        public static readonly DependencyProperty kWhSumProperty = DependencyProperty.Register("kWhSum", typeof(double), typeof(MeasureWindow), new UIPropertyMetadata(0.0));
        public double kWhSum
        {
            get { return (double)GetValue(kWhSumProperty); }
            set { SetValue(kWhSumProperty, value); }
        }

        public bool settingsOnMainWindowEnabled = false;
        /// <summary>
        /// Raised with empty arguments when the settings button is clicked; that button is hidden
        /// until EnableSettingsButton is called.
        /// </summary>
        public event EventHandler SettingsClicked;

        #endregion

        #region Privát
        private static string IamVIP
        {
            get
            {
                string e = "";
                foreach (byte b in new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 })
                {
                    e += (char)(Util.RotateLeft(b, (e.Length + 1) * 3) ^ 0xAA);
                }
                return e;
            }
        }

        public MeasureWindow(Reader reader, ObdType obd, string port, int baud, bool plugin)
        {
            // The reader must be non-null and have EldaTo access, otherwise construction fails
            // before any UI is built.
            if (reader == null || reader.Access != AccessBy.EldaTo) { throw new Exception("Access level of Reader param must be EldaTo."); }
            InitializeComponent();
            this.reader = reader;
            this.obd = obd;
            this.port = port;
            this.baud = baud;
            this.plugin = plugin;
            
            // The reader can raise these events off the UI thread. Each handler therefore goes
            // through Dispatcher.BeginInvoke before it touches controls or dependency properties.
            reader.StatusChanged += (s, e) => StatusChanged(e.Status);
            reader.MeasureEnded += (s, e) => MeasureToLocal(e.Result);
            reader.Message += (s, e) => MessageReceived(e.Text, e.Args);
            
            stpTeszt.Visibility = Visibility.Collapsed;
        }

        public void EnableSettingsButton() { btnSettings.Visibility = Visibility.Visible; }
        /// <summary>
        /// Only stores the values and does not restart a read that is already running.
        /// </summary>
        public void UpdateSettings(ObdType obd, string port, int baud)
        {
            this.obd = obd;
            this.port = port;
            this.baud = baud;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) { Close(); }
        }
        /// <summary>
        /// Runs on every close except the Save path, which unhooks it first. So Escape, the close
        /// button and the title bar all end with the reader disposed and measure null.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            reader.Dispose();
            measure = null;
        }


        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // Save and Start stay disabled until later events turn them back on: a non-null result
            // enables Save, and Status.Idle enables Start.
            measure = null;
            lsbMessages.Items.Clear();
            reader.Start(plugin, obd, port, baud, false);
            ellProgress.Visibility = Visibility.Visible;
            btnStart.IsEnabled = btnSave.IsEnabled = false;
            time = null;
            vin = null;
            // Missing values in a later result also appear as 0, so a zero shown here does not
            // mean a value was read.
            kmSum = literSum = kmDischargeEngineOn = kmDischargeEngineOff = literDischarge = kmCharge = literCharge = kWhSum = 0;
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The cleaned VIN is written into measure before the check. It stays there even if the
            // user cancels and the window remains open.
            measure.VIN = RemoveNonVisibleChars(vin);
            if (!IsVinValid(vin))
            {
                // Cancel keeps the window open with the result intact. OK falls through and saves
                // even a VIN that fails the check.
                if (MessageBox.Show("Az alvázszám nem megfelelő. Mégis menti az eredményeket?", "FIGYELEM", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                {
                    e.Handled = true;
                    return;
                }
            }
            // Unhooking Window_Closing first stops it from disposing the reader and clearing
            // measure, so the caller can still read the result after Close.
            Closing -= Window_Closing;
            Close();
        }
        /// <summary>
        /// Keeps only characters with a code of 0x20 or higher, so "ABC\r\n" becomes "ABC". A null
        /// input stays null, and a string made only of control characters becomes empty.
        /// </summary>
        private string RemoveNonVisibleChars(string text)
        {
            if (text == null) { return null; }
            string t = "";
            foreach (char c in text)
            {
                if (c >= ' ')
                    t += c;
            }
            return t;
        }
        /// <summary>
        /// Needs exactly 17 characters, each an upper-case Latin letter or a digit. A lower-case
        /// letter, a space or a length of 16 gives false. The loop checks every character without
        /// stopping early, which does not change the result.
        /// </summary>
        private bool IsVinValid(string vin)
        {
            if (vin == null || vin.Length != 17) { return false; }
            bool valid = true;
            foreach (char c in vin)
            {
                if (!"ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".Contains(c)) { valid = false; }
            }
            return valid;
        }
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsClicked?.Invoke(this, new EventArgs());
        }

        #region Közös 2
        [Serializable]
        private enum Direction
        {
            None,
            In,
            Out
        }

        /// <summary>
        /// Only Idle turns Start back on and hides the progress ellipse. The other listed statuses
        /// change only the text, and any status not listed leaves the UI as it is.
        /// </summary>
        private void StatusChanged(Status s)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                switch (s)
                {
                    case Status.Idle:
                        btnStart.IsEnabled = true;
                        ellProgress.Visibility = Visibility.Hidden;
                        tbxStatus.Text = "KÉSZENLÉT";
                        break;
                    case Status.Connecting:
                        tbxStatus.Text = "KAPCSOLÓDÁS";
                        break;
                    case Status.ProtocolSearching:
                        tbxStatus.Text = "PROTOKOLL KERESÉS";
                        break;
                    case Status.DataReading:
                        tbxStatus.Text = "ADAT KIOLVASÁS";
                        break;
                }
            }));
        }
        /// <summary>
        /// measure is assigned on the calling thread, before the dispatched UI update runs. A null
        /// result changes nothing, so Save stays disabled after a read that produced no data.
        /// </summary>
        private void MeasureToLocal(ObfcmData mea)
        {
            if (mea != null)
            {
                measure = mea;
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    time = mea.Time;
                    vin = mea.VIN;
                    // GetValueOrDefault turns a missing reading into 0 for display, while measure
                    // itself keeps the null.
                    kmSum = mea.KmSum.GetValueOrDefault();
                    literSum = mea.LiterSum.GetValueOrDefault();
                    kmDischargeEngineOn = mea.KmDischargeEngineOn.GetValueOrDefault();
                    kmDischargeEngineOff = mea.KmDischargeEngineOff.GetValueOrDefault();
                    literDischarge = mea.LiterDischarge.GetValueOrDefault();
                    kmCharge = mea.KmCharge.GetValueOrDefault();
                    literCharge = mea.LiterCharge.GetValueOrDefault();
                    kWhSum = mea.KWhSum.GetValueOrDefault();
                    btnSave.IsEnabled = true;
                }));
            }
        }
        /// <summary>
        /// A line is shown red when the message or any argument contains "err" in any case. For
        /// example, "Error {0}", or args containing "stderr", both count.
        /// </summary>
        private void MessageReceived(string message, params string[] args)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                bool warning = false;
                if (message.ToLower().Contains("err")) { warning = true; }
                if (!warning && args != null) { foreach (string a in args) { if (a.ToLower().Contains("err")) { warning = true; } } }

                // "[Key]" has its brackets stripped and is looked up in the Hungarian dictionary.
                // If the key is found, that entry is used as the format; if not, the bare key text
                // is used. Text without brackets is formatted as it is.
                if (message.StartsWith("[") && message.EndsWith("]"))
                {
                    message = message.Substring(1, message.Length - 2);
                    if (Hungarian.ContainsKey(message))
                    {
                        string mess = Hungarian[message];
                        // string.Format fills {0}, {1}… from args. A stray brace in the chosen
                        // text, or a placeholder with no matching argument, makes it throw.
                        AddMessageLine(string.Format(mess, args), warning);
                    }
                    else
                    {
                        string mess = message;
                        AddMessageLine(string.Format(mess, args), warning);
                    }
                }
                else
                {
                    string mess = message;
                    AddMessageLine(string.Format(mess, args), warning);
                }
            }));
        }
        private void AddMessageLine(string message, bool warning = false)
        {
            // Each line is its own TextBlock, so the colour chosen here stays with that line.
            lsbMessages.Items.Add(new TextBlock() { Foreground = warning ? Brushes.Red : Brushes.Black, Text = (message) });
        }

        #endregion

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnTeszt1_Click(object sender, RoutedEventArgs e)
        {
            LogWindow.Show(this, Security.GetStagePass(IamVIP));
        }

        private void btnTeszt2_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the log permission: at (Permission)250 it resets to 0 with no key, and from
            // any other level it sets 250.
            if (Log.Log.Instance.Permission == (Permission)250)
            {
                Log.Log.SetPermission(0, null);
            }
            else
            {
                Log.Log.SetPermission((Permission)250, IamVIP);
            }
        }

        private void btnTeszt3_Click(object sender, RoutedEventArgs e)
        {

        }

        private void lsbMessages_MouseEnter(object sender, MouseEventArgs e)
        {
            // While the pointer is over the message list it can grow to any width to show long
            // lines. MouseLeave narrows it back to 220.
            lsbMessages.MaxWidth = int.MaxValue;
        }

        private void lsbMessages_MouseLeave(object sender, MouseEventArgs e)
        {
            lsbMessages.MaxWidth = 220;
        }

        private void btnLog_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion
    }
}
