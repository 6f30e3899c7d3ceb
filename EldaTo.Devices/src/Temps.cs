/*
 * Settings holders for several kinds of test equipment, each a Device subclass with no methods of
 * its own. Every property pairs a private field with a public property whose setter hands the new
 * value and the field to SetAndNotify, the same way Device stores Name and SerialNumber. The
 * classes only add settings such as serial number, driver choice, COM port, baud rate, timings,
 * limits and camera details. Connection state, status helpers and logging come unchanged from
 * Device, and no setter checks its value.
 */
using System;
using static EldaTo.Toolbox.Util;
using static EldaTo.Toolbox.Enums;
using EldaTo.Toolbox;

namespace EldaTo.Devices
{
    /// <summary>
    /// OBD settings; every property starts at its type default, null for the strings and the zero
    /// value for the enums, until it is assigned.
    /// </summary>
    public class OBDTemp : Device
    {
        private string _SerialNo;

        /// <summary>
        /// Separate from the inherited SerialNumber: each has its own field, so setting SerialNo
        /// leaves SerialNumber as it was, and the reverse holds too.
        /// </summary>
        public string SerialNo
        {
            get { return _SerialNo; }
            set { SetAndNotify(ref value, ref _SerialNo); }
        }

        private ObdDll _DriverName;

        public ObdDll DriverName
        {
            get { return _DriverName; }
            set { SetAndNotify(ref value, ref _DriverName); }
        }

        private string _COMPort;

        /// <summary>
        /// Kept as a plain string; nothing here checks that it names an existing port.
        /// </summary>
        public string COMPort
        {
            get { return _COMPort; }
            set { SetAndNotify(ref value, ref _COMPort); }
        }

        private Baud _Baud;

        /// <summary>
        /// Holds default(Baud) until assigned.
        /// </summary>
        public Baud Baud
        {
            get { return _Baud; }
            set { SetAndNotify(ref value, ref _Baud); }
        }

    }
    /// <summary>
    /// Same shape as OBDTemp, except that an ObfcmType value takes the place of the driver choice.
    /// </summary>
    public class OBFCMTemp : Device
    {
        private string _SerialNo;

        public string SerialNo
        {
            get { return _SerialNo; }
            set { SetAndNotify(ref value, ref _SerialNo); }
        }

        private ObfcmType _Type;

        public ObfcmType Type
        {
            get { return _Type; }
            set { SetAndNotify(ref value, ref _Type); }
        }

        private string _COMPort;

        public string COMPort
        {
            get { return _COMPort; }
            set { SetAndNotify(ref value, ref _COMPort); }
        }

        private Baud _Baud;

        public Baud Baud
        {
            get { return _Baud; }
            set { SetAndNotify(ref value, ref _Baud); }
        }
    }
    /// <summary>
    /// RPM counter settings: serial number, driver and COM port, with no baud rate property, unlike
    /// the OBD and OBFCM classes.
    /// </summary>
    public class RpmCounterTemp : Device
    {
        private string _SerialNo;

        public string SerialNo
        {
            get { return _SerialNo; }
            set { SetAndNotify(ref value, ref _SerialNo); }
        }

        private RpmDll _DriverName;

        public RpmDll DriverName
        {
            get { return _DriverName; }
            set { SetAndNotify(ref value, ref _DriverName); }
        }

        private string _COMPort;

        public string COMPort
        {
            get { return _COMPort; }
            set { SetAndNotify(ref value, ref _COMPort); }
        }

    }
    public class SmokeMeterTemp : Device
    {
        /// <summary>
        /// The six timing values at the top of this class are doubles with no unit or range check
        /// here; each is 0 until set.
        /// </summary>
        private double _IdleMesurementTime;

        public double IdleMesurementTime
        {
            get { return _IdleMesurementTime; }
            set { SetAndNotify(ref value, ref _IdleMesurementTime); }
        }

        private double _RegulationMesurementTime;

        public double RegulationMesurementTime
        {
            get { return _RegulationMesurementTime; }
            set { SetAndNotify(ref value, ref _RegulationMesurementTime); }
        }

        private double _NoRpmAccelerationTime;

        public double NoRpmAccelerationTime
        {
            get { return _NoRpmAccelerationTime; }
            set { SetAndNotify(ref value, ref _NoRpmAccelerationTime); }
        }

        private double _VentilationPreparationTime;

        public double VentilationPreparationTime
        {
            get { return _VentilationPreparationTime; }
            set { SetAndNotify(ref value, ref _VentilationPreparationTime); }
        }

        private double _AccelerationPreparationTime;

        public double AccelerationPreparationTime
        {
            get { return _AccelerationPreparationTime; }
            set { SetAndNotify(ref value, ref _AccelerationPreparationTime); }
        }

