/*
 * Base contract for adapters: write-only database path and SQL-logging flag.
 */
namespace AlohaSatelliteListener.DBAdapters
{
    internal interface IDatabaseAdapter
    {
        string DbPath { set; }
        bool LogsAllSql { set; }
    }
}
