/*
 * Polls a folder for result files that the ESI[tronic] software writes, and imports the first
 * usable one as an OBFCM result. The constructor picks the panel dataset from the vehicle's
 * emission class code and starts a one-shot timer. Each Tick scans the folder's JSON files. If one
 * holds the expected marker key, its values are copied into a new result and the panel, its JSON
 * and matching PDF are deleted, Result is set and the exam window is brought forward. Without such
 * a file, the timer is re-armed. On the third tick without a result, the ESI[tronic] window is
 * raised once.
 */
using VelteRa.Common;
using VelteRa.Exams.Visual;
using EldaTo.Toolbox;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Newtonsoft.Json.Linq;
using Threading = System.Threading;

namespace VelteRa.Exams
{
    public class IxdalinObfcmImport : Exam
    {
        public IObfcmExamPanel Panel;
        public System.Threading.Timer Timer;
        private string Folder;
        private int esiWinShowTickCount = 3;

        public IxdalinObfcmImport(Vehicle vehicle, string folder) : base(vehicle)
        {
            AddPanel(Panel = new ClassicObfcmExamPanel());

            // Only "01326" selects the plug-in hybrid dataset; "01327", "01330" and every other
            // code select the non-hybrid one.
            if (vehicle.PowerUnit.EmissionClassCode == "01327" || vehicle.PowerUnit.EmissionClassCode == "01330")
                Panel.Dataset = ObfcmDataset.NonHybridOrMildHybrid;
            else if (vehicle.PowerUnit.EmissionClassCode == "01326")
                Panel.Dataset = ObfcmDataset.PluginHybrid;
            else
                Panel.Dataset = ObfcmDataset.NonHybridOrMildHybrid;

            // The period is Infinite, so the timer fires once after 999 ms. Tick re-arms it
            // itself, so a scan never starts while another is running.
            Timer = new Threading.Timer(Tick, null, 999, Threading.Timeout.Infinite);
            Panel.ProgressText = "VÁRAKOZÁS MÉRÉSI EREDMÉNYRE IXDALIN ESI[tronic] SZOFTVERBŐL...";

            Panel.ReadButtonVisibility = Visibility.Hidden;
            window.DevicePanelVisibility = Visibility.Hidden;
            Panel.ThrobberVisibility = Visibility.Visible;
            Panel.IsReadButtonEnabled = false;

            Folder = folder;
        }

        public static Type[] GetRequiredInterfaces(Vehicle vehicle = null)
        {
            return new Type[0];
        }