        private double _KMaxWaitingTime;

        public double KMaxWaitingTime
        {
            get { return _KMaxWaitingTime; }
            set { SetAndNotify(ref value, ref _KMaxWaitingTime); }
        }

        private string _SerialNo;

        public string SerialNo
        {
            get { return _SerialNo; }
            set { SetAndNotify(ref value, ref _SerialNo); }
        }

        private SmokeMeterDll _DriverName;

        public SmokeMeterDll DriverName
        {
            get { return _DriverName; }
            set { SetAndNotify(ref value, ref _DriverName); }
        }

        private double _TGYDeviations;

        public double TGYDeviations
        {
            get { return _TGYDeviations; }
            set { SetAndNotify(ref value, ref _TGYDeviations); }
        }

        private bool _AccelerationAnalysis;

        /// <summary>
        /// False by default, so this option stays off until it is set.
        /// </summary>
        public bool AccelerationAnalysis
        {
            get { return _AccelerationAnalysis; }
            set { SetAndNotify(ref value, ref _AccelerationAnalysis); }
        }

        private string _COMPort;

        /// <summary>
        /// COM port and IP address are independent strings; nothing in this class chooses between
        /// them or parses either one.
        /// </summary>
        public string COMPort
        {
            get { return _COMPort; }
            set { SetAndNotify(ref value, ref _COMPort); }
        }

        private string _IPAddress;

        public string IPAddress
        {
            get { return _IPAddress; }
            set { SetAndNotify(ref value, ref _IPAddress); }
        }

        private double _KMultiplier;

        /// <summary>
        /// Starts at 0 like every double here, so any product computed with it before it is set
        /// comes out as 0.
        /// </summary>
        public double KMultiplier
        {
            get { return _KMultiplier; }
            set { SetAndNotify(ref value, ref _KMultiplier); }
        }

        private CameraType _CameraType;

        /// <summary>
        /// Set independently of IPCameraUrl; nothing here ties the URL to the camera type.
        /// </summary>
        public CameraType CameraType
        {
            get { return _CameraType; }
            set { SetAndNotify(ref value, ref _CameraType); }
        }

        private string _IPCameraUrl;

        public string IPCameraUrl
        {
            get { return _IPCameraUrl; }
            set { SetAndNotify(ref value, ref _IPCameraUrl); }
        }

        private DateTime _CertExpire;

        /// <summary>
        /// Holds DateTime.MinValue until set; this class only stores the date and never compares it
        /// with the current time.
        /// </summary>
        public DateTime CertExpire
        {
            get { return _CertExpire; }
            set { SetAndNotify(ref value, ref _CertExpire); }
        }
    }
    /// <summary>
    /// Gas analyzer settings: nine time values, serial number, driver, two measurement switches,
    /// two exhaust limits, nine further doubles, connection endpoints, camera details and a
    /// certificate date, all stored the same way as in SmokeMeterTemp.
    /// </summary>
    public class GasAnalyzerTemp : Device
    {
        private double _IdleMesurementTime;

        public double IdleMesurementTime
        {
            get { return _IdleMesurementTime; }
            set { SetAndNotify(ref value, ref _IdleMesurementTime); }
        }

        private double _IdleObdMesurementTime;

        public double IdleObdMesurementTime
        {
            get { return _IdleObdMesurementTime; }
            set { SetAndNotify(ref value, ref _IdleObdMesurementTime); }
        }

        private double _IdleCoDeviationWaitingTime;

        public double IdleCoDeviationWaitingTime
        {
            get { return _IdleCoDeviationWaitingTime; }
            set { SetAndNotify(ref value, ref _IdleCoDeviationWaitingTime); }
        }

        private double _ElevatedRpmMesurementTime;

        public double ElevatedRpmMesurementTime
        {
            get { return _ElevatedRpmMesurementTime; }
            set { SetAndNotify(ref value, ref _ElevatedRpmMesurementTime); }
        }

        private double _ElevatedRpmCoDeviationMesurementTime;

        public double ElevatedRpmCoDeviationMesurementTime
        {
            get { return _ElevatedRpmCoDeviationMesurementTime; }
            set { SetAndNotify(ref value, ref _ElevatedRpmCoDeviationMesurementTime); }
        }

        private double _ProbeTestAccelerationTime;

        public double ProbeTestAccelerationTime
        {
            get { return _ProbeTestAccelerationTime; }
            set { SetAndNotify(ref value, ref _ProbeTestAccelerationTime); }
        }

        private double _ProbeTestMesurementTime;

        public double ProbeTestMesurementTime
        {
            get { return _ProbeTestMesurementTime; }
            set { SetAndNotify(ref value, ref _ProbeTestMesurementTime); }
        }

