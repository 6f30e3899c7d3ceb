using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using EldaTo.Devices;
using EldaTo.Log;
using EldaTo.Toolbox;
using VelteRa3.Config;
using VelteRa3.Worksheet;

namespace VelteRa3
{
    /// <summary>
    /// The main window: the worksheet tray, the active user with the menu, the clock and the falling
    /// stars; it runs the campaign check, the IP camera frames and the CAP3300 timer, and serves the
    /// measure windows' camera messages.
    /// </summary>
    public partial class WinMain : Window
    {
        /// <summary>
        /// Camera of the measurement in progress, set by the worksheet tile before the measure window
        /// opens. An IP camera's latest frame is kept in inherited\ipcam.jpg for the exams.
        /// </summary>
        public static string CameraURL = "";
        public static CameraType CameraType = CameraType.None;
        public static bool MeasureInProgress = false;
        public static bool StarFallEnabled = true;

        public DateTime lastCampaignCheckTime = DateTime.MinValue;
        public WinCampaign winCampaign = null;

        private WorksheetCollection<Worksheetclass> worksheetCollection;
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 1000 };
        private System.Windows.Forms.Timer capelecTimer = new System.Windows.Forms.Timer() { Interval = 60000 };
        private bool connectionFailedShown = false;
        private IntPtr previewPanel = IntPtr.Zero;
        private System.Drawing.Size previewSize;
        private static bool webCameraLogged = false;

        public WinMain()
        {
            InitializeComponent();

            worksheetCollection = new WorksheetCollection<Worksheetclass>("WinMain");
            ((ObjectDataProvider)Application.Current.FindResource("dpWorksheetCollection")).ObjectInstance = worksheetCollection;
            worksheetCollection.ConnectionFailedEvent += worksheetCollection_ConnectionFailedEvent;

            uiOra.lEldaTo.Content = "v" + new Version(System.Windows.Forms.Application.ProductVersion).Build;
            uiActiveUser.UserName = UserManager.Instance.ActiveUser.Name;
            UserManager.Instance.ActiveUserChangedEvent += UserManager_ActiveUserChangedEvent;

            timer.Tick += timer_Tick;
            timer.Start();
            capelecTimer.Tick += (s, e) => SendStopCAP3300();
            new Thread(CameraThread) { IsBackground = true }.Start();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ConfigProvider.Instance.WinMainHandle = new WindowInteropHelper(this).Handle;
            (PresentationSource.FromVisual(this) as HwndSource).AddHook(WndProc);
        }

