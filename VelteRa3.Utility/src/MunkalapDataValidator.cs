/*
 * Checks the latest inspection (VIZSGALAT[last()]) of a worksheet XML for plausible values and
 * writes the result back into the document. IsValid first strips the plate number in place. It
 * then runs every range check through private helpers that read the shared static document and
 * append messages to a shared, "|"-separated text. Finally it sets or removes the root's
 * HIBAS_ADATOK attribute. The same file holds the plate-string helpers that the display converter
 * reuses, and table lookups that give required brake percentages and decelerations by vehicle
 * category and registration date.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using EldaTo.Toolbox;

namespace VelteRa3.Utility
{
    using EldaTo.Xml;

    public static class MunkalapDataValidator
    {
        /// <summary>
        /// IsValid sets both fields at the start of each call, and the helpers read them. The
        /// helpers are therefore only meaningful inside an IsValid call, and overlapping calls
        /// would mix their documents and messages.
        /// </summary>
        private static XmlDocument ml;
        private static string descriptionForInvalidData;

        /// <summary>
        /// Mutates munkalap. The plate attribute is normalized, and HIBAS_ADATOK is added on
        /// failure or removed on success. konfig is optional, and the external worksheet number is
        /// checked only when it is given and its flag is set.
        /// </summary>
        public static bool IsValid(XmlDocument munkalap, XmlExtendedDocument konfig = null)
        {
            ml = munkalap;
            bool result = true;
            descriptionForInvalidData = "";
            try
            {
                // Normalizing first means the 6–7 length check below counts only letters and
                // digits. For example, "abc-123" becomes "ABC123", six characters, which passes.
                // Errors here are swallowed so validation still runs.
                var LastAttr = ml.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM") as XmlAttribute;
                if (LastAttr != null)
                {
                    LastAttr.Value = normalizeLicenseNumber(LastAttr.Value);
                }
            }
            catch { }
            // Only the length is checked: "12a4" passes this 4–4 check. A missing or empty value
            // is accepted by every helper used here.
            result &= IsValidLengthOrEmpty("MUNKALAP/FELULVIZSGALO_HELY/@IRANYITOSZAM", 4, 4, "A felülvizsgáló hely irányítószámának egy négyjegyű számnak kellene lennie.");
            result &= IsValidLengthOrEmpty("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/TULAJDONOS/@IRANYITOSZAM", 4, 4, "A jármű tulajdonosának a lakcímében az irányítószámnak egy négyjegyű számnak kellene lennie.");
            result &= IsValidLengthOrEmpty("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM", 6, 7, "A jármű rendszámának hat, vagy hét karakter hosszúnak kellene lennie (kötőjel és szóköz nélkül).");
            // `result & ...` behaves like `&=`. Because `&` does not short-circuit, every check
            // runs and every failing message is collected, not only the first. The upper bound is
            // three months after the current time.
            result = result & IsValidDate("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@ELSO_NYILVANTARTASBA_VETEL", DateTime.Parse("1900-01-01T00:00"), DateTime.Now.AddMonths(3), "A jármű első nyilvántartásba vételének dátuma nem hihető.");
            result &= IsValidInteger("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@SAJAT_TOMEG", 0, 22000, "A jármű saját tömege nem hihető.");
            result &= IsValidInteger("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@OSSZTOMEG", 0, 40000, "A jármű össztömege nem hihető.");
            result &= IsValidInteger("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@FUTOTT_KM", 0, 1000000, "A jármű futásteljesítménye nem hihető.");
            result &= IsValidInteger("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@TENGELYSZAM", 1, 6, "A jármű tengelyszáma nem lehetne egynél kevesebb, vagy hatnál több.");
            // The design-pressure range is enforced only when the service-brake code is exactly
            // this value. Any other code, or a missing one, skips the check.
            if (ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@UZEMI_FEK_KOD") == "01902")
            {
                result &= IsValidFloat("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@TERVEZESI_NYOMAS", 0, 20, "A jármű tervezési nyomása nem hihető.");
            }
            result &= IsValidFloat("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@LSZE", 0, 100, "A jármű üzemi fékének előírt lefékezettségi százaléka nem lehetne nullánál kevesebb, vagy száznál több.");
            result &= IsValidFloat("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@LSZE_ROGZ", 0, 100, "A jármű rögzítőfékének előírt lefékezettségi százaléka nem lehetne nullánál kevesebb, vagy száznál több.");
            result &= IsValidFloat("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@AE", 0, 100, "A jármű üzemi fékének előírt lassulása nem lehetne nullánál kevesebb, vagy száznál több.");
            result &= IsValidFloat("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@AE_ROGZ", 0, 100, "A jármű rögzítőfékének előírt lassulása nem lehetne nullánál kevesebb, vagy száznál több.");
            result &= IsValidFloat("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@KTD", 0, 1, "A jármű korrekciós tényezője (dobfékre) nem lehetne nullánál kevesebb, vagy egynél több.");
            result &= IsValidFloat("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@KTT", 0, 1, "A jármű korrekciós tényezője (tárcsafékfékre) nem lehetne nullánál kevesebb, vagy egynél több.");
            // Each axle is looked up again by its JELZES value, so the message can name the axle,
            // for example "A jármű "1" tengelyének ...".
            foreach (XmlElement node in ml.SelectNodes("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY"))
            {
                string jelzes = node.GetValueAsString("@JELZES");
                result &= IsValidInteger("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[@JELZES = '" + jelzes + "']/@TENGELYCSOPORT", 1, 6, "A jármű \"" + jelzes + "\" tengelyének tengelycsoport-száma nem lehetne egynél kevesebb, vagy hatnál több.");
                result &= IsValidFloat("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[@JELZES = '" + jelzes + "']/@FEKERO_FELOSZTAS", 0, 100, "A jármű \"" + jelzes + "\" tengelyének fékerő felosztása nem lehetne nullánál kevesebb, vagy száznál több.");
            }
            // The parking-brake check is skipped for an empty category code and for each code
            // listed. Every other category must have at least one axle with ROGZITOFEKES set.
            if (ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "00201" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "00202" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "00203" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20101" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20102" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20201" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20202" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20310" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20311" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20312" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20320" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20321" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20322" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20330" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20331" &&
                ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") != "20332")
            {
                // Starts true and becomes false as soon as any axle reports ROGZITOFEKES as true.
                // A true value after the loop therefore means no axle has a parking brake, and the
                // check fails.
                bool hasRogzito = true;
                foreach (XmlElement node in ml.SelectNodes("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY"))
                {
                    if (node.GetValueAsBoolean("@ROGZITOFEKES"))
                    {
                        hasRogzito = false;
                    }
                }
                if (hasRogzito)
                {
                    result = false;
                    descriptionForInvalidData += (!string.IsNullOrEmpty(descriptionForInvalidData) ? "|" : "") + "Egyik tengelyen sincs rögzítőfék.";
                }
            }
            // For category code 00220, a total mass above 22000 with a fifth-wheel load below 99
            // fails. For example, 24000 and 0 fail, while 24000 and 120 pass.
            if (ml.GetValueAsString("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD") == "00220" &&
                ml.GetValueAsInt32("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@OSSZTOMEG") > 22000 &&
                ml.GetValueAsInt32("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@NYEREGTERHELES") < 99)
            {
                result = false;
                descriptionForInvalidData += (!string.IsNullOrEmpty(descriptionForInvalidData) ? "|" : "") + "Nincs nyeregterhelés (ha félpótkocsi).";
            }
            // The external worksheet number is checked only when the configuration flag is true.
            // It must be present and must match a format taken from the configuration.
            if (konfig != null && konfig.GetValueAsBoolean("KONFIG/LOKALIS/MERES/UGYVITELI_MUNKALAPSZAM/@ERTEK"))
            {
                if (string.IsNullOrEmpty(ml.DocumentElement.GetValueAsString("@KULSO_AZONOSITO")))
                {
                    result = false;
                    descriptionForInvalidData += (!string.IsNullOrEmpty(descriptionForInvalidData) ? "|" : "") + "Nincs külső munkalap szám.";
                }
                else if (!Regex.IsMatch(ml.DocumentElement.GetValueAsString("@KULSO_AZONOSITO"), System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(konfig.GetValueAsString("KONFIG/LOKALIS/MERES/UGYVITELI_MUNKALAPSZAM_FORMATUM/@ERTEK")))))
                {
                    result = false;
                    descriptionForInvalidData += (!string.IsNullOrEmpty(descriptionForInvalidData) ? "|" : "") + "Nem megfelelő a külső munkalap szám formátuma.";
                }
            }
            // Removing the attribute on success clears messages left by an earlier failed run on
            // the same document.
            if (!result)
            {
                ml.DocumentElement.AddAttribute("HIBAS_ADATOK", descriptionForInvalidData, true);
            }
            else
            {
                ml.DocumentElement.RemoveAttribute("HIBAS_ADATOK");
            }
            return result;
        }

        /// <summary>
        /// Same rule as IsValidLengthOrEmpty except that an empty string fails unless minLength is
        /// 0. Only null counts as absent here.
        /// </summary>
        private static bool IsValidLength(string path, int minLength, int maxLength, string errorText)
        {
            var val = ml.GetValueAsString(path);
            if ((val == null) || ((val.Length >= minLength) && (val.Length <= maxLength)))
            {
                return true;
            }
            if (descriptionForInvalidData != "")
            {
                descriptionForInvalidData += "|";
            }
            descriptionForInvalidData += errorText;
            return false;
        }

        /// <summary>
        /// Bounds are inclusive. A null or empty value passes, so optional fields are checked only
        /// when filled.
        /// </summary>
        private static bool IsValidLengthOrEmpty(string path, int minLength, int maxLength, string errorText)
        {
            var val = ml.GetValueAsString(path);
            if ((val == null) || (val.Length == 0) || ((val.Length >= minLength) && (val.Length <= maxLength)))
            {
                return true;
            }
            if (descriptionForInvalidData != "")
            {
                descriptionForInvalidData += "|";
            }
            descriptionForInvalidData += errorText;
            return false;
        }

        /// <summary>
        /// Uses int.TryParse, so "12.5" or "1 000" fails as not an integer. Bounds are inclusive:
        /// 22000 passes against a maximum of 22000.
        /// </summary>
        private static bool IsValidInteger(string path, int minValue, int maxValue, string errorText)
        {
            int val;

            var obj = ml.GetValueAsString(path);
            if ((obj == null) || (obj.Length == 0) || ((int.TryParse(obj, out val)) && (val >= minValue) && (val <= maxValue)))
            {
                return true;
            }
            if (descriptionForInvalidData != "")
            {
                descriptionForInvalidData += "|";
            }
            descriptionForInvalidData += errorText;
            return false;
        }

        /// <summary>
        /// Bounds are inclusive, and null or empty passes, as in the other helpers.
        /// </summary>
        private static bool IsValidFloat(string path, double minValue, double maxValue, string errorText)
        {
            double val;

            var obj = ml.GetValueAsString(path);
            // Commas become dots and parsing uses the invariant culture, so "12.5" and "12,5" are
            // read as 12.5 under any culture.
            if ((obj == null) || (obj.Length == 0) || ((double.TryParse(obj.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val)) && (val >= minValue) && (val <= maxValue)))
            {
                return true;
            }
            if (descriptionForInvalidData != "")
            {
                descriptionForInvalidData += "|";
            }
            descriptionForInvalidData += errorText;
            return false;
        }

        /// <summary>
        /// DateTime.TryParse uses the current culture. A value that parses but falls outside the
        /// inclusive range fails with errorText.
        /// </summary>
        private static bool IsValidDate(string path, DateTime minDate, DateTime maxDate, string errorText)
        {
            DateTime val;

            var obj = ml.GetValueAsString(path);
            if ((obj == null) || (obj.Length == 0) || ((DateTime.TryParse(obj, out val)) && (val >= minDate) && (val <= maxDate)))
            {
                return true;
            }
            if (descriptionForInvalidData != "")
            {
                descriptionForInvalidData += "|";
            }
            descriptionForInvalidData += errorText;
            return false;
        }

        /// <summary>
        /// Only the ASCII upper-case letters A–Z count. Characters are compared as one-character
        /// strings.
        /// </summary>
        private static System.Collections.Generic.List<string> validLicensePlateLetters = new System.Collections.Generic.List<string>() { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
        private static System.Collections.Generic.List<string> validLicensePlateDigits = new System.Collections.Generic.List<string>() { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

        /// <summary>
        /// Upper-cases the input and drops every character that is not A–Z or 0–9. For example,
        /// "ab-12 3" gives "AB123". A null input throws.
        /// </summary>
        public static string normalizeLicenseNumber(string license)
        {
            string result = license.ToUpper();
            int pointer = 0;
            while (pointer < result.Length)
            {
                if ((!validLicensePlateLetters.Contains(result[pointer].ToString())) &&
                    (!validLicensePlateDigits.Contains(result[pointer].ToString())))
                {
                    // After a removal the pointer stays put, because the next character has moved
                    // into this position.
                    result = result.Remove(pointer, 1);
                }
                else
                {
                    pointer++;
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces each digit 0–9 with blindChar and leaves letters unchanged. For example,
        /// "ABC123" with '9' gives "ABC999".
        /// </summary>
        public static string blindLicenseDigits(string license, char blindChar)
        {
            string result = license;
            for (int i = 0; i < result.Length; i++)
            {
                if (validLicensePlateDigits.Contains(result[i].ToString()))
                {
                    result = result.Remove(i, 1).Insert(i, blindChar.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Using '9' makes the result comparable with the plate patterns in
        /// RendszamTagoloConverter, which mark digit positions with '9'.
        /// </summary>
        public static string blindLicenseDigits(string license)
        {
            return blindLicenseDigits(license, '9');
        }

        /// <summary>
        /// Only upper-case A–Z are replaced. Lower-case letters and symbols stay, so callers
        /// normalize first.
        /// </summary>
        public static string blindLicenseLetters(string license, char blindChar)
        {
            string result = license;
            for (int i = 0; i < result.Length; i++)
            {
                if (validLicensePlateLetters.Contains(result[i].ToString()))
                {
                    result = result.Remove(i, 1).Insert(i, blindChar.ToString());
                }
            }
            return result;
        }

        public static string blindLicenseLetters(string license)
        {
            // Blinding letters to 'A' lets RendszamTagoloConverter remove every 'A' afterwards and
            // keep just the digits.
            return blindLicenseLetters(license, 'A');
        }

        /// <summary>
        /// The category is tested by prefix, in order. L1–L7 take fixed values regardless of date.
        /// A registration before 2012-01-01 selects the older table, and a missing date or a later
        /// one selects the newer table. For example, "N2" registered in 1985 gives 43, "N2"
        /// registered in 2015 gives 50, and "O3" from 1980 with fifthWheelLoad 5 gives 43. A null
        /// mainCategory throws.
        /// </summary>
        public static double getLszeUzemi(DateTime? registration, string mainCategory, int fifthWheelLoad, bool abs)
        {
            if (mainCategory.StartsWith("L1"))
            {
                return 42.0;
            }
            else if (mainCategory.StartsWith("L2"))
            {
                return 40.0;
            }
            else if (mainCategory.StartsWith("L3"))
            {
                return 50.0;
            }
            else if (mainCategory.StartsWith("L4"))
            {
                return 46.0;
            }
            else if (mainCategory.StartsWith("L5"))
            {
                return 44.0;
            }
            else if (mainCategory.StartsWith("L6"))
            {
                return 50.0;
            }
            else if (mainCategory.StartsWith("L7"))
            {
                return 44.0;
            }
            else if ((registration.HasValue) && (registration < DateTime.Parse("2012-01-01")))
            {
                if (mainCategory.StartsWith("M"))
                {
                    if (abs)
                        return 50.0;
                    else
                        return 48.0;
                }
                else if (mainCategory.StartsWith("N1"))
                {
                    return 45.0;
                }
                else if (mainCategory.StartsWith("N"))
                {
                    if (registration >= DateTime.Parse("1988-01-01"))
                    {
                        return 45.0;
                    }
                    else
                    {
                        return 43.0;
                    }
                }
                else if (mainCategory.StartsWith("O"))
                {
                    if ((registration >= DateTime.Parse("1988-01-01")) || (fifthWheelLoad > 0))
                    {
                        return 43.0;
                    }
                    else
                    {
                        return 40.0;
                    }
                }
            }
            else if (mainCategory.StartsWith("M1"))
            {
                return 58.0;
            }
            else if (mainCategory.StartsWith("M"))
            {
                return 50.0;
            }
            else if (mainCategory.StartsWith("N"))
            {
                return 50.0;
            }
            else if (mainCategory.StartsWith("O"))
            {
                if (fifthWheelLoad > 0)
                {
                    return 45.0;
                }
                else
                {
                    return 50.0;
                }
            }
            // Any category that matches no prefix, in either table, gets 50.
            return 50.0;
        }

        /// <summary>
        /// The required parking-brake percentage does not depend on any input.
        /// </summary>
        public static double getLszeRogzito()
        {
            return 16.0;
        }

        /// <summary>
        /// "LJ" is tested first; that prefix gives 2.5 before 1991-01-01 and 3.0 otherwise,
        /// including when the date is missing. The plain "L" branch comes after L3–L5, so L1, L2,
        /// L6 and L7 get 5.8. Categories matching no prefix get 3.0.
        /// </summary>
        public static double getAeUzemi(DateTime? registration, string mainCategory, int fifthWheelLoad)
        {
            if (mainCategory.StartsWith("LJ"))
            {
                if ((registration.HasValue) && (registration < DateTime.Parse("1991-01-01")))
                {
                    return 2.5;
                }
                else
                {
                    return 3.0;
                }
            }
            else if (mainCategory.StartsWith("L3"))
            {
                return 5.8;
            }
            else if (mainCategory.StartsWith("L4"))
            {
                return 4.6;
            }
            else if (mainCategory.StartsWith("L5"))
            {
                return 5.0;
            }
            else if (mainCategory.StartsWith("L"))
            {
                return 5.8;
            }
            else if (mainCategory.StartsWith("M"))
            {
                if (mainCategory.StartsWith("M1"))
                {
                    return 5.8;
                }
                else
                {
                    return 5.0;
                }
            }
            else if (mainCategory.StartsWith("N"))
            {
                return 5.0;
            }
            else if (mainCategory.StartsWith("O"))
            {
                if (mainCategory.StartsWith("O1"))
                {
                    return 4.9;
                }
                else
                {
                    // O1 always gets 4.9. Other O categories get 4.4 with a fifth-wheel load above
                    // 0 and 4.9 without.
                    if (fifthWheelLoad > 0)
                    {
                        return 4.4;
                    }
                    else
                    {
                        return 4.9;
                    }
                }
            }
            return 3.0;
        }

        /// <summary>
        /// When the parking brake also serves as the secondary brake, N gets 2.2, M3 gets 2.5 and
        /// everything else gets 2.9. Otherwise M and N get 2.0 and all other categories 1.8.
        /// </summary>
        public static double getAeRogzito(string mainCategory, bool parkingIsAlsoSafety)
        {
            if (parkingIsAlsoSafety)
            {
                if (mainCategory.StartsWith("N"))
                {
                    return 2.2;
                }
                else if (mainCategory.StartsWith("M3"))
                {
                    return 2.5;
                }
                else
                {
                    return 2.9;
                }
            }
            else
            {
                if (mainCategory.StartsWith("M") || mainCategory.StartsWith("N"))
                {
                    return 2.0;
                }
                else
                {
                    return 1.8;
                }
            }
        }
    }
}
