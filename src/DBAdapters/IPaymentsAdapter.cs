/*
 * Contract for storing payments under an integer key, listing them per terminal id, locking
 * approved ones, and moving them through Payment.PmtStatus values with a timestamp and optional
 * error text.
 */
using System;
using System.Collections.Generic;

using AlohaSatelliteListener.Models;

namespace AlohaSatelliteListener.DBAdapters
{
    internal interface IPaymentsAdapter : IDatabaseAdapter
    {
        void InsertPayment(Payment pmt);
        void DeletePayment(int Key);
        List<Payment> GetPayments(int TermId);
        int LockApprovedPayments();
        void UpdatePaymentStatus(int Key, Payment.PmtStatus Status, DateTime ModifiedAt, string ErrorMessage);
        void UpdatePaymentStatus(int Key, Payment.PmtStatus Status, DateTime ModifiedAt);
        void UpdatePaymentId(int Key, int PaymentId);
    }
}
