namespace EldaTo.Devices
{
    /// <summary>
    /// Butterworth low-pass of order 8 for 200 Hz sampling, cut-off 25 Hz.
    /// </summary>
    public class ButterworthFilter_8_200_25 : EldaTo.Toolbox.ButterworthFilter, IButterworthFilter
    {
        public ButterworthFilter_8_200_25() : base(8, 200, 25) { }
    }
}
