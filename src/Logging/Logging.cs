/*
 * Configures log4net once per process with two sinks. The first is a size-rolling file in the
 * given directory. The second is an appender that sends each formatted event to a logs service
 * from a thread-pool thread. A static lock and flag guard SetUp: the first call builds the
 * appenders, and later calls only switch the root level between Debug and Info when the debug flag
 * differs. The terminal id appears in the log file name and, through the "terminal" global
 * property, in each forwarded message.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Core;
using log4net.Config;
using AlohaSatelliteListener.Services;
using System.Threading;
using System.Diagnostics;

namespace AlohaSatelliteListener.Logging
{
    class Logging : ILogging
    {
        /// <summary>
        /// These fields are static, so the once-only setup holds across all Logging instances.
        /// </summary>
        private static bool hasBeenSetUp = false;
        private static object hasBeenSetUpLock = new object();
        private static bool lastSetUpDebug;

        /// <summary>
        /// Sets the root logger's level and raises ConfigurationChanged so that repository
        /// listeners are told of the change.
        /// </summary>
        private void SetLogLevel(Level loglevel)
        {
            var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository();
            hierarchy.Root.Level = loglevel;
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
        }

        public void SetUp(string sellemexDir, ILogsService logsService, bool debug)
        {
            var newLevel = debug ? Level.Debug : Level.Info;
            lock (hasBeenSetUpLock)
            {
                // Repeat calls return here without touching the appenders, so the directory and
                // logs service from the first call stay in effect.
                if (hasBeenSetUp)
                {
                    if (debug != lastSetUpDebug)
                    {
                        SetLogLevel(newLevel);
                        lastSetUpDebug = debug;
                    }
                    return;
                }
                if (Constants.DebugLog4Net)
                {
                    log4net.Util.LogLog.InternalDebugging = true;
                    // Internal log4net diagnostics go to a per-terminal text file under a
                    // subfolder of the temp directory.
                    var traceFile = Path.Combine(Path.Combine(Path.GetTempPath(), "pa"), String.Format("dump_term{0}.txt", Constants.MyTermId));
                    Trace.Listeners.Add(new TextWriterTraceListener(traceFile));
                }

                log4net.GlobalContext.Properties["terminal"] = Constants.MyTermId;
                // The directory must exist before the rolling appender opens its file.
                if (!Directory.Exists(sellemexDir))
                {
                    Directory.CreateDirectory(sellemexDir);
                }

                // File Appender
                PatternLayout layout = new PatternLayout("[%date][%logger][%-5level] %message%newline%exception");
                // log4net components take effect only after ActivateOptions, so each one is
                // activated before use.
                layout.ActivateOptions();
                FileAppender.ExclusiveLock lockModelExclusive = new FileAppender.ExclusiveLock();
                lockModelExclusive.ActivateOptions();
                // Rolls by size: once the file passes 1MB it is rolled, and at most 10 backups are
                // kept, so about 11MB per terminal.
                RollingFileAppender roller = new RollingFileAppender()
                {
                    File = Path.Combine(sellemexDir, String.Format("log_term{0}.txt", Constants.MyTermId)),
                    AppendToFile = true,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaximumFileSize = "1MB",
                    MaxSizeRollBackups = 10,
                    Layout = layout,
                    LockingModel = lockModelExclusive
                };
                roller.ActivateOptions();
                // Log service Appender
                var logAppender = new LogServiceAppender(logsService);
                logAppender.Layout = new PatternLayout("[FOH term %property{terminal}][%logger] %exception%message");
                logAppender.ActivateOptions();

                // Attaches both appenders to the root logger.
                BasicConfigurator.Configure(roller, logAppender);

                SetLogLevel(newLevel);
                // The flag is set last, inside the lock, so a concurrent caller waits until
                // configuration has finished.
                hasBeenSetUp = true;
                lastSetUpDebug = debug;
            }
        }
    }

    /// <summary>
    /// Appends a log entry using the logs service.
    /// </summary>
    class LogServiceAppender : AppenderSkeleton
    {
        ILogsService logsService;

        /// <summary>
        /// Append formats through Layout, so log4net must refuse to run this appender without one.
        /// </summary>
        protected override bool RequiresLayout { get { return true; } }

        internal LogServiceAppender(ILogsService logsService) : base()
        {
            this.logsService = logsService;
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // The event is formatted on the logging thread; only the service call is deferred to
            // the thread pool.
            StringWriter stringWriter = new StringWriter();
            base.Layout.Format(stringWriter, loggingEvent);
            ThreadPool.QueueUserWorkItem((_) =>
            {
                logsService.InsertLog(loggingEvent.Level.DisplayName, stringWriter.ToString());
            });
        }
    }
}
