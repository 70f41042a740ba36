/*
 * Shows a borderless, topmost, maximized overlay with the status of one payment at a time, on its
 * own STA thread started by GetPaymentScreen. Poll results arrive through OnPaymentsPolled, which
 * moves them onto the form's thread with Invoke; onPaymentsPolled then picks the newest
 * displayable payment, renders it with setPaymentInfo and shows or hides the form. Button handlers
 * do not act on payments themselves: they store the chosen payment in fields and flags that other
 * code reads and clears through GetCancelledPayment, GetPrintPayment, GetAcceptedPayment and the
 * in-progress setters. processedPayment keeps the overlay hidden while polls still return a
 * payment the user already closed.
 */
using AlohaSatelliteListener.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static AlohaSatelliteListener.Models.Payment;
using static AlohaSatelliteListener.Properties.Settings;

namespace AlohaSatelliteListener
{
    public class PaymentScreen : Form
    {

        /// <summary>
        /// Chooses which in-progress field IsEventPaymentInProgress compares against.
        /// </summary>
        internal enum EventPaymentType
        {
            CANCEL,
            PRINT
        };

        /// <summary>
        /// Set to the payment rendered by the main branch of onPaymentsPolled; cleared by closeForm
        /// and when a poll has nothing to display.
        /// </summary>
        internal Models.Payment CurrentPayment { get; private set; }
        /// <summary>
        /// Assigned from outside this class; btnPrint_Click copies its TenderId onto the print
        /// payment when both are on the same check.
        /// </summary>
        internal Models.Payment NewPayment { get; set; }

        /// <summary>
        /// Set by the Cancel click; while true the Cancel button stays hidden, and a
        /// COMPLETED_ERROR on the same payment is shown as cancelled.
        /// </summary>
        internal bool CancelPayment { get; private set; }
        /// <summary>
        /// Set to true by btnPrint_Click; this class never sets it back to false.
        /// </summary>
        internal bool PrintPayment { get; private set; }

        private static readonly string ID_COLUMN = "Id";
        private static readonly string AMOUNT_COLUMN = "Amount";
        private static readonly string STATUS_COLUMN = "Status";

        private class StatusStyle
        {
            public StatusStyle(Color foreground, Color background)
            {
                ForegroundColor = foreground;
                BackgroundColor = background;
            }
            public Color ForegroundColor { get; private set; }
            public Color BackgroundColor { get; private set; }
        }

        /// <summary>
        /// setPaymentInfo copies an entry before changing its text or style, so the shared
        /// dictionary entries keep their defaults.
        /// </summary>
        private class StatusDisplay
        {
            public StatusDisplay(string defaultText, StatusStyle statusStyle)
            {
                DefaultText = defaultText;
                StatusStyle = statusStyle;
            }
            public string DefaultText { get; set; }
            public StatusStyle StatusStyle { get; set; }
        }

        /// <summary>
        /// Shared by every display entry; setPaymentInfo compares against errorStyle by reference
        /// to decide whether to show the payment's error message.
        /// </summary>
        private static StatusStyle inProgressStyle = new StatusStyle(Color.Black, Color.PaleTurquoise);
        private static StatusStyle successStyle = new StatusStyle(Color.White, Color.Green);
        private static StatusStyle warningStyle = new StatusStyle(Color.Black, Color.Yellow);
        private static StatusStyle errorStyle = new StatusStyle(Color.White, Color.Red);

        /// <summary>
        /// Assigned on the overlay thread and read from other threads by GetPaymentScreen and
        /// OnPaymentsPolled.
        /// </summary>
        private static PaymentScreen instance;
        private ILog logger = LogManager.GetLogger(typeof(PaymentScreen));

