using System;
using System.IO;
using System.Linq;
using Servo.WPF;
using Xunit;

/// <summary>
/// The settings file beside the program: what a window saves on closing is there at the next start.
/// </summary>
public class IniTests
{
    [Fact]
    public void WrittenSettingIsInTheFileAndReadBack()
    {
        string key = "IniTests." + Guid.NewGuid().ToString("N");
        Ini.Write(key, "1");
        Ini.Write(key, "COM3=x");   // a second write replaces the line; the value keeps its '='

        string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Servo.ini"));
        Assert.Equal(new[] { key + "=COM3=x" }, lines.Where(l => l.StartsWith(key + "=")));
        Assert.Equal("COM3=x", Ini.Read(key));
    }

    [Fact]
    public void AbsentKeyReadsEmpty()
    {
        Assert.Equal("", Ini.Read("IniTests.neverWritten"));
    }
}
