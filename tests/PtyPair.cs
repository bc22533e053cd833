using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Servo.WPF;
using Servo.WPF.Comnunication;
using Stubs;
using Xunit;

/// <summary>
/// A socat pty pair in a temp folder: the drive stand-in on one end, the program's link on the
/// other. Link tests share it in one collection, since ModbusCommand and Newsletter are static.
/// </summary>
public sealed class PtyPair : IDisposable
{
    public readonly string Dir = Directory.CreateTempSubdirectory("pty").FullName;
    public readonly DriveStandIn Drive;
    readonly Process socat;

    public PtyPair()
    {
        // Serial events and the link's timeouts run on pool threads; the blocked test threads
        // must not starve them (a 2-core host starts with 2).
        ThreadPool.SetMinThreads(16, 16);
        string app = Path.Combine(Dir, "app"), drive = Path.Combine(Dir, "drive");
        socat = Process.Start(new ProcessStartInfo("socat",
            $"-d -d pty,raw,echo=0,link={app} pty,raw,echo=0,link={drive}") { RedirectStandardError = true });
        socat.ErrorDataReceived += (s, e) => { };
        socat.BeginErrorReadLine();
        for (int i = 0; i < 100 && !(File.Exists(app) && File.Exists(drive)); i++) Thread.Sleep(50);
        Drive = new DriveStandIn(drive);
    }

    public PortPara Port => new PortPara
    {
        port = Path.Combine(Dir, "app"), bandrate = 115200, dataBit = 8, stopBit = StopBits.One, parity = Parity.None
    };

    /// <summary>
    /// Puts the link back to slave 1 on an open port with nothing in flight.
    /// </summary>
    public void Reset()
    {
        ModbusCommand.close();
        ModbusCommand.addr = 1;
        if (!Newsletter.state) Assert.Equal("", Newsletter.open(Port));
    }

    public void Dispose()
    {
        Newsletter.close();
        Drive.Dispose();
        socat.Kill();
        socat.WaitForExit();
        Directory.Delete(Dir, true);
    }
}

[CollectionDefinition("link")]
public class LinkCollection : ICollectionFixture<PtyPair> { }
