using AlohaSatelliteListener.Services;

namespace AlohaSatelliteListener.Logging
{
    internal interface ILogging
    {
        /// <summary>
        /// Receives the backend logs service and debug flag from the caller.
        /// </summary>
        void SetUp(string sellemexDir, ILogsService logsService, bool debug);
    }
}
