/*
 * Data bounds over all series, each stored as the value times 10000, truncated to int.
 */
namespace VelteRa.Common
{
    class ChartSeriesLimitValue
    {
        public int MinY { get; set; }
        public int MaxY { get; set; }
        public int MinX { get; set; }
        public int MaxX { get; set; }
    }
}
