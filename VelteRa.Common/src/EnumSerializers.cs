/*
 * Declares the enumerations shared by the common layer: brake lines, programs, systems and types,
 * vehicle categories and data fields, emission programs, fuel types, test results, layout
 * alignment, and request and error codes. Every member has an explicit value, so an integer read
 * from storage or a message maps to the same member however the declarations are ordered. Most
 * enums use 0 for None or success and step by 100, which leaves room to insert members between
 * neighbours.
 */
namespace VelteRa.Common
{
    public enum BrakeLine
    {
        None = 0,
        Hydraulic = 100,
        BoostedHydraulic = 200,
        Air = 300,
        AirTrailerSingle = 400,
        AirTrailerDouble = 500,
    }

    public enum BrakeProgram
    {
        None = 0,
        FT = 100,
        EFT = 200,
        Steps = 300,
        Torque = 400,
        Other = 500,
        Deceleration = 600,
        /// <summary>
        /// Diagnostic sits at 1000, outside the 100 steps above, so 700 to 900 are not members and
        /// Enum.IsDefined reports false for them.
        /// </summary>
        Diagnostic = 1000,
    }

    public enum BrakeSystem
    {
        None = 0,
        Service = 100,
        Parking = 200,
    }

    public enum BrakeType
    {
        None = 0,
        Drum = 100,
        Disc = 200,
    }

    /// <summary>
    /// Values ascend in declaration order, and an inserted member takes a midway value: M1_42 is
    /// 450, between M1_4 (400) and M2 (500). The value 5900, between T5 and C1, is unused.
    /// </summary>
    public enum Category
    {
        None = 0,
        M1 = 100,
        M1_G = 200,
        M1_K = 300,
        M1_4 = 400,
        M1_42 = 450,
        M2 = 500,
        M2_G = 600,
        M3 = 700,
        M3_G = 800,
        M3_32 = 900,
        M3_42 = 1000,
        M3_CS = 1100,
        M3_T = 1200,
        N1 = 1300,
        N1_G = 1400,
        N1_K = 1500,
        N1_42 = 1550,
        N2 = 1600,
        N2_G = 1700,
        N2_34 = 1800,
        N3 = 1900,
        N3_G = 2000,
        N3_2A = 2100,
        N3_32 = 2200,
        N3_34 = 2300,
        N3_4 = 2400,
        N3_43 = 2500,
        N3_5 = 2600,
        N3_N = 2700,
        N3_N32 = 2800,
        N3_N34 = 2900,
        O1 = 3000,
        O1_K = 3100,
        O2 = 3200,
        O2_K = 3300,
        O2_2 = 3400,
        O3 = 3500,
        O3_K = 3600,
        O3_K2 = 3700,
        O4 = 3800,
        O4_3 = 3900,
        O4_K = 4000,
        O4_K3 = 4100,
        O3_F = 4200,
        O4_F = 4300,
        O4_F2 = 4400,
        O4_F3 = 4500,
        L1e = 4600,
        L2e = 4700,
        L3e = 4800,
        L4e = 4900,
        L5e = 5000,
        L6e = 5100,
        L7e = 5200,
        LJ = 5300,
        T1 = 5400,
        T2 = 5500,
        T3 = 5600,
        T4 = 5700,
        T5 = 5800,
        C1 = 6000,
        C2 = 6100,
        C3 = 6200,
        C4 = 6300,
        C5 = 6400,
        Ra1 = 6500,
        Ra2 = 6600,
        Ra3 = 6700,
        Ra4 = 6800,
        Rb1 = 6900,
        Rb2 = 7000,
        Rb3 = 7100,
        Rb4 = 7200,
        Sa1 = 7300,
        Sa2 = 7400,
        Sb1 = 7500,
        Sb2 = 7600,
        /// <summary>
        /// The categories of the VelteRa 3 worksheet codes (Jarmu in VelteRa3Exams), appended so no
        /// stored value moves.
        /// </summary>
        M2_9 = 7700,
        M2_9_1 = 7800,
        M3_1 = 7900,
        N3_55 = 8000,
        N3_6 = 8100,
        O1_1 = 8200,
        O1_15 = 8300,
        O1_2 = 8400,
        O1_21 = 8500,
        O1_3 = 8600,
        O1_35 = 8700,
        O3_1 = 8800,
        O3_2 = 8900,
        O4_1 = 9000,
        O4_2 = 9100,
        O4_4 = 9200,
        O4_4_1 = 9300,
        O4_5 = 9400,
        O4_5_1 = 9500,
        O4_5_2 = 9600,
        O4_5_3 = 9700,
        O4_5_4 = 9800,
        /// <summary>
        /// L3 to L10 are distinct from L1e to L7e, so L3 is 9900 while L3e is 4800, and a lookup by
        /// name must keep the suffix.
        /// </summary>
        L3 = 9900,
        L4 = 10000,
        L5 = 10100,
        L6 = 10200,
        L7 = 10300,
        L8 = 10400,
        L9 = 10500,
        L10 = 10600,
        T = 10700,
        /// <summary>
        /// T_1 (10800) and T1 (5400) differ only by the underscore, as do C_1 to C_5 and C1 to C5,
        /// so conversions by name must keep it.
        /// </summary>
        T_1 = 10800,
        T2_1 = 10900,
        T2_2 = 11000,
        C = 11100,
        C_1 = 11200,
        C_1_1 = 11300,
        C_2 = 11400,
        C_3 = 11500,
        C_4 = 11600,
        C_5 = 11700,
        C_6 = 11800,
        C_7 = 11900,
        C_8 = 12000,
        C_9 = 12100,
        C_10 = 12200,
        C_11 = 12300,
        C_12 = 12400,
        C_13 = 12500,
        R = 12600,
        R_2 = 12700,
        R_3 = 12800,
        S = 12900,
        S_1 = 13000,
        S_2 = 13100,
        S_2_1 = 13200,
        S_3 = 13300,
        S_3_1 = 13400,
        S_4 = 13500,
        S_4_1 = 13600,
    }

