/*
 * Writes log lines to a file, one append per call, and only while the given switch returns true.
 * Each line holds the local time, a level and the text. Writes through one instance are serialized
 * by a lock, and a failing write is dropped without raising.
 */
using System;
using System.IO;

namespace belreren
{
    /// <summary>
    /// Appends time-stamped lines to the log file while logging is switched on in the settings.
    /// </summary>
    public class Logger
    {
        private readonly object _sync = new object();
        private readonly Func<bool> _isEnabled;

        public Logger(string filePath, Func<bool> isEnabled)
        {
            FilePath = filePath;
            _isEnabled = isEnabled;
        }

        public string FilePath { get; set; }

        public void Write(string text) => Append("INFO", text);
        public void Info(string text) => Append("INFO", text);
        public void Debug(string text) => Append("DEBUG", text);
        public void Error(string text) => Append("ERROR", text);

        private void Append(string level, string text)
        {
            // The switch is asked on every call, so turning logging on or off takes effect from
            // the next line.
            if (!_isEnabled()) return;
            // The lock keeps two threads writing through this logger from mixing their lines.
            lock (_sync)
            {
                try
                {
                    File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {text}{Environment.NewLine}");
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