        public override void Dispose()
        {
            Timer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Checks each process and raises the first whose main window title contains the text.
        /// Exceptions from processes that cannot be queried are ignored and the search goes on.
        /// </summary>
        private void EsiTronicWindowToFront()
        {
            var esiWinName = "ESI[tronic]";
            foreach (Process ep in Process.GetProcesses())
            {
                try
                {
                    if (ep.MainWindowTitle.Contains(esiWinName))
                    {
                        Util.WindowToFront(ep.MainWindowHandle);
                        break;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// The counter counts down only while Result is null. It hits zero on the third tick, about
        /// three seconds in, and later decrements go negative, so the window is raised at most
        /// once.
        /// </summary>
        void Tick(object stateInfo)
        {
            if (Result == null)
            {
                if (--esiWinShowTickCount == 0)
                {
                    EsiTronicWindowToFront(); // Display ESI[tronic] window on top to facilitate device communications
                }
            }

            ObfcmResult repResult = null;
            FileInfo[] files = new FileInfo[0];
            // A missing or unreadable folder leaves the array empty, so the tick only re-arms the
            // timer.
            try
            {
                files = new DirectoryInfo(Folder).GetFiles("*.json");
            }
            catch { }
            // Invariant culture makes "12.5" parse with a dot as the decimal separator, whatever
            // the system locale.
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            foreach (var fileInfo in files)
            {
                try
                {
                    var jo = JObject.Parse(File.ReadAllText(fileInfo.FullName));
                    // Files without this key, or files that fail to parse, are skipped and left in
                    // place for later ticks.
                    if (jo != null && jo["KTS-SerNo"]?.ToString() != null)
                    {
                        repResult = new ObfcmResult
                        {
                            Successful = true,
                            Dataset = Panel.Dataset
                        };

                        repResult.VIN = jo["VIN"]?.ToString();

                        // Each value is optional, and a missing key leaves that field at its
                        // default.
                        if (jo["DT-L"]?["value"] != null)
                            repResult.KmSum = double.Parse((jo["DT-L"]["value"]).ToString(), ci);

                        if (jo["FC-L"]?["value"] != null)
                            repResult.LiterSum = double.Parse(jo["FC-L"]["value"].ToString(), ci);

                        if (jo["CDEODT-L"]?["value"] != null)
                            repResult.KmDischargeEngineOff = double.Parse(jo["CDEODT-L"]["value"].ToString(), ci);

                        if (jo["CDERDT-L"]?["value"] != null)
                            repResult.KmDischargeEngineOn = double.Parse(jo["CDERDT-L"]["value"].ToString(), ci);

                        if (jo["CDFC-L"]?["value"] != null)
                            repResult.LiterDischarge = double.Parse(jo["CDFC-L"]["value"].ToString(), ci);

                        if (jo["CIDT-L"]?["value"] != null)
                            repResult.KmCharge = double.Parse(jo["CIDT-L"]["value"].ToString(), ci);

                        if (jo["CIFC-L"]?["value"] != null)
                            repResult.LiterCharge = double.Parse(jo["CIFC-L"]["value"].ToString(), ci);

                        if (jo["GE-L"]?["value"] != null)
                            repResult.KWhSum = double.Parse(jo["GE-L"]["value"].ToString(), ci);

                        Panel.VIN = repResult.VIN;

                        Panel.KmSum = repResult.KmSum;
                        Panel.LiterSum = repResult.LiterSum;

                        Panel.KmDischargeEngineOn = repResult.KmDischargeEngineOn;
                        Panel.KmDischargeEngineOff = repResult.KmDischargeEngineOff;
                        Panel.LiterDischarge = repResult.LiterDischarge;

                        Panel.KmCharge = repResult.KmCharge;
                        Panel.LiterCharge = repResult.LiterCharge;
                        Panel.KWhSum = repResult.KWhSum;

                        Panel.ProgressText = "MÉRÉSI EREDMÉNY SIKERESEN BEOLVASVA! Nyomja meg a MENTÉS gombot!";
                        Panel.ThrobberVisibility = Visibility.Hidden;

                        Util.RunUiAction(() => Message("MÉRÉSI EREDMÉNY BEOLVASVA!"));

                        // Deleting the JSON keeps the same file from being imported again. The PDF
                        // path is the JSON path with ".json" replaced.
                        File.Delete(fileInfo.FullName);
                        File.Delete(fileInfo.FullName.Replace(".json", ".pdf"));

                        Result = repResult;
                        Util.RunUiAction(SetButtonStates);

                        // Display the main exam window instead of ESI[tronic] to ease user
                        IntPtr wndHandle = IntPtr.Zero;
                        // The window handle is read through Util.RunUiAction into the captured
                        // variable and then passed to WindowToFront.
                        Util.RunUiAction(() => wndHandle = new WindowInteropHelper((Window)window).Handle);
                        Util.WindowToFront(wndHandle);

                        // Returning skips the re-arm below, so polling stops after the first
                        // import.
                        return;
                    }
                }
                catch { }
            }

            try
            {
                // After Dispose, Change throws ObjectDisposedException, which is swallowed, and
                // polling ends.
                Timer.Change(999, Threading.Timeout.Infinite);
            }
            catch (ObjectDisposedException) { }
        }
    }
}