    public enum EmissionProgram
    {
        None = 0,
        PetrolNoCatalyst = 100,
        PetrolUnregulatedCatalyst = 200,
        PetrolRegulatedCatalyst = 300,
        PetrolWithOBD = 400,
        PetrolOnlyOBD = 500,
        Diesel = 600,
        DieselWithOBD = 700,
        DieselOnlyOBD = 800,
        ZeroEmission = 900,
    }

    /// <summary>
    /// OK is 0, so a default or zero code reads as success; the failure codes start at 1000 and
    /// step by 100.
    /// </summary>
    public enum ErrorCodes
    {
        OK = 0,
        InvalidEncryption = 1000,
        InvalidSerialization = 1100,
        InvalidTimeStamp = 1200,
        InvalidRequestType = 1300,
        InvalidDataBlock = 1400,
    }

    /// <summary>
    /// Values are neither spaced nor ordered like the other enums, and None is -1, so
    /// default(Feature) and an unset field read as BrakeCar (0) rather than None.
    /// </summary>
    public enum Feature
    {
        None = -1,
        EmissionGas = 5,
        EmissionDiesel = 6,
        ClearDTCs = 29,
        OBFCM = 34,
        BrakeDeceleration = 50,
        BrakeCar = 0,
        BrakeTruck = 1,
        BrakeBike = 21,
        ElectricParkingBrake = 33,
        AllWheelBrake = 16,
        BrakeRevision = 32,
        PhotoBrake = 24,
        PhotoEmission = 25,
        KOKIKCommunication = 23,
        SuspensionTest = 2,
        WheelAlignmentTest = 4,
        WeightTest = 3,
        TachographTest = 15,
        SupportPlan = 63,
        TestLaneMode = 12,
    }

    public enum FuelType
    {
        None = 0,
        Petrol = 100,
        Diesel = 200,
        Methanol = 300,
        Ethanol = 400,
        CNG = 500,
        LNG = 600,
        LPG = 700,
        Biogas = 800,
        Hydrogen = 900,
        VeggieOil = 1000,
        Electricity = 1100,
        CompressedAir = 1200,
    }

