/*
 * Drives the Capelec 9500 decelerometer driver against the cap9500.py serial simulator. It
 * connects, lists the stored measures, reads the first measure with its deceleration curve, then
 * reads the second, which has no curve. Doubles are compared to four decimals.
 */
using System.Threading.Tasks;
using EldaTo.Devices;
using Xunit;

namespace Devices.Tests
{
    public class Capelec9500DecelerometerTests
    {
        [Fact]
        public async Task ConnectsListsStoredMeasuresAndReadsOneWithItsCurve()
        {
            using var sim = new Simulator("cap9500.py");
            var device = new Capelec9500Decelerometer { ComPort = sim.Port };
            // Measures are read through the IDeceleroMeter interface; connecting goes through the
            // concrete driver.
            IDeceleroMeter meter = device;

            await device.ConnectAsync();
            Assert.Equal(ConnectionStatus.Connected, device.ConnectionStatus);

            var ids = await meter.GetMeasureIdsAsync();
            Assert.Equal(new[] { "01   2024.05.06. 10:11:12   ABC-123", "02   2024.05.06. 10:20:05   XYZ-987" }, ids);

            var measure = await meter.GetMeasureAsync(ids[0]);
            Assert.Equal(new System.DateTime(2024, 5, 6, 10, 11, 12), measure.TimeStamp);
            Assert.Equal(5.8, measure.DecelerationAvg, 4);
            Assert.Equal(6.9, measure.DecelerationMax, 4);
            Assert.Equal(48, measure.SpeedKmPerHours);
            Assert.Equal(15, measure.DistanceMeters);
            // The curve has 45 samples, and its last sample equals the measure's maximum, 6.9.
            Assert.Equal(45, measure.DecelerationGraph.Length);
            Assert.Equal(2.5, measure.DecelerationGraph[10], 4);
            Assert.Equal(6.9, measure.DecelerationGraph[44], 4);

            // A measure without a stored curve gives a null DecelerationGraph, not an empty array.
            Assert.Null((await meter.GetMeasureAsync(ids[1])).DecelerationGraph);
            await device.DisconnectAsync();
        }
    }
}
