using EldaTo.Toolbox;

namespace VelteRa.Common
{
    /// <summary>
    /// Engine speed data of a PowerUnit (HighRev, LowRev).
    /// </summary>
    public class Revolution : DataModel
    {
    }
}
