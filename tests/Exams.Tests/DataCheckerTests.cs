/*
 * Checks that MunkalapDataChecker returns a present field's value and an empty string for a
 * missing or zero field. Each faulty field's Hungarian name is appended to the error text shared
 * through ref.
 */
using VelteRa3.Exams;
using Xunit;

namespace Exams.Tests
{
    public class DataCheckerTests
    {
        [Fact]
        public void DataCheckerReportsMissingAndZeroFields()
        {
            // The chassis number attribute is removed and the axle count is set to 0.
            var ws = Sheets.Worksheet(Sheets.Jarmu("00205", "04402", "01305").Replace("ALVAZSZAM='WVWZZZ1JZXW000001'", "").Replace("TENGELYSZAM='2'", "TENGELYSZAM='0'"));
            var checker = new MunkalapDataChecker(ws);
            string hibak = "";
            Assert.Equal("ABC123", checker.CheckData(VehicleData.Rendszam, ref hibak));
            Assert.Equal("", checker.CheckData(VehicleData.Alvazszam, ref hibak));
            Assert.Equal("", checker.CheckData(VehicleData.TengelySzam, ref hibak));
            Assert.Equal("", checker.CheckData(VehicleData.BRAKE_0, ref hibak));
            // Each entry ends with \n\r; BRAKE_0 gives an empty string without adding an entry.
            Assert.Equal("  - alvázszám\n\r  - tengelyszám\n\r", hibak);
        }
    }
}
