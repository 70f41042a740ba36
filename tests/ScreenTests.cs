using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlohaSatelliteListener.Models;
using PosHost;
using Xunit;
using static AlohaSatelliteListener.Models.Payment;

namespace AlohaSatelliteListener.Tests
{
    /// <summary>The payment screen, cancel and print from it, and the overlay.</summary>
    public class ScreenTests
    {
        private static PaymentScreen Screen => PaymentScreen.GetPaymentScreen();

        private static T On<T>(Form form, Func<T> read) => (T)form.Invoke(read);

        private static Control Find(Form form, string name) => form.Controls.Find(name, true).Single();

        private static string Text(string name) => On(Screen, () => Find(Screen, name).Text);

        private static bool Shown(string name) => On(Screen, () => Find(Screen, name).Visible);

        private static void Press(string name) => Screen.Invoke(new Action(() => ((Button)Find(Screen, name)).PerformClick()));

        private static Payment[] Requests(int amount) => TestHost.Payments().Where(p => p.RequestedAmount == amount).ToArray();

        [Fact]
        public void PaymentScreenShowsNewestPaymentAndOkDeletesIt()
        {
            using (var host = TestHost.Enabled())
            {
                var pmt = TestHost.Tender(host, "tender 1 10 12.50 1.00");
                TestHost.WaitUntil(() => Screen.IsVisible() && On(Screen, () => Screen.CurrentPayment?.Key) == pmt.Key && Text("lblStatusMessage") == "Sending");
                Assert.Equal(("Visa (12)", "$13.50", ""), (Text("lblCheckId"), Text("lblAmount"), Text("lblTip")));
                Assert.Equal(Color.PaleTurquoise, On(Screen, () => Find(Screen, "lblStatusMessage").BackColor));

                TestHost.Play(pmt.Key, "status", "APPROVED", "approved_amount", "1250", "approved_tip", "100");
                TestHost.WaitUntil(() => Text("lblStatusMessage") == "Approved");
                Assert.Equal(("$12.50", "(Tip: $1.00)", Color.Green), (Text("lblAmount"), Text("lblTip"), On(Screen, () => Find(Screen, "lblStatusMessage").BackColor)));
                Assert.True(Shown("btnOk"));
                Press("btnOk");
                Assert.False(Screen.IsVisible());
                TestHost.WaitUntil(() => TestHost.Payments().Count == 0, seconds: 2);
                System.Threading.Thread.Sleep(1000);
                Assert.False(Screen.IsVisible());
            }
        }

        [Fact]
        public void CancelSendsOneRetriedRequestThenReturnsToCheck()
        {
            using (var host = TestHost.Enabled())
            {
                var pmt = TestHost.Tender(host, "tender 1 10 12.50");
                TestHost.Play(pmt.Key, "status", "WEBHOOK_SENT");
                TestHost.WaitUntil(() => Shown("btnCancel"));
                Press("btnCancel");
                TestHost.WaitUntil(() => Requests(Constants.CancelPaymentAmount).Length == 1);
                // Still NEW after NonPaymentWebhookRetrySecs: deleted and sent again, counting in the tip.
                TestHost.WaitUntil(() => Requests(Constants.CancelPaymentAmount).SingleOrDefault()?.RequestedTip == 1);
                var request = Requests(Constants.CancelPaymentAmount).Single();
                Assert.Equal((pmt.PaymentId, pmt.CheckId, PmtStatus.NEW), (request.PaymentId, request.CheckId, request.Status));
                TestHost.Play(request.Key, "status", "WEBHOOK_SENT");
                TestHost.WaitUntil(() => TestHost.Payments().Single(p => p.Key == pmt.Key).Status == PmtStatus.COMPLETED_ERROR);
                TestHost.WaitUntil(() => Text("lblStatusMessage") == "Payment Request Cancelled.");
                Assert.Equal(Color.Yellow, On(Screen, () => Find(Screen, "lblStatusMessage").BackColor));
            }
        }

