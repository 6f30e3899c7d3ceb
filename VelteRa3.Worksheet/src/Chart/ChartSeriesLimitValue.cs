/*
 * Data bounds from SeriesMinMax, each multiplied by 10000 and truncated.
 */
namespace VelteRa3.Worksheet.Chart
{
    class ChartSeriesLimitValue
    {
        public int MinY { get; set; }
        public int MaxY { get; set; }
        public int MinX { get; set; }
        public int MaxX { get; set; }
    }
}
