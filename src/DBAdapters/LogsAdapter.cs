/*
 * Writes log rows into the foh_logs table through the inherited query helper, building a
 * parameterized INSERT whose column list and placeholders both come from one parameter array.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using AlohaSatelliteListener.Logging;

namespace AlohaSatelliteListener.DBAdapters
{
    internal class LogsAdapter : DatabaseAdapter, ILogsAdapter
    {
        internal LogsAdapter(string dbPath) : base(dbPath) {}

        public string DbPath { set { dbPath = value; } }
        /// <summary>
        /// The setter discards its value, so this adapter ignores the SQL-logging switch.
        /// </summary>
        public bool LogsAllSql { set { } }

        public void InsertLog(string level, string content)
        {
            var parameters = new[]
            {
                new SQLiteParameter("@level", level),
                new SQLiteParameter("@content", content)
            };

            // Column names are the parameter names without '@' (level, content) and each gets a
            // '?' placeholder, so the array order fixes both lists.
            var param_keys = parameters.Select(param => param.ParameterName.TrimStart('@')).ToArray();
            var param_values = parameters.Select(param => "?").ToArray();

            var query = $" INSERT INTO foh_logs " +
                        $" ( {string.Join(", ", param_keys)} ) " +
                        $" VALUES ( {string.Join(", ", param_values)} ) ";

            try
            {
                ExecuteNonQuery(query, parameters);
            }
            catch
            {
                // Do not throw exceptions for logging.
            }
        }
    }
}