        /// <summary>
        /// setPaymentInfo indexes this map directly, so a status missing from it throws;
        /// onPaymentsPolled catches that and hides the form.
        /// </summary>
        private Dictionary<Models.Payment.PmtStatus, StatusDisplay> statusDisplays = new Dictionary<Models.Payment.PmtStatus, StatusDisplay>()
        {
            { Models.Payment.PmtStatus.COMPLETED_NOT_APPROVED, new StatusDisplay(Constants.PMT_STATUS_MSG_COMPLETED_NOT_APPROVED, errorStyle) },
            { Models.Payment.PmtStatus.COMPLETED_ERROR, new StatusDisplay(Constants.PMT_STATUS_MSG_COMPLETED_ERROR, errorStyle) },
            { Models.Payment.PmtStatus.COMPLETED, new StatusDisplay(Constants.PMT_STATUS_MSG_COMPLETED, successStyle) },
            { Models.Payment.PmtStatus.INTERNAL_ERROR, new StatusDisplay(Constants.PMT_STATUS_MSG_INTERNAL_ERROR, errorStyle) },
            { Models.Payment.PmtStatus.NOT_APPROVED, new StatusDisplay(Constants.PMT_STATUS_MSG_NOT_APPROVED, inProgressStyle) },
            { Models.Payment.PmtStatus.NOT_APPROVED_LOCKED, new StatusDisplay(Constants.PMT_STATUS_MSG_NOT_APPROVED_LOCKED, inProgressStyle) },
            { Models.Payment.PmtStatus.APPROVED, new StatusDisplay(Constants.PMT_STATUS_MSG_APPROVED, inProgressStyle) },
            { Models.Payment.PmtStatus.APPROVED_LOCKED, new StatusDisplay(Constants.PMT_STATUS_MSG_APPROVED_LOCKED, inProgressStyle) },
            { Models.Payment.PmtStatus.APPROVED_QUEUED, new StatusDisplay(Constants.PMT_STATUS_MSG_APPROVED_QUEUED, inProgressStyle) },
            { Models.Payment.PmtStatus.WEBHOOK_SENT, new StatusDisplay(Constants.PMT_STATUS_MSG_PAYMENT_INSTRUCTION, inProgressStyle) },
            { Models.Payment.PmtStatus.NEW, new StatusDisplay(Constants.PMT_STATUS_MSG_NEW, inProgressStyle) }
        };

        /// <summary>
        /// Starts the overlay thread on the first call, then blocks every caller until that thread
        /// has assigned instance; if the thread fails first, it returns null. Because instance is
        /// assigned before Application.Run, the returned form may not have a window handle yet.
        /// </summary>
        internal static PaymentScreen GetPaymentScreen()
        {
            // A static method cannot use the instance logger field, so it gets its own.
            var logger = LogManager.GetLogger(typeof(PaymentScreen));
            // Captured by the thread lambda as well, so a failure in either thread ends the wait
            // loop below.
            var failed = false;

            if (instance == null)
            {
                try
                {
                    var overlayThread = new Thread(new ThreadStart(

                        () =>
                        {
                            try {
                                instance = new PaymentScreen();
                                // Closing the form ends the message loop, which lets
                                // Application.Run return on this thread.
                                instance.FormClosed += (s, e) => Application.Exit();
                                Application.Run(instance);
                                instance.Hide();
                            }
                            catch(Exception ex)
                            {
                                logger.Error("Exception in overlay application run thread", ex);
                                failed = true;
                            }
                            
                        }
                    ));

                    // WinForms needs an STA thread; as a background thread it does not keep the
                    // process alive on exit.
                    overlayThread.SetApartmentState(ApartmentState.STA);
                    overlayThread.IsBackground = true;
                    overlayThread.Start();
                }
                catch (Exception ex)
                {
                    logger.Error("Exception in GetOverlay", ex);
                    failed = true;
                }
            }
            // Polls every 5 ms until the thread has set instance or reported a failure.
            while(instance == null && !failed)
            {
                Thread.Sleep(5);
            }

            return instance;
        }

        /// <summary>
        /// Matches onPaymentsPolled so Invoke can pass it the payment list.
        /// </summary>
        private delegate void OnPaymentsPolledDelegate(List<Models.Payment> p);
        private PaymentScreen.OnPaymentsPolledDelegate oppDelegate;

        private int maxHeight = 0;

        /// <summary>
        /// Set by the Cancel click and handed out by GetCancelledPayment; the in-progress field
        /// below is set by the caller once it acts on it.
        /// </summary>
        private Models.Payment cancelledPayment;
        private Models.Payment cancelledPaymentInProgress;

        /// <summary>
        /// Same pattern as the cancel pair, for the Print click and GetPrintPayment.
        /// </summary>
        private Models.Payment printTypePayment;
        private Models.Payment printPaymentInProgress;

