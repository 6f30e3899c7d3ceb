/*
 * Reads stored brake measurements from a decelerometer and turns the chosen one into a pass or
 * fail result for the service or parking brake. The constructor subscribes to the device's
 * connection status and to the panel's list and button events. When the device reports Connected,
 * the measurement ids are fetched and listed. Picking an entry enables reading, and either read
 * button fetches that measurement and stores it in the shared Result. The overall qualification is
 * then recomputed from both brakes and a text summary is shown. Dispose removes the status handler
 * added in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VelteRa.Common;
using VelteRa.Exams.Visual;
using EldaTo.Devices;
using EldaTo.Log;
using EldaTo.Toolbox;

namespace VelteRa.Exams
{
    public class DecelerationExam : Exam
    {
        public IDeceleroMeter DeceleroMeter;
        public IDecelerationExamPanel Panel;

        public DecelerationExam(Vehicle vehicle, IDeceleroMeter device) : base(vehicle)
        {
            // The assignment runs first, so the field is set and the same device object is passed
            // to FillDeviceList.
            FillDeviceList(DeceleroMeter = device);

            // The parking read button is shown only when the vehicle has a parking brake, so a
            // parking read can only be started for such vehicles.
            Panel = new ClassicDecelerationExamPanel
            {
                ReadParkingButtonVisibility = vehicle.IsParkingBrakePresent ? Visibility.Visible : Visibility.Collapsed
            };
            AddPanel(Panel as UserControl);

            Panel.ListSelectionChanged += ListSelectionChanged;
            Panel.ReadServiceButtonClick += ReadServiceButtonClick;
            Panel.ReadParkingButtonClick += ReadParkingButtonClick;

            (DeceleroMeter as Device).ConnectionStatusChanged += ConnectionStatusChanged;
            window.DevicePanelVisibility = Visibility.Hidden;
        }

        public static Type[] GetRequiredInterfaces(Vehicle vehicle = null)
        {
            return new[]
            {
                typeof(IDeceleroMeter)
            };
        }

        /// <summary>
        /// Detaches the handler the constructor added to the device, so a disposed exam no longer
        /// receives connection status updates.
        /// </summary>
        public override void Dispose()
        {
            (DeceleroMeter as Device).ConnectionStatusChanged -= ConnectionStatusChanged;
            base.Dispose();
        }

        /// <summary>
        /// Runs as an async void event handler, and each status sets the throbber and progress
        /// text. On Connected it waits 500 ms so the connected message stays visible, then fetches
        /// the measurement ids. A failed fetch is logged and shows an error. The finally block
        /// hides the throbber on success and on failure. A null or empty id array shows the
        /// no-measurements text; otherwise the ids are bound to the panel list.
        /// </summary>
        private async void ConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            switch (e.Status)
            {
                case ConnectionStatus.None:
                    Panel.ThrobberVisibility = Visibility.Collapsed;
                    Panel.ProgressText = "ISMERETLEN KÉSZÜLÉK STÁTUSZ";
                    break;
                case ConnectionStatus.Disconnected:
                    Panel.ThrobberVisibility = Visibility.Collapsed;
                    Panel.ProgressText = "NINCS KAPCSOLAT A KÉSZÜLÉKKEL";
                    break;
                case ConnectionStatus.Connecting:
                    Panel.ThrobberVisibility = Visibility.Visible;
                    Panel.ProgressText = "KAPCSOLÓDÁS A KÉSZÜLÉKHEZ FOLYAMATBAN...";
                    break;
                case ConnectionStatus.Connected:
                    Panel.ThrobberVisibility = Visibility.Collapsed;
                    Panel.ProgressText = "KAPCSOLÓDVA A KÉSZÜLÉKHEZ";
                    await Task.Delay(500);
                    Panel.ThrobberVisibility = Visibility.Visible;
                    Panel.ProgressText = "MÉRÉSEK KIOLVASÁSA FOLYAMATBAN...";
                    string[] mus = null;
                    try
                    {
                        mus = await DeceleroMeter.GetMeasureIdsAsync();
                    }
                    catch (Exception ex)
                    {
                        Log.Add(ex);
                        Panel.ProgressText = "HIBA TÖRTÉNT A MÉRÉSEK KIOLVASÁSA KÖZBEN";
                        // Leaving the switch here, after finally has run, skips the empty-list
                        // check below, so the error text stays on screen.
                        break;
                    }
                    finally
                    {
                        Panel.ThrobberVisibility = Visibility.Collapsed;
                    }

                    if (mus == null || mus.Length == 0)
                        Panel.ProgressText = "NINCSENEK KIOLVASHATÓ MÉRÉSEK";
                    else
                    {
                        Panel.ProgressText = "VÁLASSZON MÉRÉST ÉS NYOMJA MEG A 'KIOLVASÁS' GOMBOT";
                        Panel.MeasureList = new BindingList<string>(mus);
                    }
                    break;
                case ConnectionStatus.Disconnecting:
                    Panel.ThrobberVisibility = Visibility.Visible;
                    Panel.ProgressText = "KAPCSOLAT BONTÁSA A KÉSZÜLÉKKEL FOLYAMATBAN...";
                    break;
            }
        }

        private async void ReadServiceButtonClick(object sender, RoutedEventArgs e)
        {
            await ReadSelectedAsync();
        }

        private async void ReadParkingButtonClick(object sender, RoutedEventArgs e)
        {
            await ReadSelectedAsync(true);
        }

        /// <summary>
        /// Any selection change enables reading. ReadSelectedAsync still checks for a null
        /// selection, because enabling does not guarantee that an item is selected.
        /// </summary>
        private void ListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Panel.IsReadButtonEnabled = true;
        }

        /// <summary>
        /// With no selected measurement, it only calls SetButtonStates. Otherwise it disables the
        /// read button while fetching and re-enables it in finally. A fetch that throws, or that
        /// returns null, shows an error and returns early without touching Result or calling
        /// SetButtonStates. The parking flag decides which brake slot of the result is filled and
        /// which thresholds apply.
        /// </summary>
        private async Task ReadSelectedAsync(bool parking = false)
        {
            var mus = Panel.SelectedMeasureName;
            if (mus != null)
            {
                Panel.IsReadButtonEnabled = false;
                Panel.ThrobberVisibility = Visibility.Visible;
                Panel.ProgressText = "MÉRÉS KIOLVASÁSA FOLYAMATBAN...";
                DecelerationData md = null;
                try
                {
                    md = await DeceleroMeter.GetMeasureAsync(mus);
                }
                catch (Exception ex)
                {
                    Log.Add(ex);
                    Panel.ProgressText = "HIBA TÖRTÉNT A MÉRÉS KIOLVASÁSA KÖZBEN";
                    return;
                }
                finally
                {
                    Panel.ThrobberVisibility = Visibility.Collapsed;
                    Panel.IsReadButtonEnabled = true;
                }

                if (md == null)
                {
                    Panel.ProgressText = "KIOLVASÁS SIKERTELEN";
                    return;
                }
                // Result is shared by service and parking reads, so reading one brake keeps the
                // result already stored for the other. Re-reading the same brake replaces its
                // slot.
                if (Result == null)
                    Result = new DecelerationResult();

                var result = Result as DecelerationResult;

                // The braking rate uses the already rounded average over standard gravity, so it
                // matches the shown deceleration. Example: an average of 5.884 rounds to 5.88;
                // 5.88 / 9.80665 × 100 ≈ 59.96, which rounds to 60.
                var decr = new DecelerationBrakeSystemResult
                {
                    AverageDeceleration = Math.Round(md.DecelerationAvg, 2),
                    MaximumDeceleration = Math.Round(md.DecelerationMax, 2),
                    Speed = Math.Round(md.SpeedKmPerHours, 1),
                    Distance = Math.Round(md.DistanceMeters, 1),
                    BrakingRate = Math.Round(Math.Round(md.DecelerationAvg, 2) / 9.80665 * 100.0)
                };

                if (md.DecelerationGraph != null)
                {
                    decr.Graph = new ChartResult()
                    {
                        Curves = new BindingList<CurveResult>()
                        {
                            new CurveResult()
                            {
                                Points = new List<System.Windows.Point>(),
                                Name = "Lassulás",
                                IsDiscrete = false,
                                IsDashed = false,
                                Weight = 2
                            }
                        },
                        Title = $"Lassulás az idő függvényében ({(parking ? "rögzítő" : "üzemi ")}fék)",
                        AxisX = "Idő [s]",
                        AxisY = "Lassulás [m/s²]"
                    };
                    // Sample index over ten gives the X value, so the samples are placed 0.1 s
                    // apart: the first three sit at 0, 0.1 and 0.2 s.
                    var seconds = 0;
                    foreach (var decel in md.DecelerationGraph)
                    {
                        decr.Graph.Curves.First().Points.Add(new System.Windows.Point
                        {
                            X = seconds++ / 10.0,
                            Y = decel
                        });
                    }
                }

                // Service brake
                if (!parking) result.ServiceBrake = decr;
                else result.ParkingBrake = decr;

                // A positive deceleration minimum is the threshold in m/s². Otherwise the
                // braking-rate minimum is used, in percent. Example: DecelerationMinService 0 and
                // BrakingRateMinService 50 make required 50.
                double required;
                if (!parking)
                    required = (Vehicle.DriveTrain.DecelerationMinService > 0
                        ? Vehicle.DriveTrain.DecelerationMinService
                        : Vehicle.DriveTrain.BrakingRateMinService);
                else
                    required = (Vehicle.DriveTrain.DecelerationMinParking > 0
                        ? Vehicle.DriveTrain.DecelerationMinParking
                        : Vehicle.DriveTrain.BrakingRateMinParking);

                // Tests the same condition as above, so the value compared is in the same unit as
                // required: average deceleration against m/s², or braking rate against percent.
                // Example: minimum 2.5 m/s² and an average of 2.48 give Failed. The overall
                // qualification below passes only if each brake read so far passed; a brake not
                // yet read does not fail it.
                decr.Qualification = (parking ? Vehicle.DriveTrain.DecelerationMinParking
                                              : Vehicle.DriveTrain.DecelerationMinService) > 0
                    ? (decr.AverageDeceleration >= required ? Qualification.Passed : Qualification.Failed)
                    : (decr.BrakingRate >= required ? Qualification.Passed : Qualification.Failed);

                ((ExamResult)result).Qualification =
                    (((result.ServiceBrake == null || result.ServiceBrake.Qualification == Qualification.Passed) &&
                      (result.ParkingBrake == null || result.ParkingBrake.Qualification == Qualification.Passed))
                        ? Qualification.Passed
                        : Qualification.Failed);

                // The summary lists only brakes that have been read, service brake first.
                var msgProto = "";
                if (result.ServiceBrake != null)
                {
                    // The braking-rate line appears only when no deceleration minimum is set. The
                    // "(min …)" after the deceleration appears only when one is set. A null in the
                    // interpolation adds nothing.
                    msgProto += $"ÜZEMI FÉK: {(result.ServiceBrake.Qualification == Qualification.Passed ? "MEGFELELT" : "NEM FELELT MEG")}\r\n" +
                                $"{(Vehicle.DriveTrain.DecelerationMinService > 0 ? "" : ($"Lefékezettség: {result.ServiceBrake.BrakingRate}% (min: {Vehicle.DriveTrain.BrakingRateMinService}%)\r\n"))}" +
                                $"Lassulás: {result.ServiceBrake.AverageDeceleration} m/s²{(Vehicle.DriveTrain.DecelerationMinService > 0 ? ($" (min: {Vehicle.DriveTrain.DecelerationMinService} m/s²)") : null)}\r\n" +
                                $"Sebesség: {result.ServiceBrake.Speed} km/h\r\n" +
                                $"Távolság: {result.ServiceBrake.Distance} m\r\n" +
                                $"Grafikon {(result.ServiceBrake.Graph == null ? "nincs" : "van")}\r\n" +
                                $"\r\n";
                }
                if (result.ParkingBrake != null)
                {
                    msgProto += $"RÖGZÍTŐFÉK: {(result.ParkingBrake.Qualification == Qualification.Passed ? "MEGFELELT" : "NEM FELELT MEG")}\r\n" +
                                $"{(Vehicle.DriveTrain.DecelerationMinParking > 0 ? "" : ($"Lefékezettség: {result.ParkingBrake.BrakingRate}% (min: {Vehicle.DriveTrain.BrakingRateMinParking}%)\r\n"))}" +
                                $"Lassulás: {result.ParkingBrake.AverageDeceleration} m/s²{(Vehicle.DriveTrain.DecelerationMinParking > 0 ? ($" (min: {Vehicle.DriveTrain.DecelerationMinParking} m/s²)") : null)}\r\n" +
                                $"Sebesség: {result.ParkingBrake.Speed} km/h\r\n" +
                                $"Távolság: {result.ParkingBrake.Distance} m\r\n" +
                                $"Grafikon {(result.ParkingBrake.Graph == null ? "nincs" : "van")}\r\n" +
                                $"\r\n";
                }

                Panel.ProgressText = "SIKERES KIOLVASÁS. NYOMJA MEG A MENTÉS GOMBOT, VAGY VÁLASSZON MÁSIK MÉRÉST.";
                Panel.ReadedMeasureData = msgProto;
            }

            // Reached after a successful read or when nothing was selected; the early returns for
            // failed reads skip it.
            SetButtonStates();
        }
    }
}