        private double _NoAccelerationMesurementTime;

        public double NoAccelerationMesurementTime
        {
            get { return _NoAccelerationMesurementTime; }
            set { SetAndNotify(ref value, ref _NoAccelerationMesurementTime); }
        }

        private double _DiagnosticElevatedRpmMesurementTime;

        public double DiagnosticElevatedRpmMesurementTime
        {
            get { return _DiagnosticElevatedRpmMesurementTime; }
            set { SetAndNotify(ref value, ref _DiagnosticElevatedRpmMesurementTime); }
        }

        private string _SerialNo;

        public string SerialNo
        {
            get { return _SerialNo; }
            set { SetAndNotify(ref value, ref _SerialNo); }
        }

        private GasAnalyzerDll _DriverName;

        public GasAnalyzerDll DriverName
        {
            get { return _DriverName; }
            set { SetAndNotify(ref value, ref _DriverName); }
        }

        private bool _NOXMesurement;

        /// <summary>
        /// NOXMesurement and RemainingChMesurement both start false until assigned.
        /// </summary>
        public bool NOXMesurement
        {
            get { return _NOXMesurement; }
            set { SetAndNotify(ref value, ref _NOXMesurement); }
        }

        private bool _RemainingChMesurement;

        public bool RemainingChMesurement
        {
            get { return _RemainingChMesurement; }
            set { SetAndNotify(ref value, ref _RemainingChMesurement); }
        }

        private double _UntightExhaustO2Max;

        /// <summary>
        /// UntightExhaustO2Max and UntightExhaustCo2Min are 0 until assigned and have no range
        /// checks; this class compares no reading against them.
        /// </summary>
        public double UntightExhaustO2Max
        {
            get { return _UntightExhaustO2Max; }
            set { SetAndNotify(ref value, ref _UntightExhaustO2Max); }
        }

        private double _UntightExhaustCo2Min;

        public double UntightExhaustCo2Min
        {
            get { return _UntightExhaustCo2Min; }
            set { SetAndNotify(ref value, ref _UntightExhaustCo2Min); }
        }

        private double _BWCV;

        /// <summary>
        /// BWCV through PHCV are nine independent doubles stored the same way; none of them is
        /// validated here or derived from another.
        /// </summary>
        public double BWCV
        {
            get { return _BWCV; }
            set { SetAndNotify(ref value, ref _BWCV); }
        }

        private double _BOCV;

        public double BOCV
        {
            get { return _BOCV; }
            set { SetAndNotify(ref value, ref _BOCV); }
        }

        private double _BHCV;

        public double BHCV
        {
            get { return _BHCV; }
            set { SetAndNotify(ref value, ref _BHCV); }
        }

        private double _FWCV;

        public double FWCV
        {
            get { return _FWCV; }
            set { SetAndNotify(ref value, ref _FWCV); }
        }

        private double _FOCV;

        public double FOCV
        {
            get { return _FOCV; }
            set { SetAndNotify(ref value, ref _FOCV); }
        }

        private double _FHCV;

        public double FHCV
        {
            get { return _FHCV; }
            set { SetAndNotify(ref value, ref _FHCV); }
        }

        private double _PWCV;

        public double PWCV
        {
            get { return _PWCV; }
            set { SetAndNotify(ref value, ref _PWCV); }
        }

        private double _POCV;

        public double POCV
        {
            get { return _POCV; }
            set { SetAndNotify(ref value, ref _POCV); }
        }

        private double _PHCV;

        public double PHCV
        {
            get { return _PHCV; }
            set { SetAndNotify(ref value, ref _PHCV); }
        }

        private string _COMPort;

        public string COMPort
        {
            get { return _COMPort; }
            set { SetAndNotify(ref value, ref _COMPort); }
        }

        private string _IPAddress;

        /// <summary>
        /// As in SmokeMeterTemp, the COM port and IP address are separate strings and neither is
        /// parsed.
        /// </summary>
        public string IPAddress
        {
            get { return _IPAddress; }
            set { SetAndNotify(ref value, ref _IPAddress); }
        }

        private CameraType _CameraType;

        public CameraType CameraType
        {
            get { return _CameraType; }
            set { SetAndNotify(ref value, ref _CameraType); }
        }

        private string _IPCameraUrl;

        public string IPCameraUrl
        {
            get { return _IPCameraUrl; }
            set { SetAndNotify(ref value, ref _IPCameraUrl); }
        }

        private DateTime _CertExpire;

        /// <summary>
        /// DateTime.MinValue until set; like the other settings, it is only stored.
        /// </summary>
        public DateTime CertExpire
        {
            get { return _CertExpire; }
            set { SetAndNotify(ref value, ref _CertExpire); }
        }
    }
}
