using System;
using System.IO.Ports;

namespace Servo.WPF.Comnunication
{
    /// <summary>
    /// The serial port to the drive. Received bytes go to ModbusCommand.
    /// </summary>
    public static class Newsletter
    {
        private static SerialPort port;

        /// <summary>
        /// True while the port is open.
        /// </summary>
        public static bool state
        {
            get { return port != null && port.IsOpen; }
        }

        /// <summary>
        /// Opens p.port with p's settings (closing a port opened before); "" on success, otherwise
        /// the error text.
        /// </summary>
        public static string open(PortPara p)
        {
            close();
            try
            {
                SerialPort sp = new SerialPort(p.port, p.bandrate, p.parity, p.dataBit, p.stopBit);
                sp.DataReceived += dataReceived;
                sp.Open();
                port = sp;
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Closes the port; harmless when it is closed.
        /// </summary>
        public static void close()
        {
            SerialPort sp = port;
            port = null;
            if (sp == null) return;
            try
            {
                sp.DataReceived -= dataReceived;
                sp.Close();
            }
            catch (Exception ex)
            {
                Ini.WriteLog("close: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Writes a frame; false when the port is not open or the write fails (the caller reports
        /// it).
        /// </summary>
        internal static bool send(byte[] frame)
        {
            SerialPort sp = port;
            if (sp == null || !sp.IsOpen) return false;
            try
            {
                sp.Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void dataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort sp = sender as SerialPort;
            try
            {
                int n = sp.BytesToRead;
                if (n <= 0) return;
                byte[] buf = new byte[n];
                n = sp.Read(buf, 0, n);
                ModbusCommand.receive(buf, n);
            }
            catch (Exception ex)
            {
                Ini.WriteLog("dataReceived: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
    }
}
