/*
 * Defines the argument objects that device events carry and the plain data records inside them.
 * Each arguments class is a thin holder whose public, writable fields are set once in its
 * constructor. Brake and suspension readings are grouped into a dictionary keyed by Side, while
 * track, pedal power and air pressure arguments wrap a single record, the last two tagged with an
 * int source number. None of the constructors check their inputs, so nulls and any numbers pass
 * through as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EldaTo.Toolbox;
using static EldaTo.Toolbox.Enums;
using static EldaTo.Toolbox.Util;
using static EldaTo.Log.Log;

using System.Management;

namespace EldaTo.Devices
{
    #region EventArgs

    /// <summary>
    /// Event arguments of the 'SideEvent'
    /// </summary>
    public class SideEventArgs : EventArgs
    {
        /// <summary>
        /// A public field rather than a property, so any handler can overwrite it; where one
        /// instance is passed to several handlers, as Device does when raising its events, later
        /// handlers see the change.
        /// </summary>
        public Side Side;
        public SideEventArgs(Side Side)
        {
            this.Side = Side;
        }
    }

    /// <summary>
    /// Event arguments of the 'Connect'
    /// </summary>
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        public ConnectionStatus Status;
        public ConnectionStatusChangedEventArgs(ConnectionStatus status)
        {
            Status = status;
        }
    }

    /// <summary>
    /// Event arguments of the 'DeviceStatus'
    /// </summary>
    public class DeviceStatusChangedEventArgs : EventArgs
    {
        public DeviceStatus Status;
        /// <summary>
        /// Optional free text; SetDeviceStatus passes null here when its caller gives no
        /// information.
        /// </summary>
        public string Information;
        public DeviceStatusChangedEventArgs(DeviceStatus status, string information)
        {
            Status = status;
            Information = information;
        }
    }

    /// <summary>
    /// Event arguments of the 'WheelSensorStatus'
    /// </summary>
    public class WheelSensorStatusChangedEventArgs : EventArgs
    {
        public Side Side;
        public WheelSensorStatus Status;
        public WheelSensorStatusChangedEventArgs(Side Side, WheelSensorStatus Status)
        {
            this.Side = Side;
            this.Status = Status;
        }
    }

    /// <summary>
    /// Event arguments of the 'RotationStatus'
    /// </summary>
    public class RotationStatusChangedEventArgs : EventArgs
    {
        public Side Side;
        public RotationStatus Status;
        public RotationStatusChangedEventArgs(Side Side, RotationStatus Status)
        {
            this.Side = Side;
            this.Status = Status;
        }
    }
    /// <summary>
    /// Event arguments of the 'ButtonPressed'
    /// </summary>
    public class RemoteControllerButtonPressedEventArgs : EventArgs
    {
        public RemoteControllerButton Button;
        public RemoteControllerButtonPressedEventArgs(RemoteControllerButton Button)
        {
            this.Button = Button;
        }
    }

    /// <summary>
    /// Event arguments of the 'DataReceived'
    /// </summary>
    public class BrakeDataReceivedEventArgs : EventArgs
    {
        public Dictionary<Side, BrakeData> BrakeData;
        /// <summary>
        /// Center-only form: the dictionary then has just the Side.Center key, so reading Side.Left
        /// or Side.Right with the indexer throws KeyNotFoundException; use TryGetValue or
        /// ContainsKey when the form is not known.
        /// </summary>
        public BrakeDataReceivedEventArgs(BrakeData brakeDataCenter)
        {
            BrakeData = new Dictionary<Side, BrakeData>() { { Side.Center, brakeDataCenter } };
        }
        /// <summary>
        /// Two-sided form with Side.Left and Side.Right keys and no Side.Center entry; null
        /// readings are stored as given.
        /// </summary>
        public BrakeDataReceivedEventArgs(BrakeData brakeDataLeft, BrakeData brakeDataRight)
        {
            BrakeData = new Dictionary<Side, BrakeData>() { { Side.Left, brakeDataLeft }, { Side.Right, brakeDataRight } };
        }
    }
    public class SuspensionDataReceivedEventArgs : EventArgs
    {
        public Dictionary<Side, SuspensionData> SuspensionData;
        /// <summary>
        /// Builds Left and Right keys only; unlike brake data, there is no center-only constructor.
        /// </summary>
        public SuspensionDataReceivedEventArgs(SuspensionData suspensionDataLeft, SuspensionData suspensionDataRight)
        {
            SuspensionData = new Dictionary<Side, SuspensionData>() { { Side.Left, suspensionDataLeft }, { Side.Right, suspensionDataRight } };
        }
    }
    public class TrackDataReceivedEventArgs : EventArgs
    {
        public TrackData TrackData;
        public TrackDataReceivedEventArgs(TrackData trackData)
        {
            TrackData = trackData;
        }
    }
    public class PedalPowerDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Passed through unchecked, so zero or negative numbers are accepted.
        /// </summary>
        public int SourceNumber;
        public PedalPowerData PedalPowerData;
        public PedalPowerDataReceivedEventArgs(int sourceNumber, PedalPowerData pedalPowerData)
        {
            SourceNumber = sourceNumber;
            PedalPowerData = pedalPowerData;
        }
    }

    public class AirPressureDataReceivedEventArgs : EventArgs
    {
        public int SourceNumber;
        public AirPressureData AirPressureData;
        public AirPressureDataReceivedEventArgs(int sourceNumber, AirPressureData airPressureData)
        {
            SourceNumber = sourceNumber;
            AirPressureData = airPressureData;
        }
    }
    #endregion EventArgs

    #region Data
    /// <summary>
    /// The data read from the brake plate
    /// </summary>
    public class BrakeData
    {
        /// <summary>
        /// 1ms = 1
        /// </summary>
        public int Tick;
        /// <summary>
        /// Braking force in Newton
        /// </summary>
        public int BrakePower;
        /// <summary>
        /// Braking force as it comes in analog
        /// </summary>
        public int BrakePowerAnalog;
        /// <summary>
        /// Linear speed in km/h of the Gray roller
        /// </summary>
        public double TouchRollerSpeed;
        /// <summary>
        /// Values are stored as given; no conversion between BrakePowerAnalog and BrakePower
        /// happens here.
        /// </summary>
        public BrakeData(int tick, int brakePower, int brakePowerAnalog, double touchRollerSpeed)
        {
            Tick = tick;
            BrakePower = brakePower;
            BrakePowerAnalog = brakePowerAnalog;
            TouchRollerSpeed = touchRollerSpeed;
        }
    }

    /// <summary>
    /// The data read from the shock plate
    /// </summary>
    public class SuspensionData
    {
        public int Tick;
        public int Weight;
        public int WeightAnalog;
        /// <summary>
        /// Weight and WeightAnalog are kept side by side with no conversion between them.
        /// </summary>
        public SuspensionData(int tick, int weight, int weightAnalog)
        {
            Tick = tick;
            Weight = weight;
            WeightAnalog = weightAnalog;
        }
    }

    /// <summary>
    /// The data read from the shock plate
    /// </summary>
    public class TrackData
    {
        public int Tick;
        /// <summary>
        /// Shift in mm
        /// </summary>
        public double Shift;
        public double ShiftAnalog;
        /// <summary>
        /// Takes int values and widens them into the double fields, so Shift set through this
        /// constructor is always a whole number; for example, 12 becomes 12.0, and a fractional
        /// shift cannot be passed in.
        /// </summary>
        public TrackData(int tick, int shift, int shiftAnalog)
        {
            Tick = tick;
            Shift = shift;
            ShiftAnalog = shiftAnalog;
        }
    }
    public class PedalPowerData
    {
        public int Tick;
        public int PedalPower;
        public int PedalPowerAnalog;
        public PedalPowerData(int tick, int pedalPower, int pedalPowerAnalog)
        {
            Tick = tick;
            PedalPower = pedalPower;
            PedalPowerAnalog = pedalPowerAnalog;
        }
    }
    public class AirPressureData
    {
        public int Tick;
        public double AirPressure;
        public int AirPressureAnalog;
        /// <summary>
        /// AirPressure keeps a fractional value while the analog reading stays an int.
        /// </summary>
        public AirPressureData(int tick, double airPressure, int airPressureAnalog)
        {
            Tick = tick;
            AirPressure = airPressure;
            AirPressureAnalog = airPressureAnalog;
        }
    }
    public class DecelerationData
    {
        public DateTime TimeStamp;
        public double DecelerationAvg;
        public double DecelerationMax;
        public double SpeedKmPerHours;
        public double DistanceMeters;
        public double[] DecelerationGraph;
        /// <summary>
        /// Leaves every field at its default: TimeStamp is DateTime.MinValue, the numbers are 0 and
        /// DecelerationGraph is null, so fill the fields before reading them.
        /// </summary>
        public DecelerationData()
        {

        }
        /// <summary>
        /// DecelerationGraph is optional and stays null when omitted, so readers must allow a
        /// missing graph; the array is kept by reference, so later changes the caller makes to it
        /// show up here.
        /// </summary>
        public DecelerationData(DateTime timeStamp, double decelerationAvg, double decelerationMax, double speedKmPerHours, double distanceMeters, double[] decelerationGraph = null)
        {
            TimeStamp = timeStamp;
            DecelerationAvg = decelerationAvg;
            DecelerationMax = decelerationMax;
            SpeedKmPerHours = speedKmPerHours;
            DistanceMeters = distanceMeters;
            DecelerationGraph = decelerationGraph;
        }
    }
        #endregion Data

}
