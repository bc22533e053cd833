using System.Collections.Generic;
using System.Threading;
using Servo.WPF;
using Servo.WPF.Comnunication;
using Xunit;

/// <summary>
/// The link layer as the screens call it, against the drive stand-in.
/// </summary>
[Collection("link")]
public class LinkTests
{
    readonly PtyPair pty;

    public LinkTests(PtyPair pty)
    {
        this.pty = pty;
        pty.Reset();
    }

    static (int state, byte[] data) Read(ushort addr, ushort count)
    {
        var done = new ManualResetEventSlim();
        (int, byte[]) result = (-1, null);
        // If the callback never fires, the result stays (-1, null), and the Wait assertion fails
        // before that value is used.
        Assert.Equal("", ModbusCommand.read((s, a, d) => { result = (s, d); done.Set(); }, addr, count));
        Assert.True(done.Wait(2000));
        return result;
    }

    static int Write(ushort addr, ushort value, byte[] data = null)
    {
        var done = new ManualResetEventSlim();
        int ret = -1;
        ModbusCommand.SetResult cb = r => { ret = r; done.Set(); };
        Assert.Equal("", data == null ? ModbusCommand.write(cb, addr, value) : ModbusCommand.write(cb, addr, data));
        Assert.True(done.Wait(2000));
        return ret;
    }

    [Fact]
    public void ProbeAnswersStateZero()
    {
        Assert.Equal(0, Read(1, 1).state);
    }

    [Fact]
    public void WrittenValuesComeBackThroughOneMergedRead()
    {
        var wide = new ParaTab { addr = 768, valSize = 2, get = ValueConversion.get(-1, 2) };
        var narrow = new ParaTab { addr = 770, valSize = 1, get = ValueConversion.get(0, 1) };
        long v = -123456;
        // The 32-bit value takes two registers, low word first, and each word is high byte first:
        // bits 8–15 and 0–7 go to register 768, and bits 24–31 and 16–23 go to register 769.
        Assert.Equal(0, Write(768, 0, new[] { (byte)(v >> 8), (byte)v, (byte)(v >> 24), (byte)(v >> 16) }));
        Assert.Equal(0, Write(770, 54321));

        var list = new List<GetCmd>();
        Modbus.cmdManage(list, wide.addr, wide.valSize);
        Modbus.cmdManage(list, narrow.addr, narrow.valSize);
        Modbus.cmdManage(list, narrow.addr, narrow.valSize);
        // Requests for 768–769 and for 770, the second one sent twice, merge into a single
        // command, so one read covers both parameters.
        var cmd = Assert.Single(list);

        var (state, data) = Read((ushort)cmd.addr, (ushort)cmd.size);
        Assert.Equal(0, state);
        Assert.True(Modbus.addrValue(wide, cmd.addr, data, out long a));
        Assert.True(Modbus.addrValue(narrow, cmd.addr, data, out long b));
        Assert.Equal(v, a);
        Assert.Equal(54321, b);
    }

    [Fact]
    public void SecondRequestWaitsWhileOneIsInFlight()
    {
        var done = new ManualResetEventSlim();
        Assert.Equal("", ModbusCommand.read((s, a, d) => done.Set(), 1, 1));
        // While the first read is pending, a second read is refused with "Wait", so its callback
        // is null.
        Assert.Equal("Wait", ModbusCommand.read(null, 1, 1));
        Assert.True(done.Wait(2000));
    }

    [Fact]
    public void TimeoutAndExceptionEndInNonzeroCodes()
    {
        ModbusCommand.addr = 2;
        Assert.NotEqual(0, Read(1, 1).state);
        ModbusCommand.addr = 1;
        // Slave 2 never answers, so the read ends in a nonzero state. Reading 2 registers from
        // 65535 would run past the register space, and it ends in state 2, the Modbus code for an
        // illegal data address.
        Assert.Equal(2, Read(65535, 2).state);
    }

    [Fact]
    public void CloseEndsTheRequestInFlightOnceWithTimeout()
    {
        var states = new List<int>();
        ModbusCommand.addr = 2;
        Assert.Equal("", ModbusCommand.read((s, a, d) => states.Add(s), 1, 1));
        ModbusCommand.close();
        // close ends the pending read at once with state 256. The 600 ms wait below gives any late
        // callback time to fire, and the list must still hold only that one entry.
        Assert.Equal(new[] { 256 }, states);
        ModbusCommand.addr = 1;
        Assert.Equal(0, Read(1, 1).state);
        Thread.Sleep(600);
        Assert.Equal(new[] { 256 }, states);
    }

    [Fact]
    public void ClosedOrMissingPortGivesErrorText()
    {
        // After the port is closed, a read gives error text rather than "Wait". Because state is
        // then false, the next test's Reset opens the port again.
        Newsletter.close();
        Assert.NotEqual("", ModbusCommand.read(null, 1, 1));
        Assert.NotEqual("Wait", ModbusCommand.read(null, 1, 1));
        var missing = pty.Port;
        missing.port += "-missing";
        Assert.NotEqual("", Newsletter.open(missing));
        Assert.False(Newsletter.state);
    }
}