        /// <summary>
        /// Read once by GetAcceptedPayment, which clears it.
        /// </summary>
        private Models.Payment acceptedPayment;
        /// <summary>
        /// Payment closed with OK or Close; onPaymentsPolled hides the form while a poll still
        /// returns it.
        /// </summary>
        private Models.Payment processedPayment;
        /// <summary>
        /// Null means the print dialog has not yet been opened for the current error, so
        /// onPaymentsPolled calls setPrintDialog only on the first sighting.
        /// </summary>
        private Models.Payment paymentWithPrintError;

        /// <summary>
        /// Follows the enable argument of setPrintDialog; while true, onPaymentsPolled keeps the
        /// form shown.
        /// </summary>
        private bool isPrintError = false;

        public PaymentScreen()
        {
            // Kept hidden from creation, so nothing shows until a poll has a payment to display.
            Visible = false;
            
            
            InitializeComponent();
            CancelPayment = false;

            // Created once and reused by every Invoke from OnPaymentsPolled.
            oppDelegate = new OnPaymentsPolledDelegate(this.onPaymentsPolled);

            SuspendLayout();

            // Maximized, borderless and topmost, the form covers the screen; panelStatus, anchored
            // None, stays centered.
            TopMost = true;
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Maximized;

            // OK stays hidden until setPaymentInfo sees a completed status.
            btnOk.Enabled = false;
            btnOk.Visible = false;

            lblMiveFen.Text = "Interceptor v" + Constants.INTERCEPTOR_VERSION + " Powered by MiveFen";
            lblAmount.Text = string.Empty;
            lblTip.Text = string.Empty;

            ResumeLayout(false);
            PerformLayout();

            this.Hide();
        }

        /// <summary>
        /// Runs on the poller's thread; Invoke blocks until the handler has run on the form's
        /// thread. Polls that arrive before the window handle exists are dropped.
        /// </summary>
        internal void OnPaymentsPolled(object sender, Poller.PaymentsPolledArgs e)
        {
            if(instance != null && instance.IsHandleCreated)
                instance.Invoke(this.oppDelegate, e.Payments);
        }

        private void onPaymentsPolled(List<Models.Payment> payments)
        {
            try
            {
                SuspendLayout();

                var paymentCount = 0;
                var paymentsComplete = true;

                // Newest first, so the first displayable payment found is the most recently
                // modified one.
                foreach (var pmt in  payments.OrderByDescending(pmt => pmt.ModifiedAt))
                {
                    // A match on Key, CheckId and PaymentId with the closed payment, before any
                    // displayable one, hides the form and ends this poll; the finally block still
                    // resumes layout.
                    if (processedPayment != null 
                        && processedPayment.Key == pmt.Key 
                        && processedPayment.CheckId == pmt.CheckId 
                        && processedPayment.PaymentId == pmt.PaymentId)
                    {
                        Hide();
                        return;
                    }

                    if(IsCancelPayment(pmt))
                    {
                        continue;
                    }
                    else if(IsPrintPayment(pmt))
                    {
                        // Each print payment visited overwrites the flag, so the oldest one seen
                        // before the break decides it; with no print payments it stays true.
                        if (COMPLETED_STATUSES.Contains(pmt.Status))
                        {
                            paymentsComplete = true;
                        }
                        else
                        {
                            paymentsComplete = false;
                        }
                    }
                    else
                    {
                        // The first payment that is neither cancel nor print type is displayed and
                        // the loop stops, so paymentCount is 0 or 1.
                        paymentCount += 1;
                        if(HasPrintError(pmt))
                        {
                            if(paymentWithPrintError == null)
                            { 
                                // Later polls only update paymentWithPrintError, so the dialog
                                // text is set once per error.
                                setPrintDialog(true, GetPrintError(pmt));
                            }
                            paymentWithPrintError = pmt;
                        }
                        setPaymentInfo(pmt);
                        CurrentPayment = pmt;
                        break;
                    }
                }

                if(isPrintError)
                {
                    if(paymentWithPrintError != null)
                    {
                        // setPaymentInfo sets OK and Cancel from the status, so they are hidden
                        // again after it to keep only Close and Print while the error dialog is
                        // up.
                        setPaymentInfo(paymentWithPrintError);
                    }
                    btnOk.Enabled = false;
                    btnOk.Visible = false;

                    btnCancel.Enabled = false;
                    btnCancel.Visible = false;

                    // Print is enabled only when paymentsComplete is true, for example false while
                    // a newer print payment is still pending.
                    btnPrint.Enabled = paymentsComplete;
                }

                // && binds tighter than ||, so the form shows when there is a displayable payment,
                // or whenever the print-error dialog is up.
                if (payments != null && payments.Count > 0 && paymentCount > 0 || isPrintError == true)
                {
                    Show();
                }
                else
                {
                    // With nothing to display, all per-payment state is reset so the next payment
                    // starts fresh.
                    processedPayment = null;
                    CurrentPayment = null;
                    NewPayment = null;
                    CancelPayment = false;
                    Hide();
                }
            }
            catch (Exception ex)
            {
                // Any failure hides the overlay rather than leaving stale data on screen.
                Hide();

                logger.Error("Exception during OnPaymentsPolled in overlay", ex);
            }finally
            {
                ResumeLayout(true);
            }
        }

