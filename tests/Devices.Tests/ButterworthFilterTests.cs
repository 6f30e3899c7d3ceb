using System;
using Xunit;

namespace Devices.Tests
{
    public class ButterworthFilterTests
    {
        /// <summary>Peak output, after settling, for a sine of the given frequency and amplitude 1000 sampled at 200 Hz.</summary>
        static double Amplitude(Func<double, double> filter, double hz)
        {
            double peak = 0;
            for (int i = 0; i < 600; i++)
            {
                double y = filter(1000 * Math.Sin(2 * Math.PI * hz * i / 200));
                if (i >= 400) peak = Math.Max(peak, Math.Abs(y));
            }
            return peak;
        }

        /// <summary>Both libraries' order-8 low-pass for 200 Hz sampling cut at 25 Hz.</summary>
        [Fact]
        public void SettlesOnConstantInputAndDampsAboveItsCutOff()
        {
            foreach (var make in new Func<Func<double, double>>[] { () => new EldaTo.Hardware.Drivers.ButterworthFilter_8_200_25().Filtered, () => new EldaTo.Devices.ButterworthFilter_8_200_25().Filtered })
            {
                var filter = make();
                double y = 0;
                for (int i = 0; i < 200; i++) y = filter(1000);
                Assert.Equal(1000, y, 3);

                Assert.InRange(Amplitude(make(), 10), 990, 1010);
                Assert.InRange(Amplitude(make(), 25), 690, 725);   // -3 dB at the cut-off
                Assert.InRange(Amplitude(make(), 50), 0, 10);      // -48 dB an octave above
            }
        }
    }
}
