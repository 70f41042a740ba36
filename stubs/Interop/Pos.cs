// Stand-in for the POS host's own state: a small in-memory POS (tenders, tables, checks with
// entries and payments, and this terminal's current check) behind IberFuncsClass/IberDepotClass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Interop.INTERCEPTACTIVITYLib;

namespace Interop.AlohaFOHLib
{
    public class PosEntry
    {
        public int ItemId;
        public string Name;
        public double Price;
        public string Message;
        public bool Selected;
        public bool Ordered;
    }

    public class PosPayment
    {
        public int Id;
        public int TenderId;
        public double Amount;
        public double Tip;
    }

    public class PosCheck
    {
        public int Id;
        public int TableId;
        public bool Closed;
        public List<PosEntry> Entries = new List<PosEntry>();
        public List<PosPayment> Payments = new List<PosPayment>();
        /// <summary>
        /// Balance is item prices less payment amounts, rounded to cents, with no tax; a check
        /// balance in the host also counts tax.
        /// </summary>
        public double Balance => Math.Round(Entries.Sum(e => e.Price) - Payments.Sum(p => p.Amount), 2);
    }

    public class PosTable
    {
        public int Id;
        public string Name;
        public bool Closed;
    }

    public class Pos
    {
        public bool TableService;
        public Dictionary<int, string> Tenders = new Dictionary<int, string>();
        public List<PosTable> Tables = new List<PosTable>();
        public List<PosCheck> Checks = new List<PosCheck>();
        public int CurrentCheckId;
        public int CurrentTableId;
        public int NewOrderId;
        public int GotCheckTableId;
        public int Refreshes;
        public List<string> Displayed = new List<string>();
        /// <summary>The loaded plug-in, told of table locks as the host tells it.</summary>
        public InterceptAlohaActivity Activity;
        private int nextId = 1;

        public static Pos Seeded(bool tableService)
        {
            var pos = new Pos { TableService = tableService };
            pos.Tenders[1] = "Cash";
            pos.Tenders[10] = "Visa";
            pos.Tenders[11] = "Mastercard";
            pos.Tables.Add(new PosTable { Id = 1, Name = "Table 1" });
            pos.Tables.Add(new PosTable { Id = 12, Name = "Table 12" });
            pos.Tables.Add(new PosTable { Id = 30, Name = "Bar A" });
            pos.OpenCheck(12, 10.00, 2.50);
            return pos;
        }

        public static COMException Fail(string what) => new COMException("E_FAIL: " + what, unchecked((int)0x80004005));

        public T Do<T>(Func<T> work) { lock (this) { return work(); } }
        public void Do(Action work) { lock (this) { work(); } }

        public PosCheck Check(int id) => Checks.FirstOrDefault(c => c.Id == id) ?? throw Fail("no check " + id);
        public PosTable Table(int id) => Tables.FirstOrDefault(t => t.Id == id) ?? throw Fail("no table " + id);
        public PosPayment Payment(int checkId, int id) => Check(checkId).Payments.FirstOrDefault(p => p.Id == id) ?? throw Fail("no payment " + id);

        /// <summary>Opens a check on a table with one entry a price and puts the terminal on it.</summary>
        public PosCheck OpenCheck(int tableId, params double[] prices) => Do(() =>
        {
            var table = Table(tableId);
            table.Closed = false;
            var check = new PosCheck { Id = nextId++, TableId = tableId };
            check.Entries.AddRange(prices.Select(p => new PosEntry { ItemId = 100, Name = "Item", Price = p, Ordered = true }));
            Checks.Add(check);
            CurrentCheckId = check.Id;
            CurrentTableId = tableId;
            return check;
        });

        public PosPayment AddPayment(int checkId, int tenderId, double amount, double tip) => Do(() =>
        {
            var payment = new PosPayment { Id = nextId++, TenderId = tenderId, Amount = amount, Tip = tip };
            Check(checkId).Payments.Add(payment);
            return payment;
        });

        public void Focus(int id)
        {
            var check = Checks.FirstOrDefault(c => c.Id == id);
            CurrentCheckId = check?.Id ?? CurrentCheckId;
            CurrentTableId = check?.TableId ?? id;
        }

        public void Display(string message)
        {
            Do(() => Displayed.Add(message));
            Console.WriteLine("[POS message] " + message.Replace("\n", Environment.NewLine + "              "));
        }

        public string Describe() => Do(() =>
        {
            var text = new StringBuilder();
            text.AppendLine($"{(TableService ? "table" : "quick")} service; current check {CurrentCheckId}, table {CurrentTableId}");
            text.AppendLine("tenders: " + string.Join(", ", Tenders.Select(t => $"{t.Key} {t.Value}")));
            foreach (var table in Tables)
            {
                text.AppendLine($"table {table.Id} '{table.Name}'{(table.Closed ? " closed" : "")}");
                foreach (var check in Checks.Where(c => c.TableId == table.Id))
                {
                    text.AppendLine($"  check {check.Id}{(check.Closed ? " closed" : "")} balance {check.Balance:0.00}");
                    foreach (var e in check.Entries)
                        text.AppendLine($"    item {e.ItemId} {e.Price:0.00}{(e.Ordered ? "" : " unordered")}{(e.Message == null ? "" : " message: " + e.Message)}");
                    foreach (var p in check.Payments)
                        text.AppendLine($"    payment {p.Id} tender {p.TenderId} amount {p.Amount:0.00} tip {p.Tip:0.00}");
                }
            }
            return text.ToString();
        });
    }
}
