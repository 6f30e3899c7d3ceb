using System;

namespace EldaTo.Toolbox
{
    /// <summary>
    /// Butterworth low-pass of even order as cascaded second-order sections (bilinear transform with
    /// pre-warped cut-off). Keeps its state from sample to sample, starting from rest.
    /// </summary>
    public class ButterworthFilter
    {
        // Per section: b0 (= b2), b1, a1, a2; and the two delay states.
        private readonly double[,] c;
        private readonly double[,] z;

        public ButterworthFilter(int order, double sampleRate, double cutOff)
        {
            c = new double[order / 2, 4];
            z = new double[order / 2, 2];
            double k = Math.Tan(Math.PI * cutOff / sampleRate);
            for (int i = 0; i < order / 2; i++)
            {
                double q = 1 / (2 * Math.Cos(Math.PI * (2 * i + 1) / (2 * order)));
                double norm = 1 / (1 + k / q + k * k);
                c[i, 0] = k * k * norm;
                c[i, 1] = 2 * c[i, 0];
                c[i, 2] = 2 * (k * k - 1) * norm;
                c[i, 3] = (1 - k / q + k * k) * norm;
            }
        }

        public double Filtered(double value)
        {
            for (int i = 0; i < c.GetLength(0); i++)
            {
                double y = c[i, 0] * value + z[i, 0];
                z[i, 0] = c[i, 1] * value - c[i, 2] * y + z[i, 1];
                z[i, 1] = c[i, 0] * value - c[i, 3] * y;
                value = y;
            }
            return value;
        }
    }
}
