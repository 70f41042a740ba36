/*
 * Performs check and table operations on the POS through the Iber interop objects from the clients
 * factory. Closing a check and adjusting a payment both run inside the disposable from
 * lockAndUnlockCheck. That method calls BeginGetCheck first unless the payment's table is already
 * in lockedTables. After a check is closed, its table is closed only when the lookup of the
 * table's checks fails with E_FAIL. ReturnToCheckWhenDone returns a disposable that switches the
 * screen to the check and refreshes the display when disposed.
 */
using Interop.AlohaFOHLib;
using log4net;
using System;
using System.Linq;
using AlohaSatelliteListener.Clients;
using AlohaSatelliteListener.Models;
using AlohaSatelliteListener.Services;
using System.Runtime.InteropServices;

namespace AlohaSatelliteListener.PosStrategy
{
    class TsStrategy : BaseStrategy, IPosStrategy
    {
        ILog logger = LogManager.GetLogger(typeof(TsStrategy));

        internal TsStrategy(IIberClientsFactory clients, IPaymentsService paymentsService) : base(clients, paymentsService) { }

        public void CloseCheckAndTable(Payment pmt, int tableID)
        {
            // The check is closed while locked; the lock's disposable runs before any table
            // handling below.
            using (lockAndUnlockCheck(pmt, clients))
            {
                logger.DebugFormat("Calling `CloseCheck` on check {0}", pmt.CheckId);
                clients.IberFuncs<IIberFuncs>().CloseCheck(pmt.TermId, pmt.CheckId);
            }

            // A tableID of zero or less skips table handling entirely.
            if (tableID > 0)
            {
                // Close table if appropriate
                try
                {
                    // If the lookup succeeds, the table still has checks and stays open. An empty
                    // lookup result makes First throw InvalidOperationException, which the
                    // COMException handler does not catch.
                    var checks = clients.IberDepot().FindObjectFromId(Constants.ALOHA_INTERNAL_TABLES, tableID).First().GetEnum(Constants.ALOHA_INTERNAL_TABLES_CHECKS);
                    logger.DebugFormat("Table {0} still has {1} checks open. Not closing table.", tableID, checks.Count);
                }
                catch (COMException exc)
                {
                    // Any other COM error is logged and the table stays open.
                    if (exc.Message.Contains("E_FAIL"))
                    {
                        // Thrown when the table has no checks attached.
                        logger.DebugFormat("Closing table {0} with no open checks", tableID);
                        clients.IberFuncs<IIberFuncs>().CloseTable(pmt.TermId, tableID);
                    }
                    else
                    {
                        // Something else went wrong while looking up the table's check enum.
                        logger.Error(String.Format("Unexpected exception while getting check count on table {0}", tableID), exc);
                    }
                }
            }
        }

        /// <summary>
        /// Decides by pmt.TableId whether to lock, and returns a disposable that releases the lock,
        /// if any, when disposed.
        /// </summary>
        private IDisposable lockAndUnlockCheck(Payment pmt, IIberClientsFactory clients)
        {
            // The table may have already been lockd in `checkTableIdLookupAndTabRowLock`.
            // In that case return an empty Disposable that does not unlock the check.
            if (lockedTables.Contains(pmt.TableId))
            {
                logger.DebugFormat("Table already locked for {0}", pmt);
                // This disposable does nothing, so the existing lock is left for whoever took it.
                return new Disposable(() => { });
            }
            else
            {
                logger.DebugFormat("Locking check {0} with `BeginGetCheck`", pmt.CheckId);
                clients.IberFuncs<IIberFuncs12>().BeginGetCheck(Constants.MyTermId, pmt.CheckId);

                // Return a Disposable that unlocks the check.
                return new Disposable(() =>
                {
                    // Whether to unlock is decided again when the disposable runs; if the table is
                    // not in lockedTables then, only a debug line is written.
                    if (lockedTables.Contains(pmt.TableId))
                    {
                        logger.DebugFormat("Unlocking check {0} with `EndGetCheck`", pmt.CheckId);
                        clients.IberFuncs<IIberFuncs12>().EndGetCheck(Constants.MyTermId);
                    }
                    else
                    {
                        logger.DebugFormat("Table already unlocked for {0}", pmt);
                    }
                });
            }
        }

        public void AdjustPayment(Payment pmt, IberObject payment, int tableID)
        {
            // The base class's adjustPayment runs between locking and unlocking the check.
            using (lockAndUnlockCheck(pmt, clients))
            {
                adjustPayment(pmt, payment, tableID);
            }
        }

        public IDisposable ReturnToCheckWhenDone(int CheckId, int ScreenId)
        {
            return new Disposable(() => {
                // When the id is in lockedTables the screen switch is skipped, but the display
                // refresh below still runs.
                if (!lockedTables.Contains(CheckId))
                {
                    var funcs = clients.IberFuncs<IIberFuncs22>();
                    // IberFuncs returns null here when the IIberFuncs22 interface is not
                    // available; the switch is then only logged.
                    if (funcs != null)
                    {
                        logger.DebugFormat("SwitchAndDisplayFOHScreen to check {0}", CheckId);
                        funcs.SwitchAndDisplayFOHScreen(Constants.MyTermId, CheckId, 0);
                    } else
                    {
                        logger.Debug("Unable to SwitchAndDisplayFOHScreen: No support for IIberFuncs22.");
                    }
                }

                // The refresh runs in every case, whether or not the screen was switched.
                clients.IberFuncs<IIberFuncs>().RefreshCheckDisplay();
            });
        }
    }
}
