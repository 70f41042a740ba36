/*
 * Read-only contract for the listener's settings: typed getters for tenders to intercept, item and
 * screen ids, timeouts, polling, debug flags and overlay geometry, plus the whole configuration as
 * string pairs.
 */
using System.Collections.Generic;

namespace AlohaSatelliteListener.DBAdapters
{
    internal interface IConfigAdapter : IDatabaseAdapter
    {
        List<int> GetTendersToIntercept();

        int GetDeclineItemId();
        int GetNewOrderScreenId();
        int GetFohPollingFrequency();
        bool GetDebug();
        bool GetDBTracing();
        int GetOrderModeId();
        int GetFohWorkTimeout();
        int GetOverlayTimeout();
        int GetOverlayX();
        int GetOverlayY();
        int GetOverlayHeight();
        int GetOverlayWidth();
        int GetOverlayIdWidth();
        bool GetOverlayShowTenderName();

        IDictionary<string, string> GetAllConfig();
    }
}
