using AlohaSatelliteListener.Services;

namespace AlohaSatelliteListener.Logging
{
    internal interface ILogging
    {
        /// <summary>
        /// Receives the backend logs adapter and debug flag from the caller.
        /// </summary>
        void SetUp(string sellemexDir, ILogsService logsAdapter, bool debug);
    }
}
