using System;
using System.Collections.Generic;
using System.IO;

namespace Servo.WPF
{
    /// <summary>
    /// The settings file Servo.ini beside the program, one "key=value" per line, and the log file
    /// Servo.log. The file is read on every Read, so a value written is seen at once and at the
    /// next start.
    /// </summary>
    public static class Ini
    {
        // Replies arrive on the serial thread and log from there too.
        static readonly object fileLock = new object();

        static string IniPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Servo.ini"); } }
        static string LogPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Servo.log"); } }

        /// <summary>
        /// The value saved under key (everything after the first '='), or "" when the key was
        /// never written.
        /// </summary>
        public static string Read(string key)
        {
            lock (fileLock)
            {
                if (!File.Exists(IniPath))
                {
                    return "";
                }
                foreach (string line in File.ReadAllLines(IniPath))
                {
                    if (line.StartsWith(key + "="))
                    {
                        return line.Substring(key.Length + 1);
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Saves value under key, replacing the line of that key or adding one.
        /// </summary>
        public static void Write(string key, string value)
        {
            lock (fileLock)
            {
                List<string> lines = File.Exists(IniPath) ? new List<string>(File.ReadAllLines(IniPath)) : new List<string>();
                int index = lines.FindIndex(l => l.StartsWith(key + "="));
                if (index < 0)
                {
                    lines.Add(key + "=" + value);
                }
                else
                {
                    lines[index] = key + "=" + value;
                }
                File.WriteAllLines(IniPath, lines);
            }
        }

        /// <summary>
        /// Appends text as one line to Servo.log.
        /// </summary>
        public static void WriteLog(string text)
        {
            lock (fileLock)
            {
                File.AppendAllText(LogPath, text + Environment.NewLine);
            }
        }
    }
}
