/*
 * Holds a set of configuration values as a DataModel whose property setters all go through the
 * inherited SetAndNotify, or SetAndNotifyList for the two BindingList properties. The device
 * chosen for each interface is persisted as plain strings. SetDeviceSelection turns a
 * Type-to-Device map into interface full names mapped to GetDeviceKey strings, and
 * GetDeviceSelection turns them back by resolving the type names and searching Devices. Because
 * that reverse lookup matches against Devices, the list must be filled before GetDeviceSelection
 * is called, or every entry is dropped from its result.
 */
using EldaTo.Devices;
using EldaTo.Toolbox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace VelteRa.Common
{
    public class Settings : DataModel
    {

        #region Code

        private string _Code;

        public string Code
        {
            get { return _Code; }
            set { SetAndNotify(ref value, ref _Code); }
        }

        #endregion

        #region Uploaded

        private DateTime _Uploaded;

        public DateTime Uploaded
        {
            get { return _Uploaded; }
            set { SetAndNotify(ref value, ref _Uploaded); }
        }

        #endregion

        #region Synced time

        private DateTime _SyncedTime;

        public DateTime SyncedTime
        {
            get { return _SyncedTime; }
            set { SetAndNotify(ref value, ref _SyncedTime); }
        }

        #endregion

        #region Need to upload

        private bool _NeedToUpload;

        public bool NeedToUpload
        {
            get { return _NeedToUpload; }
            set { SetAndNotify(ref value, ref _NeedToUpload); }
        }

        #endregion

        #region Mandate

        private DateTime _Mandate;

        public DateTime Mandate
        {
            get { return _Mandate; }
            set { SetAndNotify(ref value, ref _Mandate); }
        }

        #endregion

        #region Culture

        private string _Culture;

        public string Culture
        {
            get { return _Culture; }
            set { SetAndNotify(ref value, ref _Culture); }
        }

        #endregion

        #region Devices

        /// <summary>
        /// Replacing the list goes through SetAndNotifyList, which also receives the property name
        /// and the DevicesChanged handler field by reference; adding or removing items does not
        /// call this setter.
        /// </summary>
        private BindingList<Device> _Devices;

        public BindingList<Device> Devices
        {
            get { return _Devices; }
            set { SetAndNotifyList(ref value, ref _Devices, "Devices", ref DevicesChanged); }
        }

        /// <summary>
        /// Handler slot passed by reference to SetAndNotifyList on every assignment of Devices;
        /// nothing else in this class reads or sets it.
        /// </summary>
        private ListChangedEventHandler DevicesChanged;

        #endregion

        #region Device selection

        /// <summary>
        /// Keys are interface full names and values are GetDeviceKey strings, the shape
        /// SetDeviceSelection writes and GetDeviceSelection reads; the setter may store null, which
        /// GetDeviceSelection treats as an empty selection.
        /// </summary>
        private Dictionary<string, string> _DeviceSelection;

        public Dictionary<string, string> DeviceSelection
        {
            get { return _DeviceSelection; }
            set { SetAndNotify(ref value, ref _DeviceSelection); }
        }

        /// <summary>
        /// Both collections start as empty instances assigned through their setters, so a new
        /// Settings returns non-null Devices and DeviceSelection until a caller assigns null.
        /// </summary>
        public Settings()
        {
            this.Devices = new BindingList<Device>();
            this.DeviceSelection = new Dictionary<string, string>();
        }

        /// <summary>
        /// Combines the runtime class name with the serial number, so a device of class Foo with
        /// serial 42 gives "Foo (42)"; a null device gives null. Two devices of the same class and
        /// serial get the same key, and GetDeviceSelection then picks whichever comes first in
        /// Devices.
        /// </summary>
        public static string GetDeviceKey(Device device)
        {
            return device == null ? null : device.GetType().Name + " (" + device.SerialNumber + ")";
        }

        /// <summary>
        /// An entry is kept only when both strings are non-blank, the key names an interface
        /// defined in the same assembly as Device, and some device in Devices has the stored key
        /// and implements that interface; any other entry is skipped without error, so entries that
        /// no longer resolve simply vanish from the result.
        /// </summary>
        public Dictionary<Type, Device> GetDeviceSelection()
        {
            Dictionary<Type, Device> selection = new Dictionary<Type, Device>();

            if (this.DeviceSelection == null) return selection;

            foreach (var keyValue in this.DeviceSelection)
            {
                if (string.IsNullOrWhiteSpace(keyValue.Key) || string.IsNullOrWhiteSpace(keyValue.Value)) continue;

                // Assembly.GetType returns null for a name that assembly does not define, so
                // interfaces from other assemblies never resolve here.
                Type keyType = typeof(Device).Assembly.GetType(keyValue.Key);
                // If a type is already in the result, the earlier entry is kept rather than
                // overwritten.
                if (keyType == null || !keyType.IsInterface || selection.ContainsKey(keyType)) continue;

                Device device = this.Devices == null ? null : this.Devices.FirstOrDefault(d => d != null && GetDeviceKey(d) == keyValue.Value);
                // Drops a key match whose device does not implement the interface, so every value
                // in the result is an instance of its key type.
                if (device == null || !keyType.IsInstanceOfType(device)) continue;

                selection[keyType] = device;
            }

            return selection;
        }

        /// <summary>
        /// Replaces DeviceSelection with a new dictionary instead of editing the current one, so
        /// the property setter runs; a null selection, null keys and null devices all yield no
        /// entry.
        /// </summary>
        public void SetDeviceSelection(IDictionary<Type, Device> selection)
        {
            Dictionary<string, string> deviceSelection = new Dictionary<string, string>();

            if (selection != null)
            {
                foreach (var keyValue in selection)
                {
                    if (keyValue.Key == null || keyValue.Value == null) continue;

                    // FullName includes the namespace, which Assembly.GetType needs when the value
                    // is read back. Non-interface keys are stored as given but dropped by
                    // GetDeviceSelection.
                    deviceSelection[keyValue.Key.FullName] = GetDeviceKey(keyValue.Value);
                }
            }

            this.DeviceSelection = deviceSelection;
        }

        #endregion

        #region Message timer

        private double _MessageTimer;

        public double MessageTimer
        {
            get { return _MessageTimer; }
            set { SetAndNotify(ref value, ref _MessageTimer); }
        }

        #endregion

        #region Certificate export to CMS

        private bool _CmsCertExport;

        public bool CmsCertExport
        {
            get { return _CmsCertExport; }
            set { SetAndNotify(ref value, ref _CmsCertExport); }
        }

        private string _CmsCertSmtp;

        public string CmsCertSmtp
        {
            get { return _CmsCertSmtp; }
            set { SetAndNotify(ref value, ref _CmsCertSmtp); }
        }

        private string _CmsCertEmail;

        public string CmsCertEmail
        {
            get { return _CmsCertEmail; }
            set { SetAndNotify(ref value, ref _CmsCertEmail); }
        }

        private bool _CmsCertExtNo;

        public bool CmsCertExtNo
        {
            get { return _CmsCertExtNo; }
            set { SetAndNotify(ref value, ref _CmsCertExtNo); }
        }

        private string _CmsCertExtNoFormat;

        public string CmsCertExtNoFormat
        {
            get { return _CmsCertExtNoFormat; }
            set { SetAndNotify(ref value, ref _CmsCertExtNoFormat); }
        }

        #endregion

        #region Lane exam alternating

        private bool _LaneExamAlternating;

        public bool LaneExamAlternating
        {
            get { return _LaneExamAlternating; }
            set { SetAndNotify(ref value, ref _LaneExamAlternating); }
        }

        #endregion

        #region Lane order

        private LaneOrder _LaneOrder;

        public LaneOrder LaneOrder
        {
            get { return _LaneOrder; }
            set { SetAndNotify(ref value, ref _LaneOrder); }
        }

        #endregion

        #region Water mark animation

        private bool _WaterMarkAnimation;

        public bool WaterMarkAnimation
        {
            get { return _WaterMarkAnimation; }
            set { SetAndNotify(ref value, ref _WaterMarkAnimation); }
        }

        #endregion

        #region Hard logging

        private bool _HardLogging;

        public bool HardLogging
        {
            get { return _HardLogging; }
            set { SetAndNotify(ref value, ref _HardLogging); }
        }

        #endregion

        #region Features

        private BindingList<Feature> _Features;

        public BindingList<Feature> Features
        {
            get { return _Features; }
            // Same pattern as Devices: only replacing the whole list goes through
            // SetAndNotifyList, with FeaturesChanged passed by reference.
            set { SetAndNotifyList(ref value, ref _Features, "Features", ref FeaturesChanged); }
        }

        private ListChangedEventHandler FeaturesChanged;

        #endregion

        #region Remote control

        private string _RemoteControlServerName;

        public string RemoteControlServerName
        {
            get { return _RemoteControlServerName; }
            set { SetAndNotify(ref value, ref _RemoteControlServerName); }
        }

        private string _RemoteControlServerPort;

        public string RemoteControlServerPort
        {
            get { return _RemoteControlServerPort; }
            set { SetAndNotify(ref value, ref _RemoteControlServerPort); }
        }

        private bool _RemoteControlIsServerRunning;

        public bool RemoteControlIsServerRunning
        {
            get { return _RemoteControlIsServerRunning; }
            set { SetAndNotify(ref value, ref _RemoteControlIsServerRunning); }
        }

        private bool _RemoteControl3Generation;

        public bool RemoteControl3Generation
        {
            get { return _RemoteControl3Generation; }
            set { SetAndNotify(ref value, ref _RemoteControl3Generation); }
        }

        private bool _RemoteControl3GenSlidingSphere;

        public bool RemoteControl3GenSlidingSphere
        {
            get { return _RemoteControl3GenSlidingSphere; }
            set { SetAndNotify(ref value, ref _RemoteControl3GenSlidingSphere); }
        }

        private string _RemoteControlCOMPort;

        public string RemoteControlCOMPort
        {
            get { return _RemoteControlCOMPort; }
            set { SetAndNotify(ref value, ref _RemoteControlCOMPort); }
        }

        #endregion

    }
}