        // setter functions for forms

        internal void setPaymentInfo(Models.Payment payment)
        {
            double totalAmt = 0;
            double tipAmt = 0;

            // Approved and completed payments show the approved amount, with any approved tip on
            // its own line; every other status shows requested amount plus requested tip as one
            // total and no tip line.
            if (payment.Status == Models.Payment.PmtStatus.APPROVED
                || payment.Status == Models.Payment.PmtStatus.APPROVED_LOCKED
                || payment.Status == Models.Payment.PmtStatus.APPROVED_QUEUED
                || payment.Status == Models.Payment.PmtStatus.COMPLETED)
            {

                totalAmt = Models.Payment.ConvertIntValueToAloha(payment.ApprovedAmount);
                if (payment.ApprovedTip > 0)
                {
                    tipAmt = Models.Payment.ConvertIntValueToAloha(payment.ApprovedTip);
                }
            }
            else
            {
                totalAmt = Models.Payment.ConvertIntValueToAloha(payment.RequestedAmount + payment.RequestedTip);
            }

            // Formats with thousands separators and two decimals, e.g. 1234.5 becomes "$1,234.50".
            lblAmount.Text = string.Format("${0:#,0.00}", totalAmt);
            if (tipAmt > 0)
            {
                lblTip.Text = string.Format("(Tip: ${0:#,0.00})", tipAmt);
            }
            else
            {
                lblTip.Text = string.Empty;
            }
            lblCheckId.Text = payment.DisplayId;

            PaymentScreen.StatusDisplay defaultDisplay = statusDisplays[payment.Status];
            // A copy, so the edits below never change the shared entry in statusDisplays.
            PaymentScreen.StatusDisplay statusDisplay = new StatusDisplay(defaultDisplay.DefaultText, defaultDisplay.StatusStyle);
            // Shows a cancel message only when Cancel was pressed on this same payment (CheckId
            // and PaymentId) and it ended in COMPLETED_ERROR.
            if (CancelPayment && CurrentPayment != null && CurrentPayment.CheckId == payment.CheckId && CurrentPayment.PaymentId == payment.PaymentId &&
                payment.Status == Models.Payment.PmtStatus.COMPLETED_ERROR)
            {
                statusDisplay.DefaultText = "Payment Request Cancelled.";
                statusDisplay.StatusStyle = warningStyle;
            }
            else if (payment.Status == Models.Payment.PmtStatus.APPROVED && 
                (payment.RequestedAmount < payment.ApprovedAmount || payment.RequestedTip < payment.ApprovedTip))
            {
                statusDisplay.StatusStyle = warningStyle;
            }
            else if(statusDisplay.StatusStyle == errorStyle && !string.IsNullOrEmpty(payment.ErrorMessage))
            {
                statusDisplay.DefaultText = "Error: " + payment.ErrorMessage;
            }

            PmtStatus status = payment.Status;
            // OK appears only for completed statuses, which is how the user dismisses a finished
            // payment.
            if(COMPLETED_STATUSES.Contains(status))
            {
                btnOk.Enabled = true;
                btnOk.Visible = true;
            } else {
                btnOk.Enabled = false;
                btnOk.Visible = false;
            }

            // Cancel shows only for cancellable statuses and only until it has been pressed once.
            if (CANCELLABLE_STATUSES.Contains(payment.Status))
            {
                if (CancelPayment)
                {
                    btnCancel.Enabled = false;
                    btnCancel.Visible = false;
                }
                else
                {
                    btnCancel.Enabled = true;
                    btnCancel.Visible = true;
                }
            } else
            {
                btnCancel.Enabled = false;
                btnCancel.Visible = false;
            }
            
            lblStatusMessage.Text = statusDisplay.DefaultText;
            lblStatusMessage.ForeColor = statusDisplay.StatusStyle.ForegroundColor;
            lblStatusMessage.BackColor = statusDisplay.StatusStyle.BackgroundColor;
            lblStatusMessage.Visible = true;
        }

