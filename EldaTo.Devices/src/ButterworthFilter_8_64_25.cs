namespace EldaTo.Devices
{
    /// <summary>
    /// Butterworth low-pass of order 8 for 64 Hz sampling, cut-off 25 Hz.
    /// </summary>
    public class ButterworthFilter_8_64_25 : EldaTo.Toolbox.ButterworthFilter, IButterworthFilter
    {
        public ButterworthFilter_8_64_25() : base(8, 64, 25) { }
    }
}
