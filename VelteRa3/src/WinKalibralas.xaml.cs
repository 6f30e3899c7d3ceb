/*
 * Runs the calibration screen for the brake tester, suspension tester and axle-load meter, and
 * records the results. Checking a channel's radio button stops every driver and then start() loads
 * that channel's multiplier, zero offset, bar scale and driver. Driver events are posted to the UI
 * thread, where each raw sample goes into a 100-slot buffer and raw, zeroed and scaled values are
 * shown. A multiplier comes either from a known load and the buffer average or from manual entry,
 * and finished devices get their checkbox ticked. The operator then generates a calibration code,
 * fetches an answer code from a web service, and records the values into lokalis, which sets
 * menteniKell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using EldaTo.Hardware;
using EldaTo.Xml;
using EldaTo.Toolbox;
using EldaTo.Log;
using VelteRa3.Config;
using VelteRa3.Exams;
using EldaTo.Hardware.Drivers;
using System.Threading;
using System.IO.Ports;
using VelteRa3.Worksheet;
using EldaTo.Visual;
using EldaTo.License;
using VelteRa3.Utility;
using UserManager = VelteRa3.Config.UserManager;

namespace VelteRa3
{
    public partial class WinKalibralas : Window
    {
        /// <summary>
        /// The constructor assigns V3_ImoFele, V1_Teletubby or V0_Garazskapunyito from the config
        /// flags; V2_MarkFele is only tested against, in the constructor.
        /// </summary>
        enum RemoteControllerType
        {
            V0_Garazskapunyito = 0,
            V1_Teletubby = 1,
            V2_MarkFele = 2,
            V3_ImoFele = 3,
        }
        /// <summary>
        /// Set once in the constructor; it decides whether btnRadios is hidden or disabled and what
        /// btnRadios_Click opens.
        /// </summary>
        RemoteControllerType taviranyitoTipus;

        /// <summary>
        /// Captured in the constructor on the thread that builds the window; each driver handler
        /// posts its UI work through it, so controls are only touched on that thread.
        /// </summary>
        System.Threading.SynchronizationContext Context = null;
        /// <summary>
        /// The three drivers are configured and subscribed in the constructor; start() enables at
        /// most one of them, and stop() disables all three.
        /// </summary>
        EldaTo.Hardware.Drivers.PveBrakeTesterDriver fekDrv = new EldaTo.Hardware.Drivers.PveBrakeTesterDriver();
        EldaTo.Hardware.Drivers.PveSuspensionTesterDriver lengDrv = new EldaTo.Hardware.Drivers.PveSuspensionTesterDriver();
        EldaTo.Hardware.Drivers.PveWeightTesterDriver terhDrv = new EldaTo.Hardware.Drivers.PveWeightTesterDriver();
        /// <summary>
        /// Holds the 100 most recent raw samples of the active channel, with index 0 the newest;
        /// btnSzorzoSzamitas_Click averages all 100 slots.
        /// </summary>
        int[] fifo = new int[100];
        /// <summary>
        /// The ini file sits beside the executable with the same name, e.g. C:\App\VelteRa3.exe
        /// gives C:\App\VelteRa3.ini; start() reads the zero offsets from its "Nullázás" section.
        /// </summary>
        EldaTo.Toolbox.IniFile ini = new EldaTo.Toolbox.IniFile(System.IO.Path.ChangeExtension(System.Windows.Forms.Application.ExecutablePath, "ini"));
        /// <summary>
        /// The configuration node handed in by the caller; the constructor reads the multipliers
        /// from it, and btnRogzites_Click writes the accepted multipliers and expiry dates back
        /// into it.
        /// </summary>
        EldaTo.Xml.XmlExtendedElement lokalis;
        /// <summary>
        /// Shared by all three driver handlers; it counts samples between screen refreshes so the
        /// labels are not redrawn on every sample.
        /// </summary>
        int rajzolasSzamlalo = 0;
        /// <summary>
        /// Number of samples received since the last fifotNullaz, capped at 100; it drives the
        /// buffering progress bar.
        /// </summary>
        int fifoMintak = 0;
        /// <summary>
        /// Zero offset of the active channel, subtracted from every raw sample before scaling.
        /// </summary>
        int nuAktualis = 0;
        /// <summary>
        /// Per-channel multipliers; the 1.000 defaults are replaced by the configured values in the
        /// constructor and updated after each calculation or manual entry.
        /// </summary>
        double szPedal = 1.000;
        double szNyomas = 1.000;
        double szSzemelyBal = 1.000;
        double szSzemelyJobb = 1.000;
        double szTeherBal = 1.000;
        double szTeherJobb = 1.000;
        double szMotor = 1.000;
        double szLengesBal = 1.000;
        double szLengesJobb = 1.000;
        double szTengelyTerhelesBal = 1.000;
        double szTengelyTerhelesJobb = 1.000;
        /// <summary>
        /// Multiplier of the active channel: start() copies it from the matching per-channel field,
        /// and calculation or manual entry copies it back there.
        /// </summary>
        double szAktualis = 1.000;
        System.Windows.Media.Brush brTextBoxKeret;
        /// <summary>
        /// Taken from the workstation license; it is fed into calibration code generation and must
        /// match the product code extracted from the answer code.
        /// </summary>
        uint ProductCode;
        /// <summary>
        /// Sent in the HARDVERKULCS_ID attribute of the calibration request.
        /// </summary>
        uint HardwarekeyID;
        /// <summary>
        /// Last reference load typed by the operator, parsed in btnSzorzoSzamitas_Click.
        /// </summary>
        double terheles = 0.000;

        /// <summary>
        /// Public so the opener can read it; only btnRogzites_Click sets it, after the values are
        /// written into lokalis, and its success message says the database write happens when the
        /// window closes.
        /// </summary>
        public bool menteniKell = false;

        /// <summary>
        /// Builds the window from the config node: remote type, driver setup, multipliers, license
        /// data, licensed channels and default expiry dates, in that order.
        /// </summary>
        public WinKalibralas(XmlExtendedElement lokalisNode)
        {
            lokalis = lokalisNode;
            // Must run before any named control such as btnRadios or tbTerheles is touched below.
            InitializeComponent();
            // Must be read here on the creating thread; the driver callbacks depend on it for
            // posting to the UI.
            Context = System.Threading.SynchronizationContext.Current;

            // The third-generation flag wins over the server flag; Convert.ToBoolean accepts
            // "true"/"false" in any case and throws FormatException on other text.
            if (Convert.ToBoolean(lokalis.SelectSingleNode("GEP/TAVIRANYITO/HARMADIK_GENERACIOS/@ERTEK").Value))
            {
                taviranyitoTipus = RemoteControllerType.V3_ImoFele;
            }
            else
            {
                // Only checked when the third-generation flag is false.
                if (Convert.ToBoolean(lokalis.SelectSingleNode("GEP/TAVIRANYITO/SZERVER_FUT/@ERTEK").Value))
                    taviranyitoTipus = RemoteControllerType.V1_Teletubby;
                else
                {
                    taviranyitoTipus = RemoteControllerType.V0_Garazskapunyito;
                    // With this type the radio calibration button is hidden, and it is also
                    // disabled further down.
                    btnRadios.Visibility = Visibility.Hidden;
                }
            }

            //példányosítás
            fekDrv.Config = lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD");
            // The handler posts its work through Context, so it can be raised from any thread.
            fekDrv.BrakeDataReceived += new BrakeDataReceivedEventHandler(fekDrv_BrakeDataReceived);
            lengDrv.Config = lokalis.SelectSingleNode("MERES/VIZSGASOR/LENGPAD");
            // Same wiring as the brake driver: config subtree first, then the data event.
            lengDrv.SuspensionDataReceived += new SuspensionDataReceivedEventHandler(lengDrv_SuspensionDataReceived);
            terhDrv.Config = lokalis.SelectSingleNode("MERES/VIZSGASOR/TENGELYTERHELES_MERO");
            // The weight driver reuses the suspension event handler type, so
            // terhDrv_WeightDataReceived reads SuspensionData.
            terhDrv.WeightDataReceived += new SuspensionDataReceivedEventHandler(terhDrv_WeightDataReceived);

            //szorzók beolvasása
            szPedal = Convert.ToDouble(lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/SZORZO_PEDALERO/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            // Each value has commas turned into dots and is parsed with the invariant culture, so
            // both "1,2345" and "1.2345" give 1.2345 whatever the machine's locale.
            szSzemelyBal = Convert.ToDouble(lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/SZORZO_FEKERO_BAL/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            szSzemelyJobb = Convert.ToDouble(lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/SZORZO_FEKERO_JOBB/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            szNyomas = Convert.ToDouble(lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA/SZORZO_NYOMAS/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            szTeherBal = Convert.ToDouble(lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA/SZORZO_FEKERO_BAL/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            szTeherJobb = Convert.ToDouble(lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA/SZORZO_FEKERO_JOBB/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            szMotor = Convert.ToDouble(lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/MOTOR/ELEKTRONIKA/SZORZO_FEKERO/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            szLengesBal = Convert.ToDouble(lokalis.SelectSingleNode("MERES/VIZSGASOR/LENGPAD/ELEKTRONIKA/SZORZO_TALPERO_BAL/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            szLengesJobb = Convert.ToDouble(lokalis.SelectSingleNode("MERES/VIZSGASOR/LENGPAD/ELEKTRONIKA/SZORZO_TALPERO_JOBB/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            szTengelyTerhelesBal = Convert.ToDouble(lokalis.SelectSingleNode("MERES/VIZSGASOR/TENGELYTERHELES_MERO/ELEKTRONIKA/SZORZO_TALPERO_BAL/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            szTengelyTerhelesJobb = Convert.ToDouble(lokalis.SelectSingleNode("MERES/VIZSGASOR/TENGELYTERHELES_MERO/ELEKTRONIKA/SZORZO_TALPERO_JOBB/@ERTEK").Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

            // Keeps tbTerheles's border brush as it was after InitializeComponent.
            brTextBoxKeret = tbTerheles.BorderBrush;

            // The product ID is derived from the workstation license string.
            ProductCode = SoftwareKey.GetProductID(ConfigProvider.Instance.workstation.ProductLicense);

            // The hardware key ID is cast to uint; it is sent in the calibration request XML.
            HardwarekeyID = (UInt32)ConfigProvider.Instance.wcfdatabase.HardwarekeyID;
            // 0 - garázskapunyitó
            // 1 - Teletubby
            if (taviranyitoTipus == RemoteControllerType.V0_Garazskapunyito ||
                taviranyitoTipus == RemoteControllerType.V2_MarkFele)
            {
                // For V0 the button is already hidden; for V2 it stays visible but cannot be
                // clicked.
                btnRadios.IsEnabled = false;
            }

            // The pedal channel and radio calibration are disabled only when neither car nor truck
            // brake testing is licensed.
            if (!ConfigProvider.Instance.workstation.CheckFunction(Funkcio.FekMeresSzemely) && !ConfigProvider.Instance.workstation.CheckFunction(Funkcio.FekMeresTeher))
            {
                rbPedal.IsEnabled = false;
                btnRadios.IsEnabled = false;
            }
            // Each remaining block disables just the channels whose measuring function the
            // workstation license lacks.
            if (!ConfigProvider.Instance.workstation.CheckFunction(Funkcio.FekMeresSzemely))
            {
                rbSzemelyBal.IsEnabled = false;
                rbSzemelyJobb.IsEnabled = false;
            }
            if (!ConfigProvider.Instance.workstation.CheckFunction(Funkcio.FekMeresTeher))
            {
                rbNyomas.IsEnabled = false;
                rbTeherBal.IsEnabled = false;
                rbTeherJobb.IsEnabled = false;
            }
            if (!ConfigProvider.Instance.workstation.CheckFunction(Funkcio.FekMeresMotorkerekpar))
            {
                rbMotor.IsEnabled = false;
            }
            if (!ConfigProvider.Instance.workstation.CheckFunction(Funkcio.LengesMeres))
            {
                rbLengesBal.IsEnabled = false;
                rbLengesJobb.IsEnabled = false;
            }
            if (!ConfigProvider.Instance.workstation.CheckFunction(Funkcio.TengelyTerhelesMeres))
            {
                rbTengelyTerhelesBal.IsEnabled = false;
                rbTengelyTerhelesJobb.IsEnabled = false;
            }

            // All seven expiry boxes start at six months from today in "yyyy.MM.dd." form; the
            // trailing dot is stripped by TrimEnd('.') in the recording summary.
            tbSzemely.Text = tbTeher.Text = tbMotor.Text = tbLengpad.Text = tbTengelyTerheles.Text = tbGazelemzo.Text = tbFustolesmero.Text = DateTime.Now.AddMonths(6).ToString("yyyy.MM.dd.");
        }

        //A FIFO pufferbe jön egy újabb érték, a régebbi minták lecsúsznak. Legelsőnek látszik a pufferelés.
        private void fifohozHozzaad(int ertek)
        {
            // After the loop fifo[k] holds the previous fifo[k-1] for k from 99 down to 1, the old
            // fifo[99] is dropped, and fifo[0] holds ertek.
            for (int a = 99; a > 0; a--)
            {
                fifo[a] = fifo[a - 1];
                fifo[0] = ertek;
            }
            // The first sample after a reset makes the buffering bar visible.
            if (fifoMintak == 0)
            {
                pbPuffereles.Visibility = Visibility.Visible;
            }
            // The count stops at 100; e.g. after 50 samples the bar shows 50, and on the 100th it
            // is hidden because the buffer is full.
            if (fifoMintak < 100)
            {
                fifoMintak++;
                if (fifoMintak == 100)
                {
                    pbPuffereles.Visibility = Visibility.Hidden;
                }
                else
                {
                    // The bar value is updated only while filling; at 100 the bar is hidden
                    // instead.
                    pbPuffereles.Value = fifoMintak;
                }
            }
        }

        //Fifo pufferét alapból vissza kell állítani
        private void fifotNullaz()
        {
            // Only the count and bar are reset; the array keeps its old samples until 100 new ones
            // have pushed them out.
            fifoMintak = 0;
            pbPuffereles.Value = 0;
            pbPuffereles.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs for brake-driver data; the posted callback picks the raw value for the checked
        /// brake channel, buffers it and refreshes the display.
        /// </summary>
        private void fekDrv_BrakeDataReceived(object sender, BrakeDataReceivedEventArgs e)
        {
            System.Threading.SendOrPostCallback callback = delegate(object o)
            {
                // Stays 0 when no brake channel is checked, so a zero is still buffered.
                int meresiAdat = 0;
                // The event args come in through the Post state object, not through the captured
                // e.
                BrakeData brakeData = ((BrakeDataReceivedEventArgs)o).BrakeData;
                // Pedal and pressure both read the operating-power analog value; the two brake
                // sides read their own brake-force values.
                if ((bool)rbPedal.IsChecked || (bool)rbNyomas.IsChecked)
                {
                    meresiAdat = brakeData.OperatingPowerAnalog;
                }
                if ((bool)rbSzemelyBal.IsChecked || (bool)rbTeherBal.IsChecked || (bool)rbMotor.IsChecked)
                {
                    meresiAdat = brakeData.Side[EldaTo.Toolbox.Side.Left].BrakePowerAnalog;
                }
                if ((bool)rbSzemelyJobb.IsChecked || (bool)rbTeherJobb.IsChecked)
                {
                    meresiAdat = brakeData.Side[EldaTo.Toolbox.Side.Right].BrakePowerAnalog;
                }

                fifohozHozzaad(meresiAdat);

                // Labels are refreshed on every fifth sample, when the counter passes 4, and the
                // counter then restarts from 0.
                if (++rajzolasSzamlalo > 4)
                {
                    rajzolasSzamlalo = 0;
                    lAnalog.Content = meresiAdat.ToString();
                    lNullazott.Content = (meresiAdat - nuAktualis).ToString();
                    if ((bool)rbNyomas.IsChecked)
                    {
                        // Pressure is divided by 400 and shown with two decimals; e.g. raw 2400,
                        // zero 400 and multiplier 1.6 give 2000 × 1.6 / 400 = 8.00.
                        lFelszorzott.Content = (((meresiAdat - nuAktualis) * szAktualis) / 400).ToString("F02");
                    }
                    else if ((bool)rbTeherBal.IsChecked || (bool)rbTeherJobb.IsChecked)
                    {
                        // Truck brake force is multiplied by 5; e.g. 1000 zeroed counts with
                        // multiplier 1.2 give 6000.
                        lFelszorzott.Content = ((((meresiAdat - nuAktualis) * szAktualis) * 5)).ToString("F00");
                    }
                    else
                    {
                        lFelszorzott.Content = ((((meresiAdat - nuAktualis) * szAktualis))).ToString("F00");
                    }
                    // The bar gets (raw − zero) × multiplier, without the /400 or ×5 applied to
                    // the label.
                    pbErtek.Value = (meresiAdat - nuAktualis) * szAktualis;
                }
            };
            // Post queues the callback on the UI thread and returns at once.
            Context.Post(callback, e);
        }

        /// <summary>
        /// Suspension counterpart of the brake handler: it reads the weight analog of the checked
        /// side.
        /// </summary>
        private void lengDrv_SuspensionDataReceived(object sender, SuspensionDataReceivedEventArgs e)
        {
            System.Threading.SendOrPostCallback callback = delegate(object o)
            {
                int meresiAdat = 0;
                SuspensionData suspensionData = ((SuspensionDataReceivedEventArgs)o).SuspensionData;
                // If neither suspension side is checked, 0 is buffered.
                if ((bool)rbLengesBal.IsChecked) meresiAdat = suspensionData.Side[EldaTo.Toolbox.Side.Left].WeightAnalog;
                if ((bool)rbLengesJobb.IsChecked) meresiAdat = suspensionData.Side[EldaTo.Toolbox.Side.Right].WeightAnalog;
                fifohozHozzaad(meresiAdat);
                // The suspension display refreshes on every tenth sample, after the counter passes
                // 9.
                if (++rajzolasSzamlalo > 9)
                {
                    rajzolasSzamlalo = 0;
                    lAnalog.Content = meresiAdat.ToString();
                    lNullazott.Content = (meresiAdat - nuAktualis).ToString();
                    // There is no pressure or truck factor here: the label shows (raw − zero) ×
                    // multiplier with no decimals.
                    lFelszorzott.Content = (((meresiAdat - nuAktualis) * szAktualis)).ToString("F00");
                    pbErtek.Value = (meresiAdat - nuAktualis) * szAktualis;
                }
            };
            Context.Post(callback, e);
        }

        /// <summary>
        /// Axle-load counterpart of the suspension handler, with identical scaling and refresh
        /// rate.
        /// </summary>
        private void terhDrv_WeightDataReceived(object sender, SuspensionDataReceivedEventArgs e)
        {
            System.Threading.SendOrPostCallback callback = delegate(object o)
            {
                int meresiAdat = 0;
                SuspensionData suspensionData = ((SuspensionDataReceivedEventArgs)o).SuspensionData;
                // Left or right weight analog of the axle-load meter, chosen by the checked side.
                if ((bool)rbTengelyTerhelesBal.IsChecked) meresiAdat = suspensionData.Side[EldaTo.Toolbox.Side.Left].WeightAnalog;
                if ((bool)rbTengelyTerhelesJobb.IsChecked) meresiAdat = suspensionData.Side[EldaTo.Toolbox.Side.Right].WeightAnalog;
                fifohozHozzaad(meresiAdat);
                // Shares rajzolasSzamlalo with the other handlers; only one driver is enabled at a
                // time, so only one handler feeds it.
                if (++rajzolasSzamlalo > 9)
                {
                    rajzolasSzamlalo = 0;
                    lAnalog.Content = meresiAdat.ToString();
                    lNullazott.Content = (meresiAdat - nuAktualis).ToString();
                    lFelszorzott.Content = (((meresiAdat - nuAktualis) * szAktualis)).ToString("F00");
                    pbErtek.Value = (meresiAdat - nuAktualis) * szAktualis;
                }
            };
            Context.Post(callback, e);
        }

        /// <summary>
        /// Sets up the checked channel: ini key, multiplier, driver mode, device letter, bar
        /// maximum and unit, then loads the zero offset and enables the matching driver.
        /// </summary>
        private void start()
        {
            // s is the ini key and eszk the device letter; when no channel is checked both stay
            // empty and no driver is enabled.
            string s = "";
            string eszk = "";

            if ((bool)rbPedal.IsChecked)
            {
                s = "Pedálerő";
                szAktualis = szPedal;
                // Pedal and pressure set only OperatingPower, and the brake channels set only
                // MechType, so the other property keeps its previous value.
                fekDrv.OperatingPower = PveBrakeTesterDriver.OperatingPowers.PedalPower;
                eszk = "F";
                pbErtek.Maximum = 1000;
                lTerhelesMertekegyseg.Content = "N";
            }
            if ((bool)rbNyomas.IsChecked)
            {
                s = "Nyomás";
                szAktualis = szNyomas;
                fekDrv.OperatingPower = PveBrakeTesterDriver.OperatingPowers.AirPressure;
                eszk = "F";
                // Pressure is the only channel shown in bar, on a 0–10 scale.
                pbErtek.Maximum = 10;
                lTerhelesMertekegyseg.Content = "bar";
            }
            if ((bool)rbSzemelyBal.IsChecked)
            {
                s = "FékSzemélyBal";
                szAktualis = szSzemelyBal;
                fekDrv.MechType = PveBrakeTesterDriver.MechTypes.CarBrakeTester;
                eszk = "F";
                pbErtek.Maximum = 5000;
                lTerhelesMertekegyseg.Content = "N";
            }
            if ((bool)rbSzemelyJobb.IsChecked)
            {
                s = "FékSzemélyJobb";
                szAktualis = szSzemelyJobb;
                fekDrv.MechType = PveBrakeTesterDriver.MechTypes.CarBrakeTester;
                eszk = "F";
                pbErtek.Maximum = 5000;
                lTerhelesMertekegyseg.Content = "N";
            }
            if ((bool)rbTeherBal.IsChecked)
            {
                s = "FékTeherBal";
                szAktualis = szTeherBal;
                fekDrv.MechType = PveBrakeTesterDriver.MechTypes.TruckBrakeTester;
                eszk = "F";
                // Truck brake and axle-load channels share the 30000 N bar maximum.
                pbErtek.Maximum = 30000;
                lTerhelesMertekegyseg.Content = "N";
            }
            if ((bool)rbTeherJobb.IsChecked)
            {
                s = "FékTeherJobb";
                szAktualis = szTeherJobb;
                fekDrv.MechType = PveBrakeTesterDriver.MechTypes.TruckBrakeTester;
                eszk = "F";
                pbErtek.Maximum = 30000;
                lTerhelesMertekegyseg.Content = "N";
            }
            if ((bool)rbMotor.IsChecked)
            {
                s = "FékMotor";
                szAktualis = szMotor;
                fekDrv.MechType = PveBrakeTesterDriver.MechTypes.BikeBrakeTester;
                eszk = "F";
                pbErtek.Maximum = 3000;
                lTerhelesMertekegyseg.Content = "N";
            }
            if ((bool)rbLengesBal.IsChecked)
            {
                s = "LengésBal";
                szAktualis = szLengesBal;
                // "L" makes the suspension driver the one enabled below.
                eszk = "L";
                pbErtek.Maximum = 5000;
                lTerhelesMertekegyseg.Content = "N";
            }
            if ((bool)rbLengesJobb.IsChecked)
            {
                s = "LengésJobb";
                szAktualis = szLengesJobb;
                eszk = "L";
                pbErtek.Maximum = 5000;
                lTerhelesMertekegyseg.Content = "N";
            }
            if ((bool)rbTengelyTerhelesBal.IsChecked)
            {
                s = "TengelyTerhelésBal";
                szAktualis = szTengelyTerhelesBal;
                eszk = "T";
                pbErtek.Maximum = 30000;
                lTerhelesMertekegyseg.Content = "N";
            }
            if ((bool)rbTengelyTerhelesJobb.IsChecked)
            {
                s = "TengelyTerhelésJobb";
                szAktualis = szTengelyTerhelesJobb;
                eszk = "T";
                pbErtek.Maximum = 30000;
                lTerhelesMertekegyseg.Content = "N";
            }

            try
            {
                // Reads the saved zero offset for this channel's key; a missing key gives the
                // default 0, and any exception also gives 0.
                nuAktualis = ini.GetInt32("Nullázás", s, 0);
            }
            catch
            {
                nuAktualis = 0;
            }

            // The three labels show the zero offset, multiplier and bar maximum now in use.
            lNulla.Content = nuAktualis.ToString();
            lSzorzo.Content = szAktualis.ToString();
            lBarMax.Content = pbErtek.Maximum.ToString();
            // The buffer count is reset before the driver starts, so buffering restarts for the
            // new channel.
            fifotNullaz();

            try
            {
                // Only the driver matching eszk is enabled; the others were already disabled by
                // stop().
                if (eszk == "F") fekDrv.Enable();
                if (eszk == "L") lengDrv.Enable();
                if (eszk == "T") terhDrv.Enable();
            }
            catch
            {
                // If enabling fails, every channel is unchecked so no channel looks active, and
                // the operator is told to check settings and zero the tester.
                rbPedal.IsChecked = false;
                rbNyomas.IsChecked = false;
                rbSzemelyBal.IsChecked = false; rbSzemelyJobb.IsChecked = false;
                rbTeherBal.IsChecked = false; rbTeherJobb.IsChecked = false;
                rbMotor.IsChecked = false;
                rbLengesBal.IsChecked = false; rbLengesJobb.IsChecked = false;
                rbTengelyTerhelesBal.IsChecked = false; rbTengelyTerhelesJobb.IsChecked = false;

                MessageBox.Show("Hiba lépett fel a driver bekapcsolása közben!\n\rEllenőrizze a beállításokat, nullázza a padot!", "HIBA", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Disables all three drivers without checking which one is running.
        /// </summary>
        private void stop()
        {
            fekDrv.Disable();
            lengDrv.Disable();
            terhDrv.Disable();
        }

        /// <summary>
        /// Shared checked handler for the channel buttons: it stops every driver, blocks the UI
        /// thread for 100 ms, then starts the newly checked channel.
        /// </summary>
        private void rbChecked(object sender, RoutedEventArgs e)
        {
            stop();
            Thread.Sleep(100);
            start();
        }

        /// <summary>
        /// Makes sure no driver stays enabled after the window closes.
        /// </summary>
        private void winKalibralas_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            stop();
        }

        private bool IsTerhelesValid()
        {
            bool retBool = true;
            try
            {
                Convert.ToDouble(tbTerheles.Text);
            }
            catch
            {
                retBool = false;
            }
            return retBool;
        }

        /// <summary>
        /// Computes the active channel's multiplier from the typed reference load and the buffered
        /// samples, stores it in the channel's field, and updates the calibration marks.
        /// </summary>
        private void btnSzorzoSzamitas_Click(object sender, RoutedEventArgs e)
        {
            if (!IsTerhelesValid())
            {
                MessageBox.Show("Hibás terhelés! Ellenőrizze az adatokat!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            terheles = Convert.ToDouble(tbTerheles.Text);

            // Averages all 100 buffer slots and subtracts the zero offset, so the result is the
            // mean zeroed reading.
            double atlagAnalog = 0;
            for (int i = 0; i < 100; i++) atlagAnalog += fifo[i];
            atlagAnalog /= 100;
            atlagAnalog -= nuAktualis;

            if ((bool)rbNyomas.IsChecked)
            {
                // Inverse of the pressure display: load 8 bar and mean zeroed 2000 give 8 / 2000 ×
                // 400 = 1.6, which displays back as 8.00.
                szAktualis = Math.Round(terheles / atlagAnalog * 400, 4);
            }
            else
            {
                if ((bool)rbTeherBal.IsChecked || (bool)rbTeherJobb.IsChecked)
                {
                    // Inverse of the truck ×5 display: 6000 N over mean zeroed 1000 gives 6000 /
                    // 1000 / 5 = 1.2.
                    szAktualis = Math.Round(terheles / atlagAnalog / 5, 4);
                }
                else
                {
                    // Other channels use load / mean; e.g. 3000 N over 2500 gives 1.2. Every
                    // result is rounded to 4 decimals.
                    szAktualis = Math.Round(terheles / atlagAnalog, 4);
                }
            }

            // vezérlő = CeckBox, be/ki kapcsolás; rb1 = Radiobutton, aktivizálv; rb2, rb3 = Radiobutton, ha mentene az új értéket az aktivizálasnak
            CheckBox vezerlo = cbSzemely;
            // rb1 is the channel just calibrated; rb2 and rb3 are the other channels of the same
            // device, repeated where the device has fewer; vezerlo is that device's checkbox.
            RadioButton rb1 = rbPedal, rb2 = rbSzemelyBal, rb3 = rbSzemelyJobb;

            if ((bool)rbPedal.IsChecked)
            {
                szPedal = szAktualis;
                rb1 = rbPedal; rb2 = rbSzemelyBal; rb3 = rbSzemelyJobb;
                vezerlo = cbSzemely;
            }
            if ((bool)rbSzemelyBal.IsChecked)
            {
                szSzemelyBal = szAktualis;
                rb1 = rbSzemelyBal; rb2 = rbPedal; rb3 = rbSzemelyJobb;
                vezerlo = cbSzemely;
            }
            if ((bool)rbSzemelyJobb.IsChecked)
            {
                szSzemelyJobb = szAktualis;
                rb1 = rbSzemelyJobb; rb2 = rbSzemelyBal; rb3 = rbPedal;
                vezerlo = cbSzemely;
            }
            if ((bool)rbNyomas.IsChecked)
            {
                szNyomas = szAktualis;
                rb1 = rbNyomas; rb2 = rbTeherBal; rb3 = rbTeherJobb;
                vezerlo = cbTeher;
            }
            if ((bool)rbTeherBal.IsChecked)
            {
                szTeherBal = szAktualis;
                rb1 = rbTeherBal; rb2 = rbNyomas; rb3 = rbTeherJobb;
                vezerlo = cbTeher;
            }
            if ((bool)rbTeherJobb.IsChecked)
            {
                szTeherJobb = szAktualis;
                rb1 = rbTeherJobb; rb2 = rbTeherBal; rb3 = rbNyomas;
                vezerlo = cbTeher;
            }
            if ((bool)rbMotor.IsChecked)
            {
                szMotor = szAktualis;
                // The motorcycle tester has one channel, so all three slots point at it and
                // bolding it completes the device.
                rb1 = rbMotor; rb2 = rbMotor; rb3 = rbMotor;
                vezerlo = cbMotor;
            }
            if ((bool)rbLengesBal.IsChecked)
            {
                szLengesBal = szAktualis;
                // The suspension tester has two channels, so rb2 and rb3 both name the opposite
                // side.
                rb1 = rbLengesBal; rb2 = rbLengesJobb; rb3 = rbLengesJobb;
                vezerlo = cbLengpad;
            }
            if ((bool)rbLengesJobb.IsChecked)
            {
                szLengesJobb = szAktualis;
                rb1 = rbLengesJobb; rb2 = rbLengesBal; rb3 = rbLengesBal;
                vezerlo = cbLengpad;
            }
            if ((bool)rbTengelyTerhelesBal.IsChecked)
            {
                szTengelyTerhelesBal = szAktualis;
                rb1 = rbTengelyTerhelesBal; rb2 = rbTengelyTerhelesJobb; rb3 = rbTengelyTerhelesJobb;
                vezerlo = cbTengelyTerheles;
            }
            if ((bool)rbTengelyTerhelesJobb.IsChecked)
            {
                szTengelyTerhelesJobb = szAktualis;
                rb1 = rbTengelyTerhelesJobb; rb2 = rbTengelyTerhelesBal; rb3 = rbTengelyTerhelesBal;
                vezerlo = cbTengelyTerheles;
            }

            // The shown multiplier is updated to the new value.
            lSzorzo.Content = szAktualis.ToString();
            // Bold marks a channel as calibrated for as long as the window is open; once every
            // channel of the device is bold the device checkbox is ticked, e.g. pedal, left and
            // right for cbSzemely.
            rb1.FontWeight = System.Windows.FontWeights.Bold;
            if ((rb1.FontWeight == FontWeights.Bold) &&
                (rb2.FontWeight == FontWeights.Bold) &&
                (rb3.FontWeight == FontWeights.Bold))
            {
                if (!(bool)vezerlo.IsChecked) vezerlo.IsChecked = true;
            }
            // Called directly so the device's expiry box is enabled or disabled to match vezerlo.
            cbClick(vezerlo, new RoutedEventArgs());
        }

        /// <summary>
        /// Enables the expiry date box that belongs to the given checkbox while that checkbox is
        /// checked; an unmatched checkbox falls back to tbSzemely.
        /// </summary>
        private void cbClick(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                CheckBox cb = (CheckBox)sender;
                TextBox tb = tbSzemely;
                if (cb == cbSzemely) tb = tbSzemely;
                if (cb == cbTeher) tb = tbTeher;
                if (cb == cbMotor) tb = tbMotor;
                if (cb == cbLengpad) tb = tbLengpad;
                if (cb == cbTengelyTerheles) tb = tbTengelyTerheles;
                if (cb == cbGazelemzo) tb = tbGazelemzo;
                if (cb == cbFustolesmero) tb = tbFustolesmero;
                tb.IsEnabled = cb.IsChecked.Value;
            }
        }

        /// <summary>
        /// Parses each checked device's expiry box with Convert.ToDateTime in the current culture
        /// and ignores unchecked ones; every box is tried in its own try, and any failure makes the
        /// result false.
        /// </summary>
        private bool AreDatesValid()
        {
            bool retBool = true;
            try
            {
                if ((bool)cbSzemely.IsChecked) Convert.ToDateTime(tbSzemely.Text);
            }
            catch
            {
                retBool = false;
            }
            try
            {
                if ((bool)cbTeher.IsChecked) Convert.ToDateTime(tbTeher.Text);
            }
            catch
            {
                retBool = false;
            }
            try
            {
                if ((bool)cbMotor.IsChecked) Convert.ToDateTime(tbMotor.Text);
            }
            catch
            {
                retBool = false;
            }
            try
            {
                if ((bool)cbLengpad.IsChecked) Convert.ToDateTime(tbLengpad.Text);
            }
            catch
            {
                retBool = false;
            }
            try
            {
                if ((bool)cbTengelyTerheles.IsChecked) Convert.ToDateTime(tbTengelyTerheles.Text);
            }
            catch
            {
                retBool = false;
            }
            try
            {
                if ((bool)cbGazelemzo.IsChecked) Convert.ToDateTime(tbGazelemzo.Text);
            }
            catch
            {
                retBool = false;
            }
            try
            {
                if ((bool)cbFustolesmero.IsChecked) Convert.ToDateTime(tbFustolesmero.Text);
            }
            catch
            {
                retBool = false;
            }
            return retBool;
        }

        /// <summary>
        /// Builds the calibration code from the user name, password and product code; at least one
        /// device must be checked and both credential fields filled.
        /// </summary>
        private void btnKalibraloKodGeneralas_Click(object sender, RoutedEventArgs e)
        {
            if (!(bool)cbSzemely.IsChecked && !(bool)cbTeher.IsChecked && !(bool)cbMotor.IsChecked && !(bool)cbLengpad.IsChecked && !(bool)cbTengelyTerheles.IsChecked && !(bool)cbGazelemzo.IsChecked && !(bool)cbFustolesmero.IsChecked)
            {
                MessageBox.Show("Először legalább egy műszert le kell kalibrálni!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (tbFelhasznaloNev.Text == "" || tbJelszo.Password == "")
            {
                MessageBox.Show("Felhasználónév és jelszó szükséges! Töltse ki a 'Felhasználónév' és a 'Jelszó' mezőket!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            var calibrationSecurity = new CalibrationSecurity();
            // The spaces are inserted from the highest index down so earlier positions do not
            // shift: "ABCDEFGHIJKLMNOP" becomes "ABCD EFGH IJKL MNOP".
            tbKalibraloKod.Text = calibrationSecurity.GenerateCalibrationCode(tbFelhasznaloNev.Text, tbJelszo.Password, ProductCode).Insert(12, " ").Insert(8, " ").Insert(4, " ");
        }

        /// <summary>
        /// Sends the calibration code and the checked devices with their expiry dates to the web
        /// service, and shows the returned answer code.
        /// </summary>
        private void btnValaszkodKeres_Click(object sender, RoutedEventArgs e)
        {
            if (!(bool)cbSzemely.IsChecked && !(bool)cbTeher.IsChecked && !(bool)cbMotor.IsChecked && !(bool)cbLengpad.IsChecked && !(bool)cbTengelyTerheles.IsChecked && !(bool)cbGazelemzo.IsChecked && !(bool)cbFustolesmero.IsChecked)
            {
                MessageBox.Show("Először legalább egy műszert le kell kalibrálni!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Dates are validated here because they are parsed again below while the request is
            // built.
            if (!AreDatesValid())
            {
                MessageBox.Show("Hibás dátum! Ellenőrizze az adatokat!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The code must be generated first; the spaces added for display are removed before it
            // is sent.
            if (tbKalibraloKod.Text == "")
            {
                MessageBox.Show("Először kalibráló kódot kell generálni! Nyomja meg a 'Kalibráló kód generálás' gombot!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Request document: the root KALIBRALAS carries the code, hardware key ID, online flag
            // and an invariant-culture timestamp.
            var xeDelmeresi = new XmlExtendedDocument();
            xeDelmeresi.AddNodeWithPath("KALIBRALAS/@KALIBRALO_KOD", tbKalibraloKod.Text.Replace(" ", ""));
            xeDelmeresi.AddNodeWithPath("KALIBRALAS/@HARDVERKULCS_ID", HardwarekeyID.ToString());
            xeDelmeresi.AddNodeWithPath("KALIBRALAS/@ONLINE", "true");
            xeDelmeresi.AddNodeWithPath("KALIBRALAS/@DATUM", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));

            // ESZKOZ indices are 1-based and consecutive over the checked devices only; e.g. with
            // cbTeher and cbGazelemzo checked, ESZKOZ[1] is the truck tester and ESZKOZ[2] the gas
            // analyser.
            var eszkozIndex = 1;
            if ((bool)cbSzemely.IsChecked)
            {
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@NEV", "Személy fékpad");
                // Expiry dates are sent as yyyy-MM-dd whatever format the box used.
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@ERVENYESSEG", Convert.ToDateTime(tbSzemely.Text).ToString("yyyy-MM-dd"));
                eszkozIndex++;
            }
            if ((bool)cbTeher.IsChecked)
            {
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@NEV", "Teher fékpad");
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@ERVENYESSEG", Convert.ToDateTime(tbTeher.Text).ToString("yyyy-MM-dd"));
                eszkozIndex++;
            }
            if ((bool)cbMotor.IsChecked)
            {
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@NEV", "Motor fékpad");
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@ERVENYESSEG", Convert.ToDateTime(tbMotor.Text).ToString("yyyy-MM-dd"));
                eszkozIndex++;
            }
            if ((bool)cbLengpad.IsChecked)
            {
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@NEV", "Lengpad");
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@ERVENYESSEG", Convert.ToDateTime(tbLengpad.Text).ToString("yyyy-MM-dd"));
                eszkozIndex++;
            }
            if ((bool)cbTengelyTerheles.IsChecked)
            {
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@NEV", "Tengelyterhelés mérő");
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@ERVENYESSEG", Convert.ToDateTime(tbTengelyTerheles.Text).ToString("yyyy-MM-dd"));
                eszkozIndex++;
            }
            if ((bool)cbGazelemzo.IsChecked)
            {
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@NEV", "Gázelemző");
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@ERVENYESSEG", Convert.ToDateTime(tbGazelemzo.Text).ToString("yyyy-MM-dd"));
                eszkozIndex++;
            }
            if ((bool)cbFustolesmero.IsChecked)
            {
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@NEV", "Füstölésmérő");
                xeDelmeresi.AddNodeWithPath("KALIBRALAS/ESZKOZ[" + eszkozIndex.ToString() + "]/@ERVENYESSEG", Convert.ToDateTime(tbFustolesmero.Text).ToString("yyyy-MM-dd"));
                eszkozIndex++;
            }

            // The wait cursor is reset on every path below: after the call returns and in the
            // catch.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // A new service client is created for each request.
                var service = new wcfPRSmirror();

                // This is a synchronous service call on the UI thread, so the window does not respond
                // until it returns. An exception here is caught below, which restores the cursor.
                var erintkezesValasz = service.PRSmirrorService.DeviceCalibration(tbKalibraloKod.Text.Replace(" ", ""), xeDelmeresi.DocumentElement.OuterXml);

                // The cursor is restored before any message box is shown.
                Mouse.OverrideCursor = null;

                // A nonzero error code shows the server's error text and leaves the answer box
                // unchanged.
                if (erintkezesValasz.errorCodeField != 0)
                {
                    MessageBox.Show("Hiba a válaszkód lekérése közben!\n\rPróbálja meg ismét, vagy hívja munkatársunkat a +36 1 555 0100 telefonszámon.\n\r\n\rA hiba szövege:\n\r" + erintkezesValasz.errorTextField, "Hiba", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    // Grouped with spaces in the same 4-4-4-4 way as the calibration code.
                    tbValaszKod.Text = erintkezesValasz.answerCalibrationCodeField.Insert(12, " ").Insert(8, " ").Insert(4, " ");
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                // Any failure of the call is logged and shown by the shared logging helper.
                EldaTo.Log.Log.ToErrorFileAndDialog(ex);
            }
        }

        /// <summary>
        /// Checks the answer code, asks the operator to confirm a summary, logs it, then writes the
        /// multipliers and expiry dates of each checked device into lokalis.
        /// </summary>
        private void btnRogzites_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(bool)cbSzemely.IsChecked && !(bool)cbTeher.IsChecked && !(bool)cbMotor.IsChecked && !(bool)cbLengpad.IsChecked && !(bool)cbTengelyTerheles.IsChecked && !(bool)cbGazelemzo.IsChecked && !(bool)cbFustolesmero.IsChecked)
                {
                    MessageBox.Show("Először legalább egy műszert le kell kalibrálni!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // The dates must parse, because they are converted again when written into
                // lokalis.
                if (!AreDatesValid())
                {
                    MessageBox.Show("Hibás dátum! Ellenőrizze az adatokat!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                if (tbValaszKod.Text == "")
                {
                    MessageBox.Show("Először válaszkódot kell lekérni! Nyomja meg a 'Válaszkód lekérés' gombot!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                var calibrationSecurity = new CalibrationSecurity();
                UInt32 ProductCodeBackwards;
                DateTime KalibralasiDatum;
                // The answer code yields a product code and a calibration date; both are checked
                // next.
                calibrationSecurity.ExtractAnswerCode(tbValaszKod.Text.Replace(" ", ""), out ProductCodeBackwards, out KalibralasiDatum);
                // The product code must match this workstation's, and the date must be today;
                // comparing formatted day strings ignores the time of day, so recording must
                // happen on the day the answer code carries.
                if ((ProductCode != ProductCodeBackwards) || (DateTime.Now.ToString("yyyy.MM.dd.") != KalibralasiDatum.ToString("yyyy.MM.dd.")))
                {
                    MessageBox.Show("Hibás válaszkód! Ismételje meg a válaszkód lekérést!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // The summary lists each checked device's expiry and multipliers; TrimEnd('.')
                // removes the trailing dot of the default date format.
                string info = "A tárolandó adatok a következők\r\n\r\n";
                if ((bool)cbSzemely.IsChecked)
                {
                    info += "Személy fékpad kalibrálva " + tbSzemely.Text.TrimEnd('.') + "-ig.\r\n";
                    info += "Pedálerő szorzó: " + szPedal.ToString() + "\r\n";
                    info += "Bal fékerő szorzó: " + szSzemelyBal.ToString() + "\r\n";
                    info += "Jobb fékerő szorzó: " + szSzemelyJobb.ToString() + "\r\n\r\n";
                }
                if ((bool)cbTeher.IsChecked)
                {
                    info += "Teher fékpad kalibrálva " + tbTeher.Text.TrimEnd('.') + "-ig.\r\n";
                    info += "Levegőnyomás szorzó: " + szNyomas.ToString() + "\r\n";
                    info += "Bal fékerő szorzó: " + szTeherBal.ToString() + "\r\n";
                    info += "Jobb fékerő szorzó: " + szTeherJobb.ToString() + "\r\n\r\n";
                }
                if ((bool)cbMotor.IsChecked)
                {
                    info += "Motor fékpad kalibrálva " + tbMotor.Text.TrimEnd('.') + "-ig.\r\n";
                    info += "Fékerő szorzó: " + szMotor.ToString() + "\r\n\r\n";
                }
                if ((bool)cbLengpad.IsChecked)
                {
                    info += "Lengpad kalibrálva " + tbLengpad.Text.TrimEnd('.') + "-ig.\r\n";
                    info += "Bal talperő szorzó: " + szLengesBal.ToString() + "\r\n";
                    info += "Jobb talperő szorzó: " + szLengesJobb.ToString() + "\r\n\r\n";
                }
                if ((bool)cbTengelyTerheles.IsChecked)
                {
                    info += "Tengelyterhelés-mérő kalibrálva " + tbTengelyTerheles.Text.TrimEnd('.') + "-ig.\r\n";
                    info += "Bal talperő szorzó: " + szTengelyTerhelesBal.ToString() + "\r\n";
                    info += "Jobb talperő szorzó: " + szTengelyTerhelesJobb.ToString() + "\r\n\r\n";
                }
                if ((bool)cbGazelemzo.IsChecked)
                {
                    info += "Gázelemző kalibrálva " + tbGazelemzo.Text.TrimEnd('.') + "-ig.\r\n\r\n";
                }
                if ((bool)cbFustolesmero.IsChecked)
                {
                    info += "Füstölésmérő kalibrálva " + tbFustolesmero.Text.TrimEnd('.') + "-ig.\r\n\r\n";
                }

                // OK is the default button; any other answer aborts before anything is written.
                if (MessageBox.Show(info, "Kérdés", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK) != MessageBoxResult.OK)
                {
                    MessageBox.Show("Adatrögzítés megszakítva!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                try
                {
                    // Appends the summary and active user's name to VelteRa3.log.txt in the
                    // program folder; a failure is ignored so logging cannot block recording.
                    System.IO.File.AppendAllText(App.ExeDir + "\\VelteRa3.log.txt",
                      DateTime.Now.ToString("yyyy.MM.dd hh:mm:ss,ffff") + ": Kalibrálás rögzítés (" + UserManager.Instance.ActiveUser.Name + "):\r\n" + info);
                }
                catch { }

                // Multipliers are written with current-culture ToString and commas turned into
                // dots, e.g. "1,2345" becomes "1.2345", which the constructor's parse reads back;
                // expiry dates are stored as yyyy-MM-dd.
                if ((bool)cbSzemely.IsChecked)
                {
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/SZORZO_PEDALERO/@ERTEK").Value = szPedal.ToString().Replace(',', '.');
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/SZORZO_FEKERO_BAL/@ERTEK").Value = szSzemelyBal.ToString().Replace(',', '.');
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/SZORZO_FEKERO_JOBB/@ERTEK").Value = szSzemelyJobb.ToString().Replace(',', '.');
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/KALIBRALAS_LEJAR/@ERTEK").Value = Convert.ToDateTime(tbSzemely.Text).ToString("yyyy-MM-dd");
                }
                if ((bool)cbTeher.IsChecked)
                {
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA/SZORZO_NYOMAS/@ERTEK").Value = szNyomas.ToString().Replace(',', '.');
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA/SZORZO_FEKERO_BAL/@ERTEK").Value = szTeherBal.ToString().Replace(',', '.');
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA/SZORZO_FEKERO_JOBB/@ERTEK").Value = szTeherJobb.ToString().Replace(',', '.');
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA/KALIBRALAS_LEJAR/@ERTEK").Value = Convert.ToDateTime(tbTeher.Text).ToString("yyyy-MM-dd");
                }
                if ((bool)cbMotor.IsChecked)
                {
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/MOTOR/ELEKTRONIKA/SZORZO_FEKERO/@ERTEK").Value = szMotor.ToString().Replace(',', '.');
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/FEKPAD/MOTOR/ELEKTRONIKA/KALIBRALAS_LEJAR/@ERTEK").Value = Convert.ToDateTime(tbMotor.Text).ToString("yyyy-MM-dd");
                }
                if ((bool)cbLengpad.IsChecked)
                {
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/LENGPAD/ELEKTRONIKA/SZORZO_TALPERO_BAL/@ERTEK").Value = szLengesBal.ToString().Replace(',', '.');
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/LENGPAD/ELEKTRONIKA/SZORZO_TALPERO_JOBB/@ERTEK").Value = szLengesJobb.ToString().Replace(',', '.');
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/LENGPAD/ELEKTRONIKA/KALIBRALAS_LEJAR/@ERTEK").Value = Convert.ToDateTime(tbLengpad.Text).ToString("yyyy-MM-dd");
                }
                if ((bool)cbTengelyTerheles.IsChecked)
                {
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/TENGELYTERHELES_MERO/ELEKTRONIKA/SZORZO_TALPERO_BAL/@ERTEK").Value = szTengelyTerhelesBal.ToString().Replace(',', '.');
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/TENGELYTERHELES_MERO/ELEKTRONIKA/SZORZO_TALPERO_JOBB/@ERTEK").Value = szTengelyTerhelesJobb.ToString().Replace(',', '.');
                    lokalis.SelectSingleNode("MERES/VIZSGASOR/TENGELYTERHELES_MERO/ELEKTRONIKA/KALIBRALAS_LEJAR/@ERTEK").Value = Convert.ToDateTime(tbTengelyTerheles.Text).ToString("yyyy-MM-dd");
                }
                // The emission devices have no multiplier on this screen; only their expiry date
                // is stored.
                if ((bool)cbGazelemzo.IsChecked)
                {
                    lokalis.SelectSingleNode("MERES/EMISSZIO/GAZELEMZO/KALIBRALAS_LEJAR/@ERTEK").Value = Convert.ToDateTime(tbGazelemzo.Text).ToString("yyyy-MM-dd");
                }
                if ((bool)cbFustolesmero.IsChecked)
                {
                    lokalis.SelectSingleNode("MERES/EMISSZIO/FUSTOLESMERO/KALIBRALAS_LEJAR/@ERTEK").Value = Convert.ToDateTime(tbFustolesmero.Text).ToString("yyyy-MM-dd");
                }

                MessageBox.Show("Adatrögzítés sikeres!\n\r\n\rAz adatbázisba írás az ablak bezárásakor történik.", "Információ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Set only after every write succeeded; an exception part-way leaves the earlier
                // writes in lokalis but this flag unchanged.
                menteniKell = true;
            }
            catch (Exception ex)
            {
                EldaTo.Log.Log.ToErrorFileAndDialog(ex);
            }
        }

        /// <summary>
        /// Starts radio calibration for the configured remote type; the other types do nothing
        /// here.
        /// </summary>
        private void btnRadios_Click(object sender, RoutedEventArgs e)
        {
            if (taviranyitoTipus == RemoteControllerType.V3_ImoFele)
            {
                // For V3 a separate modal dialog handles it.
                WinKalibralasRadios wkr = new WinKalibralasRadios();
                wkr.ShowDialog();
            }
            else if (taviranyitoTipus == RemoteControllerType.V1_Teletubby)
            {
                XmlExtendedDocument xe_delSzotar = new XmlExtendedDocument();
                // The dictionary and the filtered configuration are copied into new documents via
                // OuterXml before being passed to the measurement.
                xe_delSzotar.LoadXml(ConfigProvider.Instance.Szotar.OuterXml);
                XmlExtendedDocument xe_delmeresi = new XmlExtendedDocument();
                ActiveWorkstationFilter awf = new ActiveWorkstationFilter();
                // RemoveNodes is called on the shared Converted document, and the copy is loaded
                // from it afterwards.
                awf.RemoveNodes(ConfigProvider.Instance.Converted);
                xe_delmeresi.LoadXml(ConfigProvider.Instance.Converted.OuterXml);

                var delphiExam = new RadiosPedalKalibralas();
                XmlExtendedDocument xe_delEredmeny = new XmlExtendedDocument();
                // The result document is created here and not read after Measure returns.
                delphiExam.Measure(xe_delEredmeny, xe_delmeresi, xe_delSzotar);
            }
        }

        /// <summary>
        /// Hovering the zero label shows the zeroing button with text for the checked device group;
        /// btnNullazas_Click uses that text to choose the action.
        /// </summary>
        private void lNulla_MouseEnter(object sender, MouseEventArgs e)
        {
            // The prompt text is the default and stays when no channel is checked; a later
            // matching block replaces it.
            btnNullazas.Content = "A nullázáshoz\r\nválasszon eszközt!";
            if ((bool)rbPedal.IsChecked || (bool)rbNyomas.IsChecked || (bool)rbSzemelyBal.IsChecked || (bool)rbSzemelyJobb.IsChecked || (bool)rbTeherBal.IsChecked || (bool)rbTeherJobb.IsChecked || (bool)rbMotor.IsChecked)
            {
                btnNullazas.Content = "Fékpad nullázás";
                btnNullazas.IsEnabled = true;
            }
            if ((bool)rbLengesBal.IsChecked || (bool)rbLengesJobb.IsChecked)
            {
                btnNullazas.Content = "Lengpad nullázás";
                btnNullazas.IsEnabled = true;
            }
            if ((bool)rbTengelyTerhelesBal.IsChecked || (bool)rbTengelyTerhelesJobb.IsChecked)
            {
                btnNullazas.Content = "Tengelyterhelés-mérő nullázás";
                btnNullazas.IsEnabled = true;
            }
            btnNullazas.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The zeroing button is only visible while the pointer is over the zero label or the
        /// button.
        /// </summary>
        private void btnNullazas_MouseLeave(object sender, MouseEventArgs e)
        {
            btnNullazas.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the manual multiplier button, with a prompt unless some channel is checked;
        /// btnSzorzoKezzel_Click reads the text the same way.
        /// </summary>
        private void lSzorzo_MouseEnter(object sender, MouseEventArgs e)
        {
            btnSzorzoKezzel.Content = "Kézi szorzóbevitelhez\r\nválasszon eszközt!";
            if ((bool)rbPedal.IsChecked || (bool)rbNyomas.IsChecked || (bool)rbSzemelyBal.IsChecked || (bool)rbSzemelyJobb.IsChecked || (bool)rbTeherBal.IsChecked || (bool)rbTeherJobb.IsChecked || (bool)rbMotor.IsChecked || (bool)rbLengesBal.IsChecked || (bool)rbLengesJobb.IsChecked || (bool)rbTengelyTerhelesBal.IsChecked || (bool)rbTengelyTerhelesJobb.IsChecked)
            {
                btnSzorzoKezzel.Content = "Kézi szorzóbevitel";
                btnSzorzoKezzel.IsEnabled = true;
            }
            btnSzorzoKezzel.Visibility = Visibility.Visible;
        }

        private void btnSzorzoKezzel_MouseLeave(object sender, MouseEventArgs e)
        {
            btnSzorzoKezzel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs the zeroing routine chosen by the button text set in lNulla_MouseEnter, between
        /// stop() and start(); the strings must match those set there exactly.
        /// </summary>
        private void btnNullazas_Click(object sender, RoutedEventArgs e)
        {
            // The prompt text means no channel was checked, so nothing runs and the drivers keep
            // going.
            if ((string)btnNullazas.Content == "A nullázáshoz\r\nválasszon eszközt!") return;

            btnNullazas.Visibility = Visibility.Hidden;
            // The calibration drivers are stopped before the zeroing routine runs.
            stop();
            if ((string)btnNullazas.Content == "Fékpad nullázás")
            {
                //driver példányosítása
                XmlExtendedDocument xe_delSzotar = new XmlExtendedDocument();
                xe_delSzotar.LoadXml(ConfigProvider.Instance.Szotar.OuterXml);
                XmlExtendedDocument xe_delmeresi = new XmlExtendedDocument();
                ActiveWorkstationFilter awf = new ActiveWorkstationFilter();
                awf.RemoveNodes(ConfigProvider.Instance.Converted);
                xe_delmeresi.LoadXml(ConfigProvider.Instance.Converted.OuterXml);

                // Brake zeroing gets the same copied dictionary and filtered configuration as
                // radio calibration.
                FekNullazas delphiExam = new FekNullazas();
                XmlExtendedDocument xe_delEredmeny = new XmlExtendedDocument();
                delphiExam.Measure(xe_delEredmeny, xe_delmeresi, xe_delSzotar);
            }
            if ((string)btnNullazas.Content == "Lengpad nullázás")
            {
                //driver példányosítása
                XmlExtendedDocument xe_delSzotar = new XmlExtendedDocument();
                xe_delSzotar.LoadXml(ConfigProvider.Instance.Szotar.OuterXml);
                XmlExtendedDocument xe_delmeresi = new XmlExtendedDocument();
                ActiveWorkstationFilter awf = new ActiveWorkstationFilter();
                awf.RemoveNodes(ConfigProvider.Instance.Converted);
                xe_delmeresi.LoadXml(ConfigProvider.Instance.Converted.OuterXml);

                LengesNullazas delphiExam = new LengesNullazas();
                XmlExtendedDocument xe_delEredmeny = new XmlExtendedDocument();
                delphiExam.Measure(xe_delEredmeny, xe_delmeresi, xe_delSzotar);
            }
            if ((string)btnNullazas.Content == "Tengelyterhelés-mérő nullázás")
            {
                TengelyTerhelesNullazas delphiExam = new TengelyTerhelesNullazas();
                // Axle-load zeroing is called with null documents.
                delphiExam.Measure(null, null, null);
            }
            // start() reloads nuAktualis from the ini file and re-enables the checked channel.
            start();
        }

        /// <summary>
        /// Lets the operator type the active channel's multiplier in a dialog, pre-filled with the
        /// current one.
        /// </summary>
        private void btnSzorzoKezzel_Click(object sender, RoutedEventArgs e)
        {
            if ((string)btnSzorzoKezzel.Content == "Kézi szorzóbevitelhez\r\nválasszon eszközt!") return;
            btnSzorzoKezzel.Visibility = Visibility.Hidden;
            WinKalibralasSzorzo wks = new WinKalibralasSzorzo();
            wks.tbSzorzo.Text = szAktualis.ToString();
            wks.ShowDialog();
            // The dialog reports through its result field using the Windows Forms DialogResult
            // type.
            if (wks.result == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // The value is rounded to 4 decimals and accepted only from -99 to 99; a value
                    // out of range or a parse error is dropped with no message.
                    double val = Math.Round(Convert.ToDouble(wks.tbSzorzo.Text), 4);
                    if ((val >= -99) && (val <= 99))
                    {
                        szAktualis = val;
                        // vezérlő = CeckBox, be/ki kapcsolás; rb1 = Radiobutton, aktivizálv; rb2, rb3 = Radiobutton, ha mentene az új értéket az aktivizálasnak
                        CheckBox vezerlo = cbSzemely;
                        // Same bookkeeping as btnSzorzoSzamitas_Click: store into the channel's
                        // field, bold the channel, and tick the device checkbox once all of its
                        // channels are bold.
                        RadioButton rb1 = rbPedal, rb2 = rbSzemelyBal, rb3 = rbSzemelyJobb;

                        if ((bool)rbPedal.IsChecked)
                        {
                            szPedal = szAktualis;
                            rb1 = rbPedal; rb2 = rbSzemelyBal; rb3 = rbSzemelyJobb;
                            vezerlo = cbSzemely;
                        }
                        if ((bool)rbSzemelyBal.IsChecked)
                        {
                            szSzemelyBal = szAktualis;
                            rb1 = rbSzemelyBal; rb2 = rbPedal; rb3 = rbSzemelyJobb;
                            vezerlo = cbSzemely;
                        }
                        if ((bool)rbSzemelyJobb.IsChecked)
                        {
                            szSzemelyJobb = szAktualis;
                            rb1 = rbSzemelyJobb; rb2 = rbSzemelyBal; rb3 = rbPedal;
                            vezerlo = cbSzemely;
                        }
                        if ((bool)rbNyomas.IsChecked)
                        {
                            szNyomas = szAktualis;
                            rb1 = rbNyomas; rb2 = rbTeherBal; rb3 = rbTeherJobb;
                            vezerlo = cbTeher;
                        }
                        if ((bool)rbTeherBal.IsChecked)
                        {
                            szTeherBal = szAktualis;
                            rb1 = rbTeherBal; rb2 = rbNyomas; rb3 = rbTeherJobb;
                            vezerlo = cbTeher;
                        }
                        if ((bool)rbTeherJobb.IsChecked)
                        {
                            szTeherJobb = szAktualis;
                            rb1 = rbTeherJobb; rb2 = rbTeherBal; rb3 = rbNyomas;
                            vezerlo = cbTeher;
                        }
                        if ((bool)rbMotor.IsChecked)
                        {
                            szMotor = szAktualis;
                            rb1 = rbMotor; rb2 = rbMotor; rb3 = rbMotor;
                            vezerlo = cbMotor;
                        }
                        if ((bool)rbLengesBal.IsChecked)
                        {
                            szLengesBal = szAktualis;
                            rb1 = rbLengesBal; rb2 = rbLengesJobb; rb3 = rbLengesJobb;
                            vezerlo = cbLengpad;
                        }
                        if ((bool)rbLengesJobb.IsChecked)
                        {
                            szLengesJobb = szAktualis;
                            rb1 = rbLengesJobb; rb2 = rbLengesBal; rb3 = rbLengesBal;
                            vezerlo = cbLengpad;
                        }
                        if ((bool)rbTengelyTerhelesBal.IsChecked)
                        {
                            szTengelyTerhelesBal = szAktualis;
                            rb1 = rbTengelyTerhelesBal; rb2 = rbTengelyTerhelesJobb; rb3 = rbTengelyTerhelesJobb;
                            vezerlo = cbTengelyTerheles;
                        }
                        if ((bool)rbTengelyTerhelesJobb.IsChecked)
                        {
                            szTengelyTerhelesJobb = szAktualis;
                            rb1 = rbTengelyTerhelesJobb; rb2 = rbTengelyTerhelesBal; rb3 = rbTengelyTerhelesBal;
                            vezerlo = cbTengelyTerheles;
                        }

                        // The label shows the accepted multiplier.
                        lSzorzo.Content = szAktualis.ToString();
                        rb1.FontWeight = System.Windows.FontWeights.Bold;
                        if ((rb1.FontWeight == FontWeights.Bold) &&
                            (rb2.FontWeight == FontWeights.Bold) &&
                            (rb3.FontWeight == FontWeights.Bold))
                        {
                            if (!(bool)vezerlo.IsChecked) vezerlo.IsChecked = true;
                        }
                        // Called directly so the device's expiry box follows its checkbox.
                        cbClick(vezerlo, new RoutedEventArgs());
                    }
                }
                catch { }
            }
        }
    }
}
