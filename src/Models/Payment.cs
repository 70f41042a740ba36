/*
 * Represents one payment request as exchanged with the terminal API, with amounts and tips in
 * integer cents. It also groups status values into actionable, completed and cancellable lists.
 * Static helpers convert between the API's cents and the POS's two-decimal dollars and parse
 * status strings. Other helpers recognize special requests that are flagged by reserved amount or
 * tip values. Print errors ride inside ErrorMessage after a tag, and GetPrintError extracts them
 * or substitutes a generic message.
 */
using System;
using System.Collections.Generic;

namespace AlohaSatelliteListener.Models
{
    class Payment
    {
        internal string Key { get; set; }
        internal PmtStatus Status { get; set; }
        internal int CheckId { get; set; }
        internal int TableId { get; set; }
        internal int PaymentId { get; set; }
        internal int RequestedAmount { get; set; } //cents
        internal int RequestedTip { get; set; } //cents
        internal int ApprovedAmount { get; set; } //cents
        internal int ApprovedTip { get; set; } //cents
        internal int EmployeeId { get; set; }
        internal int TenderId { get; set; }
        internal int TermId { get; set; }
        internal string DisplayId { get; set; }
        internal string ErrorMessage { get; set; }
        internal string BusinessDate { get; set; }
        internal DateTime CreatedAt { get; set; }
        internal DateTime ModifiedAt { get; set; }
        /// <summary>
        /// Enum member names must match the API's status strings exactly, because StatusFromString
        /// parses them with Enum.Parse, which is case-sensitive.
        /// </summary>
        internal enum PmtStatus
        {
            NEW,
            WEBHOOK_SENT,
            INTERNAL_ERROR,
            APPROVED,
            NOT_APPROVED,
            APPROVED_LOCKED,
            APPROVED_QUEUED,
            NOT_APPROVED_LOCKED,
            COMPLETED,
            COMPLETED_ERROR,
            COMPLETED_NOT_APPROVED
        };

        /// <summary>
        /// NEW and APPROVED_QUEUED appear in none of the three lists.
        /// </summary>
        internal static List<PmtStatus> ACTIONABLE_STATUSES = new List<PmtStatus>()
        {
            PmtStatus.APPROVED,
            PmtStatus.APPROVED_LOCKED,
            PmtStatus.NOT_APPROVED,
            PmtStatus.NOT_APPROVED_LOCKED,
            PmtStatus.INTERNAL_ERROR
        };

        internal static List<PmtStatus> COMPLETED_STATUSES = new List<PmtStatus>()
        {
            PmtStatus.COMPLETED,
            PmtStatus.COMPLETED_ERROR,
            PmtStatus.COMPLETED_NOT_APPROVED
        };
        internal static List<PmtStatus> CANCELLABLE_STATUSES = new List<PmtStatus>()
        {
            PmtStatus.WEBHOOK_SENT
        };

        internal static PmtStatus StatusFromString(string strStatus)
        {
            // An unknown name throws ArgumentException and null throws ArgumentNullException.
            return (PmtStatus)Enum.Parse(typeof(PmtStatus), strStatus);
        }

        /// <summary>
        /// Converts a double value in dollars to an int value in pennies
        /// </summary>
        internal static int ConvertDoubleValueToSellemex(double value)
        {
            // Convert.ToInt32 rounds rather than truncates. Example: 19.99 * 100 is
            // 1998.9999999999998 as a double and becomes 1999, where a cast would give 1998.
            // Values outside the Int32 range throw OverflowException.
            return Convert.ToInt32(value * 100);
        }

        /// <summary>
        /// Converts a int value in pennies to Aloha's representation of dollars in cents (e.g. 100 pennies = 1.00)
        /// </summary>
        internal static double ConvertIntValueToAloha(int value)
        {
            // Dividing by 100.0 forces floating-point division: 1999 becomes 19.99, where integer
            // division would give 19.
            return Math.Round((value / 100.0), 2);
        }

        internal static bool IsCancelPayment(Payment pmt)
        {
            // A cancel request is recognized by its amount equal to a reserved constant, not by
            // its status.
            return (pmt.RequestedAmount == Constants.CancelPaymentAmount);
        }

        internal static bool IsPrintPayment(Payment pmt)
        {
            return (pmt.RequestedAmount == Constants.PrintPaymentAmount);
        }

        internal static bool IsNonPaymentWebhookMaxRetries(Payment pmt)
        {
            // The tip field doubles as a marker here and is compared with a reserved constant.
            return (pmt.RequestedTip == Constants.NonPaymentWebhookRetries);
        }

        internal static bool HasPrintError(Payment pmt)
        {
            // Show an error message if the key indicates an error
            return (!String.IsNullOrEmpty(pmt.ErrorMessage) &&
                pmt.ErrorMessage.Contains(Constants.PRINT_ERROR_TAG));
        }

        internal static string GetPrintError(Payment pmt)
        {
            if (!HasPrintError(pmt))
            {
                return String.Empty;
            }

            // The substring starts at the tag, so the tag stays as a prefix. Example:
            // "prefix<TAG>detail" becomes "<TAG>detail".
            var errIndex = pmt.ErrorMessage.IndexOf(Constants.PRINT_ERROR_TAG);
            String errMsg = pmt.ErrorMessage.Substring(errIndex);
            // When nothing follows the tag, the generic message is appended so callers still get a
            // tagged, readable error.
            if (!String.IsNullOrEmpty(errMsg) && !errMsg.Equals(Constants.PRINT_ERROR_TAG))
            {
                return errMsg;
            }
            else
            {
                return (Constants.PRINT_ERROR_TAG + Constants.PRINT_ERROR_GENERIC_MSG);
            }
        }
        public override string ToString()
        {
            // The "DOB" label prints BusinessDate.
            return "Payment(" +
                "Key: " + Key +
                ", Status: " + Status +
                ", CheckId: " + CheckId +
                ", TableId: " + TableId +
                ", PaymentId: " + PaymentId +
                ", RequestedAmt/Tip: " + RequestedAmount + " + " + RequestedTip +
                ", ApprovedAmt/Tip: " + ApprovedAmount + " + " + ApprovedTip +
                ", EmployeeId: " + EmployeeId +
                ", TenderId: " + TenderId +
                ", TermId: " + TermId +
                ", DisplayId: " + DisplayId +
                ", Error: " + ErrorMessage +
                ", DOB: " + BusinessDate +
                ", Created: " + CreatedAt +
                ", Modified: " + ModifiedAt +
                ")";
        }
    }
}
