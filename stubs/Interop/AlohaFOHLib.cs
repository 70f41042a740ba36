// Stand-in for the POS host's COM API (its interop assembly is not served anywhere). The
// interfaces carry only the members that the plug-in calls; IberFuncsClass and IberDepotClass do
// that work on the small in-memory POS in Pos.cs instead of on a real host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Interop.AlohaFOHLib
{
    public interface IIberFuncs
    {
        int ApplyPayment(int termId, int checkId, int tenderId, double amount, double tip, string ident, string expiration, string track1, string track2);
        void CloseCheck(int termId, int checkId);
        void CloseTable(int termId, int tableId);
        double GetCheckBalance(int termId, int checkId);
        void RefreshCheckDisplay();
    }

    public interface IIberFuncs2 : IIberFuncs
    {
        int BeginItem(int termId, int checkId, int itemId, string name, double price);
        void EndItem(int termId);
        void SelectAllEntriesOnCheck(int termId, int checkId);
        void OrderItems(int termId, int tableId, int modeId);
        void DeselectAllEntries(int termId);
        void ApplySpecialMessage(int termId, int checkId, int entryIndex, string message);
    }

    public interface IIberFuncs4 : IIberFuncs2
    {
        void AdjustPayment(int termId, int checkId, int paymentId, double amount, double tip);
        void DeletePayment(int termId, int checkId, int paymentId);
        void DisplayMessage(string message);
    }

    public interface IIberFuncs6 : IIberFuncs4
    {
        int GetNewOrder(int termId);
    }

    public interface IIberFuncs11 : IIberFuncs6
    {
        bool IsTableService();
    }

    public interface IIberFuncs12 : IIberFuncs11
    {
        void BeginGetCheck(int termId, int checkId);
        void EndGetCheck(int termId);
        void RecallOrder(int termId, int queueId, int tableId);
    }

    public interface IIberFuncs22 : IIberFuncs12
    {
        void SwitchAndDisplayFOHScreen(int termId, int tableId, int screenId);
        void UnlockTable(int termId, int tableId);
    }

    public interface IIberDepot
    {
        IberEnum FindObjectFromId(int type, int id);
        IberEnum GetEnum(int type);
    }

    public interface IberDepot : IIberDepot { }

    /// <summary>One host object: named attributes read live, and child enumerations.</summary>
    public class IberObject
    {
        private readonly Func<string, object> attribute;
        private readonly Func<int, IberEnum> children;

        public IberObject(Func<string, object> attribute, Func<int, IberEnum> children = null)
        {
            this.attribute = attribute;
            this.children = children;
        }

        private object Value(string name) => attribute(name) ?? throw Pos.Fail("no attribute " + name);
        public int GetLongVal(string name) => Convert.ToInt32(Value(name));
        public int GetBoolVal(string name) => Convert.ToBoolean(Value(name)) ? 1 : 0;
        public double GetDoubleVal(string name) => Convert.ToDouble(Value(name));
        public string GetStringVal(string name) => Convert.ToString(Value(name));
        public IberEnum GetEnum(int type) => children?.Invoke(type) ?? throw Pos.Fail("no enum " + type);
    }

    public class IberEnum : IEnumerable<IberObject>
    {
        private readonly List<IberObject> items;

        public IberEnum(IEnumerable<IberObject> items) { this.items = items.ToList(); }

        public int Count => items.Count;
        public IberObject First() => items.Count > 0 ? items[0] : throw Pos.Fail("empty enum");
        public IberObject FindFromLongAttr(string name, int value) => items.FirstOrDefault(o => o.GetLongVal(name) == value);
        public IEnumerator<IberObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    [Guid("6A8C1A5C-6F4B-4B3E-9E52-3D9C2E0C1A01")]
    public class IberFuncsClass : IIberFuncs22
    {
        private readonly Pos pos;
        public IberFuncsClass(Pos pos) { this.pos = pos; }

        /// <summary>
        /// Each termId is ignored here, as every call works on the one in-memory Pos, whereas the
        /// host carries out the call on the terminal that termId names.
        /// </summary>
        public int ApplyPayment(int termId, int checkId, int tenderId, double amount, double tip, string ident, string expiration, string track1, string track2)
            => pos.Do(() => pos.AddPayment(checkId, tenderId, amount, tip).Id);
        public void CloseCheck(int termId, int checkId) => pos.Do(() => pos.Check(checkId).Closed = true);
        public void CloseTable(int termId, int tableId) => pos.Do(() => pos.Table(tableId).Closed = true);
        public double GetCheckBalance(int termId, int checkId) => pos.Do(() => pos.Check(checkId).Balance);
        public void RefreshCheckDisplay() => pos.Do(() => pos.Refreshes++);

        public int BeginItem(int termId, int checkId, int itemId, string name, double price) => pos.Do(() =>
        {
            var entries = pos.Check(checkId).Entries;
            entries.Add(new PosEntry { ItemId = itemId, Name = name, Price = price });
            return entries.Count - 1;
        });
        /// <summary>
        /// EndItem does nothing in this stub, because BeginItem already adds the whole entry; in
        /// the host, an item begun with BeginItem is only completed by EndItem.
        /// </summary>
        public void EndItem(int termId) { }
        public void SelectAllEntriesOnCheck(int termId, int checkId) => pos.Do(() => pos.Check(checkId).Entries.ForEach(e => e.Selected = true));
        public void OrderItems(int termId, int tableId, int modeId) => pos.Do(() =>
            pos.Checks.Where(c => c.TableId == tableId).SelectMany(c => c.Entries).Where(e => e.Selected).ToList().ForEach(e => e.Ordered = true));
        public void DeselectAllEntries(int termId) => pos.Do(() => pos.Checks.SelectMany(c => c.Entries).ToList().ForEach(e => e.Selected = false));
        public void ApplySpecialMessage(int termId, int checkId, int entryIndex, string message) => pos.Do(() => pos.Check(checkId).Entries[entryIndex].Message = message);

        public void AdjustPayment(int termId, int checkId, int paymentId, double amount, double tip) => pos.Do(() =>
        {
            var payment = pos.Payment(checkId, paymentId);
            payment.Amount = amount;
            payment.Tip = tip;
        });
        public void DeletePayment(int termId, int checkId, int paymentId) => pos.Do(() => pos.Check(checkId).Payments.Remove(pos.Payment(checkId, paymentId)));
        /// <summary>
        /// DisplayMessage here only records the text and prints it to the console, while the host
        /// shows it on the terminal's screen.
        /// </summary>
        public void DisplayMessage(string message) => pos.Display(message);

        public int GetNewOrder(int termId) => pos.Do(() => pos.NewOrderId);
        public bool IsTableService() => pos.TableService;

        // Getting a check locks its table, as the host does, and tells the plug-in.
        public void BeginGetCheck(int termId, int checkId)
        {
            var tableId = pos.Do(() => pos.GotCheckTableId = pos.Check(checkId).TableId);
            pos.Activity?.LockOrder(tableId);
        }
        public void EndGetCheck(int termId)
        {
            var tableId = pos.Do(() => pos.GotCheckTableId);
            pos.Activity?.UnlockOrder(tableId);
        }
        public void RecallOrder(int termId, int queueId, int tableId) => pos.Do(() => pos.Focus(tableId));
        public void SwitchAndDisplayFOHScreen(int termId, int tableId, int screenId) => pos.Do(() => pos.Focus(tableId));
        public void UnlockTable(int termId, int tableId) => pos.Activity?.UnlockOrder(tableId);
    }

    [Guid("6A8C1A5C-6F4B-4B3E-9E52-3D9C2E0C1A02")]
    public class IberDepotClass : IberDepot
    {
        private const int TENDERS = 32, CHECKS = 540, CHECK_PAYMENTS = 543, TABLES = 520, TABLE_CHECKS = 526, LOCALSTATE = 720;
        private readonly Pos pos;
        public IberDepotClass(Pos pos) { this.pos = pos; }

        public IberEnum FindObjectFromId(int type, int id)
        {
            var found = GetEnum(type).FindFromLongAttr("ID", id);
            return found != null ? new IberEnum(new[] { found }) : throw Pos.Fail($"no object {id} of type {type}");
        }

        public IberEnum GetEnum(int type) => pos.Do(() =>
        {
            switch (type)
            {
                case TENDERS: return new IberEnum(pos.Tenders.Select(t => Read(n => n == "ID" ? (object)t.Key : n == "NAME" ? t.Value : null)));
                case CHECKS: return new IberEnum(pos.Checks.Select(CheckObject));
                case TABLES: return new IberEnum(pos.Tables.Select(TableObject));
                case LOCALSTATE: return new IberEnum(new[] { Read(n => n == "CURRENT_CHECK_ID" ? (object)pos.CurrentCheckId : n == "CURRENT_TABLE_ID" ? (object)pos.CurrentTableId : null) });
                default: throw Pos.Fail("no enum " + type);
            }
        });

        private IberObject Read(Func<string, object> attribute, Func<int, IberEnum> children = null)
            => new IberObject(name => pos.Do(() => attribute(name)), children);

        private IberObject CheckObject(PosCheck check) => Read(
            n => n == "ID" ? check.Id : n == "TABLE_ID" ? check.TableId : n == "CLOSED" ? (object)check.Closed : null,
            type => type != CHECK_PAYMENTS ? null : pos.Do(() => new IberEnum(check.Payments.ToList().Select(p => Read(
                n => n == "ID" ? p.Id : n == "TENDER_ID" ? p.TenderId : n == "AMOUNT" ? p.Amount : n == "TIP" ? (object)p.Tip : null)))));

        // A table with no open check has no checks enum: the host answers E_FAIL.
        private IberObject TableObject(PosTable table) => Read(
            n => n == "ID" ? table.Id : n == "NAME" ? (object)table.Name : null,
            type => type != TABLE_CHECKS ? null : pos.Do(() =>
            {
                var open = pos.Checks.Where(c => c.TableId == table.Id && !c.Closed).ToList();
                return open.Count > 0 ? new IberEnum(open.Select(CheckObject)) : throw Pos.Fail("no open check on table " + table.Id);
            }));
    }
}