        /// <summary>
        /// Enabling shows the error text with Close and Print and hides OK; disabling clears
        /// paymentWithPrintError so a later error opens the dialog again.
        /// </summary>
        internal void setPrintDialog(bool enable, string print_error = "")
        {
            lblError.Text = print_error;
            lblError.Visible = enable;

            isPrintError = enable;

            btnClose.Visible = enable;
            btnClose.Enabled = enable;

            btnPrint.Visible = enable;
            btnPrint.Enabled = enable;
           
            if (enable)
            {
                btnOk.Visible = false;
            } else
            {
                paymentWithPrintError = null;
            }
        }

        internal bool IsVisible()
        {
            return Visible;
        }

        /// <summary>
        /// Pass clearAction true to take the pending cancel and drop its in-progress marker; false
        /// only reads it.
        /// </summary>
        internal Models.Payment GetCancelledPayment(bool clearAction = false)
        {
            Models.Payment pmt = cancelledPayment;
            if (clearAction)
            {
                cancelledPayment = null;
                cancelledPaymentInProgress = null;
            }
            return pmt;
        }
        internal void SetCancellingPaymentInProgress(Models.Payment pmt)
        {
            cancelledPaymentInProgress = pmt;
        }
        internal Models.Payment GetPrintPayment(bool clearAction = false)
        {
            Models.Payment pmt = printTypePayment;
            if (clearAction)
            {
                printTypePayment = null;
                printPaymentInProgress = null;
            }
            return pmt;
        }
        internal void SetPrintPaymentInProgress(Models.Payment pmt)
        {
            printPaymentInProgress = pmt;
        }

