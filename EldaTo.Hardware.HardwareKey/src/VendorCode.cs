/*
 * Supplies the HASP login vendor code as a new byte array, encoded with the default text encoding
 * on each read.
 */
using System.Text;

namespace EldaTo.Hardware.HardwareKey
{
    public sealed class VendorCode
    {
        private const string vendorCodeStringELDATO = "VENDOR_CODE_PLACEHOLDER";

        public static byte[] Code
        {
            get { return Encoding.Default.GetBytes(vendorCodeStringELDATO); }
        }
    }
}