    /// <summary>
    /// Center is 0, so default(HorizontalAlign) is Center; VerticalAlign below works the same way.
    /// </summary>
    public enum HorizontalAlign
    {
        Left = -1,
        Center = 0,
        Right = 1,
    }

    /// <summary>
    /// There is no None member, so default(ObfcmDataset) is NonHybridOrMildHybrid, and an unset
    /// value cannot be told apart from that dataset.
    /// </summary>
    public enum ObfcmDataset
    {
        NonHybridOrMildHybrid = 0,
        PluginHybrid = 1,
        Electric = 2,
    }

    public enum OperatingPower
    {
        None = 0,
        PedalPower = 100,
        AirPressure = 200,
        MusclePower = 300,
    }

    public enum Orientation
    {
        UpDown = 0,
        LeftRight = 1,
    }

    public enum PhotoDateFormat
    {
        None = 0,
        DateOnly = 100,
        DateAndTime = 200,
    }

    /// <summary>
    /// Failed is 100 and Passed is 200, the reverse of VisualResult, so a value cast from one enum
    /// to the other swaps these two results.
    /// </summary>
    public enum Qualification
    {
        None = 0,
        Failed = 100,
        Passed = 200,
        Temporary = 300,
    }

    /// <summary>
    /// Each value equals the angle in its name, so (int)Range.Degree270 gives 270; any other angle,
    /// such as 45, is not a member.
    /// </summary>
    public enum Range
    {
        Degree0 = 0,
        Degree90 = 90,
        Degree180 = 180,
        Degree270 = 270,
    }

    /// <summary>
    /// No member is 0, so default(RequestTypes) is not named and Enum.IsDefined returns false for
    /// it; 400 and 600 are unused as well.
    /// </summary>
    public enum RequestTypes
    {
        Hello = 100,
        Token = 200,
        Mandate = 300,
        Config = 500,
        Vehicle = 700,
    }

    public enum SaveResult
    {
        Success = 0,
        NoChanges = 1,
        Error = 2,
        UpdateFailed = 3,
        CreateFailed = 4,
        NotFound = 5,
    }

    /// <summary>
    /// Values step by 100 but skip 2000 and 2700 to 2900, so those integers are not members.
    /// </summary>
    public enum VehicleData
    {
        None = 0,
        LicenseNumber = 100,
        VehicleIdNumber = 200,
        EngineNumber = 300,
        Make = 400,
        VehicleKind = 500,
        VehicleCategory = 600,
        GrossWeight = 700,
        FirstRegistration = 800,
        AxleCount = 900,
        ServiceBrake = 1000,
        BrakeServo = 1100,
        ParkingBrake = 1200,
        FactoryPressure = 1300,
        CorrectionRateDisc = 1400,
        CorrectionRateDrum = 1500,
        BrakingRateMinService = 1600,
        BrakingRateMinParking = 1700,
        DecelerationMinService = 1800,
        DecelerationMinParking = 1900,
        /// <summary>
        /// The six brake power parts run in order, so part n is 2000 + 100 × n; for example, part 4
        /// is 2400.
        /// </summary>
        BrakePowerPart1 = 2100,
        BrakePowerPart2 = 2200,
        BrakePowerPart3 = 2300,
        BrakePowerPart4 = 2400,
        BrakePowerPart5 = 2500,
        BrakePowerPart6 = 2600,
        EmissionClass = 3000,
        FuelType = 3100,
        RevIdleMin = 3200,
        RevIdleMax = 3300,
        RevHighMin = 3400,
        RevHighMax = 3500,
        StrokeCount = 3600,
        CylinderCount = 3700,
        CoIdleMax = 3800,
        CoHighMax = 3900,
        LambdaHighMin = 4000,
        LambdaHighMax = 4100,
        Kmax = 4200,
        TrevupMax = 4300,
        TrevholdMin = 4400,
        Modus = 4500,
        Probe = 4600,
        NoCommunication = 4700,
    }

    public enum VerticalAlign
    {
        Top = -1,
        Center = 0,
        Bottom = 1,
    }

    public enum VisualResult
    {
        None = 0,
        Passed = 100,
        Failed = 200,
        NoResult = 300,
    }
}
