using System;

/// <summary>
/// Contains all the structs and several delegates that are used in RalsaRia.
/// copied directly from the .pas-files.
/// </summary>

namespace RalsaRia
{
    #region Structs

    /// <summary>
    /// Every field is Int32 and fields keep their declared order, so adding, removing or reordering
    /// one changes every offset after it.
    /// </summary>
    internal struct TBrakeData
    {
        public Int32 BrakeForceLeft;
        public Int32 BrakeForceRight;
        public Int32 PedalForce;
        public Int32 WeightLeftFront;
        public Int32 WeightRightFront;
        public Int32 WeightLeftRear;
        public Int32 WeightRightRear;
        public Int32 SpeedWheelLeft;
        public Int32 SpeedWheelRight;
        public Int32 RollingResistanceLeft;
        public Int32 RollingResistanceRight;

        /// <summary>
        /// A counter that is incremented after each transfer
        /// </summary>
        public Int32 SequenceCount;

        /// <summary>
        /// Milliseconds
        /// </summary>
        public Int32 TimeStamp;

        /// <summary>
        /// See TTerminationConditions for definitions
        /// </summary>
        public Int32 TerminationCondition;

        /// <summary>
        /// Only in TBrakeData
        /// </summary>
        public Int32 Detect4wdStatus;
        public Int32 SpeedDrivingRollerLeft;
        public Int32 SpeedDrivingRollerRight;
    }

    /// <summary>
    /// Choice fields hold TConfigurationChoice values, and percentages are scaled so 10000 is 100%;
    /// for example, 2500 is 25%.
    /// </summary>
    internal struct TConfiguration
    {
        /// <summary>
        /// See TConfigurationChoice
        /// </summary>
        public Int32 BrakeAutoBrakingMotorEnabled;

        /// <summary>
        /// See TConfigurationChoice
        /// </summary>
        public Int32 BrakeOperationMode4wdEnabled;

        /// <summary>
        /// Newtons
        /// </summary>
        public Int32 BrakeThreshold4wdDetection;

        /// <summary>
        /// See TConfigurationChoice
        /// </summary>
        public Int32 BrakeLiftingDeviceEnabled;

        /// <summary>
        /// 10000 equals 100%
        /// </summary>
        public Int32 BrakeSlipRollerNominalFrequency;

        /// <summary>
        /// 10000 equals 100%
        /// </summary>
        public Int32 BrakeSwitchOffLimitSlip;

        /// <summary>
        /// Newtons
        /// </summary>
        public Int32 BrakeSwitchOffLimitPedalForce;

        /// <summary>
        /// Newtons
        /// </summary>
        public Int32 BrakeSwitchOffLimitBrakeForce;

        /// <summary>
        /// Milliseconds
        /// </summary>
        public Int32 BrakeStartDelayTimeMotorOnLeftRight;

        /// <summary>
        /// Milliseconds
        /// </summary>
        public Int32 SuspensionTimeMotorOnSuspensionTest;

        /// <summary>
        /// Milliseconds
        /// </summary>
        public Int32 BrakeStartDelayTime;

        /// <summary>
        /// Milliseconds
        /// </summary>
        public Int32 SuspensionStartDelayTimeSuspensionTest;

        /// <summary>
        /// Millimetres
        /// </summary>
        public Int32 SideslipLengthPlate;

        /// <summary>
        /// Milliseconds
        /// </summary>
        public Int32 SuspensionStartDelayTimeNoiseTest;

        /// <summary>
        /// Milliseconds
        /// </summary>
        public Int32 SuspensionTimeMotorOnNoiseTest;

        /// <summary>
        /// 10000 equals 100%
        /// </summary>
        public Int32 SuspensionStartFrequencyNoiseTest;

        /// <summary>
        /// Only in TConfiguration
        /// </summary>
        public Int32 BrakeCorrectionFactorWeight;

        public Int32 BrakeDelayTime4wdMotorOnRollingResistance;

        /// <summary>
        /// See SideSlipTestType
        /// </summary>
        public Int32 BrakeStartUpSlipType;

        public Int32 SuspensionVanSwitchOnThresholdMotorTemperature;
    }

    /// <summary>
    /// The layout mixes Int32 fields with a pointer, so the pointer's offset is the same on 32-bit
    /// and 64-bit but the struct's total size differs.
    /// </summary>
    internal struct TDeviceStatus
    {
        /// <summary>
        /// See TDeviceId
        /// </summary>
        public Int32 DeviceId;

        public Int32 CurrentDiagnosticStatus;
        public Int32 CurrentOperatingStatus;

        /// <summary>
        /// Previous Diagnostic Status (before CurrentDiagnosticStatus)
        /// Should be 0 most of the time
        /// </summary>
        public Int32 PreviousDiagnosticStatus;

