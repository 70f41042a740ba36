// Stand-in for the POS host program: it sets the terminal's environment, creates the plug-in
// behind the licence path (through ActivityHandler's internal constructor, with the same services
// as the public one), ticks it like the host's clock, and fires the host's events on that thread.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AlohaSatelliteListener;
using AlohaSatelliteListener.Clients;
using AlohaSatelliteListener.Services.TerminalApi;
using Interop.AlohaFOHLib;

namespace PosHost
{
    internal class StandInClients : IIberClientsFactory
    {
        private readonly IberFuncsClass funcs;
        private readonly IberDepotClass depot;

        internal StandInClients(Pos pos)
        {
            funcs = new IberFuncsClass(pos);
            depot = new IberDepotClass(pos);
        }

        public T IberFuncs<T>() where T : class, IIberFuncs => funcs as T;
        public IIberDepot IberDepot() => depot;
    }

    public class Host : IDisposable
    {
        public Pos Pos { get; }
        public ActivityHandler Plugin { get; }
        private readonly BlockingCollection<Action> events = new BlockingCollection<Action>();
        private readonly Thread clock;
        private volatile bool running = true;

        /// <summary>
        /// What the host sets before it loads the plug-in: terminal number, local folder (with
        /// DATA/ALOHA.INI and the credentials in BIN) and a temp folder.
        /// </summary>
        public static void SetTerminalEnvironment(string terminal, string localDir)
        {
            Environment.SetEnvironmentVariable("TERM", terminal);
            Environment.SetEnvironmentVariable("LOCALDIR", localDir);
            if (new[] { "TMPDIR", "TEMP", "TMP" }.All(v => Environment.GetEnvironmentVariable(v) == null))
                Environment.SetEnvironmentVariable("TMPDIR", Path.GetTempPath());
        }

        public Host(Pos pos)
        {
            // Mono's thread pool grows slowly; the plug-in ships each log line from a pool thread
            // with a blocking request, which would starve its other requests.
            ThreadPool.SetMinThreads(64, 64);
            Pos = pos;
            Plugin = new ActivityHandler(
                clients: new StandInClients(pos),
                configService: new TerminalApiConfigService(),
                logsService: new TerminalApiLogService(),
                messagesService: new TerminalApiMessagesService(),
                paymentsService: new TerminalApiPaymentsService(),
                heartbeatService: new TerminalApiHeartbeatService(),
                poller: new AlohaSatelliteListener.Poller.Poller(),
                logging: new AlohaSatelliteListener.Logging.Logging(),
                backendServer: ActivityHandler.GetAlternateTerminalHost());
            pos.Activity = Plugin;
            clock = new Thread(Tick) { IsBackground = true, Name = "POS clock" };
            clock.Start();
        }

        private void Tick()
        {
            while (running)
            {
                while (events.TryTake(out var fire)) fire();
                Plugin.OnClockTick();
                Thread.Sleep(100);
            }
        }

        /// <summary>Fires an event on the clock thread and waits for it.</summary>
        public T Fire<T>(Func<T> work)
        {
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                events.Add(() =>
                {
                    try { result = work(); } catch (Exception ex) { error = ex; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null) throw error;
            return result;
        }

        /// <summary>Runs one typed command and returns what it prints.</summary>
        public string Command(string line)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            int Int(int i) => int.Parse(words[i]);
            double Money(int i) => words.Length > i ? double.Parse(words[i], CultureInfo.InvariantCulture) : 0;
            switch (words[0].ToLowerInvariant())
            {
                case "fileserver": return Fire(() => { Plugin.FileServer(words[1]); return "file server " + words[1]; });
                case "fileserverdown": return Fire(() => { Plugin.FileServerDown(); return "file server down"; });
                case "login": return Fire(() => { Plugin.LogIn(Int(1), string.Join(" ", words.Skip(2))); return "logged in " + words[1]; });
                case "open":
                    var check = Pos.OpenCheck(Int(1), Enumerable.Range(2, words.Length - 2).Select(Money).ToArray());
                    return $"check {check.Id} on table {check.TableId}";
                case "tender":
                    // The tender goes on the check first; then the host tells the plug-in.
                    var checkId = Int(1);
                    var tableId = Pos.Do(() => Pos.Check(checkId).TableId);
                    var payment = Pos.AddPayment(checkId, Int(2), Money(3), Money(4));
                    var employee = words.Length > 5 ? Int(5) : 7;
                    return Fire(() => { Plugin.ApplyPayment(0, employee, 0, tableId, checkId, payment.TenderId, payment.Id); return $"payment {payment.Id} on check {checkId}"; });
                case "lock": return Fire(() => { Plugin.LockOrder(Int(1)); return "locked table " + words[1]; });
                case "unlock": return Fire(() => { Plugin.UnlockOrder(Int(1)); return "unlocked table " + words[1]; });
                case "custom": return Fire(() => { Plugin.Custom(words[1]); return "custom " + words[1]; });
                case "state": return Pos.Describe();
                default: return "commands: fileserver NAME | fileserverdown | login EMPLOYEE NAME | open TABLE PRICE... | tender CHECK TENDER AMOUNT [TIP [EMPLOYEE]] | lock TABLE | unlock TABLE | custom NAME | state | quit";
            }
        }

        public void Dispose()
        {
            running = false;
            clock.Join();
        }
    }

    public static class Program
    {
        /// <summary>Usage: PosHost [qs|ts]; typed commands on standard input.</summary>
        public static void Main(string[] args)
        {
            var terminal = Environment.GetEnvironmentVariable("POS_TERMINAL") ?? "1";
            SetUp(terminal);
            using (var host = new Host(Pos.Seeded(tableService: args.FirstOrDefault() == "ts")))
            {
                Console.WriteLine("POS host loaded the plug-in on terminal " + terminal + "; type 'help' for commands.");
                Console.Write(host.Pos.Describe());
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    try { Console.WriteLine(host.Command(line)); }
                    catch (Exception ex) { Console.WriteLine("error: " + ex.Message); }
                }
            }
        }

        public static void SetUp(string terminal) =>
            Host.SetTerminalEnvironment(terminal, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localdir"));
    }
}
