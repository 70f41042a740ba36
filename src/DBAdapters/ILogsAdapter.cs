/*
 * Contract for persisting one log entry as a level and its text.
 */
namespace AlohaSatelliteListener.DBAdapters
{
    internal interface ILogsAdapter : IDatabaseAdapter
    {
        void InsertLog(string level, string content);
    }
}
