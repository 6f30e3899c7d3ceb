/*
 * Draws the Y axis on the left: the axis name, set up in the constructor for 270 rotation, then a
 * column of numeric labels, horizontal grid lines and a thick axis line. Chart first calls
 * CalculateSize to reserve the width while the horizontal axis draws, then calls Draw. The label
 * step is chosen as on the horizontal axis but against label height, and Draw widens the label
 * column to the widest label. With Visible false the axis takes no space.
 */
using System.Collections.Generic;

namespace VelteRa.Common
{
    public class VerticalChartAxis : ChartControl
    {
        public VerticalChartAxis()
        {
            Pen = new System.Drawing.Pen(System.Drawing.Color.Black, 3);
            Grid = new System.Drawing.Pen(System.Drawing.Color.Gray);
            Name = new ChartTitle();
            Name.TextRange = Range.Degree270;
            Name.VerticalAlign = VerticalAlign.Center;
            LabelsRange = Range.Degree0;
        }
        public ChartTitle Name { get; private set; }
        public Range LabelsRange { get; set; }
        public System.Drawing.Pen Pen { get; set; }
        public System.Drawing.Pen Grid { get; set; }
        /// <summary>
        /// Size of the widest expected label, from the labels for MinY and MaxY. Draw may raise the
        /// width or height if a label in between is wider or taller.
        /// </summary>
        private System.Drawing.SizeF LabelSize(Chart Owner, System.Drawing.Graphics g)
        {
            ChartSeriesLimitValue min = Owner.SeriesMinMax();
            System.Drawing.SizeF smin = g.MeasureString((min.MinY / 10000f).ToString(), Font);
            System.Drawing.SizeF smax = g.MeasureString((min.MaxY / 10000f).ToString(), Font);

            if (LabelsRange == Range.Degree90 || LabelsRange == Range.Degree270)
            {
                float tmp = smin.Width;
                smin.Width = smin.Height;
                smin.Height = tmp;
                tmp = smax.Width;
                smax.Width = smax.Height;
                smax.Height = tmp;
            }

            // The result pairs the wider of the two widths with the taller of the two heights.
            if (smin.Height > smax.Height) return new System.Drawing.SizeF(System.Math.Max(smin.Width, smax.Width), smin.Height);
            return new System.Drawing.SizeF(System.Math.Max(smin.Width, smax.Width), smax.Height);
        }
        internal override System.Drawing.Size CalculateSize(Chart Owner, System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            if (!Visible)
            {
                return new System.Drawing.Size(0, 0);
            }
            // Left alignment with LeftRight orientation makes CalculateEndRect check the
            // horizontal alignment first. The name therefore cuts its width off the left side,
            // even though it is centered vertically.
            Name.HorizontalAlign = HorizontalAlign.Left;
            Name.Orientation = Orientation.LeftRight;
            float w = Name.CalculateSize(Owner, g, rect).Width;
            w += LabelSize(Owner, g).Width;

            // The width is name width plus label width plus 1, and the height is the whole
            // rectangle.
            return new System.Drawing.Size((int)w + 1, rect.Height);
        }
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
                // X is the plot's left edge. The label is centered half its width plus the pen
                // width to the left of it, in the column left of the axis line.
                g.TranslateTransform(X - (width / 2 + (int)Pen.Width), Y);
                g.RotateTransform((int)LabelsRange);
                g.DrawString((Value / 10000f).ToString(), Font, new System.Drawing.SolidBrush(ForeColor), -s.Width / 2, -s.Height / 2);
                g.ResetTransform();
            }
            return new System.Drawing.SizeF(width, height);
        }
        internal override System.Drawing.Rectangle Draw(Chart Owner, System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            if (!Visible)
            {
                return rect;
            }
            Name.HorizontalAlign = HorizontalAlign.Left;
            Name.Orientation = Orientation.LeftRight;
            var newrect = Name.Draw(Owner, g, rect);

            System.Drawing.SizeF labelsize = LabelSize(Owner, g);


            ChartSeriesLimitValue min = Owner.SeriesMinMax();

            // The step search matches the horizontal axis, with factors 2, 2.5, 2 giving 1, 2, 5,
            // 10, 20, 50 and so on, but it is tested against label height.
            int LabelDistance = 1;
            int NextIndex = 1;


            int minMaxDiffrence = min.MaxY - min.MinY;
            Dictionary<int, int> ToPrint = new Dictionary<int, int>();

            float[] Faktorok = new float[] { 2f, 2f, 2.5f };

            bool Rerun = true;

            do
            {  //ha kell növelni a távolságot, és újra futtatni
                // For example, height 300, range 0..100000 (0 to 10) and label height 15: a step
                // of 2000 gives 300/50 = 6 px, and 5000 gives 300/20 = 15 px, which is enough, so
                // the step is 5000 (0.5).
                while (((float)newrect.Height / (float)(minMaxDiffrence / (LabelDistance))) < labelsize.Height && LabelDistance <= minMaxDiffrence)
                { //ha kell növelni a távolságot
                    LabelDistance = (int)(Faktorok[NextIndex] * LabelDistance);
                    NextIndex = (1 + NextIndex) % 3;
                }

                float perpx = (float)(newrect.Height) / (float)(minMaxDiffrence);
                float perdist = perpx * LabelDistance;
                int labelprint = 0;
                int actuallabel = (min.MinY / LabelDistance) * LabelDistance;
                // The first label is the smallest multiple of the step that is at least MinY.
                while (actuallabel < min.MinY)
                {
                    actuallabel += LabelDistance;
                }
                Rerun = true;
                for (int i = actuallabel; (i <= min.MaxY) && Rerun; i += LabelDistance)
                {
                    // Y counts up from the bottom: the first label sits above the bottom edge by
                    // its offset from MinY, and each later one is perdist higher.
                    int Y = (int)(-perdist * labelprint + newrect.Y + newrect.Height - perpx * (actuallabel - min.MinY));
                    labelprint++;

                    if (i < min.MaxY)
                    {
                        var size = DrawLabel(g, newrect.X, Y, i, true);
                        // The width always grows to the widest label. Only a taller label forces
                        // the step search to run again, because the step depends on height.
                        labelsize.Width = System.Math.Max(labelsize.Width, size.Width);
                        if (size.Height > labelsize.Height)
                        {
                            labelsize.Height = size.Height;
                            ToPrint = new Dictionary<int, int>();
                            Rerun = false;
                        }
                        else
                        {
                            ToPrint.Add(Y, i);
                        }
                    }
                }
            } while (!Rerun);

            // Once all labels are measured, the label column is taken off the left of the plot.
            // Labels and grid lines are then placed relative to the new left edge.
            newrect.Width -= (int)labelsize.Width;
            newrect.X += (int)labelsize.Width;


            foreach (var item in ToPrint)
            {
                if (item.Value < min.MaxY)
                {
                    DrawLabel(g, newrect.X, item.Key, item.Value, false);
                }

                // Grid lines on the bottom row are skipped so none covers the horizontal axis
                // line; the top edge is included.
                if (item.Key >= newrect.Y && item.Key < newrect.Y + newrect.Height - 1)
                {
                    g.DrawLine(Grid, newrect.X, item.Key, newrect.X + newrect.Width - 1, item.Key);
                }
            }
            // The axis line sits half a pen width left of the plot edge and spans the plot height.
            g.DrawLine(Pen, newrect.X - Pen.Width / 2, (float)(newrect.Y), newrect.X - Pen.Width / 2, (float)(newrect.Y + newrect.Height));
            // The returned plot rectangle is what Chart gives to ChartGraph.
            return newrect;
        }
    }
}
