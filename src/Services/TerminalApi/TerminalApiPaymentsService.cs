/*
 * Wraps the backend's payment endpoints. Every public method first checks that the service is
 * enabled and that host, username and password are non-null, throwing NotEnabledException
 * otherwise. It then creates a new client for that one call. Payments are converted to and from
 * the client's request and response types. Updates send only the fields being changed, as a string
 * dictionary.
 */
using AlohaSatelliteListener.Exceptions;
using AlohaSatelliteListener.Models;
using log4net;
using AlohaSatelliteListener.Clients.TerminalApi;
using System.Linq;
using System.Collections.Generic;

namespace AlohaSatelliteListener.Services.TerminalApi
{
    class TerminalApiPaymentsService : IPaymentsService
    {
        private readonly ILog logger = LogManager.GetLogger(typeof(TerminalApiPaymentsService));

        /// <summary>
        /// Only null counts as missing, so empty strings pass.
        /// </summary>
        private bool ready => Enabled && BackendHost != null && Username != null && Password != null;

        public bool Enabled { get; set; } = false;
        public string BackendHost { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public Payment InsertPayment(Payment pmt)
        {
            if (!ready)
                throw new NotEnabledException();

            // The request is built before any client exists, so a conversion failure surfaces
            // before any network call.
            var createPaymentRequest = TerminalApiCreatePaymentRequest.FromPayment(pmt);

            var terminalApiClient = new TerminalApiClient(BackendHost, Username, Password, Constants.HttpTimeout);
            var terminalApiPaymentResponse = terminalApiClient.CreatePayment(createPaymentRequest);
            return terminalApiPaymentResponse.ToPayment();
        }

        public void DeletePayment(string key)
        {
            if (!ready)
                throw new NotEnabledException();

            var terminalApiClient = new TerminalApiClient(BackendHost, Username, Password, Constants.HttpTimeout);

            terminalApiClient.DeletePayment(key);
        }

        public List<Payment> GetPayments(int termId)
        {
            if (!ready)
                throw new NotEnabledException();

            var terminalApiClient = new TerminalApiClient(BackendHost, Username, Password, Constants.HttpTimeout);
            var resp = terminalApiClient.GetPayments(termId);
            // ToList runs the conversion right away, so the result no longer depends on the
            // response object.
            return resp.Payments.Select(x => x.ToPayment()).ToList();
        }

        public void LockApprovedPayments()
        {
            if (!ready)
                throw new NotEnabledException();

            var terminalApiClient = new TerminalApiClient(BackendHost, Username, Password, Constants.HttpTimeout);
            terminalApiClient.LockApprovedPayments();
        }

        public void UpdatePaymentStatus(string key, Payment.PmtStatus status)
        {
            if (!ready)
                throw new NotEnabledException();

            // The status is sent as its enum member name, as returned by ToString.
            var updatePaymentStatusRequest = new Dictionary<string, string>()
            {
                { "status", status.ToString() }
            };

            var terminalApiClient = new TerminalApiClient(BackendHost, Username, Password, Constants.HttpTimeout);
            terminalApiClient.UpdatePayment(key, updatePaymentStatusRequest);
        }

        public void UpdatePaymentStatus(string key, Payment.PmtStatus status, string errorMessage)
        {
            if (!ready)
                throw new NotEnabledException();

            // The error message is sent alongside the status in the same partial update.
            var updatePaymentStatusRequest = new Dictionary<string, string>()
            {
                { "status", status.ToString() },
                { "error_message", errorMessage }
            };

            var terminalApiClient = new TerminalApiClient(BackendHost, Username, Password, Constants.HttpTimeout);
            terminalApiClient.UpdatePayment(key, updatePaymentStatusRequest);
        }

        public void UpdatePaymentId(string key, int paymentId)
        {
            if (!ready)
                throw new NotEnabledException();

            // The id is sent as a decimal string, so 42 is sent as "42".
            var updatePaymentIdRequest = new Dictionary<string, string>()
            {
                { "sellemex_payment_id", paymentId.ToString() }
            };

            var terminalApiClient = new TerminalApiClient(BackendHost, Username, Password, Constants.HttpTimeout);
            terminalApiClient.UpdatePayment(key, updatePaymentIdRequest);
        }
    }
}
