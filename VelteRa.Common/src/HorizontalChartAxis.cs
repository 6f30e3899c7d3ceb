/*
 * Draws the X axis at the bottom of the rectangle: the axis name at the very bottom, then a row of
 * numeric labels, vertical grid lines and a thick axis line. CalculateSize reports the height
 * Chart needs. Draw picks a label step wide enough for labels not to overlap, records their
 * positions and then paints. Values come from SeriesMinMax in the ×10000 integer scale and are
 * divided back for display.
 */
using System.Collections.Generic;

namespace VelteRa.Common
{
    public class HorizontalChartAxis : ChartControl
    {
        public HorizontalChartAxis()
        {
            Pen = new System.Drawing.Pen(System.Drawing.Color.Black, 3);
            Grid = new System.Drawing.Pen(System.Drawing.Color.Gray);
            Name = new ChartTitle();
            LabelsRange = Range.Degree0;
        }
        public ChartTitle Name { get; private set; }
        public Range LabelsRange { get; set; }
        public System.Drawing.Pen Pen { get; set; }
        public System.Drawing.Pen Grid { get; set; }
        /// <summary>
        /// Estimates the label size from the labels for MinX and MaxX only, swapping width and
        /// height for 90 and 270. It returns the taller of the two. Integer division here measures
        /// only the whole-number part.
        /// </summary>
        private System.Drawing.SizeF LabelSize(Chart Owner, System.Drawing.Graphics g)
        {
            ChartSeriesLimitValue min = Owner.SeriesMinMax();
            System.Drawing.SizeF smin = g.MeasureString((min.MinX / 10000).ToString(), Font);
            System.Drawing.SizeF smax = g.MeasureString((min.MaxX / 10000).ToString(), Font);

            if (LabelsRange == Range.Degree90 || LabelsRange == Range.Degree270)
            {
                float tmp = smin.Width;
                smin.Width = smin.Height;
                smin.Height = tmp;
                tmp = smax.Width;
                smax.Width = smax.Height;
                smax.Height = tmp;
            }

            if (smin.Height > smax.Height) return smin;
            return smax;
        }
        internal override System.Drawing.Size CalculateSize(Chart Owner, System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            // The name's alignment is set before measuring so the measured size matches the
            // placement Draw uses.
            Name.VerticalAlign = VerticalAlign.Bottom;
            Name.Orientation = Orientation.UpDown;
            float h = Name.CalculateSize(Owner, g, rect).Height;
            h += LabelSize(Owner, g).Height;

            // The height is name height plus label height plus 1, and the width is the whole
            // rectangle.
            return new System.Drawing.Size(rect.Width, (int)h + 1);
        }
        /// <summary>
        /// With OnlySize true the label is only measured. Otherwise it is drawn centered on X, half
        /// its height plus the pen width below Y, so it sits under the axis line.
        /// </summary>
        private System.Drawing.SizeF DrawLabel(System.Drawing.Graphics g, int X, int Y, int Value, bool OnlySize)
        {
            System.Drawing.SizeF s = g.MeasureString((Value / 10000f).ToString(), Font);
            float width = s.Width;
            float height = s.Height;
            if (LabelsRange == Range.Degree90 || LabelsRange == Range.Degree270)
            {
                width = s.Height;
                height = s.Width;
            }
            if (!OnlySize)
            {
                g.TranslateTransform(X, Y + (height / 2 + Pen.Width));
                g.RotateTransform((int)LabelsRange);
                g.DrawString((Value / 10000f).ToString(), Font, new System.Drawing.SolidBrush(ForeColor), -s.Width / 2, -s.Height / 2);
                g.ResetTransform();
            }
            return new System.Drawing.SizeF(width, height);
        }
        internal override System.Drawing.Rectangle Draw(Chart Owner, System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            Name.VerticalAlign = VerticalAlign.Bottom;
            Name.Orientation = Orientation.UpDown;
            var newrect = Name.Draw(Owner, g, rect);

            System.Drawing.SizeF labelsize = LabelSize(Owner, g);

            ChartSeriesLimitValue min = Owner.SeriesMinMax();

            // Step search: LabelDistance, in scaled units, starts at 1 and is multiplied by
            // factors cycling 2, 2.5, 2 (NextIndex starts at 1), giving 1, 2, 5, 10, 20, 50, 100
            // and so on. It stops once the pixel spacing per label reaches labelsize.Width or the
            // step exceeds the range. For example, range 0..50000, width 400 and label width 30: a
            // step of 2000 gives 400/25 = 16 px, and 5000 gives 400/10 = 40 px, so the step is
            // 5000 (0.5).
            int LabelDistance = 1;

            int NextIndex = 1;
            Dictionary<int, int> ToPrint = new Dictionary<int, int>();

            int minMaxDiffrence = min.MaxX - min.MinX;

            float[] Faktorok = new float[] { 2f, 2f, 2.5f };

            bool Rerun = true;

            do
            {  //ha kell növelni a távolságot, és újra futtatni
                while (((float)newrect.Width / (float)(minMaxDiffrence / (LabelDistance))) < labelsize.Width && LabelDistance <= minMaxDiffrence)
                {
                    LabelDistance = (int)(Faktorok[NextIndex] * LabelDistance);
                    NextIndex = (1 + NextIndex) % 3;
                }

                // perpx is pixels per scaled unit, and perdist is pixels between two labels.
                float perpx = (float)newrect.Width / (float)(minMaxDiffrence);
                float perdist = perpx * LabelDistance;
                int labelprint = 0;
                int actuallabel = (min.MinX / LabelDistance) * LabelDistance;
                // The first label is the smallest multiple of the step that is at least MinX.
                while (actuallabel < min.MinX)
                {
                    actuallabel += LabelDistance;
                }

                Rerun = true;
                for (int i = actuallabel; (i <= min.MaxX) && Rerun; i += LabelDistance)
                {
                    // Pixel X is the first label's offset from MinX plus one step for each label
                    // already placed.
                    int X = (int)(perdist * labelprint++ + newrect.X + perpx * (actuallabel - min.MinX));

                    // A label exactly at MaxX is never recorded, so it gets neither label nor grid
                    // line. A label wider than the current estimate raises the estimate, discards
                    // the collected positions and sets Rerun false. That ends the for loop and
                    // repeats the step search with the wider labels.
                    if (i < min.MaxX)
                    {
                        var size = DrawLabel(g, X, newrect.Y + newrect.Height, i, true);
                        if (size.Width > labelsize.Width)
                        {
                            labelsize.Width = size.Width;
                            ToPrint = new Dictionary<int, int>();
                            Rerun = false;
                        }
                        else
                        {
                            ToPrint.Add(X, i);
                        }
                    }
                }
            } while (!Rerun);

            // The label row is removed from the bottom, leaving the plot rectangle.
            newrect.Height -= (int)labelsize.Height;


            foreach (var item in ToPrint)
            {
                if (item.Value < min.MaxX)
                {
                    DrawLabel(g, item.Key, newrect.Y + newrect.Height, item.Value, false);
                }
                // A grid line is drawn only right of the left edge and up to the right edge, so
                // none lies on the vertical axis line.
                if (item.Key <= (newrect.X + newrect.Width - 1) && item.Key > newrect.X)
                {
                    g.DrawLine(Grid, item.Key, newrect.Y, item.Key, newrect.Y + newrect.Height);
                }
            }
            // The axis line is centered half a pen width below the plot bottom.
            g.DrawLine(Pen, (float)(newrect.X), newrect.Y + newrect.Height + Pen.Width / 2, (float)(newrect.X + newrect.Width), newrect.Y + newrect.Height + Pen.Width / 2);
            // The returned rectangle is the plot area narrowed by the name and the labels. Chart
            // passes it on to the vertical axis.
            return newrect;
        }
    }
}
