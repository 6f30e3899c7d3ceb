/*
 * Keeps a device's name, serial number and connection state, and turns each reported change of
 * that state into a log line and a ConnectionStatusChanged event. Only the class and its
 * subclasses can move the state, as the base ConnectAsync and DisconnectAsync do. Subclasses
 * report finer status through three helpers that write a field by ref and raise the handler they
 * are given only when the value differs.
 */
using System;
using System.Threading.Tasks;
using static EldaTo.Toolbox.Util;
using static EldaTo.Toolbox.Enums;
using EldaTo.Toolbox;

namespace EldaTo.Devices
{
    public class Device : DataModel
    {
        private ConnectionStatus _ConnectionStatus;

        public ConnectionStatus
            ConnectionStatus
        {
            get { return _ConnectionStatus; }
            protected set { SetAndNotify(ref value, ref _ConnectionStatus); }
        }

        private string _Name;

        public string Name
        {
            get { return _Name; }
            set { SetAndNotify(ref value, ref _Name); }
        }

        private string _SerialNumber;

        public string SerialNumber
        {
            get { return _SerialNumber; }
            set { SetAndNotify(ref value, ref _SerialNumber); }
        }

        public event ConnectionStatusChangedEventHandler ConnectionStatusChanged;

        public Device()
        {
            Name = "Device"; //Default Name
            ConnectionStatus = ConnectionStatus.Disconnected;
            // Attached after the defaults above are set, so creating a device neither logs nor
            // raises ConnectionStatusChanged.
            PropertyChanged += Device_PropertyChanged;
        }

        /// <summary>
        /// True only when ImplementsAll yields this object's exact runtime type, since the match
        /// uses ==; an empty result gives false.
        /// </summary>
        public bool IsImplements(params Type[] intrfaces)
        {
            foreach (Type i in ImplementsAll(intrfaces))
            {
                if (i == GetType()) return true;
            }
            return false;
        }

        public virtual async Task ConnectAsync()
        {
            // Already completed, so the status change below happens before the caller's await
            // returns.
            await Task.CompletedTask;
            ConnectionStatus = ConnectionStatus.Connected;
        }

        public virtual async Task DisconnectAsync()
        {
            await Task.CompletedTask;
            ConnectionStatus = ConnectionStatus.Disconnected;
        }

        public virtual async Task<bool> OneClickSetupAsync()
        {
            // Refused in any state other than Disconnected; past this check the base version does
            // nothing and returns false.
            if (ConnectionStatus != ConnectionStatus.Disconnected)
            {
                throw new Exception("Auto setup can be performed only if the device is disconnected.");
            }
            await Task.CompletedTask;
            return false;
        }

        /// <summary>
        /// Returns true whether or not the value changed; an equal status raises no event, and a
        /// null handler is skipped. The two helpers below follow the same rule and also pass the
        /// Side into their event arguments.
        /// </summary>
        protected bool SetDeviceStatus(ref DeviceStatus deviceStatus, DeviceStatusChangedEventHandler eventHandler, DeviceStatus status, string information = null)
        {
            if (deviceStatus != status)
            {
                deviceStatus = status;
                eventHandler?.Invoke(this, new DeviceStatusChangedEventArgs(status, information));
            }
            return true;
        }
        protected bool SetRotationStatus(ref RotationStatus RotationStatus, RotationStatusChangedEventHandler eventHandler, Side side, RotationStatus status)
        {
            if (RotationStatus != status)
            {
                RotationStatus = status;
                eventHandler?.Invoke(this, new RotationStatusChangedEventArgs(side, status));
            }
            return true;
        }
        protected bool SetWheelSensorStatus(ref WheelSensorStatus WheelSensorStatus, WheelSensorStatusChangedEventHandler eventHandler, Side side, WheelSensorStatus status)
        {
            if (WheelSensorStatus != status)
            {
                WheelSensorStatus = status;
                eventHandler?.Invoke(this, new WheelSensorStatusChangedEventArgs(side, status));
            }
            return true;
        }

        private void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ConnectionStatus))
            {
                // Example: Disconnected is logged as disconnected, while a value whose name ends
                // in ing gains two dots.
                string sConnectionStatus = ConnectionStatus.ToString().ToLower();
                if (sConnectionStatus.EndsWith("ing")) sConnectionStatus += "..";
                // Only the first array item fills {0}; the second is a label built from Name at
                // the time of the change, so a renamed device gets a new label on later lines.
                Log.Log.Add("Device is {0}.", new object[] { sConnectionStatus, "LogLabel." + Name });
                ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(ConnectionStatus));
            }
        }
    }
}
