using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Servo.WPF;
using Servo.WPF.Comnunication;
using Xunit;

/// <summary>
/// The oscilloscope link against the drive stand-in's sampling.
/// </summary>
[Collection("link")]
public class WaveDataTests
{
    readonly PtyPair pty;

    public WaveDataTests(PtyPair pty)
    {
        this.pty = pty;
        pty.Reset();
    }

    static CH_Select Ch(int number, int size, double coefficient, bool user = true) =>
        new CH_Select { number = number, size = size, sign = "1", coefficient = coefficient, user = user };

    static List<Ch_Data> Collect(WaveData wave, int ms)
    {
        var all = new List<Ch_Data>();
        var watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < ms)
        {
            all.AddRange(wave.SyncData());
            Thread.Sleep(15);
        }
        return all;
    }

    [Fact]
    public void ContinuousSamplingDeliversTheDrivesValuesUntilStopped()
    {
        var wave = new WaveData();
        wave.Config(8, Ch(1, 1, 1), Ch(5, 2, 1), Ch(3, 1, 0.1), Ch(6, 1, 0.1, false));
        wave.Control(1);
        var all = Collect(wave, 600);
        Assert.True(all.Count > 200);
        for (int i = 0; i < all.Count; i++)
        {
            // x counts the points from 0, so point i has x = i. Channel 3 is scaled by its
            // coefficient of 0.1, and channel 4, which is not shown (user false), stays 0.
            Assert.Equal(i * 1.0, all[i].x, 6);
            Assert.Equal(pty.Drive.Sample(1, i), all[i].ch1);
            Assert.Equal(pty.Drive.Sample(5, i), all[i].ch2);
            Assert.Equal(pty.Drive.Sample(3, i) * 0.1, all[i].ch3, 6);
            Assert.Equal(0, all[i].ch4);
        }

        wave.Control(0);
        // The first 300 ms after stopping drains points already under way; only the second window
        // must be empty.
        Collect(wave, 300);
        Assert.Empty(Collect(wave, 300));
    }

    [Fact]
    public void MinimumPeriodGrowsWithTheShownChannelsSizes()
    {
        var wave = new WaveData();
        byte one = wave.ferpMinValue(Ch(1, 1, 1), Ch(5, 2, 1, false), Ch(2, 1, 1, false), Ch(3, 1, 1, false));
        byte three = wave.ferpMinValue(Ch(1, 1, 1), Ch(5, 2, 1), Ch(2, 1, 1, false), Ch(3, 1, 1, false));
        Assert.True(one >= 1);
        // Also showing channel 5, which has size 2, must raise the minimum period.
        Assert.True(three > one);
    }
}
