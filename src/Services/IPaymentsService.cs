using AlohaSatelliteListener.Models;
using System.Collections.Generic;
using System.Linq;

namespace AlohaSatelliteListener.Services
{
	/// <summary>
	/// Callers should continue with the payment InsertPayment returns rather than the one passed
	/// in, since the insert can assign new values such as the serversplit. Every call identifies a
	/// payment by its string key; the integer id set by UpdatePaymentId is separate.
	/// LockApprovedPayments takes no terminal id, unlike GetPayments.
	/// </summary>
	internal interface IPaymentsService
	{
		/// <summary>
		/// Insert a new payment into the database and return the new values (e.g. With the new serversplit).
		/// </summary>
		/// <param name="pmt">The payment to insert.</param>
		/// <returns>The inserted payment.</returns>
		Payment InsertPayment(Payment pmt);

		/// <summary>
		/// Delete a payment from the database.
		/// </summary>
		/// <param name="key">Key of the payment to delete.</param>
		void DeletePayment(string key);

		/// <summary>
		/// Get the active payments.
		/// </summary>
		/// <param name="termId">Terminal ID of interest.</param>
		/// <returns>List of payments.</returns>
		List<Payment> GetPayments(int termId);

		/// <summary>
		/// Lock the payments that are ready to be processed.
		/// </summary>
		void LockApprovedPayments();

		/// <summary>
		/// Update the local status with an optional error message.
		/// </summary>
		/// <param name="key">Key of the payment.</param>
		/// <param name="status">Status of the payment.</param>
		/// <param name="errorMessage">An optional error message additional information on the error.</param>
		void UpdatePaymentStatus(string key, Payment.PmtStatus status, string errorMessage);

		/// <summary>
		/// Update the status of a given payment.
		/// </summary>
		/// <param name="key">Key of the payment.</param>
		/// <param name="status">Status of the payment.</param>
		void UpdatePaymentStatus(string key, Payment.PmtStatus status);

		/// <summary>
		/// Update the payment id of a payment.
		/// </summary>
		/// <param name="key">Payment key.</param>
		/// <param name="paymentId">ID assigned by Sellemex.</param>
		void UpdatePaymentId(string key, int paymentId);

		bool Enabled { get; set; }
		string BackendHost { get; set; }
		string Username { get; set; }
		string Password { get; set; }
	}
}
