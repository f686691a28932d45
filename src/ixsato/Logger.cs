/*
 * Single shared logger that writes each message to the console and to a file in the temp folder.
 * Each line carries a timestamp and the seconds since the previous message. The constructor
 * deletes any existing file, so each run starts with an empty log.
 */
using System;
using System.IO;

namespace ixsato
{
    public sealed class Logger
    {
        private static readonly Logger _instance = new Logger();
        public static Logger Instance => _instance;

        private DateTime _lastLogTime;
        private readonly string _logFilePath;

        private Logger()
        {
            _lastLogTime = DateTime.Now;
            _logFilePath = Path.Combine(Path.GetTempPath(), "galririo-beldavio-startup.txt");

            // Clear the log file on startup
            if (File.Exists(_logFilePath))
            {
                File.Delete(_logFilePath);
            }
        }

        public void Log(string message)
        {
            var now = DateTime.Now;
            // The first call measures from when the instance was created; a call 250 ms after the
            // previous one prints "(+0.250s)".
            var diff = now - _lastLogTime;
            _lastLogTime = now;

            var logLine = $"[{now:yyyy-MM-dd HH:mm:ss.fff}] (+{diff.TotalSeconds:F3}s) {message}";

            // Write to the console
            Console.WriteLine(logLine);

            // Append to the log file
            File.AppendAllText(_logFilePath, logLine + Environment.NewLine);
        }
    }
}
