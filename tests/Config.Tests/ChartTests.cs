/*
 * Renders a one-series line chart to a bitmap and checks two things: the bitmap has the chart's
 * size, and the series was drawn. Drawing is detected by counting pixels exactly in the series pen
 * colour.
 */
using System.Drawing;
using VelteRa3.Worksheet.Chart;
using Xunit;

namespace Config.Tests
{
    public class ChartTests
    {
        [Fact]
        public void ChartBitmapDrawsTheSeries()
        {
            Chart chart = new Chart { Size = new Size(300, 200), BackGround = new SolidBrush(Color.White) };
            chart.Title.Text = "Fékerő";
            ChartLineSeries series = new ChartLineSeries { Name = "Bal", Pen = new Pen(Color.Red, 3) };
            series.Points.AddRange(new[] { new PointF(0, 0), new PointF(5, 2.5f), new PointF(10, 5) });
            chart.SeriesList.Add(series);

            // The bitmap holds unmanaged GDI+ memory, so it is disposed once checked.
            using (Bitmap bitmap = chart.GetBitmap())
            {
                Assert.Equal(new Size(300, 200), bitmap.Size);
                int red = 0;
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                        if (bitmap.GetPixel(x, y).ToArgb() == Color.Red.ToArgb())
                            red++;
                // A threshold, not an exact count, tolerates antialiased edge pixels that aren't
                // pure red, while still failing if the line was not drawn at all.
                Assert.True(red > 100, "red pixels: " + red);
            }
        }
    }
}
