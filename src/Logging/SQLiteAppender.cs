/*
 * log4net appender that renders each event with its configured layout and hands the text to a logs
 * adapter on a thread-pool thread, keeping database writes off the caller's thread.
 */
using log4net.Appender;
using log4net.Core;
using System.IO;
using System.Threading;
using AlohaSatelliteListener.DBAdapters;
using AlohaSatelliteListener.Models;

namespace AlohaSatelliteListener.Logging
{
    internal class SQLiteAppender : AppenderSkeleton
    {
        private ILogsAdapter logsAdapter;

        internal SQLiteAppender(ILogsAdapter logsAdapter)
        {
            this.logsAdapter = logsAdapter;
        }

        protected override bool RequiresLayout { get { return true; } }

        protected override void Append(LoggingEvent loggingEvent)
        {
            var writer = new StringWriter();
            Layout.Format(writer, loggingEvent);

            // Formatting finishes before queuing; the insert is not awaited, so Append returns at
            // once.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                logsAdapter.InsertLog(loggingEvent.Level.DisplayName, writer.ToString());
            });
        }
    }
}
