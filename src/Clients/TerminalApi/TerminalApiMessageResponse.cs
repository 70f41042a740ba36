/*
 * Holds one terminal API message as an id and its text. It can format itself for logging and turn
 * itself into an EmployeeNotification.
 */
using AlohaSatelliteListener.Models;
using Newtonsoft.Json;

namespace AlohaSatelliteListener.Clients.TerminalApi
{
    class TerminalApiMessageResponse
    {
        [JsonProperty("id")]
        public string MessageId { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();

            sb.AppendLine("TerminalApiMessageResponse:");
            sb.AppendFormat("\tMessageId: {0}{1}", MessageId, System.Environment.NewLine);
            sb.AppendFormat("\tMessage: {0}{1}", Message, System.Environment.NewLine);

            return sb.ToString();
        }

        /// <summary>
        /// The employee id is not part of the payload, so the caller supplies it;
        /// GetPendingMessages passes the employee id it queried with.
        /// </summary>
        public EmployeeNotification ToEmployeeNotification(int EmployeeId) => new EmployeeNotification(MessageId, EmployeeId, Message);
    }
}
