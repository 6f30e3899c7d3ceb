/*
 * Checks a remote campaign list on a background thread and opens the first campaign that qualifies
 * in an owned overlay window with an embedded browser. CampaignCheckThread downloads list.txt over
 * FTP, keeps one entry per number, and filters the list against the ini file, the date and this
 * machine's HardwarekeyID. Navigating away from the campaign site writes
 * LastClickedCampaignNumber, which later checks read to suppress that campaign and the ones linked
 * after it.
 */
using Newtonsoft.Json;
using EldaTo.Toolbox;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VelteRa3
{
    [DebuggerDisplay("num = {num}, linkedNum = {linkedNum}, start = {start}, title = {title},url = {url}, ids = {ids}")]
    public class CampaignListItem
    {
        public int num { get; set; }
        public int linkedNum { get; set; }
        public DateTime start { get; set; }
        public string title { get; set; }
        public string url { get; set; }
        public string ids { get; set; }
    }

    /// <summary>
    /// An overlay window to show big campaigns
    /// </summary>
    public partial class WinCampaign : Window
    {
        public int CampaignNumber { get; set; }

        /// <summary>
        /// VelteRa3.ini [beallitasok] CampaignFtpRoot; without it the local machine.
        /// </summary>
        private static string campaignFtpRoot = App.IniFile.GetString("beallitasok", "CampaignFtpRoot", "ftp://127.0.0.1/campaign");

        /// <summary>
        /// Returns at once because the network and ini work runs on a background thread; any
        /// failure there, such as a download or JSON error, is only logged.
        /// </summary>
        public static void CampaignCheckThread()
        {
            App.MainWindow.lastCampaignCheckTime = DateTime.Now;
            new System.Threading.Thread(() =>
            {
                try
                {
                    string hkid = Config.ConfigProvider.Instance.wcfdatabase.HardwarekeyID.ToString();
                    MemoryStream ms = Ftp.Download(campaignFtpRoot + "/list.txt", "FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER");
                    List<CampaignListItem> campaigns = JsonConvert.DeserializeObject<List<CampaignListItem>>(new StreamReader(ms).ReadToEnd());

                    campaigns.Sort((a, b) => a.num.CompareTo(b.num));
                    // Every element after the first in each num group is collected, so one entry
                    // per num survives; Remove deletes those exact objects.
                    var letoltendo = campaigns.GroupBy(x => x.num).SelectMany(g => g.Skip(1)).ToList();
                    foreach (var campaign in letoltendo) campaigns.Remove(campaign);

                    IniFile ini = new IniFile(Path.ChangeExtension(App.ExePath, "ini"));
                    int LastShownCampaignNumber = ini.GetInt32("beallitasok", "LastShownCampaignNumber", -1);
                    int LastClickedCampaignNumber = ini.GetInt32("beallitasok", "LastClickedCampaignNumber", -1);

                    // The clicked campaign and every campaign whose linkedNum is already in the
                    // set are suppressed. Because the list is sorted by num, chains only reach
                    // higher numbers: if 5 was clicked, 7 linked to 5 and then 9 linked to 7 are
                    // both added.
                    List<int> shownNumbers = new List<int>();
                    if (LastClickedCampaignNumber > 0) shownNumbers.Add(LastClickedCampaignNumber);
                    foreach (var campaign in campaigns)
                    {
                        if (shownNumbers.Contains(campaign.linkedNum))
                            shownNumbers.Add(campaign.num);
                    }

                    // The index advances only when nothing is removed, so RemoveAt never skips the
                    // element that shifts into place.
                    for (int i = 0; i < campaigns.Count; )
                    {
                        // The ids test removes a campaign unless exactly one of '*' and the
                        // HardwarekeyID substring is present: '*' targets everyone except the
                        // listed ids, and no '*' targets only the listed ids.
                        if (
                            campaigns[i].num <= LastShownCampaignNumber
                            || campaigns[i].start > DateTime.Now
                            || campaigns[i].start < DateTime.Now.AddMonths(-1)
                            || shownNumbers.Contains(campaigns[i].num)
                            || (
                                (!campaigns[i].ids.Contains("*") || campaigns[i].ids.Contains(hkid) )
                                && (campaigns[i].ids.Contains("*") || !campaigns[i].ids.Contains(hkid) )
                               )
                        )
                        {
                            campaigns.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                    // The campaign with the earliest start is opened, and only one is opened per
                    // check.
                    campaigns = campaigns.OrderBy(x => x.start).ToList();

                    if (campaigns.Count > 0)
                    {
                        // The window has to be created on the UI thread, so the call goes through
                        // the dispatcher.
                        Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                        {

                            App.MainWindow.winCampaign = new WinCampaign(campaigns.First().url, campaigns.First().num);

                        }));
                    }
                }
                catch (Exception ex)
                {
                    EldaTo.Log.Log.Add(ex);
                }
            }) { IsBackground = true }.Start();
        }

        public WinCampaign(string url, int number)
        {
            InitializeComponent();
            // On a 1080-pixel-high primary screen this gives 880.
            Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - 200;
            Owner = App.MainWindow;
            CampaignNumber = number;
            webBrowser.Navigate(url);
        }

        private void webBrowser_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            string url = e.Url.ToString();
            // URLs containing campaigns.example stay inside the overlay; any other navigation is
            // cancelled and counts as a click on this campaign.
            if (!url.Contains("campaigns.example"))
            {
                e.Cancel = true;

                IniFile ini = new IniFile(Path.ChangeExtension(App.ExePath, "ini"));
                ini.WriteValue("beallitasok", "LastClickedCampaignNumber", CampaignNumber);

                // Only absolute http or https targets are passed to Process.Start; other cancelled
                // links just record the click.
                if (e.Url.IsAbsoluteUri
                    && (e.Url.Scheme == Uri.UriSchemeHttp || e.Url.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(e.Url.AbsoluteUri);
                }
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
