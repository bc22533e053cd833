using System;
using System.Linq;
using Servo.WPF;
using Xunit;

public class SpectrumTests
{
    [Theory]
    [InlineData(256, 10)]   // the samples fill the transform: the peak is exactly at k x freq / N
    [InlineData(1000, 50)]  // padded to 1024: the peak is within half a bin of k x freq / N
    public void SinePeaksAtItsFrequency(int n, int k)
    {
        const double freq = 8000;
        double[] samples = Enumerable.Range(0, n).Select(i => 3 * Math.Sin(2 * Math.PI * k * i / n)).ToArray();

        double[] amp = Spectrum.AmplitudeSpectrum(samples);

        int peak = Array.IndexOf(amp, amp.Max());
        double binWidth = Spectrum.Frequency(1, amp.Length, freq);
        Assert.InRange(Spectrum.Frequency(peak, amp.Length, freq) - k * freq / n, -binWidth / 2, binWidth / 2);
        if (n == 256) Assert.Equal(3, amp[peak], 6);
    }
}
