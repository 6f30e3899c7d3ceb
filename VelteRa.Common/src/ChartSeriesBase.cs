/*
 * Common shape of a data series. It has a name shown in the legend (empty names are skipped there)
 * and points in data units. It also has the hooks the graph and legend call to draw one point,
 * draw a legend sample and clear per-draw state.
 */
using System.Collections.Generic;

namespace VelteRa.Common
{
    public abstract class ChartSeriesBase
    {
        public ChartSeriesBase()
        {
            Name = "";
            Points = new List<System.Drawing.PointF>();
        }
        public string Name { get; set; }
        public List<System.Drawing.PointF> Points { get; set; }
        /// <summary>
        /// Destpoint is already in pixels. Sourceindex is the index passed by the caller.
        /// </summary>
        internal abstract void DrawPoint(System.Drawing.Graphics g, int Sourceindex, System.Drawing.Point Destpoint);
        internal abstract void DrawLegend(System.Drawing.Graphics g, System.Drawing.Rectangle rect);
        internal abstract void Reset();
    }
}
