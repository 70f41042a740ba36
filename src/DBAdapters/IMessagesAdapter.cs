/*
 * Contract for reading the notifications still pending for one employee and then deleting the ones
 * that were displayed, on top of the shared database settings.
 */
using System.Collections.Generic;

using AlohaSatelliteListener.Models;

namespace AlohaSatelliteListener.DBAdapters
{
    using EmployeeNotification = Models.EmployeeNotification;

    internal interface IMessagesAdapter : IDatabaseAdapter
    {
        IEnumerable<EmployeeNotification> GetPendingMessages(int employeeId);
        void DeleteDisplayedMessages(IEnumerable<EmployeeNotification> messages);
    }
}
