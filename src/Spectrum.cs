using System;
using System.Collections.Generic;

namespace Servo.WPF
{
    /// <summary>
    /// Amplitude spectrum of evenly spaced samples: a radix-2 FFT of the samples zero-padded to
    /// the next power of two.
    /// </summary>
    public static class Spectrum
    {
        /// <summary>
        /// Amplitudes of the lower half of the bins, scaled so that a sine of amplitude A that
        /// fits the samples gives A at its bin (bin 0 gives the mean). Bin k lies at
        /// Frequency(k, returned length, sample rate).
        /// </summary>
        public static double[] AmplitudeSpectrum(IList<double> samples)
        {
            int n = samples.Count;
            int m = 1;
            while (m < n) m <<= 1;
            double[] re = new double[m];
            double[] im = new double[m];
            // Samples in bit-reversed order; the padding stays 0.
            for (int i = 0, j = 0; i < m; i++)
            {
                if (i < n) re[j] = samples[i];
                int bit = m >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j |= bit;
            }
            for (int len = 2; len <= m; len <<= 1)
            {
                for (int k = 0; k < len / 2; k++)
                {
                    double wr = Math.Cos(-2 * Math.PI * k / len);
                    double wi = Math.Sin(-2 * Math.PI * k / len);
                    for (int a = k; a < m; a += len)
                    {
                        int b = a + len / 2;
                        double tr = re[b] * wr - im[b] * wi;
                        double ti = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - tr;
                        im[b] = im[a] - ti;
                        re[a] += tr;
                        im[a] += ti;
                    }
                }
            }
            double[] amp = new double[m / 2];
            for (int k = 0; k < amp.Length; k++)
            {
                amp[k] = Math.Sqrt(re[k] * re[k] + im[k] * im[k]) * (k == 0 ? 1 : 2) / n;
            }
            return amp;
        }

        /// <summary>
        /// Frequency of bin k of a spectrum of the given length at the given sample rate.
        /// Example: length 512 (1024 points) at 1000 Hz puts bin 10 at 9.77 Hz.
        /// </summary>
        public static double Frequency(int k, int length, double rate)
        {
            return k * rate / (2.0 * length);
        }
    }
}