        [Fact]
        public void PrintErrorOffersPrintWhichSendsOneRequestAndCloseHides()
        {
            using (var host = TestHost.Enabled())
            {
                var pmt = TestHost.Tender(host, "tender 1 10 12.50");
                TestHost.Play(pmt.Key, "status", "WEBHOOK_SENT", "error_message", "PRINT_ERROR: Printer jammed");
                TestHost.WaitUntil(() => Shown("lblError") && Shown("btnPrint") && Shown("btnClose"));
                Assert.Equal("PRINT_ERROR: Printer jammed", Text("lblError"));
                Assert.False(Shown("btnCancel"));
                Press("btnPrint");
                TestHost.WaitUntil(() => Requests(Constants.PrintPaymentAmount).Length == 1);
                TestHost.WaitUntil(() => Requests(Constants.PrintPaymentAmount).SingleOrDefault()?.RequestedTip == 1);
                TestHost.Play(Requests(Constants.PrintPaymentAmount).Single().Key, "status", "WEBHOOK_SENT");
                TestHost.WaitUntil(() => Requests(Constants.PrintPaymentAmount).Length == 0);
                Assert.Equal(PmtStatus.WEBHOOK_SENT, TestHost.Payments().Single(p => p.Key == pmt.Key).Status);
                Press("btnClose");
                Assert.False(Shown("lblError"));
                Assert.False(Screen.IsVisible());
                TestHost.WaitUntil(() => TestHost.Payments().Count == 0);
            }
        }

        [Fact]
        public void OverlayListsPaymentsNewestFirstInStatusColours()
        {
            TestHost.Constant("ovSinglePayment", false);
            try
            {
                using (var host = TestHost.Enabled())
                {
                    var first = TestHost.Tender(host, "tender 1 10 12.50 1.00");
                    var second = TestHost.Tender(host, $"tender {host.Pos.OpenCheck(1, 8.00).Id} 11 8.00");
                    var third = TestHost.Tender(host, $"tender {host.Pos.OpenCheck(30, 4.00).Id} 10 4.00");
                    var fourth = TestHost.Tender(host, $"tender {host.Pos.OpenCheck(30, 2.00).Id} 10 2.00");
                    TestHost.Play(third.Key, "status", "NOT_APPROVED", "error_message", "DECLINED");
                    var overlay = Overlay.GetOverlay(0, 0, 0, 0, 0);
                    Func<string[][]> rows = () => On(overlay, () => overlay.dGrid.Rows.Cast<DataGridViewRow>()
                        .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value as string).ToArray()).ToArray());
                    TestHost.WaitUntil(() => On(overlay, () => overlay.Visible) && rows().FirstOrDefault()?[2] == "DECLINED");
                    // Newest first, cut to the configured height (70 pixels).
                    Assert.Equal(new[] { "Visa (A)", "$4.00", "DECLINED" }, rows()[0]);
                    Assert.Equal(new[] { "Visa (A)", "$2.00", "Sending" }, rows()[1]);
                    Assert.True(rows().Length < 4 && On(overlay, () => overlay.dGrid.Rows.Cast<DataGridViewRow>().Sum(r => r.Height)) <= 70);
                    Assert.Equal(Color.Red, On(overlay, () => overlay.dGrid.Rows[0].Cells[2].Style.BackColor));
                    Assert.Equal(Color.PaleTurquoise, On(overlay, () => overlay.dGrid.Rows[1].Cells[2].Style.BackColor));

                    foreach (var p in TestHost.Payments()) TestHost.Api.DeletePayment(p.Key);
                    TestHost.WaitUntil(() => !On(overlay, () => overlay.Visible));
                }
                // A form that cannot be built (a zero-width id column) ends the wait with no overlay.
                var instance = typeof(Overlay).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
                var built = instance.GetValue(null);
                instance.SetValue(null, null);
                try { Assert.True(System.Threading.Tasks.Task.Run(() => Overlay.GetOverlay(0, 0, 0, 0, 0)).Wait(10000)); }
                finally { instance.SetValue(null, built); }
            }
            finally { TestHost.Constant("ovSinglePayment", null); }
        }
    }
}
