/*
 * Declares the enumerations shared by the exam code: emission programs, vehicle categories,
 * measuring phases and modes, devices, verdicts, fuels, brake systems and vehicle data keys. No
 * member is given an explicit value, so each enum numbers its members from zero in declaration
 * order. Inserting or reordering a member renumbers every later member. That matters anywhere a
 * value is stored, sent or compared as an integer.
 */
namespace VelteRa3.Exams
{
    /// <summary>
    /// None is value 0, so an unassigned field of this type reads as None.
    /// </summary>
    public enum EmisszioMeroprogram
    {
        None,
        B1BenzinHagyomanyos,
        B2BenzinSzabalyozatlan,
        B3BenzinSzabalyozott,
        B4BenzinSzabalyozottOBD,
        B5BenzinCsakOBD,
        D1Dizel,
        D2DizelOBD,
        D3DizelCsakOBD,
        E1NullEmisszio
    } 
    
    /// <summary>
    /// Semmi is 0 and therefore the default. O3_F through O4_F3 are declared after O4_K3, so a
    /// numeric range check from O1 to O4_K3 would miss them.
    /// </summary>
    public enum Kategoria
    {
        Semmi,
        M1,
        M1_G,
        M1_K,
        M1_4,
        M2,
        M2_G,
        M3,
        M3_G,
        M3_32,
        M3_42,
        M3_CS,
        M3_T,
        N1,
        N1_G,
        N1_K,
        N2,
        N2_G,
        N2_34,
        N3,
        N3_G,
        N3_2A,
        N3_32,
        N3_34,
        N3_4,
        N3_43,
        N3_5,
        N3_N,
        N3_N32,
        N3_N34,
        O1,
        O1_K,
        O2,
        O2_K,
        O2_2,
        O3,
        O3_K,
        O3_K2,
        O4,
        O4_3,
        O4_K,
        O4_K3,
        O3_F,
        O4_F,
        O4_F2,
        O4_F3,
        L1e,
        L2e,
        L3e,
        L4e,
        L5e,
        L6e,
        L7e,
        LJ,
        T1,
        T2,
        T3,
        T4,
        T5,
        C1,
        C2,
        C3,
        C4,
        C5,
        Ra1,
        Ra2,
        Ra3,
        Ra4,
        Rb1,
        Rb2,
        Rb3,
        Rb4,
        Sa1,
        Sa2,
        Sb1,
        Sb2
    }

    /// <summary>
    /// Semmi is value 0, which is what an unassigned field of this type holds.
    /// </summary>
    public enum LeptetesiMod
    {
        Semmi,
        Ujrainditas,
        KovetkezoInditas,
        KovetkezoreLepes
    }

    /// <summary>
    /// State of a measuring phase: not yet started, running, finished or interrupted.
    /// </summary>
    public enum MeresiFazisStatusz
    {
        /// <summary>
        /// Semmi is value 0 and so the default status before any phase has been recorded.
        /// </summary>
        Semmi,
        Fut,
        Lefutott,
        Megszakadt
    }

    public enum KameraTipus
    {
        Semmi,
        Webkamera,
        IPkamera
    }

    /// <summary>
    /// Members are grouped by prefix: brake modes first, then suspension modes, then emission
    /// modes. Any code that tests a group by numeric range depends on this order.
    /// </summary>
    public enum MeresiMod
    {
        Semmi,
        FekEFT,
        FekMunkapontos,
        FekLassulas,
        FekEgyeb,
        FekMotorkerekpar,
        FekDiagnosztika,
        LengesVizsga,
        LengesDiagnosztika ,       
        EmisszioVizsga,
        EmisszioDiagnosztika
    }

    public enum MeroEszkoz
    {
        Semmi,
        Fekpad,
        Lengpad,
        Csuszda
    }

    /// <summary>
    /// Verdict values. The evaluator writes only Alkalmas and Alkalmatlan, through
    /// MeresUtil.MinositesToString. Semmi is the default, so a Hibakod whose minosites is never
    /// assigned holds Semmi.
    /// </summary>
    public enum Minosites
    {
        Semmi,
        Alkalmatlan,
        Alkalmas,
        KorlatozottanAlkalmas,
        NemVizsgalhato
    }

    /// <summary>
    /// Semmi at 0 is the default. Adding a new fuel after ElektromosAram keeps the numbers of the
    /// existing members unchanged.
    /// </summary>
    public enum UzemAnyag
    {
        Semmi,
        Benzin,
        Gazolaj,
        Metanol,
        Etanol,
        Foldgaz,
        PBgaz,
        Biogaz,
        Novenyolaj,
        ElektromosAram
    }

