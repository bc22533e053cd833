using System;
using System.Collections.Generic;
using System.Threading;

namespace Servo.WPF.Comnunication
{
    /// <summary>
    /// Modbus RTU master for slave addr, one request in flight at a time. Each request returns ""
    /// when sent, "Wait" while another is in flight, other text when the port is not open. Every
    /// sent request ends in one callback (when not null) on the thread that got the reply: 0 =
    /// good; TIMEOUT, CRCERROR or the drive's exception code otherwise.
    /// </summary>
    public static class ModbusCommand
    {
        public delegate void GetDate(int state, int regAddr, byte[] data);
        public delegate void SetResult(int ret);

        /// <summary>
        /// Slave address of the drive.
        /// </summary>
        public static byte addr = 1;

        private const int TIMEOUT = 256;      // no complete reply within TIMEOUT_MS of the send
        private const int CRCERROR = 257;     // wrong CRC
        private const int TIMEOUT_MS = 500;

        private static readonly object sync = new object();
        private static readonly List<byte> rx = new List<byte>();
        private static Request pending;

        private class Request
        {
            public byte slave;
            public byte func;
            public ushort regAddr;
            public int count;            // registers asked by a read
            public GetDate get;
            public SetResult set;
            public Timer timer;          // fires TIMEOUT_MS after the send
        }

        /// <summary>
        /// Reads count registers from regAddr (0x03).
        /// </summary>
        public static string read(GetDate cb, ushort regAddr, ushort count)
        {
            return send(new Request() { func = 0x03, regAddr = regAddr, count = count, get = cb },
                new byte[] { (byte)(count >> 8), (byte)count });
        }

        /// <summary>
        /// Writes one register (0x06).
        /// </summary>
        public static string write(SetResult cb, ushort regAddr, ushort value)
        {
            return send(new Request() { func = 0x06, regAddr = regAddr, set = cb },
                new byte[] { (byte)(value >> 8), (byte)value });
        }

        /// <summary>
        /// Writes data to the registers from regAddr (0x10), two bytes a register, high byte first.
        /// </summary>
        public static string write(SetResult cb, ushort regAddr, byte[] data)
        {
            int n = data.Length / 2;
            byte[] body = new byte[3 + n * 2];
            body[0] = (byte)(n >> 8);
            body[1] = (byte)n;
            body[2] = (byte)(n * 2);
            Array.Copy(data, 0, body, 3, n * 2);
            return send(new Request() { func = 0x10, regAddr = regAddr, set = cb }, body);
        }

        /// <summary>
        /// Ends the request in flight at once with TIMEOUT in its callback; the port stays open and
        /// the next request goes out at once.
        /// </summary>
        public static void close()
        {
            Request done;
            lock (sync)
            {
                done = pending;
                if (pending != null) pending.timer.Dispose();
                pending = null;
                rx.Clear();
            }
            if (done != null) finish(done, TIMEOUT, null);
        }

        private static string send(Request req, byte[] body)
        {
            if (!Newsletter.state) return MsgTip.Disconnected;
            byte[] frame = new byte[6 + body.Length];
            frame[0] = addr;
            frame[1] = req.func;
            frame[2] = (byte)(req.regAddr >> 8);
            frame[3] = (byte)req.regAddr;
            Array.Copy(body, 0, frame, 4, body.Length);
            ushort crc = Crc(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            req.slave = addr;
            lock (sync)
            {
                if (pending != null) return "Wait";
                pending = req;
                rx.Clear();
                req.timer = new Timer(timeout, req, TIMEOUT_MS, Timeout.Infinite);
                if (!Newsletter.send(frame))
                {
                    pending = null;
                    req.timer.Dispose();
                    return MsgTip.PortError;
                }
            }
            return "";
        }

        /// <summary>
        /// Bytes from the port. A complete frame ends the request in flight; a frame that does not
        /// answer it (a late reply to a dropped request) is passed over.
        /// </summary>
        internal static void receive(byte[] buf, int n)
        {
            Request done = null;
            int code = 0;
            byte[] data = null;
            lock (sync)
            {
                if (pending == null) return;
                for (int i = 0; i < n; i++) rx.Add(buf[i]);
                while (done == null && rx.Count >= 5)
                {
                    int len = (rx[1] & 0x80) != 0 ? 5 : rx[1] == 0x03 ? 5 + rx[2] : 8;
                    if (rx.Count < len) break;
                    byte[] frame = rx.GetRange(0, len).ToArray();
                    rx.RemoveRange(0, len);
                    if (frame[0] != pending.slave || (frame[1] & 0x7F) != pending.func) continue;
                    if (frame[1] == 0x03 && frame[2] != pending.count * 2) continue;
                    done = pending;
                    ushort crc = Crc(frame, len - 2);
                    if (frame[len - 2] != (byte)crc || frame[len - 1] != (byte)(crc >> 8))
                    {
                        code = CRCERROR;
                    }
                    else if ((frame[1] & 0x80) != 0)
                    {
                        code = frame[2];
                    }
                    else if (frame[1] == 0x03)
                    {
                        data = new byte[frame[2]];
                        Array.Copy(frame, 3, data, 0, data.Length);
                    }
                }
                if (done == null) return;
                pending = null;
                rx.Clear();
                done.timer.Dispose();
            }
            finish(done, code, data);
        }

        private static void timeout(object o)
        {
            Request done = o as Request;
            lock (sync)
            {
                // A request already answered or dropped has no timeout.
                if (pending != done) return;
                pending = null;
                rx.Clear();
                done.timer.Dispose();
            }
            finish(done, TIMEOUT, null);
        }

        private static void finish(Request req, int code, byte[] data)
        {
            try
            {
                if (req.get != null) req.get(code, req.regAddr, data);
                if (req.set != null) req.set(code);
            }
            catch (Exception ex)
            {
                Ini.WriteLog("finish: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Modbus CRC-16 (polynomial 0xA001, start 0xFFFF); sent low byte first.
        /// </summary>
        private static ushort Crc(byte[] buf, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= buf[i];
                for (int b = 0; b < 8; b++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
