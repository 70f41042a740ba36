/*
 * Holds one employee's notification: the message id, the employee it belongs to and its text, all
 * set by the constructor.
 */
namespace AlohaSatelliteListener.Models
{
    class EmployeeNotification
    {
        internal string MessageId;
        internal int EmployeeId;
        internal string Message;

        internal EmployeeNotification(string messageId, int employeeId, string message)
        {
            MessageId = messageId;
            EmployeeId = employeeId;
            Message = message;
        }
    }
}
