/*
 * Sends a heartbeat through a new client on each try. A WebException is retried by recursion until
 * the attempts are used up, and any other exception ends the call with false right away.
 */
using AlohaSatelliteListener.Clients.TerminalApi;
using log4net;
using System.Net;

namespace AlohaSatelliteListener.Services.TerminalApi
{
    class TerminalApiHeartbeatService : IHeartbeatService
    {
        private readonly ILog logger = LogManager.GetLogger(typeof(TerminalApiHeartbeatService));

        public string BackendHost { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public bool Heartbeat(int attempts)
        {
            // This is the base case. With attempts = 3, repeated WebExceptions recurse through 2,
            // 1 and then 0, which returns false, so at most three requests are made.
            if (attempts <= 0)
                return false;

            try
            {
                TerminalApiClient terminalApiClient = new TerminalApiClient(BackendHost, Username, Password, Constants.HttpTimeout);
                terminalApiClient.Heartbeat();
                if (Constants.DebugHeartbeats)
                    logger.Debug("Heartbeat OK");
                return true; // success
            }
            catch (WebException e)
            {
                if (Constants.DebugHeartbeats)
                    logger.DebugFormat("Heartbeat to hostname \"{0}\" fail, {1} attempts left: {2}", BackendHost, attempts - 1, e);

                // The retry runs immediately, with no delay between attempts.
                return Heartbeat(attempts - 1);
            }
            catch (System.Exception e)
            {
                logger.ErrorFormat("Unexpected exception while heartbeating hostname \"{0}\": {1}", BackendHost, e);

                return false; // problem that cannot be cured by just trying again somehow
            }
        }
    }
}
