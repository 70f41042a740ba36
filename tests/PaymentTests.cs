using System.Linq;
using System.Reflection;
using System.Threading;
using AlohaSatelliteListener.Models;
using AlohaSatelliteListener.PosStrategy;
using PosHost;
using Xunit;
using static AlohaSatelliteListener.Models.Payment;

namespace AlohaSatelliteListener.Tests
{
    /// <summary>Payment request, approval applied, decline and error, timeouts, focus and locks.</summary>
    public class PaymentTests
    {
        private static Payment WaitFor(string key, PmtStatus status)
        {
            Payment found = null;
            TestHost.WaitUntil(() => (found = TestHost.Payments().FirstOrDefault(p => p.Key == key))?.Status == status);
            return found;
        }

        private static bool Locked(Host host, int table)
        {
            var tables = TestHost.Field<object>(TestHost.Field<IPosStrategy>(host.Plugin, "strategy"), "lockedTables");
            return (bool)tables.GetType().GetMethod("Contains", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tables, new object[] { table });
        }

        [Fact]
        public void PaymentRequestIsZeroedOnCheckAndRecordedNew()
        {
            using (var host = TestHost.Enabled())
            {
                var pmt = TestHost.Tender(host, "tender 1 10 12.50 1.00 7");
                Assert.Equal(PmtStatus.NEW, pmt.Status);
                Assert.Equal((1250, 100, 1, 12, 7, 1, "20261214", "Visa (12)"),
                    (pmt.RequestedAmount, pmt.RequestedTip, pmt.CheckId, pmt.TableId, pmt.EmployeeId, pmt.TermId, pmt.BusinessDate, pmt.DisplayId));
                Assert.Equal(0, host.Pos.Do(() => host.Pos.Payment(1, pmt.PaymentId).Amount));
                Assert.Equal(pmt.PaymentId, PaymentScreen.GetPaymentScreen().NewPayment.PaymentId);

                host.Command("tender 1 1 5.00");
                var bar = host.Pos.OpenCheck(30, 4.00);
                Assert.Equal("Visa (A)", TestHost.Tender(host, $"tender {bar.Id} 10 4.00").DisplayId);
                Assert.Equal(2, TestHost.Payments().Count);
            }
        }

        [Fact]
        public void SecondPaymentWhileOneIsInFlightIsRejectedOrResent()
        {
            using (var host = TestHost.Enabled())
            {
                var first = TestHost.Tender(host, "tender 1 10 5.00");
                var second = TestHost.Tender(host, "tender 1 11 2.00");
                Assert.Equal((PmtStatus.COMPLETED_ERROR, Constants.CHECK_HAS_PAYMENT_IN_FLIGHT_ERROR), (second.Status, second.ErrorMessage));
                Assert.Single(host.Pos.Do(() => host.Pos.Check(1).Payments));

                TestHost.Constant("ovCancelAndResend", true);
                try
                {
                    var third = TestHost.Tender(host, "tender 1 11 3.00");
                    Assert.Equal(PmtStatus.NEW, third.Status);
                    Assert.Equal(PmtStatus.COMPLETED_ERROR, TestHost.Payments().Single(p => p.Key == first.Key).Status);
                }
                finally { TestHost.Constant("ovCancelAndResend", null); }
            }
        }