        /// <summary>
        /// Matches by Key only; a null payment or an unset in-progress field gives false.
        /// </summary>
        internal bool IsEventPaymentInProgress(EventPaymentType eventPaymentType, Models.Payment pmt)
        {
            bool result = false;
            if (pmt != null) { 
                switch(eventPaymentType)
                {
                    case EventPaymentType.CANCEL:
                        result = cancelledPaymentInProgress != null && pmt.Key == cancelledPaymentInProgress.Key;
                        break;
                    case EventPaymentType.PRINT:
                        result = printPaymentInProgress != null && pmt.Key == printPaymentInProgress.Key;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// One-shot read: a second call returns null until OK or Close is pressed again.
        /// </summary>
        internal Models.Payment GetAcceptedPayment()
        {
            Models.Payment pmt = acceptedPayment;
            acceptedPayment = null;
            return pmt;
        }

        // eventHandlers

        private void closeForm(object sender)
        {
            // Casts sender to Button, so it expects to be called only from the OK and Close
            // handlers.
            var buttonName = ((Button)sender).Text;
            if (CurrentPayment != null)
            {
                logger.InfoFormat("{0} button pressed on {1}", buttonName, CurrentPayment);
            }
            else
            {
                logger.InfoFormat("{0} button pressed", buttonName);
            }

            // Both fields get the same payment: acceptedPayment for the caller to collect,
            // processedPayment to keep the overlay hidden while polls still return it.
            acceptedPayment = CurrentPayment;
            processedPayment = acceptedPayment;

            CurrentPayment = null;
            CancelPayment = false;
            Hide();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            closeForm(sender);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (CurrentPayment != null)
            {
                logger.InfoFormat("Cancel button pressed on {0}", CurrentPayment);
            }
            else
            {
                logger.InfoFormat("Cancel button pressed");
            }

            // The form stays open; clearing processedPayment lets the next poll show this payment
            // again, now without the Cancel button.
            cancelledPayment = CurrentPayment;
            CancelPayment = true;
            processedPayment = null;
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
           

            if (CurrentPayment != null)
            {
                logger.InfoFormat("Print button pressed on {0}", CurrentPayment);
            }
            else
            {
                logger.InfoFormat("Print button pressed");
            }

           
            // Same object as CurrentPayment, so the TenderId change below is seen through
            // CurrentPayment too.
            printTypePayment = CurrentPayment;

            if(NewPayment != null && printTypePayment != null && NewPayment.CheckId == printTypePayment.CheckId &&
                NewPayment.TenderId != printTypePayment.TenderId)
            {
                logger.DebugFormat("Print button pressed, setting TenderId from {0} to {1}",
                    printTypePayment.TenderId, NewPayment.TenderId);
                printTypePayment.TenderId = NewPayment.TenderId;
            }

            PrintPayment = true;
            processedPayment = null;
            // Cleared so IsEventPaymentInProgress reports false for PRINT until the caller sets a
            // new in-progress payment.
            printPaymentInProgress = null;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // The dialog is closed first so isPrintError is false before closeForm hides the form;
            // otherwise the next poll would show it again.
            setPrintDialog(false, "");
            closeForm(sender);
        }

        private void PaymentScreen_Load(object sender, EventArgs e)
        {
            // Application.Run shows the form, so Load hides it at once; only onPaymentsPolled
            // shows it.
            Hide();
        }

        /// <summary>
        /// Disposes the container when the form is disposed with disposing true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every control in code; the sample texts here are overwritten at run time: the
        /// constructor sets the version label and clears amount and tip, setPaymentInfo fills check
        /// id, amount and status, and setPrintDialog fills lblError.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PaymentScreen));
            lblStatusMessage = new Label();
            panelStatus = new Panel();
            btnClose = new Button();
            lblError = new Label();
            btnPrint = new Button();
            lblTip = new Label();
            btnCancel = new Button();
            btnOk = new Button();
            pictureBox1 = new PictureBox();
            lblMiveFen = new Label();
            lblAmount = new Label();
            lblCheckId = new Label();
            panelStatus.SuspendLayout();
            ((ISupportInitialize)(pictureBox1)).BeginInit();
            SuspendLayout();
            // 
            // lblStatusMessage
            // 
            lblStatusMessage.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            lblStatusMessage.Font = new Font("Microsoft Sans Serif", 18.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            lblStatusMessage.Location = new Point(1, 133);
            lblStatusMessage.Name = "lblStatusMessage";
            lblStatusMessage.Size = new Size(395, 58);
            lblStatusMessage.TabIndex = 0;
            lblStatusMessage.Text = "Status Message";
            lblStatusMessage.TextAlign = ContentAlignment.MiddleCenter;
            lblStatusMessage.Visible = false;
            // 
            // panelStatus
            // 
            panelStatus.Anchor = AnchorStyles.None;
            panelStatus.Controls.Add(btnClose);
            panelStatus.Controls.Add(lblError);
            panelStatus.Controls.Add(btnPrint);
            panelStatus.Controls.Add(lblTip);
            panelStatus.Controls.Add(btnCancel);
            panelStatus.Controls.Add(btnOk);
            panelStatus.Controls.Add(pictureBox1);
            panelStatus.Controls.Add(lblMiveFen);
            panelStatus.Controls.Add(lblAmount);
            panelStatus.Controls.Add(lblCheckId);
            panelStatus.Controls.Add(lblStatusMessage);
            panelStatus.Font = new Font("Microsoft Sans Serif", 15.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            panelStatus.Location = new Point(215, 4);
            panelStatus.Name = "panelStatus";
            panelStatus.Size = new Size(399, 434);
            panelStatus.TabIndex = 1;
            // 
            // btnClose
            // 
            btnClose.Enabled = false;
            btnClose.Location = new Point(60, 270);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(100, 45);
            btnClose.TabIndex = 11;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Visible = false;
            btnClose.Click += btnClose_Click;
            // 
            // lblError
            // 
            lblError.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            lblError.Font = new Font("Microsoft Sans Serif", 11.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            lblError.ForeColor = Color.Red;
            lblError.Location = new Point(0, 203);
            lblError.Name = "lblError";
            lblError.Size = new Size(399, 56);
            lblError.TabIndex = 10;
            lblError.Text = "Interceptor v1.0.0 Powered by MiveFen";
            lblError.TextAlign = ContentAlignment.TopCenter;
            lblError.Visible = false;
            // 
            // btnPrint
            // 
            btnPrint.Enabled = false;
            btnPrint.Location = new Point(240, 270);
            btnPrint.Name = "btnPrint";
            btnPrint.Size = new Size(100, 45);
            btnPrint.TabIndex = 9;
            btnPrint.Text = "Print";
            btnPrint.UseVisualStyleBackColor = true;
            btnPrint.Visible = false;
            btnPrint.Click += btnPrint_Click;
            // 
            // lblTip
            // 
            lblTip.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            lblTip.Font = new Font("Microsoft Sans Serif", 16.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lblTip.ForeColor = Color.RoyalBlue;
            lblTip.Location = new Point(0, 81);
            lblTip.Name = "lblTip";
            lblTip.Size = new Size(399, 32);
            lblTip.TabIndex = 8;
            lblTip.Text = "(Tip: $1.00)";
            lblTip.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.None;
            btnCancel.Enabled = false;
            btnCancel.Location = new Point(289, 270);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(100, 45);
            btnCancel.TabIndex = 7;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Visible = false;
            btnCancel.Click += btnCancel_Click;
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            btnOk.Enabled = false;
            btnOk.Location = new Point(148, 195);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(100, 45);
            btnOk.TabIndex = 6;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Visible = false;
            btnOk.Click += btnOk_Click;
            // 
            // pictureBox1
            // 
            pictureBox1.Anchor = AnchorStyles.None;
            pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            pictureBox1.Location = new Point(0, 357);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(399, 74);
            pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBox1.TabIndex = 4;
            pictureBox1.TabStop = false;
            // 
            // lblMiveFen
            // 
            lblMiveFen.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            lblMiveFen.Font = new Font("Microsoft Sans Serif", 10.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lblMiveFen.Location = new Point(0, 326);
            lblMiveFen.Name = "lblMiveFen";
            lblMiveFen.Size = new Size(399, 28);
            lblMiveFen.TabIndex = 3;
            lblMiveFen.Text = "Interceptor v1.0.0 Powered by MiveFen";
            lblMiveFen.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblAmount
            // 
            lblAmount.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            lblAmount.Font = new Font("Microsoft Sans Serif", 18.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lblAmount.Location = new Point(1, 52);
            lblAmount.Name = "lblAmount";
            lblAmount.Size = new Size(399, 32);
            lblAmount.TabIndex = 2;
            lblAmount.Text = "$10.00";
            lblAmount.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblCheckId
            // 
            lblCheckId.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            lblCheckId.Font = new Font("Microsoft Sans Serif", 20.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            lblCheckId.Location = new Point(0, 20);
            lblCheckId.Name = "lblCheckId";
            lblCheckId.Size = new Size(399, 32);
            lblCheckId.TabIndex = 1;
            lblCheckId.Text = "Payment Interceptor";
            lblCheckId.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // PaymentScreen
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Controls.Add(panelStatus);
            FormBorderStyle = FormBorderStyle.None;
            Name = "PaymentScreen";
            Text = "PaymentScreen";
            Load += PaymentScreen_Load;
            panelStatus.ResumeLayout(false);
            ((ISupportInitialize)(pictureBox1)).EndInit();
            ResumeLayout(false);

        }

        /// <summary>
        /// Stays null unless components are added to it; Dispose checks it before use.
        /// </summary>
        private IContainer components = null;
        private Label lblStatusMessage;
        private Panel panelStatus;
        private Label lblAmount;
        private Label lblCheckId;
        private Button btnOk;
        private PictureBox pictureBox1;
        private Label lblMiveFen;
        private Button btnCancel;
        private Label lblTip;
        private Button btnPrint;
        private Button btnClose;
        private Label lblError;
    }
}
