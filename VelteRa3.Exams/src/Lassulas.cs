/*
 * Reads a decelerometer and writes the brake result into the worksheet. Measure builds a Vehicle
 * from the JARMU node of the last VIZSGALAT and reads the COM port of the Capelec9500Decelerometer
 * from config. It runs a DecelerationExam and, if it yields a DecelerationResult, adds a MERES
 * element under MUSZAKI_VIZSGA/FEK. The MERES holds either a MOTORKEREKPAR node or a GEPKOCSI node
 * with UZEMI and ROGZITO children. AddLassulasElement writes each brake's numbers and its first
 * graph curve. The worksheet passed in is changed in place and returned, or null is returned when
 * there is no usable result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelteRa.Common;
using VelteRa.Exams;
using VelteRa3.Config;
using EldaTo.Toolbox;

namespace VelteRa3.Exams
{
    using System.Xml;
    using EldaTo.Devices;
    using EldaTo.Xml;

    public class Lassulas : IExam
    {
        public string DataIsValid(XmlExtendedDocument workSheet)
        {
            string message = "";
            MunkalapDataChecker checker = new MunkalapDataChecker(workSheet);

            checker.CheckData(VehicleData.Kerekkivitel, ref message);
            checker.CheckData(VehicleData.Tengelytipus, ref message);

            return message;
        }

        public Dictionary<string, UserControlWithXml> DataSheet()
        {
            return null;
        }

        /// <summary>
        /// Adds a LASSULAS child with average and maximum deceleration, speed, distance and braking
        /// rate. If there is a graph, it also adds a DIAGRAM with one GORBE. brakeTypeCaption is
        /// not read.
        /// </summary>
        private void AddLassulasElement(XmlExtendedElement parent, DecelerationBrakeSystemResult data, string brakeTypeCaption)
        {
            XmlExtendedElement lassulas = parent.AddNodeWithPath(@"LASSULAS[new()]") as XmlExtendedElement;
            // The values are formatted with the current culture and commas are replaced by dots.
            // For example, 5,8 under a comma-decimal culture is written as "5.8".
            lassulas.AddAttribute("ATLAG", data.AverageDeceleration.ToString().Replace(",", "."));
            lassulas.AddAttribute("MAX", data.MaximumDeceleration.ToString().Replace(",", "."));
            lassulas.AddAttribute("SEBESSEG", data.Speed.ToString().Replace(",", "."));
            lassulas.AddAttribute("TAVOLSAG", data.Distance.ToString().Replace(",", "."));
            lassulas.AddAttribute("LSZ", data.BrakingRate.ToString());

            // Without a graph, only the numeric attributes are written.
            if (data.Graph == null)
                return;

            XmlElement diagram = lassulas.AddElement("DIAGRAM");

            diagram.AddAttribute("CIM", data.Graph.Title);
            diagram.AddAttribute("X_TENGELY", data.Graph.AxisX);
            diagram.AddAttribute("Y_TENGELY", data.Graph.AxisY);

            XmlElement gorbe = diagram.AddElement("GORBE");
            // Only the first curve is written. First() throws InvalidOperationException if Curves
            // is empty.
            gorbe.AddAttribute("NEV", data.Graph.Curves.First().Name);
            gorbe.AddAttribute("TIPUS", data.Graph.Curves.First().IsDiscrete ? "Háromszögek" : "Vonal");
            gorbe.AddAttribute("VONALSTILUS", data.Graph.Curves.First().IsDashed ? "Szaggatott" : "Folytonos");
            gorbe.AddAttribute("VASTAGSAG", data.Graph.Curves.First().Weight.ToString());

            System.Text.StringBuilder points = new System.Text.StringBuilder();
            // Points are written as "x,y" pairs separated by semicolons, with commas in each
            // number turned into dots. For example, (0; 1,5) and (0,5; 2) become "0,1.5;0.5,2".
            foreach (System.Windows.Point point in data.Graph.Curves.First().Points)
            {
                if (points.Length > 0)
                {
                    points.Append(";");
                }
                points.Append(point.X.ToString().Replace(",", "."));
                points.Append(",");
                points.Append(point.Y.ToString().Replace(",", "."));
            }

            gorbe.AddAttribute("PONTOK", points.ToString());
        }

        public XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            Vehicle vehicle = Vehicle.FromXml(workSheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU") as XmlElement);

            PhotoDateFormat timestampMode = PhotoDateFormat.None;
            // "Csak dátum" selects date only and "Dátum és idő" selects date and time. Any other
            // value leaves None.
            switch (config.GetValueAsString("KONFIG/GLOBALIS/KOKIR/ORAPERC_BEKAPCSOL/@ERTEK"))
            {
                case "Csak dátum":
                    timestampMode = PhotoDateFormat.DateOnly;
                    break;

                case "Dátum és idő":
                    timestampMode = PhotoDateFormat.DateAndTime;
                    break;
            }

            // The decelerometer's serial port name comes from the local config.
            var port = config.GetValueAsString("KONFIG/LOKALIS/MERES/VIZSGASOR/COM_PORT_CAP9500/@ERTEK");

            var exam = new DecelerationExam(vehicle, new Capelec9500Decelerometer{ComPort = port});

            exam.Start();

            XmlExtendedDocument outWorksheet = null;
            // Without a DecelerationResult, outWorksheet stays null and nothing is written.
            if (exam.Result != null && exam.Result is DecelerationResult)
            {
                // The input worksheet itself is changed and returned, not a copy.
                outWorksheet = workSheet;

                string extra = null;
                var result = exam.Result as DecelerationResult;
                // Each parent level is created only when missing, so the FEK node already in the
                // worksheet is reused and the MERES step below goes under it.
                if (!outWorksheet.Exists("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK"))
                {
                    outWorksheet.AddNodeWithPath(@"MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK[new()]");
                }
                if (!outWorksheet.Exists("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA"))
                {
                    outWorksheet.AddNodeWithPath(@"MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA[new()]");
                }
                if (!outWorksheet.Exists("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA/FEK"))
                {
                    outWorksheet.AddNodeWithPath(@"MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA/FEK[new()]");
                }
                var statement = outWorksheet.AddNodeWithPath(@"MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA/FEK/MERES[new()]") as XmlExtendedElement;

                statement.AddAttribute("MERES_TIPUS", "Nem hatósági");
                statement.AddAttribute("MINOSITES", result.Qualification == Qualification.Passed ? "Alkalmas" : "Alkalmatlan");
                // Only DateAndTime adds the time, in invariant format. Both None and DateOnly
                // write the date alone.
                if (timestampMode == PhotoDateFormat.DateAndTime)
                    statement.AddAttribute("KELT", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                else
                    statement.AddAttribute("KELT", DateTime.Now.ToString("yyyy-MM-dd"));

                // Bikes and trikes get a MOTORKEREKPAR node with the service brake only. Other
                // vehicles get GEPKOCSI with UZEMI and ROGZITO.
                if (vehicle.IsBike || vehicle.IsTrike)
                {
                    if (result.ServiceBrake != null)
                    {
                        XmlExtendedElement zMotorkerekpar = statement.AddNodeWithPath(@"MOTORKEREKPAR[new()]") as XmlExtendedElement;
                        
                        zMotorkerekpar.AddAttribute("MERESI_MOD", "Lassulás");
                        zMotorkerekpar.AddAttribute("MINOSITES", result.ServiceBrake.Qualification == Qualification.Passed ? "Alkalmas" : "Alkalmatlan");
                        AddLassulasElement(zMotorkerekpar, result.ServiceBrake, "üzemi fék");
                        // When the vehicle has no positive minimum service deceleration, the note
                        // gives the measured braking rate against the required rate.
                        if (vehicle.DriveTrain.DecelerationMinService <= 0)
                        {
                            extra = "Lefékezettség: " + result.ServiceBrake.BrakingRate + "% (előírt: " + vehicle.DriveTrain.BrakingRateMinService + "%).";
                        }
                    }
                }
                else
                {
                    XmlExtendedElement gepkocsi = statement.AddNodeWithPath(@"GEPKOCSI[new()]") as XmlExtendedElement;

                    gepkocsi.AddAttribute("MERESI_MOD", "Lassulás");

                    if (result.ServiceBrake != null)
                    {
                        XmlExtendedElement uzemi = gepkocsi.AddNodeWithPath(@"UZEMI[new()]") as XmlExtendedElement;
                        uzemi.AddAttribute("MINOSITES", result.ServiceBrake.Qualification == Qualification.Passed ? "Alkalmas" : "Alkalmatlan");
                        AddLassulasElement(uzemi, result.ServiceBrake, "üzemi fék");
                        if (vehicle.DriveTrain.DecelerationMinService <= 0)
                        {
                            extra = "Lefékezettség: üzemi fék: " + result.ServiceBrake.BrakingRate + "% (előírt: " + vehicle.DriveTrain.BrakingRateMinService + "%)";

                        }
                    }

                    if (result.ParkingBrake != null)
                    {
                        XmlExtendedElement rogzito = gepkocsi.AddNodeWithPath(@"ROGZITO[new()]") as XmlExtendedElement;
                        rogzito.AddAttribute("MINOSITES", result.ParkingBrake.Qualification == Qualification.Passed ? "Alkalmas" : "Alkalmatlan");
                        AddLassulasElement(rogzito, result.ParkingBrake, "rögzítőfék");
                        if (vehicle.DriveTrain.DecelerationMinParking <= 0)
                        {
                            // The note is built across both brakes. With service 45 (required 50)
                            // and parking 20 (required 16), it becomes "Lefékezettség: üzemi fék:
                            // 45% (előírt: 50%), rögzítőfék: 20% (előírt: 16%)." If only the
                            // parking note applies, the prefix is added here.
                            extra += (extra == null ? "Lefékezettség: " : ", ") + "rögzítőfék: " + result.ParkingBrake.BrakingRate + "% (előírt: " + vehicle.DriveTrain.BrakingRateMinParking + "%).";

                        }
                    }
                    else
                    {
                        // With no parking result, the service brake note gets its closing full
                        // stop here.
                        if (extra != null)
                            extra += ".";
                    }
                }
                if (extra != null)
                    statement.AddAttribute("MEGJEGYZES", extra);
            }

            // The exam is disposed after the worksheet is written, on both the result and
            // no-result paths.
            exam.Dispose();
            return outWorksheet;
        }

        public string MeasureName()
        {
            return "Lassulásmérő-kiolvasás";
        }

        public string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config)
        {
            return "";
        }

        public int RequiredAccessLevel()
        {
            return 50;
        }
    }
}
