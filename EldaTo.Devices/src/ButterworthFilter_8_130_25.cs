namespace EldaTo.Devices
{
    /// <summary>
    /// Butterworth low-pass of order 8 for 130 Hz sampling, cut-off 25 Hz.
    /// </summary>
    public class ButterworthFilter_8_130_25 : EldaTo.Toolbox.ButterworthFilter, IButterworthFilter
    {
        public ButterworthFilter_8_130_25() : base(8, 130, 25) { }
    }
}
