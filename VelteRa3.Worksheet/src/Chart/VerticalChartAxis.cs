/*
 * Draws the y axis: its name rotated on the left, numeric tick labels to its right, horizontal
 * grid lines across the plot and a thick axis line along the plot's left edge. Draw picks a tick
 * step tall enough for the labels and collects tick pixels and values. It repeats with a larger
 * step when a label turns out taller than assumed. It returns the area to the right of the labels,
 * which the chart uses as the plot area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace VelteRa3.Worksheet.Chart
{
    public class VerticalChartAxis : ChartControl
    {
        public VerticalChartAxis() : base()
        {
            this.Pen = new Pen(Color.Black,3);
            this.Grid = new Pen(Color.Gray);
            this.Name = new ChartTitle();
            this.Name.TextRange = Range.Degree270;
            this.Name.VerticalAlign = VerticalAlign.Center;
            this.LabelsRange = Range.Degree0;
        }

        /// <summary>
        /// Sizes a label from the smallest and largest y, swapping width and height for labels on
        /// their side; the width is the wider of the two and the height the taller.
        /// </summary>
        SizeF LabelSize(Chart Owner, Graphics g)
        {
            ChartSeriesLimitValue extends = Owner.SeriesMinMax();
            var minsize = g.MeasureString((extends.MinY / 10000.0f).ToString(), this.Font);
            var maxsize = g.MeasureString((extends.MaxY / 10000.0f).ToString(), this.Font);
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
                return new SizeF(Math.Max(minsize.Width, maxsize.Width), minsize.Height);
            else
                return new SizeF(Math.Max(minsize.Width, maxsize.Width), maxsize.Height);
        }

        internal override Size CalculateSize(Chart Owner, Graphics g, Rectangle rect)
        {
            if (!this.Visible)
                return new Size(0, 0);
            // The name is forced to the left on each call, overwriting its own alignment settings.
            this.Name.HorizontalAlign = HorizontalAlign.Left;
            this.Name.Orientation = Orientation.LeftRight;
            float width = this.Name.CalculateSize(Owner,g, rect).Width;

            width += this.LabelSize(Owner, g).Width;

            return new Size((int)width + 1, rect.Height);

        }

        /// <summary>
        /// Returns the label's footprint after rotation; unless OnlySize is set, also draws the
        /// label centered on Y, ending the pen width to the left of X.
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
            g.TranslateTransform(X - (width / 2.0f + (int)this.Pen.Width), Y);
            g.RotateTransform((int)LabelsRange);

            g.DrawString((Value / 10000.0f).ToString(), this.Font, new SolidBrush(this.ForeColor), -size.Width / 2, -size.Height / 2);

            g.ResetTransform();

            return new SizeF(width, height);
        }

        internal override Rectangle Draw(Chart Owner, Graphics g, Rectangle rect)
        {
            if (!this.Visible)
                return rect;
            this.Name.HorizontalAlign = HorizontalAlign.Left;
            this.Name.Orientation = Orientation.LeftRight;
            Rectangle newrect = this.Name.Draw(Owner, g, rect);

            SizeF labelsize = this.LabelSize(Owner, g);

            ChartSeriesLimitValue extends = Owner.SeriesMinMax();


            int modY = 1;
            int modYField = 1;
            int extend = extends.MaxY - extends.MinY;
            Dictionary<int, int> inpixels = new Dictionary<int, int>();

            float[] multil = new float[] { 2, 2, 2.5f };
            bool drawlabels = true;
            do
            {
                // Same step search as the horizontal axis, but against height: multipliers 2, 2.5,
                // 2 give 1, 2, 5, 10, 20. For extent 10000 (data 0 to 1), height 200 and labels 15
                // tall it stops at 1000, which is 20 pixels per tick.
                while (newrect.Height * 1.0f / (extend / modY) < labelsize.Height && modY <= extend)
                {
                    modY = (int)(multil[modYField] * modY);
                    modYField = (modYField + 1) % 3;
                }
                float pixelperpoint = newrect.Height * 1.0f / extend;
                float pixelpermodpoint = pixelperpoint * modY;
                int ycounter = 0;
                // With MinY 2500 and step 1000 this gives 2000, which the loop below raises to
                // 3000.
                int ymod = (extends.MinY / modY) * modY;

                // Start from the first multiple of the step at or above MinY.
                while (ymod < extends.MinY)
                    ymod += modY;
                drawlabels = true;
                for (int Y = ymod; Y <= extends.MaxY && drawlabels != false; Y += modY)
                {
                    // Pixels count up from the bottom edge. In that case the first tick is 500
                    // units, or 10 pixels at 0.02 per unit, above the bottom.
                    int pixelpoint = (int)(-pixelpermodpoint * (ycounter++) + newrect.Y + newrect.Height - pixelperpoint * (ymod - extends.MinY));


                    if (Y < extends.MaxY)
                    {
                        var size = DrawLabel(g, newrect.X, pixelpoint, Y, true);
                        // Width always follows the widest label, but only a taller label forces
                        // the step search to start again.
                        labelsize.Width = Math.Max(labelsize.Width, size.Width);
                        if (size.Height > labelsize.Height)
                        {
                            labelsize.Height = size.Height;
                            inpixels = new Dictionary<int, int>();
                            drawlabels = false;
                        }
                        else
                            inpixels.Add(pixelpoint, Y);
                    }
                }
            } while (!drawlabels);

            // Labels take a strip on the left as wide as the widest label; the plot lies to the
            // right of it.
            newrect.Width -= (int)labelsize.Width;
            newrect.X += (int)labelsize.Width;


            foreach (KeyValuePair<int, int> point in inpixels)
            {

                if (point.Value < extends.MaxY)
                {
                    this.DrawLabel(g, newrect.X, point.Key, point.Value, false);
                }
                // No grid line is drawn on the bottom edge, where the horizontal axis line lies.
                if (point.Key >= newrect.Y && point.Key < newrect.Y + newrect.Height - 1)
                    g.DrawLine(this.Grid, newrect.X, point.Key, newrect.X + newrect.Width - 1, point.Key);
            }


            // The line is centered half a pen width left of the plot, so the thick line ends at
            // the plot's left edge.
            g.DrawLine(this.Pen, newrect.X - this.Pen.Width / 2.0f, newrect.Y, newrect.X - this.Pen.Width / 2.0f, newrect.Y + newrect.Height);

            return newrect;
        }

        public ChartTitle Name { get; private set; }

        public Range LabelsRange { get; set; }

        public Pen Pen { get; set; }
        public Pen Grid { get; set; }
    }
}
