/*
 * Tests that start the plug-in through TestHost, drive it with text commands and then check its
 * private service fields by reflection, the terminal log under TMPDIR/pa and the backend's
 * payments and messages. TestHost.Start clears the backend's payments before each host, and
 * TestHost.Enabled also waits until payments report enabled. Environment variables are shared by
 * the whole process, so the tests that change LOCALDIR or SELLEMEX_TERMINAL_API_HOST put them back
 * in finally blocks. Asynchronous results are polled with WaitUntil, and a fixed sleep is used
 * only where a test asserts that something did not happen.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AlohaSatelliteListener.PosStrategy;
using AlohaSatelliteListener.Services;
using AlohaSatelliteListener.Services.TerminalApi;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace AlohaSatelliteListener.Tests
{
    /// <summary>Load, enable and disable, log shipping, employee notifications.</summary>
    public class EnableTests
    {
        /// <summary>
        /// If TMPDIR is unset, GetEnvironmentVariable returns null and Path.Combine throws
        /// ArgumentNullException.
        /// </summary>
        private static string Pa(string file) => Path.Combine(Environment.GetEnvironmentVariable("TMPDIR"), "pa", file);

        /// <summary>
        /// Reads the whole file on each call, so every assertion sees what has been logged up to
        /// that moment.
        /// </summary>
        private static string Log() => File.ReadAllText(Pa("log_term1.txt"));

        [Fact]
        public void LoadPicksStrategyAndLogsToTempFolder()
        {
            // The private field "strategy" is read by name, so renaming it breaks these
            // assertions.
            using (var host = TestHost.Start(tableService: true))
                Assert.IsType<TsStrategy>(TestHost.Field<IPosStrategy>(host.Plugin, "strategy"));
            using (var host = TestHost.Start(tableService: false))
                Assert.IsType<QsStrategy>(TestHost.Field<IPosStrategy>(host.Plugin, "strategy"));
            // Checked after both hosts are disposed, so the log file must outlast the host.
            Assert.True(File.Exists(Pa("log_term1.txt")));
        }

        [Fact]
        public void EnableLogsChecksShipsLogsAndTakesPayments()
        {
            using (var host = TestHost.Enabled())
            {
                Assert.Contains("Terminal-Initiated Payments loading OK", Log());
                Assert.Contains("DOB from aloha.ini: 20261214", Log());
                // The expected values show that the amounts arrive in cents: 12.50 becomes 1250
                // and 1.00 becomes 100.
                host.Command("tender 1 10 12.50 1.00");
                TestHost.WaitUntil(() => TestHost.Payments().Any(p => p.RequestedAmount == 1250 && p.RequestedTip == 100));
                var shipped = Environment.GetEnvironmentVariable("BACKEND_LOGS");
                // The shipped line carries a terminal and level prefix, the FOH terminal tag and
                // the logger name, then a tab before the original message.
                TestHost.WaitUntil(() => File.Exists(shipped) && File.ReadAllText(shipped)
                    .Contains("[terminal 1][INFO] [FOH term 1][AlohaSatelliteListener.ActivityHandler] \tTerminal-Initiated Payments loading OK"));
            }
        }

        [Fact]
        public void WrongPasswordEnablesNothing()
        {
            // CreateDirectory returns the BIN folder, so Parent yields the wrong-password folder,
            // and the config file is written inside BIN.
            var localDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wrong-password", "BIN")).Parent.FullName;
            File.WriteAllText(Path.Combine(localDir, "BIN", "Omnivore.ActivityIntercept.Config.json"), "{\"username\": \"terminal\", \"password\": \"wrong\"}");
            var original = Environment.GetEnvironmentVariable("LOCALDIR");
            try
            {
                using (var host = TestHost.Start())
                {
                    // LOCALDIR is switched only after the host has started and before the
                    // fileserver command that starts enabling.
                    Environment.SetEnvironmentVariable("LOCALDIR", localDir);
                    host.Command("fileserver localhost");
                    // An absence cannot be polled for, so the test waits a fixed three seconds
                    // before checking that nothing was enabled.
                    Thread.Sleep(3000);
                    Assert.False(TestHost.PaymentsEnabled(host));
                    Assert.False(TestHost.Field<IConfigService>(host.Plugin, "configService").Enabled);
                }
            }
            finally { Environment.SetEnvironmentVariable("LOCALDIR", original); }
        }

        [Fact]
        public void ConfigChecksGateTerminalPayments()
        {
            using (var host = TestHost.Start())
            {
                var config = TestHost.Api.GetConfig();
                // With no tenders, only payments stay off, while messages and logs are still
                // enabled.
                config.TendersToIntercept.Clear();
                host.Fire(() => { host.Plugin.InitializeIntegration("localhost", "terminal", "secret", config); return 0; });
                Assert.False(TestHost.PaymentsEnabled(host));
                Assert.True(TestHost.Field<IMessagesService>(host.Plugin, "messagesService").Enabled);
                Assert.True(TestHost.Field<ILogsService>(host.Plugin, "logsService").Enabled);
                Assert.Contains("Terminal-Initiated Payments disabled: no tenders configured", Log());
            }
            using (var host = TestHost.Start())
            {
                var config = TestHost.Api.GetConfig();
                // A DeclineItemId of -1 is logged as null and fails the whole payments load.
                config.DeclineItemId = -1;
                host.Fire(() => { host.Plugin.InitializeIntegration("localhost", "terminal", "secret", config); return 0; });
                Assert.False(TestHost.PaymentsEnabled(host));
                Assert.Contains("Declined payment item ID: null ... FAIL", Log());
                Assert.Contains("Terminal-Initiated Payments loading FAIL", Log());
            }
            using (var host = TestHost.Start())
            {
                // An empty backend host name fails the hostname check.
                host.Fire(() => { host.Plugin.InitializeIntegration("", "terminal", "secret", TestHost.Api.GetConfig()); return 0; });
                Assert.False(TestHost.PaymentsEnabled(host));
                Assert.Contains("Backend Hostname: null or empty ... FAIL", Log());
            }
        }

        [Fact]
        public void HeartbeatRetriesNetworkFailuresUpToTheCount()
        {
            // The listener accepts each connection and closes it at once, counting every attempt
            // the heartbeat makes.
            var listener = new TcpListener(IPAddress.Parse("127.0.0.2"), 4461);
            listener.Start();
            var connections = 0;
            new Thread(() =>
            {
                try { while (true) { listener.AcceptTcpClient().Close(); Interlocked.Increment(ref connections); } }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
            try
            {
                var heartbeat = new TerminalApiHeartbeatService { BackendHost = "127.0.0.2", Username = "terminal", Password = "secret" };
                Assert.False(heartbeat.Heartbeat(3));
                // Exactly three connections for Heartbeat(3) means one attempt per count, with no
                // further retry after the last failure.
                Assert.Equal(3, connections);
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void InitializationErrorWritesDump()
        {
            // File.Delete does not throw when the file is absent, so a stale dump cannot satisfy
            // the assertion.
            File.Delete(Pa("dump_term1.txt"));
            using (var host = TestHost.Start())
                host.Fire(() => { host.Plugin.InitializeIntegration("localhost", "terminal", "secret", null); return 0; });
            Assert.StartsWith("Error dump from initializing integration:", File.ReadAllText(Pa("dump_term1.txt")));
        }

        [Fact]
        public void FileServerDownDisablesUnlessAlternateHostIsSet()
        {
            using (var host = TestHost.Enabled())
            {
                Environment.SetEnvironmentVariable("SELLEMEX_TERMINAL_API_HOST", "localhost");
                try
                {
                    host.Command("fileserverdown");
                    // While an alternate host is set, losing the file server leaves payments
                    // enabled.
                    Assert.True(TestHost.PaymentsEnabled(host));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("SELLEMEX_TERMINAL_API_HOST", null);
                    // The environment variable is cleared first, and the cached constant is reset
                    // to null afterwards, so the next read finds no alternate host.
                    TestHost.Constant("customTerminalApiHost", null);
                }
                host.Command("fileserverdown");
                // Without an alternate host, the same command turns off payments, messages and
                // logs.
                Assert.False(TestHost.PaymentsEnabled(host));
                Assert.False(TestHost.Field<IMessagesService>(host.Plugin, "messagesService").Enabled);
                Assert.False(TestHost.Field<ILogsService>(host.Plugin, "logsService").Enabled);
            }
        }

        [Fact]
        public void LogInShowsPendingMessagesOnceThenDeletesThem()
        {
            using (var host = TestHost.Start())
            {
                host.Command("login 10 Cy");
                Thread.Sleep(1000);
                // Before enabling, logging in shows nothing, and the backend still holds the
                // message for employee 10.
                Assert.Empty(host.Pos.Displayed);
                Assert.Single(TestHost.Api.GetMessages(10).Messages);
            }
            using (var host = TestHost.Enabled())
            {
                host.Command("login 9 Di");
                host.Command("login 8 Bo");
                TestHost.WaitUntil(() => TestHost.Api.GetMessages(8).Messages.Count == 0);
                // Displayed holds a single entry, so logging in as 9 showed nothing, while
                // employee 8's two notes are joined by a newline into one display.
                Assert.Equal(new[] { "First note\nSecond note" }, host.Pos.Displayed);
            }
        }
    }
}
