/*
 * Runs an exam screen that polls a list of devices, slides a device info panel in or out, and
 * shows a queue of short messages. A 99 ms System.Timers.Timer checks the connection status of
 * every device in Devices and moves a signed counter, so the panel opens automatically only after
 * about ten polls in a row with a disconnected device and closes after about ten with all devices
 * connected. Toggling the panel with the pull handle suspends this automatic control until the
 * connection state agrees with the panel again. Message queues text that a Windows Forms timer
 * releases one bar at a time, and the IExamWindow members forward to the Window base methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using EldaTo.Devices;
using EldaTo.Toolbox;

namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Interaction logic for ExamWindow.xaml
    /// </summary>
    public partial class ExamWindow : Window, IExamWindow
    {
        /// <summary>
        /// Interval in milliseconds; the handler stops and restarts the timer, so checks never
        /// overlap even when one takes longer than the interval.
        /// </summary>
        private System.Timers.Timer checkDevicesConnected = new System.Timers.Timer(99.0);
        /// <summary>
        /// Signed counter kept between -threshold and threshold: positive values count polls with
        /// every device connected, negative values count polls with a disconnected device, and it
        /// snaps to 0 when the trend flips.
        /// </summary>
        private int allDevicesConnectedCount = 0;
        private int allDevicesConnectedCountThreshold = 10;
        /// <summary>
        /// Written when the window closes and read on the timer thread, hence volatile; it keeps
        /// the poll from restarting itself.
        /// </summary>
        private volatile bool isWindowClosed = false;
        private bool isInfoPanelOpened = false;
        /// <summary>
        /// True after the user toggled the panel; while set, the poll neither opens nor closes it.
        /// </summary>
        private bool infoPanelWasOpenedOrClosedByHand = false;
        private List<string> messages = new List<string>();
        /// <summary>
        /// Its Tick shows the next queued message; it runs only while messages are waiting.
        /// </summary>
        private System.Windows.Forms.Timer messageTimer = new System.Windows.Forms.Timer();

        #region ---------- BindingList<Device> Devices-creator ----------
        /// <summary>
        /// No default is registered, so Devices is null until a caller assigns a list.
        /// </summary>
        public static readonly DependencyProperty DevicesProperty = DependencyProperty.Register("Devices", typeof(BindingList<Device>), typeof(ExamWindow));
        public BindingList<Device> Devices
        {
            get { return (BindingList<Device>)(GetValue(DevicesProperty)); }
            set { SetValue(DevicesProperty, value); }
        }
        #endregion

        public event System.Windows.Input.KeyEventHandler KeyPress;

        public ButtonBar ButtonBar { get; }

        public System.Windows.Controls.StackPanel Panels { get; }

        public Visibility DevicePanelVisibility { get { return grdDeviceStatus.Visibility; } set { grdDeviceStatus.Visibility = value; } }

        public ExamWindow()
        {
            InitializeComponent();
            lsvDeviceList.Items.Clear();
            ButtonBar = bbrButtons;
            Panels = stpPanels;

            // Polling starts here, before the window is loaded or Devices is assigned.
            checkDevicesConnected.Elapsed += CheckDevicesConnected_Elapsed;
            checkDevicesConnected.Start();
            Closed += ExamWindow_Closed;

            messageTimer.Interval = 666;
            messageTimer.Tick += MessageTimer_Tick;

            btnMessageTest.Visibility = Visibility.Hidden;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Shifts the info panel left by its own width plus 2 so it starts off screen; a width
            // of 300 gives an offset of -302.
            ttrDevicePanelHorizontalOffset.X = (grdInfoPanel.ActualWidth + 2) * -1;
        }

        private void ExamWindow_Closed(object sender, EventArgs e)
        {
            // Set before the timer stops so a check already running does not restart it in its
            // finally block.
            isWindowClosed = true;
            checkDevicesConnected.Stop();
            checkDevicesConnected.Elapsed -= CheckDevicesConnected_Elapsed;
        }

        private void CheckDevicesConnected_Elapsed(object sender, ElapsedEventArgs e)
        {
            checkDevicesConnected.Stop();

            try
            {
                Util.RunUiAction(() =>
                {
                    var isAllDevConnected = true;
                    var isAnyDevDisconnected = false;
                    // A device that is neither Connected nor Disconnected clears isAllDevConnected
                    // without setting isAnyDevDisconnected, so the counter stays put; an empty
                    // list counts as all connected.
                    foreach (var device in Devices)
                    {
                        if (device.ConnectionStatus != ConnectionStatus.Connected)
                            isAllDevConnected = false;
                        if (device.ConnectionStatus == ConnectionStatus.Disconnected)
                            isAnyDevDisconnected = true;
                    }

                    if (isAllDevConnected)
                    {
                        // Example: from -4 the increment gives -3, which is then clamped to 0, so
                        // a switch to all connected needs one poll to reset and ten more to reach
                        // 10 and close the panel.
                        if (allDevicesConnectedCount < allDevicesConnectedCountThreshold)
                            allDevicesConnectedCount += 1;
                        if (allDevicesConnectedCount < 0)
                            allDevicesConnectedCount = 0;
                        if (allDevicesConnectedCount == allDevicesConnectedCountThreshold && isInfoPanelOpened == true && infoPanelWasOpenedOrClosedByHand == false)
                            closeInfoPanel();
                    }

                    if (isAnyDevDisconnected)
                    {
                        if (allDevicesConnectedCount > -allDevicesConnectedCountThreshold)
                            allDevicesConnectedCount -= 1;
                        if (allDevicesConnectedCount > 0)
                            allDevicesConnectedCount = 0;
                        if (allDevicesConnectedCount == -allDevicesConnectedCountThreshold && isInfoPanelOpened == false && infoPanelWasOpenedOrClosedByHand == false)
                            openInfoPanel();
                    }

                    // Returns to automatic mode once the panel matches the connection state: open
                    // while some device is not connected, or closed while all are connected.
                    if (infoPanelWasOpenedOrClosedByHand == true && isAllDevConnected != isInfoPanelOpened)
                        infoPanelWasOpenedOrClosedByHand = false;
                });
            }
            catch { }
            finally
            {
                if (!isWindowClosed)
                    checkDevicesConnected.Start();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            KeyPress?.Invoke(sender, e);
        }

        private void DevicesPanelPull_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isInfoPanelOpened == true)
                closeInfoPanel(true);
            else
                openInfoPanel(true);
        }

        private void openInfoPanel(bool byHand = false)
        {
            // Returning early keeps a repeated open from restarting the storyboard or changing the
            // manual flag.
            if (isInfoPanelOpened == true)
                return;

            try
            {
                var sbInfoPanelOpen = FindResource("stbInfoPanelOpen") as Storyboard;
                infoPanelWasOpenedOrClosedByHand = byHand;
                // Flags change before Begin so the next poll sees the new state; failures to find
                // or start the storyboard are swallowed.
                isInfoPanelOpened = true;
                sbInfoPanelOpen.Begin();
            }
            catch
            { }
        }

        private void closeInfoPanel(bool byHand = false)
        {
            if (isInfoPanelOpened == false)
                return;

            try
            {
                var sbInfoPanelClose = FindResource("stbInfoPanelClose") as Storyboard;
                infoPanelWasOpenedOrClosedByHand = byHand;
                isInfoPanelOpened = false;
                sbInfoPanelClose.Begin();
            }
            catch
            { }
        }

        public void Message(string message)
        {
            messages.Add(message);

            // When no message is cycling, the tick handler is called directly so the first bar
            // appears at once and the timer paces the rest.
            if (messageTimer.Enabled == false)
                MessageTimer_Tick(null, null);
        }

        private void MessageTimer_Tick(object sender, EventArgs e)
        {
            if (messages.Count == 0)
            {
                messageTimer.Stop();
                return;
            }

            // Takes the oldest message, puts its bar at the top of the stack and shrinks every
            // older bar below it.
            var msg = new MessageBar(messages.First()) { DarkMode = true };
            messages.RemoveAt(0);
            msg.FadedOut += Msg_FadedOut;
            stpMessages.Children.Insert(0, msg);
            foreach (MessageBar child in stpMessages.Children)
                if (child != stpMessages.Children[0])
                    child.Shrink();

            // Each message restarts the wait, so the next one appears one interval later; an empty
            // queue stops the timer on the following tick.
            messageTimer.Start();
        }

        private void Msg_FadedOut(object sender, EventArgs e)
        {
            stpMessages.Children.Remove(sender as MessageBar);
        }

        bool? IExamWindow.ShowDialog() { return base.ShowDialog(); }

        void IExamWindow.Close() { base.Close(); }

        void IExamWindow.Show() { base.Show(); }

        private void btnMessageTest_Click(object sender, RoutedEventArgs e)
        {
            string feltót = "";
            // Util.Rnd.Next(9) is evaluated again on every pass of the condition, so the filler
            // count is not drawn once up front.
            for (int i = 0; i < Util.Rnd.Next(9); i++)
                feltót += EldaTo.Localize.Loki.Localize("str:ExamMessageTestFiller");
            Message(EldaTo.Localize.Loki.Localize("str:ExamMessageTestText", Util.Rnd.Next(900) + 100) + feltót);
        }
    }
}
