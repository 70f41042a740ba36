/*
 * Fetches pending notifications for one employee and deletes the given displayed ones; the enabled
 * flag, backend host and credentials are settable.
 */
using AlohaSatelliteListener.Models;
using System.Collections.Generic;

namespace AlohaSatelliteListener.Services
{
	internal interface IMessagesService
	{
		IEnumerable<EmployeeNotification> GetPendingMessages(int employeeId);
		void DeleteDisplayedMessages(IEnumerable<EmployeeNotification> messages);

		bool Enabled { get; set; }
		string BackendHost { get; set; }
		string Username { get; set; }
		string Password { get; set; }
	}
}