    /// <summary>
    /// Keys for vehicle data. There is no Semmi member here, so default(VehicleData) and any
    /// unassigned field of this type equal Rendszam, value 0.
    /// </summary>
    public enum VehicleData
    {
        Rendszam,
        Alvazszam, 
        Gyartmany, 
        JarmuFajta,
        JarmuKategoria,
        TengelySzam,
        Ossztomeg,
        UzemiFek,
        FekSzervo,
        RogzitoFek,
        TervezesiNyomas,
        Lsze,
        Ktt,
        Ktd,
        Ffa1,
        Ffa2,
        Ffa3,
        Ffa4,
        Ffa5,
        Ffa6,
        KornyezetvedelmiOsztaly,
        NincsKommunikacio,
        Uzemanyag,
        FordulatszamAlapMin,
        FordulatszamAlapMax,
        FordulatszamLeszabMin,
        FordulatszamLeszabMax,
        ElsoForgalombaHelyezes,
        Utemszam,
        COalapMax,
        COleszabMax,
        LambdaLeszabMin,
        LambdaLeszabMax,
        Kmax,
        TgyMax,
        TxMin,
        Modusz,
        Szonda,
        LszeRogzito,
        Ae,
        AeRogzito,
        // Keys the exams ask for that CheckData has no case for: they return "" and report nothing.
        MOTOR_ALVAZSZAM, MOTOR_UZEMANYAG, ONBD_CSAR, ONBD_BENZINMOTORFORDULAT, ONBD_TELIESTER, ONBD_ZARASSZOG,
        ONBD_MOTORHOMERSEKLET, ONBD_ONBD, ONBD_DUGATTYU1_URITETT, ONBD_DUGATTYU1_HULLAM, ONBD_LAMBDAJELZON1,
        ONBD_DUGATTYU2_URITETT, ONBD_DUGATTYU2_HULLAM, ONBD_NYOMAS, ONBD_OLAJHOMERSEKLET, ONBD_MUSZAKICSAR,
        TULAJDONOSIranyitoszam, JarmuTipusKod, JarmuciklusIdeje, RangletartasiIdo, RelaxacioIdo,
        SzabalyozoResetIdo, TuloldottARendszertulDiagnosztika, CommunicationUnitReady, FoLambdaHibaKijelzo,
        FoLambdaHibaTarolt, FoLambdaHibaAktualis, KVmeresiSzelesseg, KVminimalFordulatszam,
        SzabalyozoResetIdoIxdalin, FoLambdaHibaAktualisIxdalin, KVOkodIxdalin, KVmeresiSzelessegIxdalin,
        KVminimalFordulatszamIxdalin, ENGINE_DATA_6, BRAKE_2, DRIVER_TYPE, BIKE_CATEGORY, ELECTRONICS_DATA_0,
        ELECTRONICS_DATA_1, ELECTRONICS_DATA_2, ELECTRONICS_DATA_5, ELECTRONICS_DATA_7, ELECTRONICS_DATA_8,
        ELECTRONICS_DATA_9, ELECTRONICS_DATA_10, ELECTRONICS_DATA_11, DYEL_AIR_FILTER_ORIG, DYEL_PART_FILTER,
        DYEL_TYPE_ORIG, DYEL_PETROL_WASH, DYEL_PUMP_CONTROLL, Felfuggesztes, FekTipus, TipusOssz, Fekpad,
        ElektronikusAllomanyFek, ElektronikusAllomanyKi, Pedalero, Excentercsapagyas, Merev, Tarcsas,
        Dobosfek, Ketagyas, BRAKE_0, BRAKE_1, BRAKE_3, BRAKE_5, BRAKE_6, BRAKE_8, BRAKE_9, BRAKE_4, BRAKE_0X1,
        BRAKE_0X2, BRAKE_0X3, BRAKE_0X4, BRAKE_0X5, Kerekkivitel, Tengelytipus, OwnerName, OwnerAddress,
        OwnerType, Comment, Tulajdonosneve, Tulajdonoscime, Tulajdonosszigszam, Kategoria, Tipuskod,
        Tipusazonosito, Forgalmiszam, FuvarozasiAdatok, ElsoTengelyFajta, MasodikTengelyFajta,
        HarmadikTengelyFajta, NegyedikTengelyFajta, OtodikTengelyFajta
    };

    /// <summary>
    /// The brake enums from here to the end of the namespace each start with Semmi at value 0, the
    /// value an unassigned field of these types holds.
    /// </summary>
    public enum FekRendszer
    {
        Semmi,
        Uzemi,
        Rogzito,
        Oktato
    };

    public enum FekSzerkezet
    {
        Semmi,
        Dobfek,
        Tartcsafek
    }

    public enum FekTipus
    {
        Semmi,
        Hidraulikus,
        HidraulikusSzervoval,
        Legfek,
        LegfekPotkocsiEgykoros,
        LegfekPotkocsiKetkoros
    }

    public enum FekMukodtetoEro
    {
        Semmi,
        Pedalero,
        Levegonyomas,
        Izomero
    };

    public enum JarmuhozFekpadFajta
    {        
        Semmi,
        Szemely,
        Teher,
        Motor
    }
    
}
