/*
 * Reads an employee's pending messages from the backend and deletes the ones already shown. Both
 * operations throw NotEnabledException unless the service is enabled and host, username and
 * password are all non-null.
 */
using System.Collections.Generic;
using System.Linq;
using AlohaSatelliteListener.Models;
using log4net;
using AlohaSatelliteListener.Clients.TerminalApi;
using AlohaSatelliteListener.Exceptions;

namespace AlohaSatelliteListener.Services.TerminalApi
{
    class TerminalApiMessagesService : IMessagesService
    {
        private readonly ILog logger = LogManager.GetLogger(typeof(TerminalApiMessagesService));

        /// <summary>
        /// Only null counts as missing, so empty strings still pass this check.
        /// </summary>
        private bool ready => Enabled && BackendHost != null && Username != null && Password != null;

        public bool Enabled { get; set; } = false;
        public string BackendHost { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }


        public IEnumerable<EmployeeNotification> GetPendingMessages(int employeeId)
        {
            if (!ready)
                throw new NotEnabledException();

            var terminalApiClient = new TerminalApiClient(BackendHost, Username, Password, Constants.HttpTimeout);
            var resp = terminalApiClient.GetMessages(employeeId);
            // The request has already completed here, but the Select is lazy, so each notification
            // is built only when the caller enumerates the result.
            return resp.Messages.Select(x => x.ToEmployeeNotification(employeeId));
        }

        public void DeleteDisplayedMessages(IEnumerable<EmployeeNotification> messages)
        {
            if (!ready)
                throw new NotEnabledException();

            var terminalApiClient = new TerminalApiClient(BackendHost, Username, Password, Constants.HttpTimeout);

            // Sends one delete request per message over the same client. If a request throws
            // partway through, earlier messages stay deleted and later ones are left pending.
            foreach (var msg in messages)
            {
                terminalApiClient.DeleteMessage(msg.EmployeeId, msg.MessageId);
            }
        }

    }
}
