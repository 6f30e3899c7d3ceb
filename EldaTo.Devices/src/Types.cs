using System;
namespace EldaTo.Devices
{
    /// <summary>
    /// Connection status
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// No connection status
        /// </summary>
        None = 0,

        /// <summary>
        /// Disconnected
        /// </summary>
        Disconnected = 100,

        /// <summary>
        /// Connecting (try to connect)
        /// </summary>
        Connecting = 200,

        /// <summary>
        /// Connected
        /// </summary>
        Connected = 300,

        /// <summary>
        ///  Disconnecting (closing)
        /// </summary>
        Disconnecting = 400
    }

    /// <summary>
    /// EventHandler for "Connection status changed"
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ConnectionStatusChangedEventHandler(object sender, ConnectionStatusChangedEventArgs e);

    /// <summary>
    /// EventHandler for "Air pressure received"
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void AirPressureDataReceivedEventHandler(object sender, AirPressureDataReceivedEventArgs e);

    /// <summary>
    /// PE Device status
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>
        /// Numbered in steps of 100, like the other enums here, so stored values stay fixed when
        /// members are inserted between.
        /// </summary>
        None = 0,
        Disabled = 100,
        StandBy = 200,
        Enabled = 300,
        Error = 400
    }

    /// <summary>
    /// Brake bench types
    /// </summary>
    public enum BrakeBenchType
    {
        None = 0,
        Car = 100,
        Truck = 200,
        Bike = 300
    }

    /// <summary>
    /// Mode of brake test procedure
    /// </summary>
    public enum BrakeTesterBrakingMode
    {
        None = 0,
        DynamicOnDrivenAxles = 100,
        DynamicOnAllAxles = 200,
        StaticOnDrivenAxles = 300,
        StaticOnDrivenAxlesOnAwdAlso = 400,
        StaticOnAllAxles = 500,
        StaticOnAllAxlesOnAwdAlso = 600,
    }

    /// <summary>
    /// Mode of wheel sensation
    /// </summary>
    public enum BrakeTesterWheelSensingMode
    {
        /// <summary>
        /// Hidden from property grids so None is not offered as a choice.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        None = 0,
        Closing = 100,
        Opening = 200
    }

    /// <summary>
    /// Start mode
    /// </summary>
    public enum BrakeTesterStartMode
    {
        None = 0,
        Normal = 100,
        Sperr = 200,
        AwdLeftForward = 300,
        AwdRightForward = 400,
        TorqueLeft = 500,
        TorqueRight = 600,
        SlowBackward = 700
    }

    /// <summary>
    /// Baud rate
    /// </summary>
    public enum Baud
    {
        /// <summary>
        /// The member name is the rate in baud; it is cast to int and passed to
        /// SerialPort.BaudRate.
        /// </summary>
        b9600 = 9600,
        b19200 = 19200,
        b38400 = 38400,
        b57600 = 57600,
        b115200 = 115200
    }
 
    /// <summary>
    /// EventHandler for "Brake changed"
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void BrakeDataReceivedEventHandler(object sender, BrakeDataReceivedEventArgs e);

    /// <summary>
    /// EventHandler for "DeviceStatusChanged"
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void DeviceStatusChangedEventHandler(object sender, DeviceStatusChangedEventArgs e);

    /// <summary>
    /// Camera type
    /// </summary>
    public enum CameraType
    {
        /// <summary>
        /// Zero is the default for an unset field, so None means no camera was chosen.
        /// </summary>
        None = 0,
        WebCamera = 100,
        WebCameraSnapshot = 200,
        WebCameraMoniker = 300,
        IPCamera = 400,
        IPCameraWithoutMjpeg = 500
    }

    /// <summary>
    /// Emission device status
    /// </summary>
    public enum EmissionDeviceStatus
    {
        None = 0,
        Disabled = 100,
        StandBy = 200,
        Enabled = 300,
        Error = 400,
        WarmUp = 500,
        ZeroSampling = 600,
        ResidueHC = 700
    }
}