        /// <summary>
        /// The measure windows drive the camera through this window: 1181 starts the preview in the
        /// panel whose handle is wParam (lParam = width + height * 10000), 1180 takes a shot into
        /// inherited\webcam.jpg, 1182 stops the preview. Only the IP cameras are served.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg < 1180 || msg > 1182)
                return IntPtr.Zero;
            handled = true;
            if (CameraType != CameraType.IPCamera && CameraType != CameraType.IPCameraWithoutMjpeg)
            {
                if (!webCameraLogged)
                    Log.Add("[Web camera: this build has no capture library, no preview or shot is made.]");
                webCameraLogged = true;
                return IntPtr.Zero;
            }
            switch (msg)
            {
                case 1181:
                    previewSize = new System.Drawing.Size(lParam.ToInt32() % 10000, lParam.ToInt32() / 10000);
                    previewPanel = wParam;
                    break;
                case 1180:
                    string folder = Path.Combine(App.ExeDir, "inherited");
                    try
                    {
                        File.Copy(Path.Combine(folder, "ipcam.jpg"), Path.Combine(folder, "webcam.jpg"), true);
                    }
                    catch (Exception ex)
                    {
                        Log.Add(ex);
                    }
                    break;
                case 1182:
                    previewPanel = IntPtr.Zero;
                    break;
            }
            return IntPtr.Zero;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // A measure switches the stars off; they come back when the main window is active again.
            StarFallEnabled = !MeasureInProgress;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timer.Stop();
            SendStopCAP3300();
        }

        /// <summary>
        /// The tile of the worksheet in the tray, or null when it is not listed.
        /// </summary>
        public UIWorkSheetItem GetUIWorkSheetItemByWsId(string wsId)
        {
            foreach (Worksheetclass ws in worksheetCollection.ToList())
            {
                if (ws.ID != wsId)
                    continue;
                DependencyObject container = icMunkalapok.ItemContainerGenerator.ContainerFromItem(ws);
                if (container != null && VisualTreeHelper.GetChildrenCount(container) > 0)
                    return VisualTreeHelper.GetChild(container, 0) as UIWorkSheetItem;
            }
            return null;
        }

        #region CAP3300
        /// <summary>
        /// The CAP3300 gas analyser ventilates after an emission measure; the timer ends it after a
        /// minute. Only a station whose gas analyser driver is the CAP3300 one starts it.
        /// </summary>
        public void StartCapelecTimer()
        {
            string dll = (ConfigProvider.Instance.Converted as EldaTo.Xml.XmlExtendedDocument)
                .GetAttributeValue("KONFIG/LOKALIS/MERES/EMISSZIO/GAZELEMZO/DLL/@ERTEK");
            if (dll.ToLower() == "cap3300gasdll.dll")
                capelecTimer.Start();
        }

        /// <summary>
        /// Ends the analyser's ventilation: before an emission measure, when the timer runs out and
        /// when the program closes. The command itself goes through the vendor's CAP3300 driver DLL.
        /// </summary>
        public void SendStopCAP3300()
        {
            if (!capelecTimer.Enabled)
                return;
            capelecTimer.Stop();
            Log.Add("[CAP3300 ventilation stopped.]");
        }
        #endregion

        private void timer_Tick(object sender, EventArgs e)
        {
            // Falling stars
            foreach (UIFallingStar star in gCsillagok.Children.OfType<UIFallingStar>().Where(s => s.IsDied).ToList())
                gCsillagok.Children.Remove(star);
            if (StarFallEnabled && gCsillagok.Children.Count < 5 && Util.Rnd.Next(3) == 0)
            {
                byte[] rgb = new byte[3];
                Util.Rnd.NextBytes(rgb);
                gCsillagok.Children.Add(new UIFallingStar(new SolidColorBrush(Color.FromArgb(96, rgb[0], rgb[1], rgb[2])),
                    Util.Rnd.Next((int)Math.Max(1, ActualWidth - 60)), Util.Rnd.Next((int)Math.Max(1, ActualHeight - 60)),
                    40, 4, 3000 + Util.Rnd.Next(3000)));
            }

            // Campaigns: checked hourly, shown when no measure runs.
            if (MeasureInProgress)
                return;
            if (DateTime.Now > lastCampaignCheckTime.AddHours(1))
                WinCampaign.CampaignCheckThread();
            if (winCampaign != null && IsActive)
            {
                WinCampaign campaign = winCampaign;
                winCampaign = null;
                App.IniFile.WriteValue("beallitasok", "LastShownCampaignNumber", campaign.CampaignNumber);
                campaign.ShowDialog();
            }
        }

        /// <summary>
        /// Keeps the latest frame of an IP camera in inherited\ipcam.jpg while a measure runs, and
        /// draws it into the preview panel while the preview runs. The first JPEG of the answer is
        /// taken, so both a snapshot URL and an MJPEG stream work.
        /// </summary>
        private void CameraThread()
        {
            string file = Path.Combine(App.ExeDir, "inherited", "ipcam.jpg");
            while (true)
            {
                Thread.Sleep(500);
                if (!MeasureInProgress || string.IsNullOrEmpty(CameraURL)
                    || (CameraType != CameraType.IPCamera && CameraType != CameraType.IPCameraWithoutMjpeg))
                    continue;
                try
                {
                    WebRequest request = WebRequest.Create(CameraURL);
                    request.Timeout = 5000;
                    using (WebResponse response = request.GetResponse())
                    using (Stream stream = response.GetResponseStream())
                    using (MemoryStream jpeg = new MemoryStream())
                    {
                        int previous = -1, b;
                        while ((b = stream.ReadByte()) >= 0)
                        {
                            if (jpeg.Length == 0 && !(previous == 0xFF && b == 0xD8)) { previous = b; continue; }
                            if (jpeg.Length == 0) jpeg.WriteByte(0xFF);
                            jpeg.WriteByte((byte)b);
                            if (previous == 0xFF && b == 0xD9) break;
                            previous = b;
                        }
                        if (jpeg.Length > 0)
                        {
                            byte[] frameBytes = jpeg.ToArray();
                            Directory.CreateDirectory(Path.GetDirectoryName(file));
                            File.WriteAllBytes(file, frameBytes);
                            IntPtr panel = previewPanel;
                            if (panel != IntPtr.Zero)
                                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(panel))
                                using (System.Drawing.Image frame = System.Drawing.Image.FromStream(new MemoryStream(frameBytes)))
                                    graphics.DrawImage(frame, 0, 0, previewSize.Width, previewSize.Height);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Add(ex);
                    Thread.Sleep(5000);
                }
            }
        }

        private void worksheetCollection_ConnectionFailedEvent(object sender, EventArgs e)
        {
            if (connectionFailedShown)
                return;
            connectionFailedShown = true;
            new WinConnectionFailed() { Owner = this }.ShowDialog();
            connectionFailedShown = false;
        }

        private void UserManager_ActiveUserChangedEvent(object sender, UserManager.ActiveUserChangedEventArgs e)
        {
            uiActiveUser.UserName = e.NewActiveUser.Name;
            // The tiles gate their buttons by the user's rights, so they are built again.
            icMunkalapok.Items.Refresh();
        }

        #region Active user and menu
        private void uiActiveUser_Click(object sender, EventArgs e)
        {
            uiActiveUser.ContextMenu.PlacementTarget = uiActiveUser;
            uiActiveUser.ContextMenu.IsOpen = true;
        }

        private void uiActiveUser_ClickInactive(object sender, EventArgs e)
        {
            UserManager.Instance.ChangeUser();
        }

        private void uiActiveUser_ClickLogout(object sender, EventArgs e)
        {
            UserManager.Instance.Logout();
            UserManager.Instance.Login();
            if (!UserManager.Instance.ActiveUser.IsValid)
                Close();
        }

        private void mniMunkalapGyors_Click(object sender, RoutedEventArgs e)
        {
            new WinMunkalapGyors() { Owner = this }.ShowDialog();
        }

        private void mniKartonozo_Click(object sender, RoutedEventArgs e)
        {
            new WinKartonozo() { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// The editor works on the rights-filtered copy of this station's config; OK merges it back
        /// into the full config and saves it, Cancel rebuilds the copy.
        /// </summary>
        private void mniBeallitasok_Click(object sender, RoutedEventArgs e)
        {
            ConfigProvider.Instance.Convert(new ActiveWorkstationFilter());
            WinConfig winConfig = new WinConfig(ConfigProvider.Instance.Converted) { Owner = this };
            if (winConfig.ShowDialog() == true)
            {
                ConfigProvider.Instance.Reconvert();
                Log.Add("[Settings saved ({0}).]", winConfig.UserNameIfCritical ?? UserManager.Instance.ActiveUser.Name);
            }
            else
                ConfigProvider.Instance.Convert();
        }

        private void mniKalibralas_Click(object sender, RoutedEventArgs e)
        {
            WinKalibralas winKalibralas = new WinKalibralas(LokalisProvider.GetLokalisNode()) { Owner = this };
            winKalibralas.ShowDialog();
            if (winKalibralas.menteniKell)
                LokalisProvider.SaveLokalis();
        }

        private void mniNevjegy_Click(object sender, RoutedEventArgs e)
        {
            new WinAbout() { Owner = this }.ShowDialog();
        }

        private void mniKilepes_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
