/*
 * Forwards a log entry to the backend only when the service is enabled and all three connection
 * settings are non-null. Otherwise the entry is silently dropped.
 */
using AlohaSatelliteListener.Clients.TerminalApi;

namespace AlohaSatelliteListener.Services.TerminalApi
{
    class TerminalApiLogService : ILogsService
    {
        /// <summary>
        /// Only null counts as missing, so an empty host or username still passes.
        /// </summary>
        private bool ready => Enabled && BackendHost != null && Username != null && Password != null;

        public bool Enabled { get; set; } = false;
        public string BackendHost { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public void InsertLog(string level, string content)
        {
            // Unlike the messages and payments services, this returns instead of throwing
            // NotEnabledException.
            if (!ready)
                return;

            var terminalApiClient = new TerminalApiClient(BackendHost, Username, Password, Constants.HttpTimeout);
            // Any exception from SendLog propagates to the caller.
            terminalApiClient.SendLog(level, content);
        }
    }
}
