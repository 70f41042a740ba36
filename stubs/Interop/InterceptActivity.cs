// Stand-in for the POS host's activity-intercept interop assembly: the event interface that the
// host calls on a loaded plug-in. The real one comes with the host and is not served here.
namespace Interop.INTERCEPTACTIVITYLib
{
    /// <summary>
    /// The enum has no members in this stub, while the host's interop library defines its values.
    /// </summary>
    public enum ALOHA_ACTIVITY_EVENT_NOTIFICATION_TYPES { }

    public interface InterceptAlohaActivity
    {
        void FileServer(string serverName);
        void FileServerDown();
        void LogIn(int employeeId, string name);
        void ApplyPayment(int managerId, int employeeId, int queueId, int tableId, int checkId, int tenderId, int paymentId);
        void Custom(string name);
        void OnClockTick();
        void LockOrder(int tableId);
        void UnlockOrder(int tableId);
        void CloseCheck(int EmployeeId, int QueueId, int TableId, int CheckId);
        void OpenTable(int EmployeeId, int QueueId, int TableId, int TableDefId, string Name);
        void ApplyPromo(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int PromotionId, int PromoId);
        void ApplyComp(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int CompTypeId, int CompId);
        void StartAddItem(int EmployeeId, int QueueId, int TableId, int CheckId, int EntryId, int ParentEntryId, int ModCodeId, int ItemId, string ItemName, double ItemPrice);
        void AcceptTable(int EmployeeId, int FromTableId, int ToTableId);
        void PostDeletePromo(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int PromotionId, int PromoId);
        void DeleteComp(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int CompTypeId, int CompId);
        void LogOut(int EmployeeId, string Name);
        void IAmMaster();
        void SetQuickComboLevel(int EmployeeId, int QueueId, int TableId, int CheckId, int PromotionId, int PromoId, int nLevel, int nContext);
        void OpenCheck(int EmployeeId, int QueueId, int TableId, int CheckId);
        void EnrollEmployee(int EmployeeId, int numTries);
        void ChangeItemSize(int EmployeeId, int QueueId, int TableId, int CheckId, int EntryId);
        void InitializationComplete();
        void EventNotification(int EmployeeId, int TableId, ALOHA_ACTIVITY_EVENT_NOTIFICATION_TYPES EventNotification);
        void PostDeleteItems(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int ReasonId);
        void CombineOrder(int EmployeeId, int SrcQueueId, int SrcTableId, int SrcCheckId, int DstQueueId, int DstTableId, int DstCheckId);
        void Bump(int TableId);
        void AdjustPayment(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int TenderId, int PaymentId);
        void UpdateItems(int EmployeeId, int QueueId, int TableId, int CheckId);
        void OrderScreen_TableCheckSeatChanged(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int SeatNum);
        void PostDeleteComp(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int CompTypeId, int CompId);
        void PreModifyItem(int EmployeeId, int QueueId, int TableId, int CheckId, int EntryId);
        void MasterDown();
        void SetMasterTerminal(int TerminalId);
        void AdvanceOrder(int EmployeeId, int QueueId, int TableId);
        void OrderItems(int EmployeeId, int QueueId, int TableId, int CheckId, int ModeId);
        void EndOfDay(int IsMaster);
        void Shutdown();
        void NameOrder(int EmployeeId, int QueueId, int TableId, string Name);
        void DeletePayment(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int TenderId, int PaymentId);
        void CloseTable(int EmployeeId, int QueueId, int TableId);
        void CancelAddItem(int EmployeeId, int QueueId, int TableId, int CheckId, int EntryId);
        void CarryoverId(int Type, int OldId, int NewId);
        void Startup(int hMainWnd);
        void ClockOut(int EmployeeId, string EmpName);
        void RerouteDisplayBoard(int EmployeeId, int QueueId, int TableId, int CheckId, int DisplayBoardID, int ControllingTerminalID, int DefaultOrderModeOverride, int CurrentOrderOnly);
        void ClockIn(int EmployeeId, string EmpName, int JobcodeId, string JobName);
        void TableToShowOnDispBChanged(int nTermID, int TableId);
        void ModifyItem(int EmployeeId, int QueueId, int TableId, int CheckId, int EntryId);
        void DeleteItems(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int ReasonId);
        void OpenItem(int EmployeeId, int EntryId, int ItemId, string Description, double Price);
        void HoldItems(int EmployeeId, int QueueId, int TableId, int CheckId);
        void AddItem(int EmployeeId, int QueueId, int TableId, int CheckId, int EntryId);
        void SaveTab(int EmployeeId, int TableId, string Name);
        void DeletePromo(int ManagerId, int EmployeeId, int QueueId, int TableId, int CheckId, int PromotionId, int PromoId);
        void SpecialMessage(int EmployeeId, int MessageId, string Message);
        void TransferTable(int FromEmployeeId, int ToEmployeeId, int TableId, string NewName, int IsGetCheck);
        void AddTab(int EmployeeId, int FromTableId, int ToTableId);
    }
}
