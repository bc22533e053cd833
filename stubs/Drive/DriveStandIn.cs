// A stand-in for the servo drive (a device), NOT the real drive: it answers the program's Modbus
// RTU requests on a serial port with a plain register array and a simulated motor, so the program
// and its tests can run without hardware.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// Slave 1 with 65536 holding registers; answers 0x03, 0x06 and 0x10 (exception 01 for other
    /// functions, 02 for a range past the last register), silent on a bad CRC or another slave.
    /// Register 2561 (run state) follows writes to 5124. The scope registers are those of the
    /// program's WaveData.
    /// </summary>
    public sealed class DriveStandIn : IDisposable
    {
        const int RunState = 2561, RunCommand = 5124;
        // Scope registers (the same as in WaveData): period, channel number 1..4, channel size
        // 1..4 at ScopeConfig; mode at ScopeMode; a read at ScopeData takes a block of samples:
        // register 0 = n, then n samples of the channels that are on (two registers low word
        // first).
        const int ScopeConfig = 0xF000, ScopeMode = 0xF009, ScopeData = 0xF010;
        const int BufferSize = 4000;      // samples; mode 2 stops after this many

        readonly ushort[] regs = new ushort[65536];
        readonly SerialPort port;
        readonly Thread reader;
        readonly Queue<long[]> buffer = new Queue<long[]>();
        readonly Stopwatch clock = new Stopwatch();
        long taken;                       // samples due since the mode was set
        volatile bool running = true;

        public DriveStandIn(string portName)
        {
            port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One) { ReadTimeout = 20 };
            port.Open();
            reader = new Thread(Loop) { IsBackground = true };
            reader.Start();
        }

        public void Dispose()
        {
            running = false;
            reader.Join();
            port.Close();
        }

        /// <summary>
        /// Raw value of a scope channel at sample index since the mode was set: a motor whose speed
        /// follows a 5 Hz sine. 1 speed feedback, 2 speed reference (rpm), 3 torque (0.1 %),
        /// 4 current (0.01 A), 5 position deviation (pulses, 32-bit), 6 bus voltage (0.1 V).
        /// </summary>
        public long Sample(int channel, long index)
        {
            double t = index * regs[ScopeConfig] * 125e-6, w = 2 * Math.PI * 5;
            switch (channel)
            {
                case 1: return (long)Math.Round(3000 * Math.Sin(w * (t - 0.002)));
                case 2: return (long)Math.Round(3000 * Math.Sin(w * t));
                case 3: return (long)Math.Round(800 * Math.Cos(w * t));
                case 4: return (long)Math.Round(450 * Math.Cos(w * t));
                case 5: return (long)Math.Round(100000 * Math.Sin(w * t));
                case 6: return (long)Math.Round(3100 + 30 * Math.Sin(2 * Math.PI * 50 * t));
                default: return 0;
            }
        }

        void Loop()
        {
            var rx = new List<byte>();
            var buf = new byte[512];
            while (running)
            {
                int n;
                try { n = port.Read(buf, 0, buf.Length); }
                catch (TimeoutException) { rx.Clear(); continue; }   // silence ends a frame
                catch (Exception) { if (running) Thread.Sleep(10); continue; }
                for (int i = 0; i < n; i++) rx.Add(buf[i]);
                while (rx.Count >= 8)
                {
                    int len = rx[1] == 0x10 ? 9 + rx[6] : 8;
                    if (rx.Count < len) break;
                    byte[] frame = rx.GetRange(0, len).ToArray();
                    rx.RemoveRange(0, len);
                    ushort crc = Crc(frame, len - 2);
                    if (frame[0] != 1 || frame[len - 2] != (byte)crc || frame[len - 1] != (byte)(crc >> 8)) continue;
                    byte[] reply;
                    lock (regs) reply = Answer(frame);
                    var out1 = new byte[reply.Length + 2];
                    reply.CopyTo(out1, 0);
                    crc = Crc(reply, reply.Length);
                    out1[^2] = (byte)crc;
                    out1[^1] = (byte)(crc >> 8);
                    port.Write(out1, 0, out1.Length);
                }
            }
        }

        byte[] Answer(byte[] f)
        {
            byte fn = f[1];
            int addr = f[2] << 8 | f[3], count = f[4] << 8 | f[5];
            if (fn != 0x03 && fn != 0x06 && fn != 0x10) return new byte[] { 1, (byte)(fn | 0x80), 1 };
            if (fn == 0x06) count = 1;
            if (addr + count > regs.Length) return new byte[] { 1, (byte)(fn | 0x80), 2 };
            Advance();
            if (fn == 0x03)
            {
                var r = new byte[3 + count * 2];
                r[0] = 1; r[1] = 3; r[2] = (byte)(count * 2);
                ushort[] words = addr == ScopeData ? Block(count) : regs[addr..(addr + count)];
                for (int i = 0; i < count; i++) { r[3 + i * 2] = (byte)(words[i] >> 8); r[4 + i * 2] = (byte)words[i]; }
                return r;
            }
            for (int i = 0; i < count; i++)
            {
                int p = fn == 0x06 ? 4 : 7 + i * 2;
                Write(addr + i, (ushort)(f[p] << 8 | f[p + 1]));
            }
            return f[..6];   // 0x06 echoes the request, 0x10 returns address and count
        }

        /// <summary>
        /// Sets a register as a write from the program does.
        /// </summary>
        public void Set(int addr, ushort value)
        {
            lock (regs) Write(addr, value);
        }

        void Write(int addr, ushort value)
        {
            regs[addr] = value;
            if (addr == RunCommand && value == 0) regs[RunState] = 0;
            if (addr == RunCommand && (value == 5 || value == 6)) regs[RunState] = 1;
            if (addr >= ScopeConfig && addr <= ScopeMode)
            {
                // A new configuration or mode starts the sampling afresh.
                buffer.Clear();
                taken = 0;
                clock.Restart();
            }
        }

        /// <summary>
        /// Buffers the samples due by the elapsed time, one per period, in modes 1 and 2; a full
        /// buffer drops new samples in mode 1 and ends mode 2.
        /// </summary>
        void Advance()
        {
            int mode = regs[ScopeMode], period = Math.Max(1, (int)regs[ScopeConfig]);
            if (mode != 1 && mode != 2) return;
            long due = (long)(clock.Elapsed.TotalMilliseconds * 8 / period);
            for (; taken < due; taken++)
            {
                if (buffer.Count >= BufferSize) { taken = due; break; }
                var s = new long[4];
                for (int c = 0; c < 4; c++) s[c] = Sample(regs[ScopeConfig + 1 + c], taken);
                buffer.Enqueue(s);
                if (mode == 2 && taken + 1 >= BufferSize) { regs[ScopeMode] = 0; taken++; break; }
            }
        }

        /// <summary>
        /// The next samples of the buffer, as many whole samples as fit in count - 1 registers.
        /// </summary>
        ushort[] Block(int count)
        {
            var words = new ushort[count];
            int size = 0;
            for (int c = 0; c < 4; c++) size += regs[ScopeConfig + 5 + c];
            int n = 0, pos = 1;
            while (size > 0 && buffer.Count > 0 && pos + size <= count)
            {
                long[] s = buffer.Dequeue();
                for (int c = 0; c < 4; c++)
                {
                    int width = regs[ScopeConfig + 5 + c];
                    if (width >= 1) words[pos++] = (ushort)s[c];
                    if (width >= 2) words[pos++] = (ushort)(s[c] >> 16);
                }
                n++;
            }
            words[0] = (ushort)n;
            return words;
        }

        static ushort Crc(byte[] buf, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= buf[i];
                for (int b = 0; b < 8; b++) crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
