using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using AlohaSatelliteListener.Clients.TerminalApi;
using AlohaSatelliteListener.Models;
using AlohaSatelliteListener.Services;
using Interop.AlohaFOHLib;
using PosHost;
using Xunit;

namespace AlohaSatelliteListener.Tests
{
    /// <summary>
    /// Builds the plug-in as the host stand-in does, against the backend stand-in that the test
    /// command starts, and plays the card terminal through the backend's update route.
    /// </summary>
    internal static class TestHost
    {
        private static bool setUp;

        internal static void SetUp()
        {
            if (setUp) return;
            Program.SetUp("1");
            setUp = true;
        }

        internal static TerminalApiClient Api => new TerminalApiClient("localhost", "terminal", "secret", TimeSpan.FromSeconds(5));

        internal static List<Payment> Payments() => Api.GetPayments(1).Payments.Select(p => p.ToPayment()).ToList();

        internal static void Play(string key, params string[] fields)
        {
            var update = new Dictionary<string, string>();
            for (var i = 0; i + 1 < fields.Length; i += 2) update[fields[i]] = fields[i + 1];
            Api.UpdatePayment(key, update);
        }

        internal static Host Start(bool tableService = false)
        {
            SetUp();
            // A new host process starts with log4net not yet set up.
            typeof(Logging.Logging).GetField("hasBeenSetUp", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            log4net.LogManager.GetRepository(typeof(ActivityHandler).Assembly).ResetConfiguration();
            foreach (var p in Payments()) Api.DeletePayment(p.Key);
            return new Host(Pos.Seeded(tableService));
        }

        /// <summary>Tenders on the host and returns the payment once the backend holds it.</summary>
        internal static Payment Tender(Host host, string command)
        {
            var id = int.Parse(host.Command(command).Split(' ')[1]);
            Payment found = null;
            WaitUntil(() => (found = Payments().FirstOrDefault(p => p.PaymentId == id && p.RequestedAmount > 0)) != null);
            return found;
        }

        /// <summary>Sets a setting that Constants reads once per process; null makes it read again.</summary>
        internal static void Constant(string name, object value) =>
            typeof(Constants).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

        internal static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        internal static bool PaymentsEnabled(Host host) => Field<IPaymentsService>(host.Plugin, "paymentsService").Enabled;

        internal static Host Enabled(bool tableService = false)
        {
            var host = Start(tableService);
            host.Command("fileserver localhost");
            WaitUntil(() => PaymentsEnabled(host));
            return host;
        }

        internal static void WaitUntil(Func<bool> condition, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "timed out waiting");
                Thread.Sleep(100);
            }
        }
    }
}
