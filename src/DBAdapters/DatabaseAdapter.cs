/*
 * Base for the SQLite adapters: it holds the database file path, builds the connection string from
 * it, and offers two helpers that subclasses call with parameterized SQL. ExecuteNonQuery opens
 * and closes its own connection on each call, while ExecuteReader hands its connection to the
 * returned reader, which the caller must dispose. Both throw FileNotFoundException when the file
 * is missing, before any connection is opened.
 */
using AlohaSatelliteListener.Models;
using log4net;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace AlohaSatelliteListener.DBAdapters
{
    internal abstract class DatabaseAdapter
    {
        internal static readonly string DATE_FORMAT_STRING = "yyyy-MM-dd HH:mm:ss.ffffff";
        /// <summary>
        /// Parse formats for stored timestamps, tried in order from seven fractional-second digits
        /// down to none; writes use DATE_FORMAT_STRING with six digits, and values with fewer
        /// digits still parse.
        /// </summary>
        internal static readonly List<string> DATE_FORMAT_STRINGS = new List<string>()
        {
            "yyyy-MM-dd HH:mm:ss.fffffff",
            DATE_FORMAT_STRING,
            "yyyy-MM-dd HH:mm:ss.fffff",
            "yyyy-MM-dd HH:mm:ss.ffff",
            "yyyy-MM-dd HH:mm:ss.fff",
            "yyyy-MM-dd HH:mm:ss.ff",
            "yyyy-MM-dd HH:mm:ss.f",
            "yyyy-MM-dd HH:mm:ss",
        };

        protected string dbPath;
        protected ILog logger = LogManager.GetLogger(typeof(DatabaseAdapter));
        internal DatabaseAdapter(string dbPath)
        {
            this.dbPath = dbPath;
        }

        protected void TraceEventHandler(object sender, System.Data.SQLite.TraceEventArgs args)
        {
            logger.Debug(args.Statement);
        }

        protected string ConnectionString
        {
            get
            {
                return "Data Source=" + this.dbPath;
            }
        }

        protected void ExecuteNonQuery(string commandString, SQLiteParameter[] parameters)
        {
            if (!File.Exists(dbPath))
            {
                throw new FileNotFoundException();
            }
            using (var connection = new SQLiteConnection(ConnectionString).OpenAndReturn())
            {
                // Statement tracing is attached only when the repository threshold is exactly All,
                // which is neither of the two levels RollingFileLogging.SetUp assigns.
                if (logger.Logger.Repository.Threshold == log4net.Core.Level.All)
                {
                    connection.Trace += new SQLiteTraceEventHandler(TraceEventHandler);
                }
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = commandString;
                    command.Parameters.AddRange(parameters);
                    command.ExecuteNonQuery();
                }
            }
        }

        protected SQLiteDataReader ExecuteReader(string commandString, params SQLiteParameter[] parameters)
        {
            if (!File.Exists(dbPath))
            {
                throw new FileNotFoundException();
            }
            var connection = new SQLiteConnection(ConnectionString).OpenAndReturn();
            if (logger.Logger.Repository.Threshold == log4net.Core.Level.All)
            {
                connection.Trace += new SQLiteTraceEventHandler(TraceEventHandler);
            }
            var command = connection.CreateCommand();
            command.CommandText = commandString;
            command.Parameters.AddRange(parameters);
            try
            {
                // CloseConnection ties the connection's lifetime to the reader, so disposing the
                // reader, as the callers' using blocks do, also closes the connection.
                return command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
            }
            catch
            {
                // No reader owns the connection yet, so it is closed here.
                command.Dispose();
                connection.Dispose();
                throw;
            }
        }
    }
}
