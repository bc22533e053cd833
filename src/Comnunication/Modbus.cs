using System;
using System.Collections.Generic;

namespace Servo.WPF.Comnunication
{
    /// <summary>
    /// Helpers between the parameter table and the register replies.
    /// </summary>
    public static class Modbus
    {
        /// <summary>
        /// Most registers one 0x03 reply carries.
        /// </summary>
        private const int MAX_REGS = 125;

        /// <summary>
        /// Queues a read of valSize registers at addr. An entry that already reads registers
        /// adjacent to or overlapping these grows to cover them while it stays within MAX_REGS; a
        /// parameter already covered adds nothing.
        /// </summary>
        public static void cmdManage(List<GetCmd> list, int addr, int valSize)
        {
            foreach (GetCmd cmd in list)
            {
                if (addr <= cmd.addr + cmd.size && cmd.addr <= addr + valSize)
                {
                    int start = Math.Min(addr, cmd.addr);
                    int end = Math.Max(addr + valSize, cmd.addr + cmd.size);
                    if (end - start <= MAX_REGS)
                    {
                        cmd.addr = start;
                        cmd.size = end - start;
                        return;
                    }
                }
            }
            list.Add(new GetCmd() { addr = addr, size = valSize });
        }

        /// <summary>
        /// True when the reply that starts at regAddr (buffer: its data, two bytes a register,
        /// high byte first) holds all of para's registers; val is then one register, or two
        /// registers low word first, passed through para.get.
        /// </summary>
        public static bool addrValue(ParaTab para, int regAddr, byte[] buffer, out long val)
        {
            val = 0;
            int offset = para.addr - regAddr;
            if (buffer == null || offset < 0 || (offset + para.valSize) * 2 > buffer.Length)
            {
                return false;
            }
            long raw = (buffer[offset * 2] << 8) | buffer[offset * 2 + 1];
            if (para.valSize == 2)
            {
                raw |= (long)((buffer[offset * 2 + 2] << 8) | buffer[offset * 2 + 3]) << 16;
            }
            val = para.get != null ? para.get(raw) : raw;
            return true;
        }
    }
}
