/*
 * Applies payment changes to Aloha checks through the Iber interop interfaces. BaseStrategy tracks
 * locked tables through HandleLockOrder and HandleUnlockOrder. It also reconciles an approved
 * payment with the check, either by adjusting the payment in place or by replacing it and
 * reporting the new id to the payments service. QsStrategy uses the locked set to unlock a table
 * before closing its check and table. It also returns a disposable that refocuses the original
 * check when a block of work ends.
 */
using System;
using System.Collections.Generic;
using Interop.AlohaFOHLib;
using log4net;
using AlohaSatelliteListener.Clients;
using AlohaSatelliteListener.Models;
using AlohaSatelliteListener.Services;

namespace AlohaSatelliteListener.PosStrategy {
    internal abstract class BaseStrategy
    {
        protected IIberClientsFactory clients;
        protected IPaymentsService paymentsService;
        private ILog logger = LogManager.GetLogger(typeof(BaseStrategy));

        /// <summary>
        /// Holds the ids of tables between a lock and an unlock event. Adding an id twice keeps one
        /// entry, and removing an absent id does nothing.
        /// </summary>
        protected HashSet<int> lockedTables = new HashSet<int>();

        internal BaseStrategy(IIberClientsFactory clients, IPaymentsService paymentsService)
        {
            this.clients = clients;
            this.paymentsService = paymentsService;
        }

        // QS is not lenient when we call close-check on locked table, must lock/unlock around calls.
        public void HandleLockOrder(int tableID)
        {
            lockedTables.Add(tableID);
            logger.DebugFormat("Locked table {0}", tableID);
        }

        public void HandleUnlockOrder(int tableID)
        {
            lockedTables.Remove(tableID);
            logger.DebugFormat("Unlocked table {0}", tableID);
        }


        // If we approved a different amount (according to the terminal) than the check has, update it in Aloha.
        // The payment might also not exist on the check - remove it if necessary and add a new payment for actual amount approved.
        protected void adjustPayment(Payment pmt, IberObject iberPayment, int tableID)
        {
            bool isLocked = lockedTables.Contains(tableID);
            
            // Amounts are converted to Aloha's format before either Iber call.
            double approvedAmount = Payment.ConvertIntValueToAloha(pmt.ApprovedAmount);
            double approvedTip = Payment.ConvertIntValueToAloha(pmt.ApprovedTip);
            int tenderId = iberPayment.GetLongVal("TENDER_ID");
            // If the ids don't match had a card swipe.
            if (pmt.TenderId == tenderId) {
                logger.DebugFormat("Adjusting payment on terminal to {0}", pmt);
                // Same tender: the existing payment is adjusted in place on the payment's own
                // terminal.
                clients.IberFuncs<IIberFuncs4>().AdjustPayment(pmt.TermId, pmt.CheckId, pmt.PaymentId, approvedAmount, approvedTip);
            } else {
                logger.DebugFormat("Payment approved with new tenderId, originally {0}. Adding new {1}", tenderId, pmt);
                // The replacement is applied before the old payment is deleted, so if ApplyPayment
                // throws, the old payment is still on the check.
                int newPaymentID = clients.IberFuncs<IIberFuncs>().ApplyPayment(Constants.MyTermId, pmt.CheckId, pmt.TenderId, approvedAmount, approvedTip, null, null, null, null);
                int oldPaymentID = iberPayment.GetLongVal("ID");
                logger.DebugFormat("Deleting old payment {0}, replaced by {1}", oldPaymentID, pmt);
                try {
                    // Deletion is tried twice. If both attempts fail, the old payment stays on the
                    // check and the method carries on.
                    clients.IberFuncs<IIberFuncs4>().DeletePayment(Constants.MyTermId, pmt.CheckId, oldPaymentID);
                } catch {
                    logger.DebugFormat("Retry deleting old payment {0}, replaced by {1}", oldPaymentID, pmt);
                    try {
                        clients.IberFuncs<IIberFuncs4>().DeletePayment(Constants.MyTermId, pmt.CheckId, oldPaymentID);
                    } catch {
                        logger.ErrorFormat("Unable to delete old payment {0}, ignoring.", oldPaymentID);
                    }
                }
                logger.DebugFormat("Updating paymentId to {0} for {1}", newPaymentID, pmt);
                try {
                    // Updating the stored id is also tried twice. If both attempts fail, the new
                    // payment is removed from the check and the error is rethrown, so
                    // pmt.PaymentId keeps the old id.
                    paymentsService.UpdatePaymentId(pmt.Key, newPaymentID);
                } catch {
                    logger.DebugFormat("Retry updating paymentId to {0} for {1}", newPaymentID, pmt);
                    try {
                        paymentsService.UpdatePaymentId(pmt.Key, newPaymentID);
                    } catch {
                        logger.ErrorFormat("Unable to update paymentId {0}. Cannot complete payment, deleting from check {1}", newPaymentID, pmt);
                        clients.IberFuncs<IIberFuncs4>().DeletePayment(Constants.MyTermId, pmt.CheckId, newPaymentID);
                        throw;
                    }
                }
                // Reached only after the service has the new id, so the in-memory payment matches
                // it.
                pmt.PaymentId = newPaymentID;
            }
        }
    }

