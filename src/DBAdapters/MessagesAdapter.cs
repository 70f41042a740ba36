/*
 * Reads and deletes rows of employee_notifications. GetPendingMessages returns one employee's
 * notifications, oldest sent_at first. DeleteDisplayedMessages removes a given set of them by id.
 * Both log and swallow any exception, so a failure yields an empty or partial list, or no
 * deletion, rather than an error to the caller.
 */
using AlohaSatelliteListener.Models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace AlohaSatelliteListener.DBAdapters
{
    class MessagesAdapter : DatabaseAdapter
    {
        internal MessagesAdapter(string dbPath) : base(dbPath) {}

        internal IEnumerable<EmployeeNotification> GetPendingMessages(int employeeId)
        {
            const string commandString = " SELECT id, employee_id, message " +
                " FROM employee_notifications " +
                " WHERE employee_id = @employee_id " +
                " ORDER BY sent_at ASC;";
            List<EmployeeNotification> messages = new List<EmployeeNotification>();
            try {
                using(var reader = ExecuteReader(commandString, new SQLiteParameter("@employee_id", employeeId)))
                {
                    while(reader.Read())
                    {
                        // Reader columns follow the SELECT order: id, employee_id, message.
                        messages.Add(new EmployeeNotification(reader.GetString(0), reader.GetInt32(1), reader.GetString(2)));
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error("Unable to select all EmployeeNotifications.", exception);
            }
            return messages;
        }

        internal void DeleteDisplayedMessages(IEnumerable<EmployeeNotification> messages)
        {
            try
            {
                var sqlParams = new List<SQLiteParameter>();
                var paramsPlaceholders = new List<string>();
                int paramIndex = 0;
                string paramName;
                // One numbered parameter per message keeps the ids out of the SQL text; three
                // messages give IN (@message0,@message1,@message2). An empty input leaves the IN
                // list empty, and any resulting error is logged by the catch below.
                foreach (EmployeeNotification message in messages)
                {
                    paramName = $"@message{paramIndex++}";
                    sqlParams.Add(new SQLiteParameter(paramName, message.MessageId));
                    paramsPlaceholders.Add(paramName);
                }
                string commandString = "DELETE FROM employee_notifications WHERE id in (" + string.Join(",", paramsPlaceholders.ToArray()) + ")";
                this.ExecuteNonQuery(commandString, sqlParams.ToArray());
            }
            catch(Exception exception)
            {
                logger.Error($"Exception in MessagesAdapter.DeleteDisplayedMessages", exception);
            }
        }
    }
}
