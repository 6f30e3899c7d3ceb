/*
 * Runs the VelteRa3 host from a window: Load starts the host's parts in a fixed order and
 * ProgramFinish undoes them. Load first looks on the network for another running host and quits if
 * one answers. It then loads worksheets, opens four net.tcp WCF services, starts the UDP
 * certificate responder, the KÖKIR module, the optional update module and the measure query
 * server, and may merge the default config into the site config. The support file query and the
 * config sync with the outside SOAP services run afterwards on a background thread, which writes
 * public static fields and the database. Every shutdown path (exit menu, form closing, failed
 * start) ends in ProgramFinish, which runs its body only once.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using EldaTo.DataBase;
using EldaTo.Hardware.HardwareKey;
using EldaTo.Log;

namespace VelteRa3Host
{
    /// <summary>
    /// The host's window. Loading it starts every service of the host; ProgramFinish stops them.
    /// </summary>
    public partial class frmMain : Form
    {
        /// <summary>
        /// Filled by ReadSupportFileInfo on the background thread started in frmMain_Load, as is
        /// supportFilePath; both stay "" until then, and if the path query fails after the version
        /// query succeeded, only the version is set.
        /// </summary>
        public static string supportFileVersion = "";
        public static string supportFilePath = "";
        /// <summary>
        /// XSLT turning a MUNKALAP into the HTML certificate backup (cert.xslt beside the program).
        /// </summary>
        public static string certXslt = "";
        /// <summary>
        /// Loaded from the KOKIRTeszt setting (false when missing) in frmMain_Load and kept in step
        /// with the menu item, whose handler also writes it back to the settings.
        /// </summary>
        public static bool IsKOKIRTeszt = false;
        public static bool SkipEmiPhoto = false;
        /// <summary>
        /// Static, so the last constructed window sets it for the whole process; the
        /// service-manager constructor passes false.
        /// </summary>
        public static bool HandMeasure = false;

        /// <summary>
        /// sync runs SyncConfig after ReadSupportFileInfo on the load thread, update creates the
        /// UpdateModule and enables its menu item, and updateschema runs UpdateConfigSchema during
        /// load.
        /// </summary>
        bool sync, update, updateschema;
        pmHostService service;
        /// <summary>
        /// finished lets ProgramFinish run its body once; closing is set by FormClosing so
        /// ProgramFinish does not call Close on a form that is already closing.
        /// </summary>
        bool finished, closing;

        MultiHostChecker multiHostChecker;
        /// <summary>
        /// Only hosts whose Open succeeded are added here; ProgramFinish closes each one and clears
        /// the list.
        /// </summary>
        List<ServiceHost> serviceHosts = new List<ServiceHost>();
        udpHostCertificate hostCertificate;
        KokirModul kokirModul;
        UpdateModule updateModule;
        frmCamera camera;
        XmlConfigIndexer settings = new XmlConfigIndexer();

        public frmMain(bool sync, bool update, bool handmeasure, bool updateschema)
        {
            this.sync = sync;
            this.update = update;
            this.updateschema = updateschema;
            HandMeasure = handmeasure;
            InitializeComponent();
        }

        /// <summary>
        /// Started as a plug-in of the service manager: a normal start with sync and update, and
        /// the log lives as long as the service.
        /// </summary>
        public frmMain(pmHostService service) : this(true, true, false, false)
        {
            // Log.Start here pairs with Log.Stop at the end of ProgramFinish, which only runs when
            // service is set.
            this.service = service;
            Log.Start();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // Subscribed first so the start-up messages below appear in the list box;
            // ProgramFinish unsubscribes before the form closes.
            Log.Instance.PublicLogMessageSent += Log_PublicLogMessageSent;
            Log.Add("[VelteRa3Host indítása...]");
            // Under Mono the first HttpUtility call (AT3DB_Access.GetAT3Schema) would read the ASP.NET
            // settings and put them in place of this program's configuration (endpoints, appSettings).
            System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();

            // A missing DatabaseIP key in appSettings gives null here, which becomes the
            // DataSource.
            DatabaseHost.DatabaseAddress = new DatabaseConnection() { DataSource = ConfigurationManager.AppSettings["DatabaseIP"], Database = "AT3DB" };
            DatabaseHost.AT2DatabaseAddress = new DatabaseConnection() { DataSource = "", Database = "" };
            // Load runs on the UI thread, so SynchronizationContext.Current is that thread's
            // context; KokirModul and UpdateModule below get the same one.
            DatabaseHost.hardwarekey = new HardwareKeyHasp(SynchronizationContext.Current);
            IsKOKIRTeszt = (bool)settings["KOKIRTeszt", typeof(bool), false];
            // When IsKOKIRTeszt is true, this raises kokirTesztToolStripMenuItem_CheckedChanged,
            // which returns at once because the flag already matches, so nothing is written back.
            kokirTesztToolStripMenuItem.Checked = IsKOKIRTeszt;
            try
            {
                // cert.xslt is looked up in the assembly's folder, not the working directory; if
                // it cannot be read, the error is logged and certXslt stays "".
                certXslt = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), "cert.xslt"));
            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }

            // Only one host may serve the lane: ask before opening our own UDP responder.
            multiHostChecker = new MultiHostChecker();
            multiHostChecker.start();
            // The fixed one-second wait gives another host time to answer before otherHostName is
            // read, and it is read only this once.
            Thread.Sleep(1000);
            if (multiHostChecker.otherHostName != "")
            {
                Log.Add("[Már fut egy VelteRa3Host a hálózaton: {0}]", multiHostChecker.otherHostName, LogLabel.ERROR);
                MessageBox.Show("Már fut egy VelteRa3Host a hálózaton: " + multiHostChecker.otherHostName, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // ProgramFinish closes the form; return skips every later step, and the null
                // checks in ProgramFinish cover the fields left unset.
                ProgramFinish();
                return;
            }

            DatabaseHost.WorksheetsLoad();

            // Receive and send timeouts are 10 s for Database, Mutex and Common and 70 s for
            // PRSmirror. A service that fails to open is logged and left out, while the others
            // still start; Common serves as its own contract type.
            OpenServiceHost(typeof(DatabaseHost), typeof(IDatabaseHost), "net.tcp://localhost:8000/Database", 10);
            OpenServiceHost(typeof(MutexHost), typeof(IMutexHost), "net.tcp://localhost:8000/Mutex", 10);
            OpenServiceHost(typeof(PRSmirror), typeof(IPRSmirror), "net.tcp://localhost:8000/PRSmirror", 70);
            OpenServiceHost(typeof(Common), typeof(Common), "net.tcp://localhost:8000/Common", 10);

            hostCertificate = new udpHostCertificate();

            // Mono finds a configured client contract through a cache that is not thread-safe; it is
            // filled here, before the threads below create their clients.
            try
            {
                // The client is created and aborted only for that side effect; if creating it
                // throws, the error is logged and start-up goes on.
                new BRIVOTOLicenseGateway.LicenseSoapClient().Abort();
            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }

            try
            {
                // If the constructor throws, kokirModul stays null and the host runs without it;
                // ProgramFinish skips it.
                kokirModul = new KokirModul(SynchronizationContext.Current);
            }
            catch (Exception ex)
            {
                Log.Add("[A KÖKIR modul nem indult el: {0}]", ex.Message, LogLabel.ERROR);
                Log.Add(ex);
            }

            if (update)
                updateModule = new UpdateModule(settings["RegistrationCode", ""], ProgramFinish, SynchronizationContext.Current);
            // With update false the menu item stays disabled, which keeps
            // programfrissítésToolStripMenuItem_Click away from the null updateModule.
            programfrissítésToolStripMenuItem.Enabled = updateModule != null;

            MeasureQueryServer.Start();

            // This runs synchronously on the UI thread before the sync thread below starts, so
            // SyncConfig reads the merged config.
            if (updateschema)
                UpdateConfigSchema();

            // The outside services may answer slowly: asked on a thread of their own.
            new Thread(delegate ()
            {
                ReadSupportFileInfo();
                if (sync)
                    SyncConfig();
            }) { IsBackground = true }.Start();

            Log.Add("[VelteRa3Host elindult.]");
        }

        /// <summary>
        /// Opens one WCF service with the binding the VelteRa3 clients use (net.tcp, no security,
        /// reliable session where the runtime has it). A failure is logged and the host goes on
        /// without that service: under Mono only the first service can listen on a port.
        /// </summary>
        public ServiceHost OpenServiceHost(Type service, Type contract, string address, int timeoutSeconds)
        {
            // Returns the opened host, or null on failure; a host that failed to open is never
            // tracked, so ProgramFinish never closes it.
            try
            {
                ServiceHost host = CreateServiceHost(service, contract, address, timeoutSeconds);
                host.Open();
                serviceHosts.Add(host);
                Log.Add("[{0} szolgáltatás elindult: {1}]", service.Name, address);
                return host;
            }
            catch (Exception ex)
            {
                Log.Add("[{0} szolgáltatás nem indult el ({1}): {2}]", service.Name, address, ex.Message, LogLabel.ERROR);
                return null;
            }
        }

        /// <summary>
        /// Example: timeoutSeconds 70 gives a receive and send timeout of 70 s, while opening stays
        /// at 10 s and closing at 5 s. On the service side ReceiveTimeout is also how long WCF
        /// keeps an idle session before dropping it.
        /// </summary>
        public static ServiceHost CreateServiceHost(Type service, Type contract, string address, int timeoutSeconds)
        {
            NetTcpBinding binding = new NetTcpBinding();
            // Mono has no reliable session (the property is null there).
            if (binding.ReliableSession != null)
                binding.ReliableSession.Enabled = true;
            // Clients must use the same security mode, or WCF cannot open the channel.
            binding.Security.Mode = SecurityMode.None;
            binding.OpenTimeout = new TimeSpan(0, 0, 10);
            binding.ReceiveTimeout = new TimeSpan(0, 0, timeoutSeconds);
            binding.SendTimeout = new TimeSpan(0, 0, timeoutSeconds);
            binding.CloseTimeout = new TimeSpan(0, 0, 5);
            // A message, buffer or array above 999999 bytes or elements is rejected by WCF.
            binding.MaxBufferSize = 999999;
            binding.MaxReceivedMessageSize = 999999;
            binding.ReaderQuotas.MaxArrayLength = 999999;

            ServiceHost host = new ServiceHost(service);
            host.AddServiceEndpoint(contract, binding, address);
            return host;
        }

        /// <summary>
        /// Support file version and path, handed to the clients by the Common service.
        /// </summary>
        static void ReadSupportFileInfo()
        {
            // soap stays null if the constructor throws, so Abort runs only on a created client. A
            // null answer becomes "". Close is reached only when both calls succeed; otherwise the
            // channel is aborted, because Close on a faulted WCF channel throws.
            BRIVOTOLicenseGateway.LicenseSoapClient soap = null;
            try
            {
                soap = new BRIVOTOLicenseGateway.LicenseSoapClient();
                supportFileVersion = soap.GetSupportFileVersion() ?? "";
                supportFilePath = soap.GetSupportFilePath() ?? "";
                soap.Close();
            }
            catch (Exception ex)
            {
                if (soap != null)
                    soap.Abort();
                Log.Add("[A támogató fájl adatai nem kérdezhetők le: {0}]", ex.Message);
            }
        }

        /// <summary>
        /// Sends the state of this site (machine, program version, clients, tray) to the config
        /// service.
        /// </summary>
        public static void SendInforamtion()
        {
            BRIVOTOConfigServiceGateway.ConfigSoapClient soap = null;
            try
            {
                soap = new BRIVOTOConfigServiceGateway.ConfigSoapClient();
                string info = string.Format("<INFORMACIO GEP=\"{0}\" VERZIO=\"{1}\" KLIENSEK=\"{2}\" TALCA=\"{3}\" />",
                    System.Security.SecurityElement.Escape(Environment.MachineName), Application.ProductVersion,
                    DatabaseHost.CountActiveClient(), DatabaseHost.stWorksheetIDCollection().Length);
                BRIVOTOConfigServiceGateway.InformationAnswer answer = soap.SendInformation(DatabaseHost.GenerateTID(), info);
                soap.Close();
                if (answer.ErrorCode != 0)
                    Log.Add("[Az információ küldése sikertelen: {0}]", answer.ErrorText);
            }
            catch (Exception ex)
            {
                if (soap != null)
                    soap.Abort();
                Log.Add("[Az információ küldése sikertelen: {0}]", ex.Message);
            }
        }

        /// <summary>
        /// Config sync with the config service: a site config edited here (KONFIG/@VERZIO = -1)
        /// is uploaded and gets the version the service gives it; otherwise a newer version on
        /// the service is downloaded into the database.
        /// </summary>
        public static void SyncConfig()
        {
            BRIVOTOConfigServiceGateway.ConfigSoapClient soap = null;
            IBaseX BaseX = DatabaseHost.CreateBaseX();
            try
            {
                soap = new BRIVOTOConfigServiceGateway.ConfigSoapClient();
                XmlDocument config = BaseX.QueryToXml("ROOT/KONFIG[@AZONOSITO != 'default']")[0];
                int version;
                // A missing or non-numeric VERZIO leaves version at 0, which takes the download
                // branch; only exactly -1 marks a locally edited config to upload.
                int.TryParse(config.DocumentElement.GetAttribute("VERZIO"), out version);
                if (version == -1)
                {
                    BRIVOTOConfigServiceGateway.ConfigAnswer answer = soap.UploadConfig(DatabaseHost.GenerateTID(), Encoding.UTF8.GetBytes(config.DocumentElement.OuterXml));
                    if (answer.ErrorCode != 0)
                        throw new Exception(answer.ErrorText);
                    // The service's version replaces -1, so the next sync compares versions
                    // instead of uploading again.
                    BaseX.Query("replace value of node ROOT/KONFIG[@AZONOSITO != 'default']/@VERZIO with '{0}'", answer.Config.Version);
                    Log.Add("[A konfiguráció feltöltve a szerverre ({0}. verzió).]", answer.Config.Version);
                }
                else
                {
                    BRIVOTOConfigServiceGateway.ConfigAnswer last = soap.GetLastConfigVersion(DatabaseHost.GenerateTID());
                    // An error or a missing Config here counts as "no newer config". Example:
                    // local 4 and server 6 downloads version 6; server 4 or 3 leaves the database
                    // as it is.
                    if (last.ErrorCode == 0 && last.Config != null && last.Config.Version > version)
                    {
                        BRIVOTOConfigServiceGateway.ConfigAnswer answer = soap.DownloadLastConfig(DatabaseHost.GenerateTID());
                        if (answer.ErrorCode != 0)
                            throw new Exception(answer.ErrorText);
                        XmlDocument downloaded = new XmlDocument();
                        downloaded.LoadXml(Encoding.UTF8.GetString(answer.Config.ConfigXml));
                        // The stored copy carries the version the service reported, whatever
                        // VERZIO the downloaded XML had.
                        downloaded.DocumentElement.SetAttribute("VERZIO", answer.Config.Version.ToString());
                        // The XML goes into the XQuery as a direct element constructor, where {
                        // and } open enclosed expressions; doubled, they are read as literal
                        // braces.
                        BaseX.Query("replace node ROOT/KONFIG[@AZONOSITO != 'default'] with {0}", downloaded.DocumentElement.OuterXml.Replace("{", "{{").Replace("}", "}}"));
                        DatabaseHost.RaiseConfigChanged();
                        Log.Add("[Újabb konfiguráció letöltve a szerverről ({0}. verzió).]", answer.Config.Version);
                    }
                    else
                        Log.Add("[Nincs újabb konfiguráció a szerveren.]");
                }
                // Reached only when the upload or download path finished without throwing; any
                // failure goes to the catch, which aborts the channel.
                soap.Close();
            }
            catch (Exception ex)
            {
                if (soap != null)
                    soap.Abort();
                Log.Add("[A konfiguráció szinkronizálása sikertelen: {0}]", ex.Message);
            }
            finally
            {
                if (BaseX != null)
                    BaseX.Close();
            }
        }

        /// <summary>
        /// UPDATESCHEMA: the default KONFIG is merged into the site KONFIG.
        /// </summary>
        public static void UpdateConfigSchema()
        {
            // The only database write here is the replace query, so if reading or merging throws,
            // the stored site config is left as it was.
            IBaseX BaseX = DatabaseHost.CreateBaseX();
            try
            {
                XmlDocument config = BaseX.QueryToXml("ROOT/KONFIG[@AZONOSITO != 'default']")[0];
                MergeDefaultConfig(BaseX.QueryToXml("ROOT/KONFIG[@AZONOSITO = 'default']")[0], config);
                BaseX.Query("replace node ROOT/KONFIG[@AZONOSITO != 'default'] with {0}", config.DocumentElement.OuterXml.Replace("{", "{{").Replace("}", "}}"));
                DatabaseHost.RaiseConfigChanged();
                Log.Add("[A konfiguráció frissítve az alapértelmezett konfiguráció szerint.]");
            }
            catch (Exception ex)
            {
                Log.Add("[A konfiguráció frissítése sikertelen: {0}]", ex.Message, LogLabel.ERROR);
            }
            finally
            {
                if (BaseX != null)
                    BaseX.Close();
            }
        }

        /// <summary>
        /// The site's machines, users and purchased functions stay as they are; the resource
        /// names (functions, right levels) are taken over from the default whole.
        /// </summary>
        public static void MergeDefaultConfig(XmlDocument DefaultXml, XmlDocument ConfigXml)
        {
            // UpdateConfigSchema writes the same ConfigXml object back after this call, so the
            // merge result must stay in it.
            ConfigUpdate configUpdate = new ConfigUpdate();
            configUpdate.DefaultXml = DefaultXml;
            configUpdate.ExceptionList.Add("KONFIG/LOKALIS");
            configUpdate.ExceptionList.Add("KONFIG/GLOBALIS/FELHASZNALOK");
            configUpdate.ExceptionList.Add("KONFIG/GLOBALIS/FUNKCIOK");
            configUpdate.OverrideList.Add("KONFIG/EROFORRASOK");
            configUpdate.Update(ConfigXml);
        }

        /// <summary>
        /// Stops every service the window started, then closes it.
        /// </summary>
        public void ProgramFinish()
        {
            // Close below raises FormClosing, which calls ProgramFinish again; finished makes that
            // second call return at once.
            if (finished)
                return;
            finished = true;
            Log.Add("[VelteRa3Host leállítása...]");

            foreach (ServiceHost host in serviceHosts)
            {
                try
                {
                    // Each host gets two seconds to close; if closing throws, the host is aborted,
                    // so one stuck service cannot halt the loop.
                    host.Close(new TimeSpan(0, 0, 2));
                }
                catch
                {
                    host.Abort();
                }
            }
            serviceHosts.Clear();
            if (hostCertificate != null)
                hostCertificate.Dispose();
            if (kokirModul != null)
                kokirModul.Dispose();
            MeasureQueryServer.Stop();
            if (multiHostChecker != null)
                multiHostChecker.stop();
            if (camera != null)
                camera.Dispose();
            // Unsubscribed before Close, so no more log lines are posted to a form that is being
            // disposed.
            Log.Instance.PublicLogMessageSent -= Log_PublicLogMessageSent;

            // When FormClosing started the shutdown, closing is true and Close is not called a
            // second time.
            if (!closing)
                Close();
            // The log is stopped only when the host runs under the service manager, matching
            // Log.Start in that constructor.
            if (service != null)
                Log.Stop();
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Set before either path, so ProgramFinish skips its own Close call; e.Cancel is never
            // set, so the close always goes ahead.
            closing = true;
            // When this window is the service's MainWindow, the shutdown goes through the
            // service's Stop; otherwise the host stops here directly.
            if (service != null && service.MainWindow == this)
                service.Stop();
            else
                ProgramFinish();
        }

        private void Log_PublicLogMessageSent(object sender, LogEventArgs e)
        {
            LogEntry entry = e.Log;
            // This can run on any logging thread. BeginInvoke posts the update to the UI thread
            // without waiting, and the handle check avoids it before the window exists or after
            // disposal, where it would throw.
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(new MethodInvoker(delegate ()
                {
                    // Substring(11, 8) takes the eight characters from index 11, which are the
                    // time of day when Time begins with a ten-character date and one separator.
                    lbLog.Items.Add(entry.Time.Substring(11, 8) + "  " + entry.Message);
                    lbLog.TopIndex = lbLog.Items.Count - 1;
                }));
        }

        private void kameraKépeToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            // The camera window is created on first use, then only shown or hidden; ProgramFinish
            // disposes it.
            if (camera == null)
                camera = new frmCamera(this);
            camera.Visible = kameraKépeToolStripMenuItem.Checked;
        }

        private void kokirTesztToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            // Returns early when the flag already matches, which happens when frmMain_Load sets
            // Checked from the setting. If the settings write fails, the error is logged and the
            // new value still applies for this run.
            if (IsKOKIRTeszt == kokirTesztToolStripMenuItem.Checked)
                return;
            IsKOKIRTeszt = kokirTesztToolStripMenuItem.Checked;
            try
            {
                settings["KOKIRTeszt"] = IsKOKIRTeszt.ToString();
            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }
            Log.Add("[KÖKIR teszt rendszer: {0}]", IsKOKIRTeszt);
        }

        private void programfrissítésToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reachable only while the menu item is enabled, which is when updateModule was
            // created.
            updateModule.UpdateNow();
        }

        private void kilépésToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Goes through ProgramFinish, which then closes the form; the FormClosing that follows
            // finds the work already done.
            ProgramFinish();
        }
    }
}
