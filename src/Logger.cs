/*
 * Writes timestamped, level-tagged log lines to one last_error.txt file inside a configured
 * directory. The level methods and Exception build their text with string.Format and pass it to
 * LogMessage. LogMessage drops messages below Level, then appends the line, or overwrites the file
 * when TruncateOnWrite is set. If that write fails, it falls back to a Sellemex folder under the
 * user's Personal folder, and a failure there is silently ignored.
 */
using System;
using System.IO;

namespace AlohaSatelliteListener
{
    class Logger
    {
        private string sellemexDir;
        private bool truncateOnWrite;
        private LogLevel level;
        private bool dbTracing;

        /// <summary>
        /// LogMessage compares levels by their declaration order, so DEBUG is the lowest and ERROR
        /// the highest.
        /// </summary>
        internal enum LogLevel { DEBUG, INFO, WARN, ERROR };

        internal Logger(string SellemexDir)
        {
            sellemexDir = SellemexDir;
            TruncateOnWrite = false;
        }
        internal bool TruncateOnWrite { private get => truncateOnWrite; set => truncateOnWrite = value; }
        /// <summary>
        /// Until it is set, this stays DEBUG, the enum's default value, so every message is
        /// written.
        /// </summary>
        internal LogLevel Level { get => level; set => level = value; }
        internal bool DBTracing { get => dbTracing; set => dbTracing = value; }

        internal void Debug(string message, params object[] args)
        {
            LogMessage(LogLevel.DEBUG, string.Format(message, args));
        }
        internal void Info(string message, params object[] args)
        {
            LogMessage(LogLevel.INFO, string.Format(message, args));
        }
        internal void Warn(string message, params object[] args)
        {
            LogMessage(LogLevel.WARN, string.Format(message, args));
        }
        internal void Error(string message, params object[] args)
        {
            LogMessage(LogLevel.ERROR, string.Format(message, args));
        }
        internal void Exception(System.Exception e, string message, params object[] args)
        {
            LogMessage(LogLevel.ERROR, (string.Format(message, args)
                                        + "\nException: " + e.GetType().Name
                                        + "\n" + e.Message
                                        + "\nStacktrace:\n" + e.StackTrace));
        }

        private void LogMessage(LogLevel level, string message)
        {
            // A null directory turns the logger off: nothing is written, not even to the fallback
            // folder.
            if (sellemexDir == null)
            {
                return;
            }

            // The path is plain concatenation, so the directory must end with a separator:
            // "Logs\\" gives "Logs\\last_error.txt".
            string logFile = sellemexDir + "last_error.txt";
            // Each line reads [UTC round-trip timestamp][machine name][LEVEL] message.
            string messageString = string.Format("[{0}][{1}][{2}] {3}\n",
                DateTime.UtcNow.ToString("o"),
                Environment.MachineName,
                level.ToString(), 
                message);

            try
            {
                if (!Directory.Exists(sellemexDir))
                {
                    Directory.CreateDirectory(sellemexDir);
                }
                // A message is kept when its level is at or above Level. With Level set to WARN,
                // Info is dropped while Warn and Error are written.
                if (level >= this.level)
                {
                    if (TruncateOnWrite)
                    {
                        File.WriteAllText(logFile, messageString);
                    }
                    else
                    {
                        File.AppendAllText(logFile, messageString);
                    }
                }
            }
            catch (System.Exception e)
            {
                try
                {    //Try to write to the user's documents directory
                    string sellemexDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) 
                        + "\\" + "Sellemex\\";
                    if (!Directory.Exists(sellemexDir))
                    {
                        Directory.CreateDirectory(sellemexDir);
                    }
                    string log = sellemexDir + "last_error.txt";
                    // The fallback always overwrites, whatever TruncateOnWrite says, and adds the
                    // write failure's details after a blank line.
                    File.WriteAllText(log, messageString + "\n\n" + e.ToString());
                }
                catch { }
            }
        }
    }
}
