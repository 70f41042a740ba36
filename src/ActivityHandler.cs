/*
 * Connects Aloha front-of-house activity events to a backend that runs terminal-initiated payments
 * over HTTP, and shows employee messages at login. ApplyPayment takes over a payment on a
 * configured tender: it zeroes the payment on the check, records it as NEW through the payments
 * service and starts a background poll. onPaymentsPolled then moves each polled payment through
 * its status states and queues any change to a check as an action. OnClockTick drives everything:
 * it starts heartbeat and poll threads on their timers, runs the queued actions, and turns
 * payment-screen presses into rows. The heartbeat thread switches the integration on or off by
 * queueing InitializeIntegration or DisableIntegration, whose Enabled flags gate the payment,
 * message and order handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Interop.INTERCEPTACTIVITYLib;
using Interop.AlohaFOHLib;
using log4net;
using System.Diagnostics;
using System.Collections;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using AlohaSatelliteListener.Models;
using System.Windows.Forms;
using System.Drawing.Imaging;
using AlohaSatelliteListener.Poller;
using AlohaSatelliteListener.Logging;
using AlohaSatelliteListener.PosStrategy;
using AlohaSatelliteListener.Clients;
using AlohaSatelliteListener.Services;
using AlohaSatelliteListener.Services.TerminalApi;

namespace AlohaSatelliteListener
{
    /// <summary>
    /// COM interop attributes: the Guid fixes the class id, and the ProgId is the registry name
    /// under which a COM host creates this handler. Changing either breaks an existing
    /// registration.
    /// </summary>
    [Guid("54ace2c9-9fea-46a7-8e69-5743aa8e4bee")]
    [ProgId("Omnivore.ActivityIntercept")]
    public class ActivityHandler : InterceptAlohaActivity
    {
        /// <summary>
        /// Its IsDebugEnabled flag is read in several places to decide whether expected 404 errors
        /// from the backend are logged.
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(ActivityHandler));

        /// <summary>
        /// Chosen once in the constructor: QsStrategy when IsTableService() is false, TsStrategy
        /// when true, or null when IIberFuncs11 cannot be obtained. Every step that edits a check
        /// goes through it: adjusting, closing, returning to a check, and locking or unlocking
        /// orders.
        /// </summary>
        private IPosStrategy strategy;

        /// <summary>
        /// Measures time since the last poll attempt. OnClockTick restarts it on each attempt, so
        /// FohPollingFrequency is the minimum gap between attempts, not between completed polls.
        /// </summary>
        private Stopwatch pollingTimer = Stopwatch.StartNew();
        /// <summary>
        /// With a one-second heartbeatPeriod, OnClockTick tries a heartbeat on the first tick after
        /// more than a second has passed. It then restarts this timer, whether or not a thread was
        /// actually started.
        /// </summary>
        private Stopwatch heartbeatTimer = Stopwatch.StartNew();
        private TimeSpan heartbeatPeriod = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Source of the Aloha COM entry points. IberFuncs&lt;T&gt; yields a given funcs interface
        /// version, and callers here test it for null. IberDepot gives the object store for checks,
        /// tables, tenders and local state.
        /// </summary>
        private IIberClientsFactory clients;
        /// <summary>
        /// These four services share the backend host and basic-auth credentials set in
        /// InitializeIntegration, and each Enabled flag gates its own feature. DisableIntegration
        /// clears all four together.
        /// </summary>
        private IConfigService configService;
        private ILogsService logsService;
        private IMessagesService messagesService;
        private IPaymentsService paymentsService;
        private IHeartbeatService heartbeatService;
        /// <summary>
        /// Runs one poll per PollOnce call on pollingThread. InitializeIntegration gives it the
        /// payments service and the handlers it reports polled payments to: the payment screen or
        /// overlay, then onPaymentsPolled.
        /// </summary>
        private IPoller poller;
        /// <summary>
        /// SetUp is called twice: in the constructor with debug on, and again in
        /// InitializeIntegration with the configured debug level.
        /// </summary>
        private ILogging logging;

        /// <summary>
        /// Each field holds at most one background job at a time. The start methods refuse to
        /// create a thread while the previous one is alive, so polls never overlap other polls and
        /// heartbeats never overlap other heartbeats.
        /// </summary>
        private Thread pollingThread;
        private Thread heartbeatThread;

        /// <summary>
        /// Hands work from the poll and heartbeat threads to OnClockTick, which drains this queue
        /// on Aloha's clock-tick call. Work that edits checks through IberFuncs is queued here with
        /// its own exception handler instead of running where it was decided.
        /// </summary>
        private UIThreadActionsQueue uiThreadActions = new UIThreadActionsQueue();

        /// <summary>
        /// Backend host used for heartbeats and all services. When it is null, OnClockTick does
        /// nothing and no heartbeat is sent. It is set from GetAlternateTerminalHost at
        /// construction, or else from the first FileServer call.
        /// </summary>
        private string BackendServer;
        /// <summary>
        /// Basic-auth credentials, loaded lazily by SetApiCredentials on a heartbeat attempt. Both
        /// must be non-null before any heartbeat thread starts.
        /// </summary>
        private string ApiUser;
        private string ApiPass;

        // set to non-null when this Aloha instance is waiting to return focus to a specific
        // check id, and null otherwise
        private int? checkNeedingFocus = null;

        /// <summary>
        /// Public parameterless constructor, the one a COM host calls. It wires the concrete
        /// terminal-API services, the real poller and logging. The backend host comes from
        /// GetAlternateTerminalHost, which stays null in a normal install until FileServer supplies
        /// a name.
        /// </summary>
        public ActivityHandler() : this
        (
            clients: new IberClientsFactory("YOUR_ALOHA_INTERFACE_KEY"),
            configService: new TerminalApiConfigService(),
            logsService: new TerminalApiLogService(),
            messagesService: new TerminalApiMessagesService(),
            paymentsService: new TerminalApiPaymentsService(),
            heartbeatService: new TerminalApiHeartbeatService(),
            poller: new Poller.Poller(),
            logging: new Logging.Logging(),
            backendServer: GetAlternateTerminalHost()
        )
        { }

        /// <summary>
        /// Takes every collaborator as a parameter, so substitutes can be passed in. It only stores
        /// them, picks the strategy, and starts logging with debug on before any configuration is
        /// known.
        /// </summary>
        internal ActivityHandler(
            IIberClientsFactory clients,
            IConfigService configService,
            ILogsService logsService,
            IMessagesService messagesService,
            IPaymentsService paymentsService,
            IHeartbeatService heartbeatService,
            IPoller poller,
            ILogging logging,
            string backendServer
            )
        {
            this.clients = clients;
            this.configService = configService;
            this.logsService = logsService;
            this.messagesService = messagesService;
            this.paymentsService = paymentsService;
            this.heartbeatService = heartbeatService;
            this.poller = poller;
            this.logging = logging;
            BackendServer = backendServer;

            // IIberFuncs11 decides the strategy. If the factory cannot supply it, strategy stays
            // null and the PosStrategy startup check keeps payments disabled. Otherwise
            // IsTableService() picks TsStrategy when true and QsStrategy when false.
            var iFuncs = clients.IberFuncs<IIberFuncs11>();
            strategy = iFuncs == null ? null : !iFuncs.IsTableService() ? new QsStrategy(clients, paymentsService) : new TsStrategy(clients, paymentsService);
            // Logs go under the pa folder of the system temp dir with debug forced on until
            // InitializeIntegration calls SetUp again with config.Debug.
            logging.SetUp(Path.Combine(Constants.SystemTempDir(), "pa"), logsService, true);
        }

        /// <summary>
        /// Returns true only if the JSON file in the Aloha bin directory parses as a
        /// string-to-string object whose username and password are both non-null. A missing bin
        /// directory returns false without logging. A missing file, bad JSON or a missing key
        /// throws inside the try and becomes a logged false.
        /// </summary>
        internal bool SetApiCredentials()
        {
            var configFileBinDir = Constants.AlohaBinDir;
            if (configFileBinDir == null)
            {
                return false;
            }
            var configFilePath = Path.Combine(configFileBinDir, "Omnivore.ActivityIntercept.Config.json");
            try
            {
                var conf = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(configFilePath));
                ApiUser = conf["username"];
                ApiPass = conf["password"];
                // A key present with a JSON null value deserializes to a null string, so both null
                // checks are needed even when the indexer succeeded.
                return (ApiUser != null) && (ApiPass != null);
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Unable to get HTTP credentials from {0}: {1}", configFilePath, ex);
                return false;
            }
        }

        /// <summary>
        /// Picks a backend host without help from Aloha. The custom host constant wins; a
        /// development environment falls back to the loopback address; otherwise null means the
        /// host must come from FileServer. FileServerDown also treats a non-null result as a reason
        /// to stay enabled.
        /// </summary>
        internal static string GetAlternateTerminalHost()
        {
            if (Constants.CustomTerminalApiHost != null)
            {
                return Constants.CustomTerminalApiHost;
            }
            if (Constants.IsDevelopmentEnvironment)
            {
                return "127.0.0.1";
            }
            return null;
        }

        /// <summary>
        /// True once strictly more than msExpiration milliseconds have passed since ModifiedAt,
        /// measured in local time. Example: ModifiedAt 12:00:00.000 with msExpiration 2000 gives
        /// true from 12:00:02.001. A row reinserted for a retry gets a new ModifiedAt, so its
        /// timeout counts from the reinsertion.
        /// </summary>
        private bool isExpired(Payment pmt, int msExpiration)
        {
            return DateTime.Now > pmt.ModifiedAt.AddMilliseconds(msExpiration);
        }

        /// <summary>
        /// Runs on the clock-tick thread for a payment polled as APPROVED_LOCKED and already marked
        /// APPROVED_QUEUED. It first checks the check and payment, reporting any problem as
        /// COMPLETED_ERROR. It then applies the approved values through strategy.AdjustPayment and
        /// marks the row COMPLETED, and finally it may close the check and table. Each stage has
        /// its own catch, so a failure in the closing stage leaves the COMPLETED status in place.
        /// </summary>
        private void handleApprovedPayment(Payment pmt)
        {
            logger.DebugFormat("Handling approved {0}", pmt);
            // Make sure the check is still open, find the payment to adjust it, and
            // make sure the change due amount is large enough to accept the payment
            IberObject currentCheck = null;
            IberObject payment = null;
            var checkOpen = false;
            var enoughBalance = false;
            var foundPayment = false;
            var checkBalance = 0;
            try
            {
                // Any exception from looking up the check, reading its flags or fetching the
                // balance is handled by the catch below, which reports INTERNAL_ERROR.
                currentCheck = clients.IberDepot()
                    .FindObjectFromId(Constants.ALOHA_INTERNAL_CHECKS, pmt.CheckId)
                    .First();
                // GetBoolVal returns an int here: 0 means the CLOSED flag is clear, so the check
                // is still open.
                checkOpen = currentCheck.GetBoolVal("CLOSED") == 0;
                enoughBalance = false;
                foundPayment = false;
                checkBalance = 0;
                payment = null;
                if (checkOpen)
                {
                    checkBalance = Payment.ConvertDoubleValueToSellemex(
                            clients.IberFuncs<IIberFuncs>().GetCheckBalance(Constants.MyTermId, pmt.CheckId)
                    );
                    // Both sides are in the backend's unit after ConvertDoubleValueToSellemex. The
                    // approved amount must fit inside what is still owed, or applying it would
                    // overpay the check.
                    enoughBalance = pmt.ApprovedAmount <= checkBalance;
                    // getPaymentFromCheck returns null when the check no longer holds an entry
                    // with this PaymentId; that case is reported as PAYMENT_NOT_FOUND_ERROR.
                    payment = getPaymentFromCheck(currentCheck, pmt.PaymentId);
                    foundPayment = payment != null;
                }
                // Later assignments overwrite earlier ones, so the priority is closed, then not
                // found, then low balance. Example: a closed check also leaves enoughBalance and
                // foundPayment false, yet reports CHECK_CLOSED_ERROR. An open check whose payment
                // is gone reports PAYMENT_NOT_FOUND_ERROR even if its balance is also short.
                if (!checkOpen || !enoughBalance || !foundPayment)
                {
                    var errorMessage = "";
                    if (!enoughBalance)
                    {
                        errorMessage = Constants.CHECK_PAID_ERROR;
                        logger.ErrorFormat("Check balance (${0}) too low to fit {1}", checkBalance, pmt);
                    }
                    if (!foundPayment)
                    {
                        errorMessage = Constants.PAYMENT_NOT_FOUND_ERROR;
                    }
                    if (!checkOpen)
                    {
                        errorMessage = Constants.CHECK_CLOSED_ERROR;
                    }

                    paymentsService.UpdatePaymentStatus(
                        pmt.Key,
                        Payment.PmtStatus.COMPLETED_ERROR,
                        errorMessage
                    );
                    return;
                }
            }
            catch (Exception ex)
            {
                // Lookup failures end as INTERNAL_ERROR rather than COMPLETED_ERROR.
                // onPaymentsPolled later turns INTERNAL_ERROR into COMPLETED_ERROR and queues
                // removal of the placeholder. If reporting also throws, that is only logged; the
                // row stays APPROVED_QUEUED until the work timeout errors it.
                var msg = String.Format("Exception while working on payment {0}", pmt.PaymentId);
                try
                {
                    logger.Error(String.Format("{0} Payment never applied in Aloha; setting status to COMPLETED_ERROR.", msg), ex);
                    paymentsService.UpdatePaymentStatus(
                        pmt.Key,
                        Payment.PmtStatus.INTERNAL_ERROR
                    );
                }
                catch (Exception ex2)
                {
                    logger.Error(String.Format("{0} Additional exception trying to mark payment as INTERNAL_ERROR. No action taken.", msg), ex2);
                }
                return;
            }

            // Return to the check
            var origCheckId = currentCheckId();
            // The disposable from ReturnToCheckWhenDone spans both the adjustment and the close
            // attempt. Its Dispose runs on every exit, including the early return after a failed
            // adjustment.
            using (strategy.ReturnToCheckWhenDone(origCheckId, configService.GetConfiguration().NewOrderScreenId))
            {
                int tableId;
                // Try to apply to the payment in Aloha
                try
                {
                    // TABLE_ID is read inside the try, so a failure here is reported like a failed
                    // adjustment. The value is kept for CloseCheckAndTable below.
                    tableId = currentCheck.GetLongVal("TABLE_ID");
                    strategy.AdjustPayment(pmt, payment, tableId);
                    logger.DebugFormat("Adjusted payment on terminal to {0}", pmt);
                    // COMPLETED is written only after AdjustPayment returns without throwing, and
                    // before any attempt to close the check.
                    paymentsService.UpdatePaymentStatus(pmt.Key, Payment.PmtStatus.COMPLETED);
                }
                catch (Exception ex)
                {
                    try
                    {
                        logger.Error(String.Format("Payment could not be applied in terminal {0}", pmt), ex);
                        // After a failed adjustment the row becomes INTERNAL_ERROR. The next poll
                        // changes that to COMPLETED_ERROR and queues deletion of the payment from
                        // the check.
                        paymentsService.UpdatePaymentStatus(pmt.Key, Payment.PmtStatus.INTERNAL_ERROR);
                    }
                    catch (Exception ex2)
                    {
                        logger.Error(String.Format("Additional exception trying to mark payment as INTERNAL_ERROR. No action taken. {0}", pmt), ex2);
                    }
                    return;
                }

                // try to close the table if the payment pays for the entire thing
                try
                {
                    // The balance is read again after the adjustment, now for the payment's own
                    // terminal, so it reflects the approved values. The double is compared exactly
                    // with 0.
                    var remainingBalance = clients.IberFuncs<IIberFuncs>().GetCheckBalance(pmt.TermId, pmt.CheckId);
                    // close out if zero
                    var originalCheck = pmt.CheckId == origCheckId;
                    var noRemainingBalance = remainingBalance == 0;
                    // edge case: if we ever overpay it's possible for the check to have a remaining
                    // balance even though it's not owed -- defer to Aloha POS to set the final tip
                    // value and specify overpayment due amount
                    if (noRemainingBalance && !originalCheck)
                    {
                        strategy.CloseCheckAndTable(pmt, tableId);
                    }
                }
                catch (Exception ex)
                {
                    // The payment is already COMPLETED at this point, so a failure here is only
                    // logged and the status is not changed.
                    logger.Error(String.Format("Exception after payment applied to terminal, check workflow actions may not have occured {0}", pmt), ex);
                }
            }
        }

        /// <summary>
        /// Handler the poller calls with the payments it read; it advances each row through its
        /// status states. Approved rows are locked first, then each payment is handled in its own
        /// try, so one failure does not stop the rest. Status writes happen directly here, while
        /// anything that edits a check is queued for OnClockTick. Configuration is read once per
        /// poll, so the same timeouts apply to the whole batch.
        /// </summary>
        private void onPaymentsPolled(object sender, PaymentsPolledArgs e)
        {
            var config = configService.GetConfiguration();

            // Consider each payment
            if (e.Payments.Count > 0)
            {
                try
                {
                    // All approved ones should be locked first
                    paymentsService.LockApprovedPayments();
                }
                catch (Exception ex)
                {
                    logger.Error("Exception while locking approved payments. Aborting poll.", ex);
                    return;
                }

                // Both values are in seconds and are multiplied by 1000 for isExpired.
                // FohWorkTimeout bounds NEW and APPROVED_QUEUED rows; OverlayTimeout sets how long
                // finished rows stay before deletion.
                int workTimeoutS = config.FohWorkTimeout;
                int overlayTimeoutS = config.OverlayTimeout;

                foreach (var pmt in e.Payments)
                {
                    try
                    {
                        // Create a new cancel amount payment if the overlay cancel button is pressed
                        if ((Constants.OvSinglePayment) && (Payment.IsCancelPayment(pmt) || Payment.IsPrintPayment(pmt)))
                        {
                            var createNewPayment = false;
                            var webhookRetryAmount = 0;
                            // Next retry number: a row first inserted with RequestedTip 0 is
                            // retried as 1, then 2, and so on until IsNonPaymentWebhookMaxRetries
                            // says stop.
                            var webhookRetryNumber = pmt.RequestedTip + 1;
                            var paymentType = (Payment.IsCancelPayment(pmt)) ? "Cancel" : "Print";
                            var expiredStr = isExpired(pmt,Constants.NonPaymentWebhookRetries*1000) ? "yes" : "no";
                            var maxRetriesStr = Payment.IsNonPaymentWebhookMaxRetries(pmt) ? "yes" : "no";
                            var elapsed = (DateTime.Now - pmt.ModifiedAt).TotalMilliseconds;
                            logger.Debug($"[{paymentType} payment]  Status: {pmt.Status}, modifiedAt: {pmt.ModifiedAt}, now: {DateTime.Now}, timeToRetry: {Constants.NonPaymentWebhookRetrySecs * 1000}" + 
                                         $", elapsed: {elapsed}, expired: {expiredStr}, retries: {pmt.RequestedTip}, maxRetries: {maxRetriesStr}");

                            // skip the usual processing unless we're cancelling
                            var processedPayment = true;

                            // Webhook Sent
                            if (Payment.IsCancelPayment(pmt))
                            {
                                // A cancel is acted on once the backend has marked it WEBHOOK_SENT
                                // or the payment screen has been closed. cancelPayment takes the
                                // pending cancel from the screen and returns to the check. The row
                                // then falls through to the normal status branches below.
                                if (pmt.Status == Payment.PmtStatus.WEBHOOK_SENT || !PaymentScreen.GetPaymentScreen().IsVisible())
                                {
                                    // Cancel webhook was received so return to check...
                                    processedPayment = false;
                                    cancelPayment();
                                }
                                // Retry the cancel -- check for WEBHOOK CANCEL only
                                else if (pmt.Status == Payment.PmtStatus.NEW && isExpired(pmt, Constants.NonPaymentWebhookRetrySecs*1000) && !Payment.IsNonPaymentWebhookMaxRetries(pmt))
                                {
                                    // A NEW cancel older than NonPaymentWebhookRetrySecs with
                                    // retries left is replaced by a fresh row. It also falls
                                    // through to the normal branches, where its NEW status is
                                    // checked against the work timeout.
                                    processedPayment = false;
                                    createNewPayment = true;
                                    webhookRetryAmount = Constants.CancelPaymentAmount;
                                }
                            }
                            else // Print
                            {
                                // A print ends when the backend marked it WEBHOOK_SENT more than
                                // two seconds after ModifiedAt, or when the screen is gone. The
                                // terminal returns to the check without deleting the payment, and
                                // the print row is deleted at once instead of after
                                // OverlayTimeout.
                                if (((pmt.Status == Payment.PmtStatus.WEBHOOK_SENT) && isExpired(pmt, 2000)) || !PaymentScreen.GetPaymentScreen().IsVisible())
                                {
                                    // Print webhook was received or the user closed the screen so return to check...
                                    returnToCheck(pmt, false);
                                    paymentsService.DeletePayment(pmt.Key);
                                    // The virtual payment completed.
                                    continue;
                                }
                                // Retry the print -- check for WEBHOOK PRINT only
                                else if (pmt.Status == Payment.PmtStatus.NEW && isExpired(pmt, Constants.NonPaymentWebhookRetrySecs*1000) && !Payment.IsNonPaymentWebhookMaxRetries(pmt))
                                {
                                    // Print retries set createNewPayment but leave
                                    // processedPayment true. Unlike a cancel, the replaced print
                                    // row therefore skips the normal branches.
                                    createNewPayment = true;
                                    webhookRetryAmount = Constants.PrintPaymentAmount;
                                }
                            }

                            // A retry replaces the row instead of updating it: the old key is
                            // deleted and a copy is inserted with the marker amount, the next
                            // retry number and fresh timestamps. The next retry interval counts
                            // from this insert. Example: with NonPaymentWebhookRetrySecs 5, a
                            // cancel that stays NEW is resent on the first poll more than five
                            // seconds after each insert.
                            if (createNewPayment)
                            {
                                // delete old payment
                                paymentsService.DeletePayment(pmt.Key);

                                // add new cancel payment...
                                var cancelPmt = new Payment
                                {

                                    PaymentId = pmt.PaymentId,
                                    CheckId = pmt.CheckId,
                                    TableId = pmt.TableId,
                                    BusinessDate = pmt.BusinessDate,
                                    TermId = pmt.TermId,
                                    EmployeeId = pmt.EmployeeId,
                                    TenderId = pmt.TenderId,
                                    RequestedAmount = webhookRetryAmount,
                                    RequestedTip = webhookRetryNumber,
                                    Status = Payment.PmtStatus.NEW,
                                    CreatedAt = DateTime.Now,
                                    ModifiedAt = DateTime.Now,
                                    ApprovedAmount = 0,
                                    ApprovedTip = 0,
                                    DisplayId = pmt.DisplayId,
                                    ErrorMessage = ""
                                };
                                logger.Debug($"[Retry {webhookRetryNumber}] Insert {paymentType} payment: {cancelPmt}");
                                var result = paymentsService.InsertPayment(cancelPmt);
                                logger.Debug($"[Retry {webhookRetryNumber}] {paymentType} payment inserted: {result}");
                            }

                            // skip to next payment unless a cancel is processed as usual
                            if (processedPayment)
                            {
                                continue;
                            }
                        }

                        // ACTIONABLE_STATUSES only decides which rows are logged at Info level;
                        // the branches below run for every status either way.
                        if (Payment.ACTIONABLE_STATUSES.Contains(pmt.Status))
                        {
                            logger.InfoFormat("Acting on {0}", pmt);
                        }

                        // Both kinds of update route through the foh interface... 
                        // Could pend the matching part of the FOH worker queue, or
                        //    we could be done in some update status cases and delete the row
                        
                        ExceptionHandler uiThreadActionExceptionHandler = (ex) =>
                        { logger.Error(String.Format("Failed to handle polled {0}", pmt), ex); };

                        // Handle "Locked approved" by pending the FOH worker queue to process it
                        if (pmt.Status == Payment.PmtStatus.APPROVED_LOCKED)
                        {
                            // The status moves to APPROVED_QUEUED before the action is queued, so
                            // the next poll sees it as queued and does not queue it again. If the
                            // action never completes, the APPROVED_QUEUED branch below errors the
                            // row out after FohWorkTimeout.
                            paymentsService.UpdatePaymentStatus(pmt.Key, Payment.PmtStatus.APPROVED_QUEUED);
                            uiThreadActions.Enqueue(
                                action: () =>
                                {
                                    // A partial approval is an amount that differs in either
                                    // direction, or a tip lower than requested. Example: requested
                                    // 2000 with tip 300, approved 2000 with tip 200, is logged as
                                    // partial but is still applied with the approved values.
                                    if ((pmt.ApprovedAmount != pmt.RequestedAmount) || (pmt.ApprovedTip < pmt.RequestedTip))
                                    {
                                        logger.InfoFormat("Received partial approval for {0}", pmt);
                                    }
                                    handleApprovedPayment(pmt);
                                },
                                exceptionHandler: uiThreadActionExceptionHandler
                            );

                            logger.DebugFormat("Enqueued UI thread action `handleApprovedPayment` for {0}", pmt);
                        }
                        else if (pmt.Status == Payment.PmtStatus.APPROVED_QUEUED)
                        {
                            // waiting on handleApprovedPayment, timed out?
                            if (isExpired(pmt, workTimeoutS * 1000))
                            {
                                logger.WarnFormat("Work for payment has been queued {0} seconds without completion. Erroring out {1}", workTimeoutS, pmt);
                                paymentsService.UpdatePaymentStatus(pmt.Key, Payment.PmtStatus.INTERNAL_ERROR);
                            }
                        }
                        // Handle declined and internal error by pending the FOH worker queue to delete the payment
                        else if (pmt.Status == Payment.PmtStatus.NOT_APPROVED_LOCKED || pmt.Status == Payment.PmtStatus.INTERNAL_ERROR)
                        {
                            // The final status is written before the cleanup is queued, so the row
                            // is completed even if removing the placeholder from the check fails
                            // later. The completed branch below deletes the row after
                            // OverlayTimeout.
                            var newStatus = (pmt.Status == Payment.PmtStatus.NOT_APPROVED_LOCKED) ? Payment.PmtStatus.COMPLETED_NOT_APPROVED : Payment.PmtStatus.COMPLETED_ERROR;
                            paymentsService.UpdatePaymentStatus(pmt.Key, newStatus);

                            uiThreadActions.Enqueue(
                                action: () =>
                                {
                                    if (paymentIsOnOpenCheck(pmt))  // is this virtual payment on check we're trying to pay?
                                    {
                                        // if the payment received a "NOT APPROVED" terminal message, 
                                        // add a declined payment item to the check with the error message
                                        // so the user cannot accidentally reinitiate payment
                                        using (strategy.ReturnToCheckWhenDone(currentCheckId(), config.NewOrderScreenId))
                                        {
                                            // Only a decline (NOT_APPROVED_LOCKED) adds the
                                            // decline item to the check; for INTERNAL_ERROR rows,
                                            // just the placeholder payment is removed.
                                            if (pmt.Status == Payment.PmtStatus.NOT_APPROVED_LOCKED)
                                            {
                                                // The decline item is begun and ended, every entry
                                                // on the check is selected and ordered on the
                                                // check's table, and then deselected. BeginItem's
                                                // return value goes to ApplySpecialMessage together
                                                // with pmt.ErrorMessage.
                                                var iFuncs = clients.IberFuncs<IIberFuncs2>();
                                                var msgIdx = iFuncs.BeginItem(Constants.MyTermId, pmt.CheckId, config.DeclineItemId, "", 0);
                                                iFuncs.EndItem(Constants.MyTermId);
                                                iFuncs.SelectAllEntriesOnCheck(Constants.MyTermId, pmt.CheckId);
                                                int tableId = clients.IberDepot()
                                                .FindObjectFromId(Constants.ALOHA_INTERNAL_CHECKS, pmt.CheckId)
                                                .First().GetLongVal("TABLE_ID");
                                                iFuncs.OrderItems(Constants.MyTermId, tableId, 0);
                                                iFuncs.DeselectAllEntries(Constants.MyTermId);
                                                // Apply a "special" message to this entry
                                                iFuncs.ApplySpecialMessage(Constants.MyTermId, pmt.CheckId, msgIdx, pmt.ErrorMessage);
                                            }

                                            // Release/delete...then continue...
                                            clients.IberFuncs<IIberFuncs4>().DeletePayment(pmt.TermId, pmt.CheckId, pmt.PaymentId);
                                            logger.InfoFormat("Deleted errored payment from check {0}", pmt);
                                        }
                                    }
                                },
                                exceptionHandler: uiThreadActionExceptionHandler
                            );

                            logger.DebugFormat("Enqueued UI thread action `DeletePayment` for {0}", pmt);
                        }
                        // Handle new payment timeout in NEW by worker error queueing
                        else if (pmt.Status == Payment.PmtStatus.NEW)
                        {
                            // A payment still NEW after FohWorkTimeout seconds never got a backend
                            // response. It is closed out as COMPLETED_ERROR, and its placeholder
                            // is removed on the clock-tick thread, only if it is still on an open
                            // check.
                            if (isExpired(pmt, workTimeoutS * 1000))
                            {
                                paymentsService.UpdatePaymentStatus(pmt.Key, Payment.PmtStatus.COMPLETED_ERROR);
                                uiThreadActions.Enqueue(
                                    action: () =>
                                    {
                                        if (paymentIsOnOpenCheck(pmt))  // is this virtual payment on check we're trying to pay?
                                        {
                                            using (strategy.ReturnToCheckWhenDone(currentCheckId(), config.NewOrderScreenId))
                                            {
                                                clients.IberFuncs<IIberFuncs4>().DeletePayment(pmt.TermId, pmt.CheckId, pmt.PaymentId);
                                                logger.InfoFormat("Deleted timed out new payment from check {0}.", pmt);
                                            }
                                        }
                                    },
                                    exceptionHandler: uiThreadActionExceptionHandler
                                );

                                logger.DebugFormat("Enqueued UI thread action `DeletePayment` for {0}", pmt);
                            }
                        }
                        // Completed error, completed or completed not approved all mean that callbacks managed state in the
                        // database and all that's left is to delete the payment after the overlay has time to show the result
                        else if ((pmt.Status == Payment.PmtStatus.COMPLETED_ERROR) || (pmt.Status == Payment.PmtStatus.COMPLETED) || (pmt.Status == Payment.PmtStatus.COMPLETED_NOT_APPROVED))
                        {
                            // Rows in any completed state stay until OverlayTimeout seconds past
                            // ModifiedAt, so the overlay or screen can show the result; then the
                            // row is deleted. Example: with OverlayTimeout 10, a COMPLETED row is
                            // removed on the first poll more than ten seconds later.
                            if (isExpired(pmt, overlayTimeoutS * 1000))
                            {
                                logger.DebugFormat("Done with payment, removing from overlay and DB {0}", pmt);
                                paymentsService.DeletePayment(pmt.Key);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Don't need to print out errors of terminal press things
                        if (!ex.Message.Contains("(404) Not Found")
                            || (logger.IsDebugEnabled && !Payment.HasPrintError(pmt))
                            )
                        {
                            logger.Error(String.Format("Failed to handle polled payment {0}", pmt), ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads CURRENT_CHECK_ID from the first LOCALSTATE object, which is the check open on this
        /// terminal. Callers pass it to ReturnToCheckWhenDone and compare it with a payment's
        /// CheckId.
        /// </summary>
        private int currentCheckId()
        {
            return clients.IberDepot()
                .GetEnum(Constants.ALOHA_INTERNAL_LOCALSTATE)
                .First()
                .GetLongVal("CURRENT_CHECK_ID");
        }

        /// <summary>
        /// Starts one PollOnce on a new thread, but only when payments are enabled, a poller exists
        /// and no poll thread is still alive. Otherwise it does nothing, so a slow poll delays the
        /// next one instead of stacking threads. It is called from OnClockTick on its timer and
        /// from ApplyPayment after a payment is recorded or rejected.
        /// </summary>
        private void startPollerIfStopped()
        {
            if (!paymentsService.Enabled) { return; }
            if (poller == null) { return; }
            if ((pollingThread != null) && pollingThread.IsAlive) { return; }

            pollingThread = new Thread(poller.PollOnce);
            pollingThread.Start();
        }

        /// <summary>
        /// Guards run cheapest first: no backend host, a heartbeat still running, then credentials,
        /// which are read from the file while either one is still null. The thread asks the
        /// heartbeat service for the desired state. Only when that differs from
        /// paymentsService.Enabled does it queue InitializeIntegration or DisableIntegration.
        /// </summary>
        private void startHeartbeatIfStopped()
        {
            if (BackendServer == null)
            {
                // we'll never be able to resolve the hostname to contact our backend server, so
                // don't try to send heartbeats
                return;
            }
            if ((heartbeatThread != null) && heartbeatThread.IsAlive)
            {
                // don't cause concurrent access by reusing an existing thread, queue it up later
                return;
            }
            if ((ApiUser == null) || (ApiPass == null))
            {
                if (!SetApiCredentials())
                {
                    if (Constants.DebugHeartbeats)
                    {
                        logger.Debug("Won't heartbeat because HTTP credentals are not set");
                    }
                    // unable to do proper HTTP basic auth, so don't send heartbeats to backend server
                    return;
                }
            }

            heartbeatThread = new Thread(() => {
                heartbeatService.BackendHost = BackendServer;
                heartbeatService.Username = ApiUser;
                heartbeatService.Password = ApiPass;
                // The argument is 3 while payments are enabled and 1 while they are not. The bool
                // result is treated as the desired enabled state.
                var enablementWasUp = paymentsService.Enabled;
                var isEnabled = enablementWasUp ?
                    heartbeatService.Heartbeat(3) :
                    heartbeatService.Heartbeat(1);
                // With no change there is nothing to do: for example, enabled before and still
                // true returns at once, so InitializeIntegration is not repeated on every
                // heartbeat.
                if (isEnabled == enablementWasUp)
                {
                    return;
                }
                if (isEnabled)
                {
                    // The config service gets host and credentials here, on the heartbeat thread,
                    // so GetConfiguration can fetch the configuration that InitializeIntegration
                    // later checks on the clock-tick thread.
                    configService.BackendHost = BackendServer;
                    configService.Username = ApiUser;
                    configService.Password = ApiPass;
                    configService.Enabled = true;
                    // If the queued initialization throws, its handler calls DisableIntegration.
                    // If the startup checks fail, payments stay disabled. In either case a later
                    // heartbeat that reports enabled queues initialization again.
                    var config = configService.GetConfiguration();
                    // setting paymentsService.Enabled
                    uiThreadActions.Enqueue(
                        action: () => InitializeIntegration(BackendServer, ApiUser, ApiPass, config),
                        exceptionHandler: ex => { logger.Error("error initializing integration", ex); DisableIntegration(); }
                    );
                }
                else
                {
                    // Disabling also goes through the queue, so the Enabled flags change on the
                    // clock-tick thread, like during initialization.
                    uiThreadActions.Enqueue(
                        action: DisableIntegration,
                        exceptionHandler: ex => { logger.Error("error disabling integration", ex); }
                    );
                }
            });
            heartbeatThread.Start();
        }

        // Is the payment's check open and its payment still on it?
        private bool paymentIsOnOpenCheck(Payment pmt)
        {
            // Used by the queued cleanups and by returnToCheck to skip terminal calls when the
            // check is closed or the placeholder is already gone. An exception from the lookup
            // passes to the caller.
            var currentCheck = clients.IberDepot()
                .FindObjectFromId(Constants.ALOHA_INTERNAL_CHECKS, pmt.CheckId)
                .First();
            return currentCheck.GetBoolVal("CLOSED") == 0
                && getPaymentFromCheck(currentCheck, pmt.PaymentId) != null;
        }

        /// <summary>
        /// Builds the DisplayId shown for overlay rows. It is just the table's NAME when
        /// OverlayShowTenderName is off; otherwise it is the tender name plus a short table number.
        /// That number is the trailing digits of the table name, or its last whitespace-separated
        /// word if the name does not end in a digit. Examples: tender Cash with table 'Table 12'
        /// gives 'Cash (12)', with 'Bar A' gives 'Cash (A)', with an empty name gives 'Cash ()'.
        /// </summary>
        private string createDisplayName(int tableId, int tenderId)
        {
            // Lookup the table name and tender name (if configured) for
            // the virtual terminal payment
            var tableName = clients.IberDepot()
                .FindObjectFromId(Constants.ALOHA_INTERNAL_TABLES, tableId)
                .First()
                .GetStringVal("NAME");

            // Don't bother with the tender name if we aren't going to use it
            if (!configService.GetConfiguration().OverlayShowTenderName)
            {
                return tableName;
            }

            var tenderName = clients.IberDepot()
                .GetEnum(Constants.ALOHA_FILE_TENDERS)
                .FindFromLongAttr("ID", tenderId)
                .GetStringVal("NAME");

            // Build up the string to show on the overlay

            // Only try to parse the number off the end of the string if there is one
            string tableNumber;
            if (tableName.Length == 0)
            {
                tableNumber = "";
            }
            else if (Char.IsDigit(tableName.Last()))
            {
                tableNumber = new string(
                    tableName.Reverse().TakeWhile(chr =>  Char.IsDigit(chr)).Reverse().ToArray()
                );
            }
            else
            {
                // Split with an empty separator array splits on whitespace, and RemoveEmptyEntries
                // drops the empty pieces left by runs of spaces.
                tableNumber = tableName.Split(new char[]{},StringSplitOptions.RemoveEmptyEntries).Last(); 
            }
            return String.Format("{0} ({1})", tenderName, tableNumber);
        }

        // Returns the IberObject for the payment on the given check, or null if
        // there is no such payment
        private IberObject getPaymentFromCheck(IberObject currentCheck, int paymentId)
        {
            // Matches the ID attribute among the check's payment entries; ApplyPayment walks the
            // same enumeration by hand so it can also inspect the other entries.
            return currentCheck
                    .GetEnum(Constants.ALOHA_INTERNAL_CHECKS_PAYMENTS)
                    .FindFromLongAttr("ID", paymentId);
        }

        /// <summary>
        /// Turns the integration on for a backend after a heartbeat reported it enabled. It gives
        /// all four services the host and credentials, enables config, logs and messages, and
        /// resets logging to config.Debug. Payments are enabled only when every startup check
        /// passes, and only then is the poller given its handlers. A call while payments are
        /// enabled is ignored; a call while they are disabled runs again in full.
        /// </summary>
        internal void InitializeIntegration(string apiServer, string apiUser, string apiPass, IAgentConfig config)
        {
            if (paymentsService.Enabled)
            {
                logger.DebugFormat("Integration already initialized, ignoring initialization for backend hostname \"{0}\".", apiServer);
                return;
            }
            try
            {
                configService.BackendHost = apiServer;
                configService.Username = apiUser;
                configService.Password = apiPass;

                logsService.BackendHost = apiServer;
                logsService.Username = apiUser;
                logsService.Password = apiPass;

				messagesService.BackendHost = apiServer;
                messagesService.Username = apiUser;
                messagesService.Password = apiPass;

                paymentsService.BackendHost = apiServer;
                paymentsService.Username = apiUser;
                paymentsService.Password = apiPass;
                
                // paymentsService.Enabled is left for the startup checks below to decide.
                configService.Enabled = true;
                logsService.Enabled = true;
                messagesService.Enabled = true;

                // Start logging with the configured debug level
                logging.SetUp(Path.Combine(Constants.SystemTempDir(), "pa"), logsService, config.Debug);

                logger.InfoFormat("Omnivore Activity Intercept v{0} started: backend server is up", Constants.INTERCEPTOR_VERSION);
                if (Constants.IsDevelopmentEnvironment)
                {
                    logger.Info("\tOMNIVORE_DEV = true");
                }

                // Check configured values against iberdepot -- the testable parts
                logger.Info("\tEmployee Notifications enabled");
                logger.Info("\tChecking Terminal-Initiated Payments requirements...");
                // With no tenders to intercept, the checks are skipped and payments stay disabled,
                // while messages and logs remain enabled.
                if (config.TendersToIntercept.Count > 0)
                {
                    // Each ConfigCheck pairs a label with a pass predicate and texts for success
                    // and failure. The text arguments, such as the strategy type name or the DOB,
                    // are evaluated when the list is built.
                    List<ConfigCheck> typedChecks = new List<ConfigCheck>
                    {
                        new ConfigCheck("IIberFuncs12", () => clients.IberFuncs<IIberFuncs12>() != null,
                            "OK", "cannot create minimum supported IIberFuncs version ... FAIL"
                            ),
                        new ConfigCheck("PosStrategy",
                                () => strategy != null,
                                strategy?.GetType().Name,
                                "could not determine QS vs TS ... FAIL"),
                        new ConfigCheck("Terminal ID from %TERM%",
                                () => Constants.MyTermId != -1,
                                Constants.MyTermId.ToString(),
                                "null ... FAIL"),
                        new ConfigCheck("DOB from aloha.ini",
                                () => (Constants.AlohaIniPath != null) && (Constants.DOB != null),
                                Constants.DOB,
                                (Constants.AlohaIniPath == null ) ? "<no ALOHA.INI path specified, is LOCALDIR environment variable set?>" :
                                    "null -- Does a DOB line in aloha.ini exist? ... FAIL"
                        ),
                        new ConfigCheck(
                                "Tenders to intercept",
                                () => config.TendersToIntercept.Any(),
                                String.Join(", ", config.TendersToIntercept.Select(id => id.ToString()).ToArray()),
                                "none ... FAIL"
                        ),
                        new ConfigCheck("Declined payment item ID",
                                () => config.DeclineItemId != -1,
                                config.DeclineItemId.ToString(),
                                "null ... FAIL"),
                        new ConfigCheck("Backend Hostname",
                                () => !String.IsNullOrEmpty(apiServer),
                                apiServer,
                                "null or empty ... FAIL"),
                        new ConfigCheck("HTTP timeout",
                                () => Constants.HttpTimeout > TimeSpan.Zero,
                                    String.Format("{0} milliseconds",
                                        Convert.ToInt32(Constants.HttpTimeout.TotalMilliseconds)),
                                    "not a positive number of milliseconds ... FAIL"),
                    };
                    foreach (var check in typedChecks)
                    {
                        logger.InfoFormat("\t\t{0}: {1}", check.Name, check.Text);
                    }
                    {
                        // Payments are enabled only if every check passes. That requires
                        // IIberFuncs12, a non-null strategy, a terminal id and a decline item id
                        // other than -1, a DOB, a backend host and a positive HTTP timeout.
                        // LockOrder and UnlockOrder rely on this before they use strategy.
                        var allPass = typedChecks.All(c => c.IsPassing);
                        logger.InfoFormat("\tTerminal-Initiated Payments loading {0}", allPass ? "OK" : "FAIL");
                        paymentsService.Enabled = allPass;
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug("\tReviewing config values:");
                            logger.Debug("\t\tNewScreenId: " + config.NewOrderScreenId);
                            logger.Debug("\t\tFohPollingFrequency: " + config.FohPollingFrequency);
                            logger.Debug("\t\tDebug: " + config.Debug.ToString());
                            logger.Debug("\t\tLogQueries: " + config.LogQueries.ToString());
                            logger.Debug("\t\tOrderModeId: " + config.OrderModeId);
                            logger.Debug("\t\tFohWorkTimeout: " + config.FohWorkTimeout);
                            logger.Debug("\t\tOverlayTimeout: " + config.OverlayTimeout);
                            logger.Debug("\t\tOverlayShowTenderName: " + config.OverlayShowTenderName);
                        }
                    }
                }
                else
                {
                    paymentsService.Enabled = false;
                    logger.Info("\tTerminal-Initiated Payments disabled: no tenders configured");
                }

                logger.Debug(config.ToString());
                // The poller gets a payments service and handlers only when payments end up
                // enabled. With OvSinglePayment the payment screen listens; otherwise an overlay
                // built from the configured position and size does.
                if (paymentsService.Enabled)
                {
                    if (Constants.OvSinglePayment)
                    {
                        var paymentScreen = PaymentScreen.GetPaymentScreen();

                        poller.PaymentsService = paymentsService;
                        poller.PaymentsPolledHandlers = new List<EventHandler<PaymentsPolledArgs>>
                        {
                            paymentScreen.OnPaymentsPolled,
                            onPaymentsPolled,
                        };
                    }
                    else
                    {
                        // Initialize the overlay with the configured position + dimensions
                        var overlay = Overlay.GetOverlay(config.OverlayX, config.OverlayY, config.OverlayWidth, config.OverlayHeight, config.OverlayIdWidth);

                        poller.PaymentsService = paymentsService;
                        poller.PaymentsPolledHandlers = new List<EventHandler<PaymentsPolledArgs>>
                        {
                            overlay.OnPaymentsPolled,
                            onPaymentsPolled
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and also written (type, message and stack trace) to a
                // dump_term file named for the terminal id, in the pa folder of the user temp
                // path. Services enabled before the throw stay enabled.
                logger.Error("Error initializing integration", ex);

                // In case anything changes in externally observable behavior after support
                // of OVSINGLEPAYMENT for activity intercept and then is broken, write out 
                // what went wrong for terminal to internal msg
                var errorMsg = String.Join(
                    Environment.NewLine,
                    new string[]{
                        "Error dump from initializing integration:",
                        ex.GetType().Name,
                        ex.Message,
                        ex.StackTrace,
                    }
                );
                File.WriteAllText(
                    Path.Combine(Path.Combine(Path.GetTempPath(), "pa"),
                    String.Format("dump_term{0}.txt", Constants.MyTermId)),
                    errorMsg
                );

            }
        }

        /// <summary>
        /// Clears all four Enabled flags. The error is logged only when at least one flag was set,
        /// so repeated calls stay quiet. New polls stop because OnClockTick and
        /// startPollerIfStopped test paymentsService.Enabled; a poll thread already running is not
        /// stopped.
        /// </summary>
        private void DisableIntegration()
        {
            if (configService.Enabled || logsService.Enabled || paymentsService.Enabled || messagesService.Enabled)
            {
                logger.Error("Omnivore Activity Intercept disabled");
                configService.Enabled = false;
                logsService.Enabled = false;
                paymentsService.Enabled = false;
                messagesService.Enabled = false;
            }
        }

        //////////////
        /// Server ///
        //////////////
        public void FileServer(string serverName)
        {
            // only accept the FileServer name once
            if (BackendServer == null)
            {
                // The first name wins. When GetAlternateTerminalHost returned a host at
                // construction, every FileServer name is ignored.
                BackendServer = serverName;
            }
        }

        /// <summary>
        /// With an alternate host, the file server going down is ignored. Otherwise the integration
        /// is disabled, and heartbeats to the stored host may later turn it back on.
        /// </summary>
        public void FileServerDown()
        {
            if (GetAlternateTerminalHost() == null)
            {
                DisableIntegration();
            }
        }

        /////////////
        /// Login ///
        /////////////
        public void LogIn(int employeeId, string name)
        {
            // Returns quickly: fetching, display and acknowledgement all happen on a thread-pool
            // thread. Nothing happens unless messagesService is enabled at the moment of login.
            try
            {
                if (!messagesService.Enabled)
                {
                    return;
                }

                logger.InfoFormat("Employee {0} ({1}) logged in.", name, employeeId);

                // Queue a task to retrieve messages from the server and display
                // them to the employee via an IberFuncs call.  The idea is to avoid
                // slowing down the login process for the employee in the event of
                // slow/bad network conditions
                ThreadPool.QueueUserWorkItem(stateInfo =>
                {
                    // Sometimes this thread runs after states have been cleaned up on "close_aloha"
                    if (messagesService == null)
                    {
                        return;
                    }
                    // Read the messages from the server
                    List<string> messages = new List<string>();
                    // displayed stays null if fetching throws, and that skips both the display and
                    // the acknowledgement below.
                    List<EmployeeNotification> displayed = null;
                    try
                    {
                        displayed = new List<EmployeeNotification>(messagesService.GetPendingMessages(employeeId));
                        foreach (var notification in displayed)
                        {
                            messages.Add(notification.Message);
                        }
                        logger.InfoFormat("Found {0} pending messages for employee {1}", displayed.Count, employeeId);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format("Failed to retrieve pending messages for employee {0}", employeeId), ex);
                    }

                    // Flash the reads to the employee as a single string (separated by line breaks)
                    if ((messages.Count > 0) && (displayed != null))
                    {
                        try
                        {
                            // All messages go in one DisplayMessage call, joined with newlines.
                            // For example, two pending notifications become one string with two
                            // lines.
                            clients.IberFuncs<IIberFuncs4>().DisplayMessage(String.Join("\n", messages.ToArray()));
                            logger.InfoFormat("Displayed {0} messages for employee {1}", displayed.Count, employeeId);
                        }
                        catch (Exception ex)
                        {
                            logger.Error(String.Format("iberFuncs errored displaying {0} messages for employee {1}", displayed.Count, employeeId), ex);

                        }

                        // Ack the messages with the server
                        try
                        {
                            if (displayed.Count() > 0)
                            {
                                messagesService.DeleteDisplayedMessages(displayed);
                                logger.DebugFormat("Marked {0} messages as displayed for employee {1}", displayed.Count, employeeId);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(String.Format("Failed to set messages to displayed for employee {0}", employeeId), ex);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                logger.Error("Exception in ActivityHandler.LogIn", ex);
            }
        }

        /////////////
        /// Apply ///
        /////////////
        public void ApplyPayment(int managerId, int employeeId, int queueId, int tableId,
                                  int checkId, int tenderId, int paymentId)
        {
            // Aloha's payment event. Only payments on a tender in TendersToIntercept are taken
            // over, and only while payments are enabled. The payment Aloha created is found on the
            // check, recorded with its amount and tip, and zeroed on the terminal. It is then
            // either rejected because another payment on the check is in flight, or inserted as
            // NEW for the backend, after which polling starts.
            try
            {
                // Ignore all these if we're not supposed to do terminal transactions
                if (!paymentsService.Enabled)
                {
                    return;
                }

                // Ignore transactions that aren't configured to be handled by this integration
                if (!configService.GetConfiguration().TendersToIntercept.Contains(tenderId))
                {
                    return;
                }

                // ApplyPayment is called by the FOH app DLL to complete either (1) a payment 
                // initiated via the terminal from an employee, or (2) one sent from the 
                // omnivore API for processing on the terminal

                // We have to use FindObjectFromId due to aloha disabling INTERNAL_CHECKS_PAYMENTS
                // for us
                logger.DebugFormat("Intercepting payment {0} check {1} table {2} queue {3} tender {4} employee {5}",
                    paymentId, checkId, tableId, queueId, tenderId, employeeId);

                var currentCheck = clients.IberDepot()
                    .FindObjectFromId(Constants.ALOHA_INTERNAL_CHECKS, checkId)
                    .First();

                var paymentEnum = currentCheck.GetEnum(Constants.ALOHA_INTERNAL_CHECKS_PAYMENTS);

                // Find the payment probably "accidentally created" for us to modify
                // by Aloha, ignoring the $0 change due or amount due if the support
                // multiple payments on check flag is disabled
                IberObject payment = null;
                var previousPaymentSucceeded = false;
                // One pass does two jobs. The first entry with paymentId becomes payment. Every
                // other entry, until one is found that totals zero, is tested for amount plus tip
                // of zero. Example: entries [5.00, 0.00, target] set the flag at the second entry;
                // [target, 5.00] leave it false.
                foreach (IberObject pmt in paymentEnum)
                {
                    if (payment == null && pmt.GetLongVal("ID") == paymentId)
                    {
                        payment = pmt;
                    }
                    else if (!previousPaymentSucceeded)
                    {
                        var amount = Payment.ConvertDoubleValueToSellemex(pmt.GetDoubleVal("AMOUNT"));
                        var tip = Payment.ConvertDoubleValueToSellemex(pmt.GetDoubleVal("TIP"));
                        previousPaymentSucceeded = amount + tip == 0;
                    }
                }
                if (payment == null)
                {
                    logger.ErrorFormat("Can't find payment with id {0} on check {1}", paymentId, checkId);
                    return;
                }
                // Amount and tip are read before the zeroing adjustment below, which sets both to
                // 0 on the terminal.
                var pmtAmount = payment.GetDoubleVal("AMOUNT");
                var pmtTip = payment.GetDoubleVal("TIP");

                // Record the new payment (keep the lock so we can adjust it)
                var newPmt = new Payment
                {
                    PaymentId = paymentId,
                    CheckId = checkId,
                    TableId = tableId,
                    BusinessDate = Constants.DOB,
                    TermId = Constants.MyTermId,
                    EmployeeId = employeeId,
                    TenderId = tenderId,
                    RequestedAmount = Payment.ConvertDoubleValueToSellemex(pmtAmount),
                    RequestedTip = Payment.ConvertDoubleValueToSellemex(pmtTip),
                    Status = Payment.PmtStatus.NEW,
                    CreatedAt = DateTime.Now,
                    ModifiedAt = DateTime.Now,
                    ApprovedAmount = 0,
                    ApprovedTip = 0,
                    DisplayId = createDisplayName(tableId, tenderId),
                    ErrorMessage = ""
                };

                // When adjusting a payment for the first time, the change due gets added to the
                // check untaxed -- however, tax changes will affect the change due as well (at
                // least in samples we've observed for TS and QS).  Temporarily adjust the payment
                // to have $0.00 due gets added to the check to "contain" the damage, otherwise
                // we won't know how much to adjust the payment to exactly cover what is left
                var isFirstPayment = clients.IberFuncs<IIberFuncs>().GetCheckBalance(newPmt.TermId, newPmt.CheckId) == 0.00;
                // The balance was sampled before zeroing, so isFirstPayment means it was 0 while
                // this payment still held its amount. The adjustment now takes the payment to 0
                // amount and 0 tip.
                logger.DebugFormat("Adjusting to have zero value on terminal {0}", newPmt);
                clients.IberFuncs<IIberFuncs4>().AdjustPayment(Constants.MyTermId, checkId, paymentId, 0, 0);

                // Check if there are already payments on the check that haven't completed
                if (previousPaymentSucceeded)
                {
                    // The in-flight check runs only when the scan above found another zero-total
                    // entry. It looks for this terminal's rows on the same check whose status is
                    // not in COMPLETED_STATUSES.
                    var inProgressPayments = paymentsService
                        .GetPayments(Constants.MyTermId)
                        .Where(p => p.CheckId == checkId)
                        .Where(p => Payment.COMPLETED_STATUSES.Contains(p.Status) == false);
                    if (inProgressPayments.Any())
                    {
                        // cancel all these payments and resend the virtual payment...?
                        if (Constants.OvCancelAndResend)
                        {
                            // With OvCancelAndResend the older rows are errored out and the new
                            // payment continues below, becoming the only live row on the check.
                            foreach (var p in inProgressPayments)
                            {
                                paymentsService.UpdatePaymentStatus(p.Key, Payment.PmtStatus.COMPLETED_ERROR);
                            }
                        }
                        // Check already has a payment in flight.
                        else
                        {
                            // Otherwise the new payment is recorded already as COMPLETED_ERROR
                            // with the in-flight message, and the placeholder is removed from the
                            // check. The poller is started so that this row is picked up and later
                            // deleted.
                            newPmt.Status = Payment.PmtStatus.COMPLETED_ERROR;
                            newPmt.ErrorMessage = Constants.CHECK_HAS_PAYMENT_IN_FLIGHT_ERROR;
                            paymentsService.InsertPayment(newPmt);
                            try
                            {
                                logger.ErrorFormat("Check already has payment in flight, deleting from check {0}", newPmt);
                                clients.IberFuncs<IIberFuncs4>().DeletePayment(Constants.MyTermId, newPmt.CheckId, newPmt.PaymentId);
                                clients.IberFuncs<IIberFuncs>().RefreshCheckDisplay();

                            }
                            catch (Exception ex)
                            {
                                logger.Error(String.Format("Tried to delete because another is in flight on same check, but failed {0}", newPmt), ex);
                            }
                            startPollerIfStopped();
                            return;
                        }
                    }
                }
                // Unless the check balance was zero, have the Custom event handler return focus to this check
                checkNeedingFocus = isFirstPayment ? default(int?) : newPmt.CheckId;
                if (checkNeedingFocus.HasValue)
                {
                    logger.DebugFormat("Directing Custom event handler to return focus to check {0}", checkNeedingFocus);
                }
                clients.IberFuncs<IIberFuncs>().RefreshCheckDisplay();
                // From this insert on, the row's ModifiedAt starts the FohWorkTimeout clock. If
                // the backend does not act in time, onPaymentsPolled errors the row and queues
                // removal of the placeholder.
                paymentsService.InsertPayment(newPmt);

                // Initialize the terminal payment screen if configured
                if (Constants.OvSinglePayment)
                {
                    // With OvSinglePayment the payment screen is pointed at this payment. Its
                    // cancel, print and accept presses are then picked up by
                    // checkPaymentScreenEvents on each tick.
                    PaymentScreen.GetPaymentScreen().NewPayment = newPmt;
                }

                // Start the polling once a payment is on the check 
                startPollerIfStopped();
            }
            catch (COMException e)
            {
                // description: invalid input parameter/IberObject Name in class does not exist
                // In total "8008 0002" = decimal "-2147220990"
                var rawAlohaErr = e.ErrorCode & 4095;
                // ErrorCode & 4095 keeps the low 12 bits of the HRESULT, which are logged in both
                // decimal and hex.
                var rawAlohaErrHex = String.Format("{0:X}", rawAlohaErr);
                logger.Fatal(
                    String.Format("COMException in ApplyPayment: ErrorCode: {0}, Aloha error: {1} (0x{2:X})",
                        e.ErrorCode, rawAlohaErr, rawAlohaErrHex));
                logger.Fatal(e.GetType().Name);
                logger.Fatal(e.Message);
                logger.Fatal(e.StackTrace);
            }
            catch (Exception e)
            {
                logger.Error("Exception in ApplyPayment", e);
            }
        }
        /// <summary>
        /// Runs at the end of every clock tick when OvSinglePayment is set, turning screen presses
        /// into backend rows. A pending cancel press inserts one cancel row and marks it in
        /// progress, so later ticks skip it. A print press is handled the same way, but only when
        /// no new cancel was handled. An accepted result then has its row deleted. Each half has
        /// its own try, and 404 errors are silent unless debug logging is on.
        /// </summary>
        private void checkPaymentScreenEvents()
        {

            // Terminal payment screen polling
            if (Constants.OvSinglePayment)
            {
                try
                {

                    Payment cancelledPayment = PaymentScreen.GetPaymentScreen().GetCancelledPayment(false);
                    // Here GetCancelledPayment gets false, while cancelPayment passes its
                    // clearAction flag, which is true by default.
                    if (cancelledPayment != null &&
                            !PaymentScreen.GetPaymentScreen().IsEventPaymentInProgress(PaymentScreen.EventPaymentType.CANCEL, cancelledPayment)){

                        // The cancel row copies the original payment's ids and display id but
                        // carries CancelPaymentAmount and a RequestedTip of 0. That tip is the
                        // retry count onPaymentsPolled increments on each resend.
                        var cancelPmt = new Payment
                        {
                            PaymentId = cancelledPayment.PaymentId,
                            CheckId = cancelledPayment.CheckId,
                            TableId = cancelledPayment.TableId,
                            BusinessDate = cancelledPayment.BusinessDate,
                            TermId = cancelledPayment.TermId,
                            EmployeeId = cancelledPayment.EmployeeId,
                            TenderId = cancelledPayment.TenderId,
                            RequestedAmount = Constants.CancelPaymentAmount,
                            RequestedTip = 0,
                            Status = Payment.PmtStatus.NEW,
                            CreatedAt = DateTime.Now,
                            ModifiedAt = DateTime.Now,
                            ApprovedAmount = 0,
                            ApprovedTip = 0,
                            DisplayId = cancelledPayment.DisplayId,
                            ErrorMessage = ""
                        };
                        logger.InfoFormat("Insert cancel payment: {0}", cancelPmt);
                        // A null result is only logged. The in-progress flag is still set below,
                        // so the insert is not repeated on later ticks.
                        Payment result = paymentsService.InsertPayment(cancelPmt);
                        if(result == null) {
                            logger.InfoFormat("Null payment returned by InsertPayment");
                        } else {
                            logger.DebugFormat("Cancel payment inserted: {0}", result);
                        }
                        // Only send the cancel request once...
                        PaymentScreen.GetPaymentScreen().SetCancellingPaymentInProgress(cancelledPayment);
                    } else {

                        // Repeat for print requests...
                        Payment printPayment = PaymentScreen.GetPaymentScreen().GetPrintPayment(false);
                        if (printPayment != null &&
                            !PaymentScreen.GetPaymentScreen().IsEventPaymentInProgress(PaymentScreen.EventPaymentType.PRINT, printPayment))
                        {

                            // Same shape as the cancel row but with PrintPaymentAmount;
                            // onPaymentsPolled resends it while it stays NEW.
                            var printPmt = new Payment
                            {
                                PaymentId = printPayment.PaymentId,
                                CheckId = printPayment.CheckId,
                                TableId = printPayment.TableId,
                                BusinessDate = printPayment.BusinessDate,
                                TermId = printPayment.TermId,
                                EmployeeId = printPayment.EmployeeId,
                                TenderId = printPayment.TenderId,
                                RequestedAmount = Constants.PrintPaymentAmount,
                                RequestedTip = 0,
                                Status = Payment.PmtStatus.NEW,
                                CreatedAt = DateTime.Now,
                                ModifiedAt = DateTime.Now,
                                ApprovedAmount = 0,
                                ApprovedTip = 0,
                                DisplayId = printPayment.DisplayId,
                                ErrorMessage = ""
                            };
                            logger.InfoFormat("Insert print payment: {0}", printPmt);
                            Payment result = paymentsService.InsertPayment(printPmt);
                            if (result == null)
                            {
                                logger.InfoFormat("Null payment returned by InsertPayment");
                            }
                            else
                            {
                                logger.DebugFormat("Print payment inserted: {0}", result);
                            }
                            // Set the in-progress indicator so when the print payment shows up in polling
                            // the DB to list the check again, we start that overlay only once and not multiple
                            // times.
                            PaymentScreen.GetPaymentScreen().SetPrintPaymentInProgress(printPayment);
                        } // done with print
                    } // done with cancel
                }
                catch (Exception e)
                {
                    if ((e.Message.Contains("(404) Not Found")) && (logger.IsDebugEnabled == false))
                    {
                        // Happens when WEBHOOK event removes the cancelledPayment from the data base
                    }
                    else
                    {
                        logger.Error("In checkPaymentScreenEvents(): CancelPayment", e);
                    }
                } // done with cancel and print requests

                // Now check for okay on cancel/print/approval...
                try
                {

                    // The row of a payment whose result the user accepted with OK is deleted at
                    // once, instead of waiting for OverlayTimeout.
                    Payment acceptedPayment = PaymentScreen.GetPaymentScreen().GetAcceptedPayment();
                    if (acceptedPayment != null)
                    {
                        logger.InfoFormat("Done with payment and user pressed OK, removing from DB {0}", acceptedPayment);
                        paymentsService.DeletePayment(acceptedPayment.Key);
                    }
                }
                catch (Exception e)
                {
                    if ((e.Message.Contains("(404) Not Found")) && (logger.IsDebugEnabled == false))
                    {
                        // Happens when we delete the row for cancel/approval payment from the database in local poll.
                    }
                    else
                    {
                        logger.Error("In checkPaymentScreenEvents(): DeletePayment", e);
                    }
                }

            }
        }

        /// <summary>
        /// Called from onPaymentsPolled when a cancel is confirmed or the screen was closed. With
        /// no pending cancel on the screen it does nothing; otherwise it returns to the check
        /// without deleting the payment.
        /// </summary>
        private void cancelPayment(bool clearAction = true)
        {
            // Okay, we hit "Cancel" on the payment terminal virtual screen...
            Payment cancelledPayment = PaymentScreen.GetPaymentScreen().GetCancelledPayment(clearAction);
            if(cancelledPayment != null) {
                returnToCheck(cancelledPayment);
            }
        }

        // Return to check originally from Delete...
        private void returnToCheck(Payment pmt, bool deletePaymentFromCheck = false)
        {
            // Cancel/print payment in screen or webhook received...
            try
            {
                // The row is marked COMPLETED_ERROR first. A failure there is only logged, so the
                // terminal still returns to the check.
                logger.DebugFormat("Payment to remove: {0}", pmt);
                paymentsService.UpdatePaymentStatus(pmt.Key, Payment.PmtStatus.COMPLETED_ERROR);
            }
            catch (Exception e)
            {
                logger.Error("DeletePayment: Exception updating payment to remove.", e);
            }

            if (paymentIsOnOpenCheck(pmt)) // is this virtual payment still on the check?
            {
                try
                {
                    // Both callers here pass false, so only the using block's entry and dispose
                    // run, and nothing is removed from the check.
                    using (strategy.ReturnToCheckWhenDone(currentCheckId(), configService.GetConfiguration().NewOrderScreenId))
                    {
                        if(deletePaymentFromCheck) {
                            clients.IberFuncs<IIberFuncs4>().DeletePayment(pmt.TermId, pmt.CheckId, pmt.PaymentId);
                            logger.InfoFormat("Deleted payment from check {0}.", pmt);
                        } else {
                            logger.InfoFormat("Return to check without deleteing payment {0}.", pmt);
                        }
                    }
                }
                catch (COMException e)
                {

                    // 800804a5 = -2147219291 in signed decimal
                    // 00004a5 = 1189 => description: invalid input parameter/IberObject Name in class does not exist
                    // because we removed the lock on the payment, and aloha is disabling IC_PAYMENTS for us
                    var rawAlohaErr = e.ErrorCode & 4095;
                    var rawAlohaErrHex = String.Format("{0:X}", rawAlohaErr);
                    logger.Fatal(
                        String.Format("COMException Errror: ErrorCode: {0}, Aloha error: {1} (0x{2:X})",
                            e.ErrorCode, rawAlohaErr, rawAlohaErrHex));
                    logger.Fatal(e.GetType().Name);
                    logger.Fatal(e.Message);
                    logger.Fatal(e.StackTrace);
                }
                catch (Exception e)
                {
                    logger.Fatal("DeletePayment ERROR ", e);
                }
            } // done if virtual payment still open...
        }

        /////////////
        /// Check ///
        /////////////
        public void Custom(string name)
        {
            // Only one custom event name, compared case-insensitively through ToLower, triggers
            // anything. Even then it is only a check display refresh, and only when ApplyPayment
            // left a check id in checkNeedingFocus.
            try
            {
                if (!paymentsService.Enabled)
                {
                    return;
                }

                // Wait for backend server to finish processing payment and throw back Omnivore-specific
                // "Custom" event for our set focus back on check message
                if ((name.ToLower() != "omnivore-check-focus"))
                {
                    return;
                }
                if (checkNeedingFocus.HasValue)
                {
                    clients.IberFuncs<IIberFuncs>().RefreshCheckDisplay();
                }

            }
            catch (Exception ex)
            {
                logger.Error("Exception in Custom event handler", ex);
            }
        }

        ////////////
        /// Tick ///
        ////////////
        public void OnClockTick()
        {
            // Aloha's periodic callback and the only place queued actions run. With no backend
            // host it returns at once, and queued actions and screen events wait. Otherwise it may
            // start a heartbeat, may start a poll, runs each queued action, then checks the
            // payment screen. Each step catches its own errors, and the outer catch logs anything
            // left.
            if (BackendServer == null) { return; }

            try
            {
                // The timer restarts in finally, so a heartbeat start that throws still waits a
                // full period before the next try.
                if (heartbeatTimer.Elapsed > heartbeatPeriod)
                {
                    try
                    {
                        startHeartbeatIfStopped();
                    }
                    catch (Exception e)
                    {
                        logger.Error("Unable to heartbeat", e);
                    }
                    finally
                    {
                        heartbeatTimer.Reset();
                        heartbeatTimer.Start();
                    }
                }

                // Check for work to do if the poller is stopped and it's been at least the 
                // specified polling frequency since the last complete
                if (
                    paymentsService.Enabled &&
                    configService.Enabled &&
                    (pollingTimer.ElapsedMilliseconds > configService.GetConfiguration().FohPollingFrequency)
                   )
                {
                    // FohPollingFrequency is in milliseconds here. For example, 2000 lets a poll
                    // start on the first tick more than two seconds after the last attempt, and
                    // only if the previous poll thread has ended.
                    try
                    {
                        startPollerIfStopped();
                    }
                    catch (Exception e)
                    {
                        logger.Error("Unable to poll for payments", e);
                    }
                    finally
                    {
                        pollingTimer.Reset();
                        pollingTimer.Start();
                    }
                }

                // A throwing action is passed to the handler it was queued with, and the remaining
                // actions still run on this tick.
                foreach (var uiThreadAction in uiThreadActions.DequeueAll())
                {
                    try
                    {
                        uiThreadAction.Action();
                    }
                    catch (Exception ex)
                    {
                        uiThreadAction.ExceptionHandler(ex);
                    }
                }
                // Screen events are checked after the queued actions, so a cleanup queued by the
                // last poll runs before a new cancel or print press is turned into a row.
                checkPaymentScreenEvents();
            }

            catch (Exception e)
            {
                logger.Error("Uncaught exception in OnClockTick()", e);
            }
        }

        public void LockOrder(int tableId)
        {
            // Forwarded to the strategy only while payments are enabled. Within this class that
            // implies strategy is non-null, because the PosStrategy startup check must have
            // passed.
            if (!paymentsService.Enabled) { return; }
            strategy.HandleLockOrder(tableId);
        }

        // Aloha continues to call this for us after the order has been updated
        public void UnlockOrder(int tableId)
        {
            if (!paymentsService.Enabled) { return; }
            strategy.HandleUnlockOrder(tableId);
        }

        // Unused event handler functions
        public void CloseCheck(int EmployeeId, int QueueId, int TableId, int CheckId) { }
        /// <summary>
        /// None of these empty handlers reads or changes shared state; only the handlers above take
        /// part in the payment and message flow.
        /// </summary>
        public void OpenTable(int EmployeeId, int QueueId, int TableId, int TableDefId, string Name) { }
        public void ApplyPromo(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int PromotionId, int PromoId) { }
        public void ApplyComp(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int CompTypeId, int CompId) { }
        public void StartAddItem(int EmployeeId, int QueueId, int TableId, int CheckId, int EntryId, int ParentEntryId, int ModCodeId, int ItemId, string ItemName, double ItemPrice) { }
        public void AcceptTable(int EmployeeId, int FromTableId, int ToTableId) { }
        public void PostDeletePromo(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int PromotionId, int PromoId) { }
        public void DeleteComp(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int CompTypeId, int CompId) { }
        public void LogOut(int EmployeeId, string Name) { }
        public void IAmMaster() { }
        public void SetQuickComboLevel(int EmployeeId, int QueueId, int TableId, int CheckId, int PromotionId, int PromoId, int nLevel, int nContext) { }
        public void OpenCheck(int EmployeeId, int QueueId, int TableId, int CheckId) { }
        public void EnrollEmployee(int EmployeeId, int numTries) { }
        public void ChangeItemSize(int EmployeeId, int QueueId, int TableId, int CheckId, int EntryId) { }
        public void InitializationComplete() { }
        public void EventNotification(int EmployeeId, int TableId, ALOHA_ACTIVITY_EVENT_NOTIFICATION_TYPES EventNotification) { }
        public void PostDeleteItems(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int ReasonId) { }
        public void CombineOrder(int EmployeeId, int SrcQueueId, int SrcTableId, int SrcCheckId, int DstQueueId, int DstTableId, int DstCheckId) { }
        public void Bump(int TableId) { }
        public void AdjustPayment(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int TenderId, int PaymentId) { }
        public void UpdateItems(int EmployeeId, int QueueId, int TableId, int CheckId) { }
        public void OrderScreen_TableCheckSeatChanged(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int SeatNum) { }
        public void PostDeleteComp(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int CompTypeId, int CompId) { }
        public void PreModifyItem(int EmployeeId, int QueueId, int TableId, int CheckId, int EntryId) { }
        public void MasterDown() { }
        public void SetMasterTerminal(int TerminalId) { }
        public void AdvanceOrder(int EmployeeId, int QueueId, int TableId) { }
        public void OrderItems(int EmployeeId, int QueueId, int TableId, int CheckId, int ModeId) { }
        public void EndOfDay(int IsMaster) { }
        public void Shutdown() { }
        public void NameOrder(int EmployeeId, int QueueId, int TableId, string Name) { }
        public void DeletePayment(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int TenderId, int PaymentId)  { }
        public void CloseTable(int EmployeeId, int QueueId, int TableId) { }
        public void CancelAddItem(int EmployeeId, int QueueId, int TableId, int CheckId, int EntryId) { }
        public void CarryoverId(int Type, int OldId, int NewId) { }
        public void Startup(int hMainWnd) { }
        public void ClockOut(int EmployeeId, string EmpName) { }
        public void RerouteDisplayBoard(int EmployeeId, int QueueId, int TableId, int CheckId, int DisplayBoardID, int ControllingTerminalID, int DefaultOrderModeOverride, int CurrentOrderOnly) { }
        public void ClockIn(int EmployeeId, string EmpName, int JobcodeId, string JobName) { }
        public void TableToShowOnDispBChanged(int nTermID, int TableId) { }
        public void ModifyItem(int EmployeeId, int QueueId, int TableId, int CheckId, int EntryId) { }
        public void DeleteItems(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int ReasonId) { }
        public void OpenItem(int EmployeeId, int EntryId, int ItemId, string Description, double Price) { }
        public void HoldItems(int EmployeeId, int QueueId, int TableId, int CheckId) { }
        public void AddItem(int EmployeeId, int QueueId, int TableId, int CheckId, int EntryId) { }
        public void SaveTab(int EmployeeId, int TableId, string Name) { }
        public void DeletePromo(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int PromotionId, int PromoId) { }
        public void SpecialMessage(int EmployeeId, int MessageId, string Message) { }
        public void TransferTable(int FromEmployeeId, int ToEmployeeId, int TableId, string NewName, int IsGetCheck) { }
        public void AddTab(int EmployeeId, int FromTableId, int ToTableId) { }
    }
}
