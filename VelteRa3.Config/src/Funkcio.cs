/*
 * A static table of function identifiers, each a get-only property returning a fixed byte. The 23
 * identifiers besides Semmi are all distinct and lie between 0 and 63. They are kept as
 * properties, so every read yields the same constant.
 */
namespace VelteRa3.Config
{
    public static class Funkcio
    {
        /// <summary>
        /// Semmi returns 255, which is outside the range of every other identifier here.
        /// User.CheckFunction asks the workstation only about identifiers below 64, so 255 never
        /// reaches that check.
        /// </summary>
        public static byte Semmi { get { return 255; } }

        public static byte FekMeresLassulas { get { return 35; } }
        public static byte FekMeresSzemely { get { return 0; } }
        public static byte FekMeresTeher { get { return 1; } }

        public static byte FekMeresMotorkerekpar { get { return 21; } }
        public static byte FekMeresElektromosKezi { get { return 33; } }
        public static byte FekMeresOsszkerek { get { return 16; } }

        public static byte FekMeresOktato { get { return 30; } }

        public static byte LengesMeres { get { return 2; } }
        public static byte KerekOsszetartasMeres { get { return 4; } }
        public static byte TengelyTerhelesMeres { get { return 3; } }

        public static byte TachografVizsgalat { get { return 15; } }

        public static byte VizsgasoriMukodes { get { return 12; } }

        public static byte EmisszioMeresBenzin { get { return 5; } }
        public static byte EmisszioMeresDizel { get { return 6; } }
        public static byte EmisszioMeresBenzinOBD { get { return 26; } }
        public static byte EmisszioMeresDizelOBD { get { return 27; } }
        public static byte EmisszioMeresKulso { get { return 28; } }

        public static byte OBDhibakodTorles { get { return 29; } }
        public static byte OBFCMadatKiolvasas { get { return 34; } }

        public static byte FenykepFek { get { return 24; } }
        public static byte FenykepEmisszio { get { return 25; } }

        public static byte KokirKommunikacio { get { return 23; } }

        public static byte Szoftverkovetes { get { return 63; } }
    }
}
