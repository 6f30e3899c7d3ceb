/*
 * Draws the x axis: its name below, numeric tick labels above the name, vertical grid lines
 * through the plot and a thick axis line above the labels. Draw picks a tick step wide enough for
 * the labels and collects tick pixels and values. It starts over with a larger step whenever a
 * label turns out wider than assumed. It returns the area above the labels, which the chart passes
 * on to the vertical axis.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace VelteRa3.Worksheet.Chart
{
    public class HorizontalChartAxis : ChartControl
    {
        public HorizontalChartAxis() : base()
        {
            this.Pen = new Pen(Color.Black,3);
            this.Grid = new Pen(Color.Gray);
            this.Name = new ChartTitle();
            this.LabelsRange = Range.Degree0;
        }

        /// <summary>
        /// Estimates a label's size from the integer parts of the smallest and largest x, swapping
        /// width and height for labels on their side, and returns the taller of the two.
        /// </summary>
        SizeF LabelSize(Chart Owner, Graphics g)
        {
            ChartSeriesLimitValue extends = Owner.SeriesMinMax();
            var minsize = g.MeasureString((extends.MinX / 10000).ToString(), this.Font);
            var maxsize = g.MeasureString((extends.MaxX / 10000).ToString(), this.Font);
            if (LabelsRange == Range.Degree90 || LabelsRange == Range.Degree270)
            {
                float tmp = minsize.Width;
                minsize.Width = minsize.Height;
                minsize.Height = tmp;
                tmp = maxsize.Width;
                maxsize.Width = maxsize.Height;
                maxsize.Height = tmp;
            }
            if (minsize.Height > maxsize.Height)
                return minsize;
            else
                return maxsize;
        }

        internal override Size CalculateSize(Chart Owner,Graphics g, Rectangle rect)
        {
            // The name is forced to the bottom on each call, so its own alignment settings are
            // overwritten.
            this.Name.VerticalAlign = VerticalAlign.Bottom;
            this.Name.Orientation = Orientation.UpDown;


            float height = this.Name.CalculateSize(Owner, g, rect).Height;

            height += this.LabelSize(Owner, g).Height;

            return new Size(rect.Width, (int)height + 1);

        }
        /// <summary>
        /// Returns the label's footprint after rotation; unless OnlySize is set, also draws the
        /// label centered at X, below Y by half its height plus the axis pen width.
        /// </summary>
        SizeF DrawLabel(Graphics g, int X, int Y, int Value, bool OnlySize)
        {
            var size = g.MeasureString((Value / 10000.0f).ToString(), this.Font);

            float width = size.Width;
            float height = size.Height;
            if (LabelsRange == Range.Degree90 || LabelsRange == Range.Degree270)
            {
                width = size.Height;
                height = size.Width;
            }
            if (OnlySize)
                return new SizeF(width, height);
            g.TranslateTransform(X, Y + (height / 2.0f + this.Pen.Width));
            g.RotateTransform((int)LabelsRange);

            g.DrawString((Value / 10000.0f).ToString(), this.Font, new SolidBrush(this.ForeColor), -size.Width / 2, -size.Height / 2);

            g.ResetTransform();

            return new SizeF(width, height);
        }
        internal override Rectangle Draw(Chart Owner, Graphics g, Rectangle rect)
        {
            this.Name.VerticalAlign = VerticalAlign.Bottom;
            this.Name.Orientation = Orientation.UpDown;

            Rectangle newrect = this.Name.Draw(Owner, g, rect);

            SizeF labelsize = this.LabelSize(Owner, g);

            ChartSeriesLimitValue extends = Owner.SeriesMinMax();


            int modX = 1;
            int modXField = 1;
            Dictionary<int, int> inpixels = new Dictionary<int, int>();
            int extend = extends.MaxX - extends.MinX;
            float[] multil = new float[] {2,2,2.5f};
            bool drawlabels = true;

            do
            {
                // Tick steps in scaled units start at 1 with multipliers 2, 2.5, 2, giving 1, 2,
                // 5, 10, 20, 50 and so on. The step grows until one step spans at least a label
                // width or exceeds the extent. For extent 20000 (data 0 to 2), width 400 and
                // labels 30 wide it stops at 2000, which is 40 pixels per tick.
                while (newrect.Width * 1.0f / (extend / modX) < labelsize.Width && modX <= extend)
                {
                    modX = (int)(multil[modXField] * modX);
                    modXField = (modXField + 1) % 3;
                }
                float pixelperpoint = newrect.Width * 1.0f / extend;
                float pixelpermodpoint = pixelperpoint * modX;
                int xcounter = 0;
                int xmod = (extends.MinX / modX) * modX;
                // Finds the first multiple of the step at or above MinX.
                while (xmod < extends.MinX)
                    xmod += modX;
                drawlabels = true;
                for (int X = xmod; X <= extends.MaxX && drawlabels != false; X += modX)
                {
                    // The tick's pixel is the left edge, plus the offset of the first tick from
                    // MinX, plus one step for each tick already placed.
                    int pixelpoint = (int)(pixelpermodpoint * (xcounter++) + pixelperpoint * (xmod - extends.MinX) + newrect.X);

                    // A tick exactly at MaxX gets no label and no grid line.
                    if (X < extends.MaxX)
                    {
                        var tmp = DrawLabel(g, pixelpoint, newrect.Y + newrect.Height, X, true).Width;
                        // A label wider than the estimate widens it, drops the ticks collected so
                        // far and repeats the loop, which may then pick a larger step.
                        if (tmp > labelsize.Width)
                        {
                            labelsize.Width = tmp;
                            inpixels = new Dictionary<int, int>();
                            drawlabels = false;
                        }
                        else
                            inpixels.Add(pixelpoint, X);
                    }


                }


            } while (!drawlabels);

            // Labels take a strip at the bottom; the plot and the grid lie above it.
            newrect.Height -= (int)labelsize.Height;
            foreach (KeyValuePair<int, int> point in inpixels)
            {

                if (point.Value < extends.MaxX)
                {
                    this.DrawLabel(g, point.Key, newrect.Y + newrect.Height, point.Value, false);
                }
                // No grid line is drawn at the left edge, where the vertical axis line goes.
                if (point.Key <= newrect.X + newrect.Width - 1 && point.Key > newrect.X)
                    g.DrawLine(this.Grid, point.Key, newrect.Y, point.Key, newrect.Y + newrect.Height);
            }

            g.DrawLine(this.Pen, newrect.X, newrect.Y + newrect.Height + this.Pen.Width / 2.0f, newrect.X + newrect.Width, newrect.Y + newrect.Height + this.Pen.Width / 2.0f);

            return newrect;
        }
        public ChartTitle Name { get; private set; }

        public Range LabelsRange { get; set; }

        public Pen Pen { get; set; }
        public Pen Grid { get; set; }
    }
}