        [Fact]
        public void ApprovalIsAppliedOnTheCheckAndReportedCompleted()
        {
            using (var host = TestHost.Enabled())
            {
                var pmt = TestHost.Tender(host, "tender 1 10 5.00");
                TestHost.Play(pmt.Key, "status", "APPROVED", "approved_amount", "500", "approved_tip", "75");
                WaitFor(pmt.Key, PmtStatus.COMPLETED);
                var onCheck = host.Pos.Do(() => host.Pos.Payment(1, pmt.PaymentId));
                Assert.Equal((5.00, 0.75), (onCheck.Amount, onCheck.Tip));
                Assert.False(host.Pos.Do(() => host.Pos.Check(1).Closed));

                // Another tender on the check: a new payment replaces it and the backend gets its id.
                var second = TestHost.Tender(host, "tender 1 10 7.50");
                host.Pos.Do(() => host.Pos.Payment(1, second.PaymentId).TenderId = 11);
                TestHost.Play(second.Key, "status", "APPROVED", "approved_amount", "750", "approved_tip", "0");
                var done = WaitFor(second.Key, PmtStatus.COMPLETED);
                var replacement = host.Pos.Do(() => host.Pos.Check(1).Payments.Last());
                Assert.Equal((done.PaymentId, 10, 7.50), (replacement.Id, replacement.TenderId, replacement.Amount));
                Assert.DoesNotContain(host.Pos.Do(() => host.Pos.Check(1).Payments), p => p.Id == second.PaymentId);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PaidOffCheckIsClosedWhenTerminalIsElsewhere(bool tableService)
        {
            using (var host = TestHost.Enabled(tableService))
            {
                var pmt = TestHost.Tender(host, "tender 1 10 12.50");
                host.Command("lock 12");
                var other = host.Pos.OpenCheck(1, 3.00);
                TestHost.Play(pmt.Key, "status", "APPROVED", "approved_amount", "1250", "approved_tip", "0");
                WaitFor(pmt.Key, PmtStatus.COMPLETED);
                TestHost.WaitUntil(() => host.Pos.Do(() => host.Pos.Table(12).Closed));
                Assert.True(host.Pos.Do(() => host.Pos.Check(1).Closed));
                Assert.Equal(other.Id, host.Pos.CurrentCheckId);
                // Quick service unlocks the locked table before closing; table service kept its lock.
                Assert.Equal(tableService, Locked(host, 12));
            }
        }

        [Fact]
        public void ApprovalThatCannotApplyReportsTheFirstReason()
        {
            using (var host = TestHost.Enabled())
            {
                var gone = TestHost.Tender(host, "tender 1 10 5.00");
                host.Pos.Do(() => host.Pos.Check(1).Payments.Clear());
                TestHost.Play(gone.Key, "status", "APPROVED", "approved_amount", "9900", "approved_tip", "0");
                Assert.Equal(Constants.PAYMENT_NOT_FOUND_ERROR, WaitFor(gone.Key, PmtStatus.COMPLETED_ERROR).ErrorMessage);

                var tooMuch = TestHost.Tender(host, "tender 1 10 5.00");
                TestHost.Play(tooMuch.Key, "status", "APPROVED", "approved_amount", "9900", "approved_tip", "0");
                Assert.Equal(Constants.CHECK_PAID_ERROR, WaitFor(tooMuch.Key, PmtStatus.COMPLETED_ERROR).ErrorMessage);

                var closed = TestHost.Tender(host, "tender 1 10 5.00");
                host.Pos.Do(() => host.Pos.Check(1).Closed = true);
                TestHost.Play(closed.Key, "status", "APPROVED", "approved_amount", "9900", "approved_tip", "0");
                Assert.Equal(Constants.CHECK_CLOSED_ERROR, WaitFor(closed.Key, PmtStatus.COMPLETED_ERROR).ErrorMessage);
            }
        }

        [Fact]
        public void DeclineAddsItemWithMessageAndErrorRemovesPayment()
        {
            using (var host = TestHost.Enabled())
            {
                var declined = TestHost.Tender(host, "tender 1 10 5.00");
                TestHost.Play(declined.Key, "status", "NOT_APPROVED", "error_message", "CARD DECLINED");
                WaitFor(declined.Key, PmtStatus.COMPLETED_NOT_APPROVED);
                TestHost.WaitUntil(() => host.Pos.Do(() => host.Pos.Check(1).Payments.Count == 0));
                var item = host.Pos.Do(() => host.Pos.Check(1).Entries.Last());
                Assert.Equal((901, "CARD DECLINED", true), (item.ItemId, item.Message, item.Ordered));

                var errored = TestHost.Tender(host, "tender 1 10 5.00");
                TestHost.Play(errored.Key, "status", "INTERNAL_ERROR");
                WaitFor(errored.Key, PmtStatus.COMPLETED_ERROR);
                TestHost.WaitUntil(() => host.Pos.Do(() => host.Pos.Check(1).Payments.Count == 0));
            }
        }

        [Fact]
        public void StalePaymentsTimeOutFromTheirLastChangeAndFinishedOnesAreDeleted()
        {
            using (var host = TestHost.Enabled())
            {
                var stale = TestHost.Tender(host, "tender 1 10 5.00");
                var queued = TestHost.Tender(host, $"tender {host.Pos.OpenCheck(1, 3.00).Id} 11 1.00");
                TestHost.Play(queued.Key, "status", "APPROVED_QUEUED");
                Thread.Sleep(2500);
                TestHost.Play(stale.Key, "status", "NEW");
                Thread.Sleep(2500);
                // 5 s after it was made, but only 2.5 s after its last change (the timeout is 4 s).
                Assert.Equal(PmtStatus.NEW, TestHost.Payments().Single(p => p.Key == stale.Key).Status);
                // Past the timeout it became INTERNAL_ERROR, which the next poll completes.
                Assert.Contains(TestHost.Payments().Single(p => p.Key == queued.Key).Status, new[] { PmtStatus.INTERNAL_ERROR, PmtStatus.COMPLETED_ERROR });
                WaitFor(stale.Key, PmtStatus.COMPLETED_ERROR);
                TestHost.WaitUntil(() => host.Pos.Do(() => host.Pos.Check(1).Payments.Count == 0));
                TestHost.WaitUntil(() => TestHost.Payments().Count == 0);
            }
        }

        [Fact]
        public void CheckFocusAndLocksFollowPaymentState()
        {
            using (var host = TestHost.Start())
            {
                host.Command("lock 12");
                Assert.False(Locked(host, 12));
            }
            using (var host = TestHost.Enabled())
            {
                host.Command("lock 12");
                Assert.True(Locked(host, 12));
                host.Command("unlock 12");
                Assert.False(Locked(host, 12));

                TestHost.Tender(host, "tender 1 10 12.50");
                var refreshes = host.Pos.Refreshes;
                host.Command("custom omnivore-check-focus");
                Assert.Equal(refreshes, host.Pos.Refreshes);

                var partial = host.Pos.OpenCheck(1, 20.00);
                TestHost.Tender(host, $"tender {partial.Id} 10 5.00");
                refreshes = host.Pos.Refreshes;
                host.Command("custom other-name");
                host.Command("custom omnivore-check-focus");
                Assert.Equal(refreshes + 1, host.Pos.Refreshes);
            }
        }

        [Fact]
        public void CentsConvertBothWays()
        {
            Assert.Equal(1250, ConvertDoubleValueToSellemex(12.50));
            Assert.Equal(30, ConvertDoubleValueToSellemex(0.1 + 0.2));
            Assert.Equal(12.5, ConvertIntValueToAloha(1250));
            Assert.Equal(0.07, ConvertIntValueToAloha(7));
        }
    }
}
