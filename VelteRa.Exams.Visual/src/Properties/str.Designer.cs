namespace VelteRa.Exams.Visual.Properties {
    
    
    /// <summary>
    ///   A class az erőforrások lokalizálásához stb.
    /// </summary>
    // Ezt az osztályt a StronglyTypedResourceBuilder
    // automatikus létrehozta a „str.resx” fájlból
    // egy eszköz, mint például a ResGen vagy a Visual Studio használatával.
    // Ha módosítani szeretne, ne szerkessze ezt a fájlt kézzel, hanem frissítse a .ResX-fájlt,
    // vagy futtassa újból a ResGent a /str parancssori kapcsolóval, vagy
    // hozza létre újra a Visual Studio-projektet.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class str {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal str() {
        }
        
        /// <summary>
        ///   Visszaadja a(z) VelteRa.Exams.Visual.Properties.str osztály által használt,
        ///   gyorsítótárazott ResourceManager példányt.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelteRa.Exams.Visual.Properties.str", typeof(str).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   A gyorsítótárazott erőforrás-keresés felülbírálása az összes erőforrás-keresés
        ///   az aktuális szálhoz társított CurrentUICulture
        ///   tulajdonság aktuális szálához kötésével.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   A(z) Mégsem hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ButtonBarAbort {
            get {
                return ResourceManager.GetString("ButtonBarAbort", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Befejezés hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ButtonBarFinish {
            get {
                return ResourceManager.GetString("ButtonBarFinish", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Teszt hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ButtonBarTest {
            get {
                return ResourceManager.GetString("ButtonBarTest", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Üzemi légnyomás [bar] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamAppliedPressureCaption {
            get {
                return ResourceManager.GetString("ExamAppliedPressureCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Tengely hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamAxleCaption {
            get {
                return ResourceManager.GetString("ExamAxleCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Tengelyterhelés [kg] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamAxleLoadCaption {
            get {
                return ResourceManager.GetString("ExamAxleLoadCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Fékerő (összesen) [N] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamBrakePowerCaption {
            get {
                return ResourceManager.GetString("ExamBrakePowerCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Fékerő (bal) [N] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamBrakePowerLeftCaption {
            get {
                return ResourceManager.GetString("ExamBrakePowerLeftCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Fékerő (jobb) [N] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamBrakePowerRightCaption {
            get {
                return ResourceManager.GetString("ExamBrakePowerRightCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Fékberendezés hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamBrakeSystemCaption {
            get {
                return ResourceManager.GetString("ExamBrakeSystemCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Fékerő-különbség [%] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamDifferenceCaption {
            get {
                return ResourceManager.GetString("ExamDifferenceCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Terhelés [kg] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamLoadCaption {
            get {
                return ResourceManager.GetString("ExamLoadCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Próba hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamMessageTestButton {
            get {
                return ResourceManager.GetString("ExamMessageTestButton", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) azért, hogy a section is larger hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamMessageTestFiller {
            get {
                return ResourceManager.GetString("ExamMessageTestFiller", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) megegyezzen a térköz. hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamMessageTestText {
            get {
                return ResourceManager.GetString("ExamMessageTestText", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Leolvasás hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamReadOut {
            get {
                return ResourceManager.GetString("ExamReadOut", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Állófék hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamReadParkingBrake {
            get {
                return ResourceManager.GetString("ExamReadParkingBrake", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Üzemi fék hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamReadServiceBrake {
            get {
                return ResourceManager.GetString("ExamReadServiceBrake", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Fordulatszám [1/perc] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamSpeedCaption {
            get {
                return ResourceManager.GetString("ExamSpeedCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Fordulatszám (bal) [1/perc] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamSpeedLeftCaption {
            get {
                return ResourceManager.GetString("ExamSpeedLeftCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Fordulatszám (jobb) [1/perc] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamSpeedRightCaption {
            get {
                return ResourceManager.GetString("ExamSpeedRightCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Tápnyomás [bar] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamSupplyPressureCaption {
            get {
                return ResourceManager.GetString("ExamSupplyPressureCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Összesen hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamTotal {
            get {
                return ResourceManager.GetString("ExamTotal", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Tömeg (bal) [kg] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamWeightLeftCaption {
            get {
                return ResourceManager.GetString("ExamWeightLeftCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Tömeg (jobb) [kg] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ExamWeightRightCaption {
            get {
                return ResourceManager.GetString("ExamWeightRightCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Kilométeróra leolvasása elektromos üzemű elektromosan szervizkapcsolt vagy A/H üzemmódban (fogyasztó akkumulátorral) hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmChargeDepletingEngineOffDistance {
            get {
                return ResourceManager.GetString("ObfcmChargeDepletingEngineOffDistance", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Kilométeróra leolvasása Ü/H vagy A/H üzemmódban (fogyasztó akkumulátorral) hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmChargeDepletingEngineRunningDistance {
            get {
                return ResourceManager.GetString("ObfcmChargeDepletingEngineRunningDistance", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Tartályleolvasás hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmChargeDepletingFuelConsumed {
            get {
                return ResourceManager.GetString("ObfcmChargeDepletingFuelConsumed", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Kilométeróra leolvasása belső égésű üzemmódban (fogyasztó akkumulátorral vagy anélkül) hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmChargeIncreasingDistance {
            get {
                return ResourceManager.GetString("ObfcmChargeIncreasingDistance", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Tartályleolvasás hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmChargeIncreasingFuelConsumed {
            get {
                return ResourceManager.GetString("ObfcmChargeIncreasingFuelConsumed", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) „{0:###,##0.00}” hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmElectric {
            get {
                return ResourceManager.GetString("ObfcmElectric", resourceCulture);
            }
        }

        /// <summary>
        ///    l hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmLitreUnit {
            get {
                return ResourceManager.GetString("ObfcmLitreUnit", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Nem hibrid/Hibrid (MHEV) hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmNonHybridOrMildHybrid {
            get {
                return ResourceManager.GetString("ObfcmNonHybridOrMildHybrid", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Plug-In Hibrid (PHEV) hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmPluginHybrid {
            get {
                return ResourceManager.GetString("ObfcmPluginHybrid", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Teljes megtett távolság [km] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmTotalDistance {
            get {
                return ResourceManager.GetString("ObfcmTotalDistance", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Teljes tartályleolvasás [l] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmTotalFuelConsumed {
            get {
                return ResourceManager.GetString("ObfcmTotalFuelConsumed", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) Teljes rácsenergia akkumulátorban [kWh] hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmTotalGridEnergyIntoBattery {
            get {
                return ResourceManager.GetString("ObfcmTotalGridEnergyIntoBattery", resourceCulture);
            }
        }

        /// <summary>
        ///   A(z) VIN hasonló lokalizált karakterlánc keresése.
        /// </summary>
        public static string ObfcmVin {
            get {
                return ResourceManager.GetString("ObfcmVin", resourceCulture);
            }
        }
    }
}