        /// <summary>
        /// Previous Operating Status (before CurrentOperatingStatus)
        /// Should be 0 most of the time
        /// </summary>
        public Int32 PreviousOperatingStatus;

        /// <summary>
        /// Untyped pointer to extra data for this status; the struct can only be used in an unsafe
        /// context, and nothing here says how to read the pointee.
        /// </summary>
        public unsafe void* Arguments;
    }

    internal struct TEquipmentVersion
    {
        /// <summary>
        /// Managed arrays without a fixed size, so this struct has no fixed native layout; each
        /// string must be filled by copying.
        /// </summary>
        public char[] SoftwareVersionBrakeTest;
        public char[] SoftwareVersionSuspensionTest;
        public char[] SoftwareVersionSideslipTest;
        public char[] SoftwareVersionNoiseTest;
        public char[] SoftwareVersionCoreLibrary;
        public char[] SerialNumberBrakeTester;
        public char[] SerialNumberSuspensionTester;

        /// <summary>
        /// See equipment status
        /// </summary>
        public Int32 TypeBrakeTester;

        /// <summary>
        /// See equipment status
        /// </summary>
        public Int32 TypeSuspensionTester;

        /// <summary>
        /// See equipment status
        /// </summary>
        public Int32 HostDeviceSideslipPlate;
    }

    /// <summary>
    /// ErrType selects the meaning of Number.
    /// </summary>
    internal struct TError
    {
        public Int32 ErrType;
        public Int32 Number;
    }

    internal struct TEventArgs
    {
        /// <summary>
        /// See PeFreeAll for constants
        /// </summary>
        public Int32 EventId;

        /// <summary>
        /// See PeFreeAll for constants
        /// </summary>
        public Int32 DeviceId;

        /// <summary>
        /// Raw pointer kept as IntPtr so the struct stays usable outside unsafe code; its layout
        /// depends on EventId, and it is only valid while the sender keeps the memory alive.
        /// </summary>
        public IntPtr Arguments;
    }

    internal struct TSensorSample
    {
        /// <summary>
        /// See TSensorId
        /// </summary>
        public Int32 SensorId;

        public Int32 Value;
    }

    internal struct TSensorsSamples
    {
        /// <summary>
        /// Number of valid entries in Samples; zero means no samples, and the array length is not
        /// kept in step with it.
        /// </summary>
        public Int32 Count;

        /// <summary>
        /// Unbekannte Anzahl elemendet
        /// </summary>
        public TSensorSample[] Samples;
    }

    /// <summary>
    /// All Int32 fields, so the layout is fixed as declared.
    /// </summary>
    internal struct TSideslipData
    {
        public Int32 SideSlip;

        /// <summary>
        /// A counter that is incremented after each transfer
        /// </summary>
        public Int32 SequenceCount;

        /// <summary>
        /// Milliseconds
        /// </summary>
        public Int32 TimeStamp;

        /// <summary>
        /// See also TTerminationCondition
        /// See also TTerminationConditions
        /// </summary>
        public Int32 TerminationCondition;
    }

    internal struct TSuspensionData
    {
        public Int32 ResonanceFrequencyLeft;
        public Int32 ResonanceFrequencyRight;
        public Int32 RoadAdherenceLeft;
        public Int32 RoadAdherenceRight;
        public Int32 WeightLeft;
        public Int32 WeightRight;

        /// <summary>
        /// See TTerminationCondition
        /// </summary>
        public Int32 TerminationCondition;

        /// <summary>
        /// Hz
        /// </summary>
        public Int32 Frequency;
    }

    #endregion Structs


    #region Others

    internal struct Location
    {
        public Int32 X;
        public Int32 Y;
    }

    [Flags]
    internal enum MMFileAccess : uint
    {
        /// <summary>
        /// Single-bit values that can be OR'ed together, as the Flags attribute allows.
        /// </summary>
        FileMapCopy = 0x0000001,
        FileMapWrite = 0x0000002,
        FileMapRead = 0x0000004,
        /// <summary>
        /// Unlike the single bits above, this value combines several bits, so test it with an
        /// equality check rather than as one flag.
        /// </summary>
        FileMapAllAccess = 0x001f,
        FileMapExecute = 0x0000020
    }

    /// <summary>
    /// Win32 PAGE_* protection of a new file mapping (CreateFileMapping flProtect).
    /// </summary>
    internal enum MMFileProtection : uint
    {
        PageReadOnly = 0x02,
        PageReadWrite = 0x04,
        PageWriteCopy = 0x08
    }

    /// <summary>
    /// Takes a pointer, not a copy, so handlers see the sender's memory; TEventArgs holds only
    /// Int32 and IntPtr fields, which lets it be addressed this way.
    /// </summary>
    internal unsafe delegate void TJumboEventHandler(TEventArgs* e);


    #endregion Others


}
