/*
 * Loads the agent configuration from the backend on first request and keeps it in memory. Setting
 * Enabled to false clears that cached copy. GetConfiguration itself never checks Enabled, so it
 * fetches whether or not the service is enabled.
 */
using AlohaSatelliteListener.Clients.TerminalApi;
using log4net;
using System;

namespace AlohaSatelliteListener.Services.TerminalApi
{
    class TerminalApiConfigService : IConfigService
    {
        private readonly ILog logger = LogManager.GetLogger(typeof(TerminalApiConfigService));

        private bool enabled = false;
        private IAgentConfig cachedConfig = null;

        public bool Enabled
        {
            get => enabled;
            set
            {
                // Dropping the cache on disable means that after re-enabling, the next
                // GetConfiguration fetches fresh settings. Changing the host or credentials alone
                // does not clear the cache.
                if (!value)
                    cachedConfig = null;
                enabled = value;
            }
        }

        public string BackendHost { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public override string ToString() {
            try {
                // Any failure, including the remote fetch, becomes a fixed message, so logging
                // this service does not throw.
                return GetConfiguration().ToString();
            } catch {
                return "Exception getting config.";
            }
        }

        public IAgentConfig GetConfiguration()
        {
            // A null result from GetConfig is not remembered and triggers another fetch on the
            // next call. An exception propagates and leaves the cache empty.
            if (cachedConfig == null)
            {
                var terminalApiClient = new TerminalApiClient(BackendHost, Username, Password, Constants.HttpTimeout);
                cachedConfig = terminalApiClient.GetConfig();
            }
            return cachedConfig;
        }
    }

}
