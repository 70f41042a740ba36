/*
 * Shows a semi-transparent, always-on-top list of recent payments that does not take focus from
 * the POS. GetOverlay creates a single Form on its own STA background thread running a message
 * loop, and waits until the form exists. The poller raises OnPaymentsPolled on its own thread, and
 * that handler marshals the list through Invoke to onPaymentsPolled. onPaymentsPolled rebuilds the
 * grid rows, colours each status from statusDisplays, sizes the form to the rows and hides it when
 * there are none. The window gets a handle at startup but stays hidden until the first non-empty
 * poll.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace AlohaSatelliteListener {
    class Overlay : Form {
        internal DataGridView dGrid;
        private delegate void OnPaymentsPolledDelegate (List<Models.Payment> p);
        /// <summary>
        /// The single form shared by all callers. It is written on the UI thread and read by
        /// GetOverlay's waiting loop and by OnPaymentsPolled.
        /// </summary>
        private static Overlay instance;
        private OnPaymentsPolledDelegate oppDelegate;

        /// <summary>
        /// Height given at creation; onPaymentsPolled never makes the form taller than this.
        /// </summary>
        private int maxHeight;

        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(Overlay));

        internal static Overlay GetOverlay(int x, int y, int width, int height, int idWidth)
        {
            var logger = log4net.LogManager.GetLogger(typeof(Overlay));
            // Only the first call creates the form. Later calls return the existing instance and
            // ignore their position and size arguments.
            if (instance == null) {
                var failed = false;
                try {
                    Thread thread = new Thread(
                        () => {
                            try {
                                // The form is built on the new thread, so it and its handle belong
                                // to that thread's message loop, and all later UI updates must go
                                // through that loop.
                                instance = new Overlay(x, y, width, height, idWidth);
                                instance.FormClosed += 
                                    (object s, FormClosedEventArgs e)=>{
                                        // Application.Exit stops the message loops, so closing the
                                        // overlay ends this thread's Application.Run.
                                        Application.Exit();
                                    };
                                Application.Run(instance);
                            } catch (Exception ex) {
                                logger.Error("Exception in overlay application run thread", ex);   
                                failed = true;
                            }
                        });
                    // WinForms needs a single-threaded apartment. Because this is a background
                    // thread, it does not keep the process alive when the program exits.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.IsBackground = true;
                    thread.Start();
                } catch (Exception ex) {
                    logger.Error("Exception in GetOverlay", ex);
                    failed = true;
                }
                // Busy-waits until the form exists. If the constructor or the thread start throws,
                // the wait ends and null is returned.
                while (instance == null && !failed) {
                    Thread.Sleep(5);
                }
            }
            return instance;
        }

        /// <summary>
        /// Maps each status to its label and cell style. A status missing here makes the lookup in
        /// onPaymentsPolled throw; that is logged, and the rows added so far stay in the grid.
        /// </summary>
        Dictionary<Models.Payment.PmtStatus, StatusDisplay> statusDisplays = 
            new Dictionary<Models.Payment.PmtStatus, StatusDisplay>(){
                { Models.Payment.PmtStatus.COMPLETED_NOT_APPROVED, new StatusDisplay("Declined", errorStyle) },
                { Models.Payment.PmtStatus.COMPLETED_ERROR, new StatusDisplay("Error", errorStyle) },
                { Models.Payment.PmtStatus.COMPLETED, new StatusDisplay("Approved", successStyle) },
                { Models.Payment.PmtStatus.INTERNAL_ERROR, new StatusDisplay("Error", errorStyle) },
                { Models.Payment.PmtStatus.NOT_APPROVED, new StatusDisplay("Received", inProgressStyle) },
                { Models.Payment.PmtStatus.NOT_APPROVED_LOCKED, new StatusDisplay("Applying", inProgressStyle) },
                { Models.Payment.PmtStatus.APPROVED, new StatusDisplay("Received", inProgressStyle) },
                { Models.Payment.PmtStatus.APPROVED_LOCKED, new StatusDisplay("Applying", inProgressStyle) },
                { Models.Payment.PmtStatus.APPROVED_QUEUED, new StatusDisplay("Applying", inProgressStyle) },
                { Models.Payment.PmtStatus.WEBHOOK_SENT, new StatusDisplay("Waiting", inProgressStyle) },
                { Models.Payment.PmtStatus.NEW, new StatusDisplay("Sending", inProgressStyle) },
            };

        internal Overlay(int x, int y, int width, int height, int idWidth)
        {
            maxHeight = height;

            oppDelegate = new OnPaymentsPolledDelegate(onPaymentsPolled);

            // Layout is suspended while the window properties and the grid are set, then applied
            // once at the end.
            this.SuspendLayout();
            this.SetStyle(ControlStyles.Selectable, false);

            this.BackColor = Color.Beige;
            this.ForeColor = Color.Black;

            Opacity = 0.7;
            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            this.AutoScaleMode = AutoScaleMode.None;
            Location = new Point(x,y);
            ClientSize = new System.Drawing.Size(width, height);

            TopMost = true;
            TopLevel = true;


            buildGrid(width, height, idWidth);
            Controls.Add(dGrid);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static readonly string ID_COLUMN = "Id";
        private static readonly string AMOUNT_COLUMN = "Amount";
        private static readonly string STATUS_COLUMN = "Status";

        private static DataGridViewCellStyle inProgressStyle = makeStyle(Color.Black, Color.PaleTurquoise);
        private static DataGridViewCellStyle successStyle = makeStyle(Color.White, Color.Green);
        private static DataGridViewCellStyle warningStyle = makeStyle(Color.Black, Color.Yellow);
        private static DataGridViewCellStyle errorStyle = makeStyle(Color.White, Color.Red);

        private static DataGridViewCellStyle makeStyle(Color foreground, Color background)
        {
            return new DataGridViewCellStyle() {
                ForeColor = foreground,
                SelectionForeColor = foreground,
                BackColor = background,
                SelectionBackColor = background,
                Font = new System.Drawing.Font("Arial", 12)
            };
        }

        private void buildGrid(int width, int height, int idWidth)
        {
            dGrid = new DataGridView();
            dGrid.Name = "Overlay";
            dGrid.Location = new Point(0, 0);
            dGrid.Size = new Size(width,height);
            dGrid.ColumnCount = 3;
            dGrid.DefaultCellStyle = makeStyle(Color.Black, Color.White);
            dGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            dGrid.EditMode = DataGridViewEditMode.EditProgrammatically;

            dGrid.Columns[0].Name = ID_COLUMN;
            dGrid.Columns[1].Name = AMOUNT_COLUMN;
            dGrid.Columns[2].Name = STATUS_COLUMN;

            dGrid.Columns[ID_COLUMN].DefaultCellStyle.Font = new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Bold);
            dGrid.Columns[ID_COLUMN].Width = idWidth;
            dGrid.Columns[AMOUNT_COLUMN].Width = 85;
            // The status column takes the width that is left. With a 300-pixel form and idWidth 60
            // it gets 300 - 60 - 85 = 155 pixels. Size is the form's outer size, which equals the
            // client width here because the border is removed.
            dGrid.Columns[STATUS_COLUMN].Width = Size.Width - idWidth - 85;

            dGrid.RowHeadersVisible = false;
            dGrid.ColumnHeadersVisible = false;
            dGrid.ScrollBars = ScrollBars.None;
            dGrid.AllowUserToAddRows = false;
            dGrid.MultiSelect = false;
            // Disabling the grid blocks clicks and selection, so the overlay only displays.
            dGrid.Enabled = false;
        }

        /// <summary>
        /// Lets Show display the form without activating it, so the POS keeps keyboard focus.
        /// </summary>
        protected override bool ShowWithoutActivation{
            get {
                return true;
            }
        }

        protected override  CreateParams CreateParams {
            get {
                CreateParams createParamsWithoutActivatingWindow = base.CreateParams;
                // Extra extended window-style bits are added to whatever the base Form requests,
                // each time a handle is created.
                createParamsWithoutActivatingWindow.ExStyle |= 0x8080028;
                return createParamsWithoutActivatingWindow;
            }
        }

        protected override void SetVisibleCore(bool value) {
            // The first time the form is asked to become visible without a handle, the handle is
            // created but the form stays hidden. This keeps Application.Run from showing an empty
            // overlay, so only the Show in onPaymentsPolled makes it appear.
            if (!IsHandleCreated & value) {
                value = false;
                CreateHandle();
            }
            base.SetVisibleCore(value);
        }

        internal void OnPaymentsPolled(object sender, AlohaSatelliteListener.Poller.PaymentsPolledArgs e)
        {
            // Polls that arrive before the handle exists are dropped. Invoke blocks the polling
            // thread until the grid update finishes on the UI thread.
            if (instance != null && instance.IsHandleCreated) {
                instance.Invoke(oppDelegate, e.Payments);
            }
        }

        private void onPaymentsPolled(List<AlohaSatelliteListener.Models.Payment> payments)
        {
            try {
                this.SuspendLayout();
                dGrid.Rows.Clear();
                var height = 0;
                // Rows are rebuilt from scratch on each poll, with the most recently modified
                // payment first.
                foreach (var pmt in payments.OrderByDescending(pmt => pmt.ModifiedAt)) {
                    // Approved payments show the approved amount plus tip; every other status
                    // shows the requested amount plus tip.
                    double approvedAmount = pmt.Status == Models.Payment.PmtStatus.APPROVED ?
                        Models.Payment.ConvertIntValueToAloha(pmt.ApprovedAmount + pmt.ApprovedTip) :
                        Models.Payment.ConvertIntValueToAloha(pmt.RequestedAmount + pmt.RequestedTip);
                    var statusDisplay = statusDisplays[pmt.Status];
                    // The amount has thousands separators and two decimals; for example, 1234.5 is
                    // shown as $1,234.50.
                    dGrid.Rows.Add(pmt.DisplayId, string.Format("${0:#,0.00}", approvedAmount), statusDisplay.DefaultText);
                    var row = dGrid.Rows[dGrid.Rows.Count - 1];
                    row.Cells[2].Style = statusDisplay.Style;
                    if (pmt.Status == Models.Payment.PmtStatus.APPROVED) {
                        // An approval above the requested amount or tip turns the status cell
                        // yellow instead of green.
                        if (pmt.RequestedAmount < pmt.ApprovedAmount || pmt.RequestedTip < pmt.ApprovedTip) {
                            row.Cells[2].Style = warningStyle;
                        }
                    } else if (statusDisplay.Style == errorStyle) {
                        // Error rows replace the generic label with the payment's own error
                        // message when it has one.
                        if (!string.IsNullOrEmpty(pmt.ErrorMessage)) {
                            row.Cells[2].Value = pmt.ErrorMessage;
                        }
                    }
                    height = height + row.Height;
                    // Stops once the space left is smaller than one row. With maxHeight 100 and
                    // 22-pixel rows, the height runs 22, 44, 66, 88. After the fourth row only 12
                    // pixels remain, so four rows are shown and the rest are left out.
                    if (maxHeight - height < row.Height){
                        break;
                    }
                }
                // An empty payment list leaves height at 0 and hides the form. Otherwise the grid
                // and the form are sized to exactly the rows shown.
                if (height == 0) {
                    Hide();
                } else {
                    dGrid.Height = height;
                    this.Height = height;
                    Show();
                }                
            } catch (Exception ex) {
                logger.Error("Exception during OnPaymentsPolled in overlay", ex);
            } finally {
                this.ResumeLayout(true);
            }
        }

        /// <summary>
        /// An immutable label and style pair. The styles are the shared static objects, so the
        /// reference comparison with errorStyle above works.
        /// </summary>
        private class StatusDisplay {
            public StatusDisplay (string defaultText, DataGridViewCellStyle style)
            {
                DefaultText = defaultText;
                Style = style;
            }
            public string DefaultText { get; private set; }
            public DataGridViewCellStyle Style { get; private set; }
        }
    }
}
