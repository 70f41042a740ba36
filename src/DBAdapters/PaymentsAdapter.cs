/*
 * Stores payment records in the webhook_payments table and moves them through statuses.
 * InsertPayment writes a new row, GetPayments reads every row for one terminal with approved and
 * not-approved rows first, and LockApprovedPayments turns APPROVED and NOT_APPROVED rows into
 * their locked counterparts. The Update and Delete methods change a single row chosen by key.
 * InsertPayment and LockApprovedPayments write timestamps as text with DATE_FORMAT_STRING, and
 * GetPayments parses them back with any of DATE_FORMAT_STRINGS. No method here catches exceptions,
 * so a missing database file or an SQL error reaches the caller.
 */
using AlohaSatelliteListener.Models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace AlohaSatelliteListener.DBAdapters
{
    class PaymentsAdapter : DatabaseAdapter
    {
        internal PaymentsAdapter(string dbPath) : base(dbPath) {}

        internal void InsertPayment(Payment pmt)
        {
            var sqlParams = new SQLiteParameter[] {
                new SQLiteParameter("@payment_id", pmt.PaymentId),
                new SQLiteParameter("@check_id", pmt.CheckId),
                new SQLiteParameter("@business_date", pmt.BusinessDate),
                new SQLiteParameter("@term_id", pmt.TermId),
                new SQLiteParameter("@employee_id", pmt.EmployeeId),
                new SQLiteParameter("@tender_id", pmt.TenderId),
                new SQLiteParameter("@requested_amount", pmt.RequestedAmount),
                new SQLiteParameter("@requested_tip", pmt.RequestedTip),
                new SQLiteParameter("@status", pmt.Status.ToString()),
                new SQLiteParameter("@created_at", pmt.CreatedAt.ToString(DATE_FORMAT_STRING)),
                new SQLiteParameter("@modified_at", pmt.ModifiedAt.ToString(DATE_FORMAT_STRING)),
                new SQLiteParameter("@approved_amount", pmt.ApprovedAmount),
                new SQLiteParameter("@approved_tip", pmt.ApprovedTip),
                new SQLiteParameter("@display_id", pmt.DisplayId),
                new SQLiteParameter("@error_message", pmt.ErrorMessage),
            };
            // Both the column list and the '?' placeholders are derived from sqlParams, so fifteen
            // entries give fifteen columns and fifteen placeholders, and adding a column means
            // adding one entry above. The placeholders are positional, so array order must match
            // column order, which deriving both from the same array keeps true. key is not written
            // here.
            string[] columnNames = sqlParams.Select(param => param.ParameterName.TrimStart('@')).ToArray();
            string[] paramPlaceholders = sqlParams.Select(param => "?").ToArray();
            string commandString = 
                " INSERT INTO webhook_payments " +
                $"  ( {string.Join(", ", columnNames)} ) " +
                $"  VALUES ( {string.Join(", ", paramPlaceholders)} ) ";
            logger.DebugFormat("Inserting new payment: display_id {0}, payment_id {1}, check_id {2}, businessdate {3}, tender_id {4}, requested_amount {5}, requested_tip {6}", pmt.DisplayId, pmt.PaymentId, pmt.CheckId, pmt.BusinessDate, pmt.TenderId, pmt.RequestedAmount, pmt.RequestedTip);
            ExecuteNonQuery(commandString, sqlParams);                 
        }

        /// <summary>
        /// Deletes the row with this key; a key that matches no row affects nothing and raises no
        /// error.
        /// </summary>
        internal void DeletePayment(int Key)
        {
            string commandString = $"DELETE FROM webhook_payments WHERE key=@key;";
            var sqlParams = new SQLiteParameter[] {
                new SQLiteParameter("@key", Key)
            };
            ExecuteNonQuery(commandString, sqlParams);
        }

        /// <summary>
        /// Columns read by GetPayments, one for each value the reader maps below; unlike
        /// InsertPayment's list it includes key.
        /// </summary>
        private static readonly List<string> ALL_PAYMENT_FIELDS = new List<string>() {
            "key", "payment_id", "check_id", "business_date", "term_id", "employee_id", "tender_id", "requested_amount",
            "requested_tip", "status", "created_at", "modified_at", "approved_amount", "approved_tip", "display_id",
            "error_message"
        };

        internal List<Payment> GetPayments(int TermId)
        {
            var payments = new List<Payment>();
            // The CASE sorts APPROVED rows first, then NOT_APPROVED, then every other status by
            // its modified_at value, because SQLite orders the integers 1 and 2 before any text
            // value.
            string commandString =
                " SELECT " + string.Join(", ", ALL_PAYMENT_FIELDS.ToArray()) +
                " FROM webhook_payments " +
                " WHERE term_id=@term_id ORDER BY CASE WHEN status='APPROVED' THEN 1 WHEN status='NOT_APPROVED' THEN 2 ELSE modified_at END ASC;";
            var sqlParams = new SQLiteParameter[] {
                new SQLiteParameter("@term_id", TermId)
            };
            using (var rdr = this.ExecuteReader(commandString, sqlParams))
            {
                while (rdr.Read())
                {
                    // key is read as an integer and stored as a string, while payment_id and
                    // check_id are read as text and parsed, so a non-numeric value there throws
                    // FormatException and ends the read. The ParseExact calls try each format in
                    // turn and throw if none fits.
                    payments.Add(new Payment() {
                        Key = rdr.GetInt32(rdr.GetOrdinal("key")).ToString(),
                        PaymentId = int.Parse(rdr.GetString(rdr.GetOrdinal("payment_id"))),
                        CheckId = int.Parse(rdr.GetString(rdr.GetOrdinal("check_id"))),
                        BusinessDate = rdr.GetString(rdr.GetOrdinal("business_date")),
                        TermId = rdr.GetInt32(rdr.GetOrdinal("term_id")),
                        EmployeeId = rdr.GetInt32(rdr.GetOrdinal("employee_id")),
                        TenderId = rdr.GetInt16(rdr.GetOrdinal("tender_id")),
                        RequestedAmount = rdr.GetInt32(rdr.GetOrdinal("requested_amount")),
                        RequestedTip = rdr.GetInt32(rdr.GetOrdinal("requested_tip")),
                        Status = Payment.StatusFromString(rdr.GetString(rdr.GetOrdinal("status"))),
                        CreatedAt = DateTime.ParseExact(rdr.GetString(rdr.GetOrdinal("created_at")), DATE_FORMAT_STRINGS.ToArray(), null, System.Globalization.DateTimeStyles.None),
                        ModifiedAt = DateTime.ParseExact(rdr.GetString(rdr.GetOrdinal("modified_at")), DATE_FORMAT_STRINGS.ToArray(), null, System.Globalization.DateTimeStyles.None),
                        ApprovedAmount = rdr.GetInt32(rdr.GetOrdinal("approved_amount")),
                        ApprovedTip = rdr.GetInt32(rdr.GetOrdinal("approved_tip")),
                        DisplayId = rdr.GetString(rdr.GetOrdinal("display_id")),
                        ErrorMessage = rdr.GetString(rdr.GetOrdinal("error_message")),
                    });
                }
            }
            return payments;
        }

        internal void LockApprovedPayments()
        {
            // Requests to extend the tip should operate on last approved payment, which is locked by this func call.
            string commandString =
                " UPDATE webhook_payments " +
                "   SET modified_at=@modified_at, status=@newstatus" +
                "   WHERE status=@status";
            // The same UPDATE runs twice with different bindings. First APPROVED becomes
            // APPROVED_LOCKED, then NOT_APPROVED becomes NOT_APPROVED_LOCKED, each on its own
            // connection with its own DateTime.Now stamp. Rows already locked or in other statuses
            // are untouched.
            var sqlParams = new SQLiteParameter[] {
                new SQLiteParameter("@status", Payment.PmtStatus.APPROVED.ToString()),
                new SQLiteParameter("@newstatus", Payment.PmtStatus.APPROVED_LOCKED.ToString()),
                new SQLiteParameter("@modified_at", DateTime.Now.ToString(DATE_FORMAT_STRING)),
            };
            ExecuteNonQuery(commandString, sqlParams);

            sqlParams = new SQLiteParameter[] {
                new SQLiteParameter("@status", Payment.PmtStatus.NOT_APPROVED.ToString()),
                new SQLiteParameter("@newstatus", Payment.PmtStatus.NOT_APPROVED_LOCKED.ToString()),
                new SQLiteParameter("@modified_at", DateTime.Now.ToString(DATE_FORMAT_STRING)),
            };
            ExecuteNonQuery(commandString, sqlParams);
        }

        internal void UpdatePaymentStatus(int Key, Payment.PmtStatus Status, DateTime ModifiedAt, string Message)
        {
            string commandString =
                " UPDATE webhook_payments " +
                "   SET status=@status, modified_at=@modified_at ";
            string errorMsgUpdateString = "";
            string queryConstraintString = " WHERE key=@key ";
            var queryParams = new List<SQLiteParameter>() {
                new SQLiteParameter("@status", Status.ToString()),
                new SQLiteParameter("@modified_at", ModifiedAt),
                new SQLiteParameter("@key", Key),
            };
            if (Message != null)
            {
                errorMsgUpdateString = ", error_message=@error_message";
                queryParams.Add(new SQLiteParameter("@error_message", Message));
            }
            ExecuteNonQuery(commandString + errorMsgUpdateString + queryConstraintString, queryParams.ToArray());
        }

        /// <summary>
        /// Status-only update; passing null leaves error_message unchanged.
        /// </summary>
        internal void UpdatePaymentStatus(int Key, Payment.PmtStatus Status, DateTime ModifiedAt)
        {
            this.UpdatePaymentStatus(Key, Status, ModifiedAt, null);
        }

        /// <summary>
        /// Replaces payment_id on the row with this key; a key that matches no row changes nothing.
        /// </summary>
        internal void UpdatePaymentId(int Key, int PaymentId)
        {
            string commandString =
                " UPDATE webhook_payments " +
                "  SET payment_id=@payment_id " +
                "  WHERE key=@key;";
            var sqlParams = new SQLiteParameter[] {
                new SQLiteParameter("@payment_id", PaymentId),
                new SQLiteParameter("@key", Key),
            };
            ExecuteNonQuery(commandString, sqlParams);
        }
    }
}
