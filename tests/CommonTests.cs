/*
 * Checks the number helpers in Common: text that is not a number gives 0, the scale list places a
 * given value at its middle index, and the sign of the wave gradient follows the direction of the
 * edge.
 */
using System.Collections.Generic;
using Servo.WPF;
using Xunit;

/// <summary>
/// The number rules the windows rest on.
/// </summary>
public class CommonTests
{
    [Fact]
    public void BadTextGivesZero()
    {
        // A setting never saved reads "", and must give combo index 0.
        Assert.Equal(0, Common.ToInt(""));
        Assert.Equal(0, Common.ToInt("abc"));
        Assert.Equal(0, Common.ToDouble(null));
        Assert.Equal(0, Common.ToDouble("1,2,3x"));
        Assert.Equal(2.5, Common.ToDouble(2.5));
    }

    [Fact]
    public void ScaleListHasTheValueInTheMiddle()
    {
        // 37.5 falls between 20 and 50, so it lands at index 6 of the 13 values, and 13 / 2 is
        // also 6.
        List<double> nums = Common.GetNumList(37.5, 37.5);
        Assert.Equal(37.5, nums[nums.Count / 2]);
        Assert.Equal(new double[] { 0.5, 1, 2, 5, 10, 20, 37.5, 50, 100, 200, 500, 1000, 2000 }, nums);
    }

    [Fact]
    public void GradientSignFollowsTheEdge()
    {
        var x = new List<double> { 0, 1, 2, 3 };
        Assert.True(Common.GetWaveGradient(x, new List<double> { 0, 1, 1, 3 }) > 0);
        Assert.True(Common.GetWaveGradient(x, new List<double> { 3, 2, 2, 0 }) < 0);
        Assert.Equal(0, Common.GetWaveGradient(new List<double> { 1 }, new List<double> { 5 }));
    }
}
