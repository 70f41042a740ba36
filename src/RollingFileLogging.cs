/*
 * Configures log4net on its first call only, writing to a size-rolled file named for this terminal
 * inside sellemexDir, which it creates if needed, and sets every repository's threshold to Debug
 * or Info.
 */
using log4net;
using log4net.Config;
using System.IO;

namespace AlohaSatelliteListener
{
    static class RollingFileLogging
    {
        /// <summary>
        /// Once set, later SetUp calls return at once, so their arguments, debug included, are
        /// ignored.
        /// </summary>
        private static bool hasBeenSetUp = false;
        internal static void SetUp(string sellemexDir, bool debug)
        {
            if (hasBeenSetUp)
            {
                // Nothing to do
                return;
            }

            if (!Directory.Exists(sellemexDir))
            {
                Directory.CreateDirectory(sellemexDir);
            }
            var layout = new log4net.Layout.PatternLayout("[%date][%logger][%-5level] %message%newline%exception");
            layout.ActivateOptions();
            // Each file rolls at 1MB and ten backups are kept, so about 11MB of logs at most exist
            // per terminal.
            var rollingFileAppender = new log4net.Appender.RollingFileAppender()
            {
                File = Path.Combine(sellemexDir, $"log_term{Constants.MyTermId}.txt"),
                AppendToFile = true,
                RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "1MB",
                MaxSizeRollBackups = 10,
                Layout = layout,
            };
            
            rollingFileAppender.ActivateOptions();
            BasicConfigurator.Configure(rollingFileAppender);
            foreach (var repo in LogManager.GetAllRepositories())
            {
                repo.Threshold = (debug) ? log4net.Core.Level.Debug : log4net.Core.Level.Info;
            }
            hasBeenSetUp = true;
        }
    }
}
