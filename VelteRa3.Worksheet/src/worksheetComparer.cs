/*
 * Orders worksheets by the registration number of the vehicle in their last VIZSGALAT entry,
 * ignoring case.
 */
namespace VelteRa3.Worksheet
{
    /// <summary>The worksheet comparer class.</summary>
    public class worksheetComparer : System.Collections.IComparer
    {
        /// <summary>Compares the x.</summary>
        /// <param name="x">The x value.</param>
        /// <param name="y">The y value.</param>
        /// <returns>The int.</returns>
        public int Compare(object x, object y)
        {
            int ret = 0;

            // When either argument is not a Worksheetclass, the pair counts as equal and 0 is
            // returned.
            if (x is Worksheetclass && y is Worksheetclass)
            {
                string xRendszam = "";
                string yRendszam = "";

                // A registration that cannot be read stays an empty string, so such worksheets
                // sort before those with a registration.
                try
                {
                    xRendszam = ((Worksheetclass)x).GetAttributeValue(
                        "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM");
                }
                catch
                {
                }

                try
                {
                    yRendszam = ((Worksheetclass)y).GetAttributeValue(
                        "MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM");
                }
                catch
                {
                }

                ret = string.Compare(xRendszam, yRendszam, true);
            }

            return ret;
        }
    }
}