    // HashSet isn't included in .NET 2.0, so let's make one.
    internal class HashSet<T>
    {
        /// <summary>
        /// Because this class is declared in this namespace, it takes precedence over any
        /// HashSet&lt;T&gt; from the using directives. The bool values are ignored; only whether a
        /// key is present matters.
        /// </summary>
        private Dictionary<T, bool> dictionary = new Dictionary<T, bool>();

        internal void Add(T item)
        {
            dictionary[item] = true;
        }

        internal bool Remove(T item)
        {
            return dictionary.Remove(item);
        }

        internal bool Contains(T item)
        {
            return dictionary.ContainsKey(item);
        }

    }

    internal class QsStrategy : BaseStrategy, IPosStrategy
    {
        private ILog logger = LogManager.GetLogger(typeof(QsStrategy));

        internal QsStrategy(IIberClientsFactory clients, IPaymentsService paymentsService) : base(clients, paymentsService) {}

        // QS thinks CloseCheck and CloseTable after UnlockTable are unlock/lock requests; don't let it.
        public void CloseCheckAndTable(Payment pmt, int tableID)
        {
            try {
                // Only tables recorded as locked are unlocked first. A failing UnlockTable, or a
                // null IIberFuncs22, is logged and the close still goes ahead. The table id stays
                // in lockedTables until HandleUnlockOrder removes it.
                if (lockedTables.Contains(tableID)) {
                    IIberFuncs22 iberFuncs22 = clients.IberFuncs<IIberFuncs22>();
                    if (iberFuncs22 != null) {
                        logger.DebugFormat("Calling `UnlockTable` on table {0}", tableID);
                        iberFuncs22.UnlockTable(Constants.MyTermId, tableID);
                    } else {
                        logger.DebugFormat("Unable to UnlockTable {0}: No support for IIberFuncs22", tableID);
                    }
                }
            } catch (Exception ex) {
                logger.Error(string.Format("Exception in UnlockTable on table {0}", tableID), ex);
            }

            logger.DebugFormat("Calling `CloseCheck` on {0}", pmt);
            // CloseCheck runs before CloseTable, and exceptions from either call reach the caller.
            clients.IberFuncs<IIberFuncs>().CloseCheck(pmt.TermId, pmt.CheckId);
            logger.DebugFormat("Calling `CloseTable` on table {0}", tableID);
            clients.IberFuncs<IIberFuncs>().CloseTable(pmt.TermId, tableID);
        }

        public void AdjustPayment(Payment pmt, IberObject payment , int tableID)
        {
            adjustPayment(pmt, payment, tableID);
        }

        public IDisposable ReturnToCheckWhenDone(int CheckId, int ScreenId)
        {
            logger.DebugFormat("Will return to table {0} when done", CheckId);

            // The checks below run inside the lambda given to Disposable, so they see the focused
            // table and the new order as they are at that later time, not at this call.
            return new Disposable(() => {
                if (CheckId == 0) {
                    logger.Debug("No table was in focus at the start of this block, will not recall any table");
                } else if (CheckId == getCurrentTableId(clients.IberDepot())) {
                    logger.DebugFormat("Already focused on table {0}, will not recall", CheckId);
                    clients.IberFuncs<IIberFuncs>().RefreshCheckDisplay();
                } else if (CheckId == clients.IberFuncs<IIberFuncs6>().GetNewOrder(Constants.MyTermId)) {
                    IIberFuncs22 iberFuncs22 = clients.IberFuncs<IIberFuncs22>();
                    if (iberFuncs22 != null) {
                        iberFuncs22.SwitchAndDisplayFOHScreen(Constants.MyTermId, CheckId, ScreenId);
                    } else {
                        logger.Debug("Unable to SwitchAndDisplayFOHScreen: No support for IIberFuncs22.");
                    }
                } else {
                    logger.DebugFormat("Returning to new order table {0}", CheckId);
                    clients.IberFuncs<IIberFuncs>().RefreshCheckDisplay();
                }
            });
        }

        private int getCurrentTableId(IIberDepot IberDepotClient)
        {
            // Reads CURRENT_TABLE_ID from the first record of the ALOHA_INTERNAL_LOCALSTATE
            // enumeration.
            return IberDepotClient.GetEnum(Constants.ALOHA_INTERNAL_LOCALSTATE).First().GetLongVal("CURRENT_TABLE_ID");
        }
    }
}
