using System;
using System.Diagnostics;

namespace SinaBase
{
    /// <summary>
    /// The library's log: one line per message on the debug output, with the time and level.
    /// </summary>
    public static class Logger
    {
        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        public static void Fatal(string message)
        {
            Write("FATAL", message);
        }

        private static void Write(string level, string message)
        {
            Debug.WriteLine(string.Format("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message));
        }
    }
}
