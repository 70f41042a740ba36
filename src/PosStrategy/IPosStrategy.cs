using System;
using Interop.AlohaFOHLib;
using AlohaSatelliteListener.Models;

namespace AlohaSatelliteListener.PosStrategy
{
    /// <summary>
    /// The quick-service or table-service way of working on checks.
    /// </summary>
    internal interface IPosStrategy
    {
        void CloseCheckAndTable(Payment pmt, int tableID);
        void AdjustPayment(Payment pmt, IberObject payment, int tableID);
        IDisposable ReturnToCheckWhenDone(int CheckId, int ScreenId);
        void HandleLockOrder(int tableID);
        void HandleUnlockOrder(int tableID);
    }
}
