using System;
using System.Collections.Generic;
using System.Threading;

namespace Servo.WPF.Comnunication
{
    /// <summary>
    /// One sample of the four oscilloscope channels: x in ms since Config, chN = raw value x the
    /// channel's coefficient (0 for a channel not shown).
    /// </summary>
    public class Ch_Data
    {
        public double x;
        public double ch1;
        public double ch2;
        public double ch3;
        public double ch4;
    }

    /// <summary>
    /// The drive's oscilloscope over the link. The drive buffers one sample per period and serves
    /// them in blocks from its scope registers:
    /// SCOPE_CONFIG: period (125 us units), channel number 1..4, channel size 1..4 (registers;
    /// number and size 0 = channel off);
    /// SCOPE_MODE: 0 stop, 1 continuous, 2 single (the drive stops after one full buffer);
    /// SCOPE_DATA: a read of BLOCK_REGS registers takes the next samples out of the drive's
    /// buffer: register 0 = n, then n samples, each the registers of the channels that are on, in
    /// channel order (two registers low word first), as many whole samples as fit.
    /// Only the shown channels (user true) are switched on, so the link carries only them.
    /// </summary>
    public class WaveData
    {
        public const ushort SCOPE_CONFIG = 0xF000;
        public const ushort SCOPE_MODE = 0xF009;
        public const ushort SCOPE_DATA = 0xF010;
        public const ushort BLOCK_REGS = 125;

        private readonly object sync = new object();
        private readonly Queue<Func<string>> writes = new Queue<Func<string>>();
        private readonly List<Ch_Data> samples = new List<Ch_Data>();
        private CH_Select[] chs = new CH_Select[4];
        private int period = 1;
        private long index = 0;
        private int config = 0;          // counts Config calls; a block asked before is dropped
        private bool busy = false;       // a request of this object is in flight
        private Timer retry;

        public WaveData()
        {
            retry = new Timer(o => pump());
        }

        /// <summary>
        /// Sends the sample period (125 us units) and the channels; samples count from here.
        /// </summary>
        public void Config(int period, CH_Select ch1, CH_Select ch2, CH_Select ch3, CH_Select ch4)
        {
            byte[] data = new byte[18];
            lock (sync)
            {
                this.period = period;
                chs = new CH_Select[] { ch1, ch2, ch3, ch4 };
                for (int i = 0; i < 4; i++)
                {
                    if (chs[i] == null || !chs[i].user) chs[i] = null;
                    data[3 + i * 2] = (byte)(chs[i] == null ? 0 : chs[i].number);
                    data[11 + i * 2] = (byte)(chs[i] == null ? 0 : chs[i].size);
                }
                data[0] = (byte)(period >> 8);
                data[1] = (byte)period;
                index = 0;
                config++;
                samples.Clear();
                writes.Enqueue(() => ModbusCommand.write(written, SCOPE_CONFIG, data));
            }
            pump();
        }

        /// <summary>
        /// Sends the mode: 0 stop, 1 continuous, 2 single.
        /// </summary>
        public void Control(int mode)
        {
            lock (sync)
            {
                writes.Enqueue(() => ModbusCommand.write(written, SCOPE_MODE, (ushort)mode));
            }
            pump();
        }

        /// <summary>
        /// The samples received since the last call (empty when none); asks the drive for its next
        /// block when no request is in flight.
        /// </summary>
        public Ch_Data[] SyncData()
        {
            pump();
            lock (sync)
            {
                if (!busy && writes.Count == 0)
                {
                    int cfg = config;
                    if (ModbusCommand.read((s, a, d) => block(cfg, s, d), SCOPE_DATA, BLOCK_REGS) == "")
                    {
                        busy = true;
                    }
                }
                Ch_Data[] ret = samples.ToArray();
                samples.Clear();
                return ret;
            }
        }

        /// <summary>
        /// The smallest period (125 us units) the link carries for the shown channels. At 115200
        /// baud (11520 bytes/s) a block (8-byte request, 255-byte reply) takes about 23 ms, and
        /// the next is asked at the next 15 ms SyncData tick: about 124 registers per 30 ms, one
        /// register per 2 units. 3 units per register leaves a margin; at least 1.
        /// </summary>
        public byte ferpMinValue(CH_Select ch1, CH_Select ch2, CH_Select ch3, CH_Select ch4)
        {
            int size = 0;
            foreach (CH_Select ch in new CH_Select[] { ch1, ch2, ch3, ch4 })
            {
                if (ch != null && ch.user) size += ch.size;
            }
            return (byte)Math.Min(255, Math.Max(1, 3 * size));
        }

        /// <summary>
        /// Sends the next queued write, in order; "Wait" retries 20 ms later.
        /// </summary>
        private void pump()
        {
            lock (sync)
            {
                if (busy || writes.Count == 0) return;
                string ret = writes.Peek()();
                if (ret == "Wait")
                {
                    retry.Change(20, Timeout.Infinite);
                    return;
                }
                // Sent, or the port is not open (nothing to retry).
                writes.Dequeue();
                busy = ret == "";
                if (!busy) writes.Clear();
            }
        }

        private void written(int ret)
        {
            lock (sync)
            {
                busy = false;
            }
            pump();
        }

        /// <summary>
        /// Unpacks a SCOPE_DATA block.
        /// </summary>
        private void block(int cfg, int state, byte[] data)
        {
            lock (sync)
            {
                busy = false;
                if (state == 0 && cfg == config)
                {
                    int n = (data[0] << 8) | data[1];
                    int pos = 2;
                    for (int k = 0; k < n; k++)
                    {
                        Ch_Data s = new Ch_Data() { x = index * period * 0.125 };
                        index++;
                        s.ch1 = value(0, data, ref pos);
                        s.ch2 = value(1, data, ref pos);
                        s.ch3 = value(2, data, ref pos);
                        s.ch4 = value(3, data, ref pos);
                        samples.Add(s);
                    }
                }
            }
            pump();
        }

        /// <summary>
        /// Channel i's value at pos (moved past it); 0 for a channel that is off.
        /// </summary>
        private double value(int i, byte[] data, ref int pos)
        {
            CH_Select ch = chs[i];
            if (ch == null || ch.size == 0) return 0;
            long raw = (data[pos] << 8) | data[pos + 1];
            if (ch.size == 2)
            {
                raw |= (long)((data[pos + 2] << 8) | data[pos + 3]) << 16;
                if (ch.sign == "1") raw = (int)(uint)raw;
            }
            else if (ch.sign == "1")
            {
                raw = (short)(ushort)raw;
            }
            pos += ch.size * 2;
            return raw * ch.coefficient;
        }
    }
}
