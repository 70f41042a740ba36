/*
 * Builds the request body for creating a payment through the terminal API from the Payment model,
 * with snake_case JSON names set by Newtonsoft attributes. FromPayment turns the numeric ids and
 * the status into strings. It combines the business date and check id into one TicketId, which the
 * TicketIdFromExternalId converter writes instead of letting Json.NET serialize the object's
 * properties. ToString gives a tab-indented, one-field-per-line dump for logging.
 */
using AlohaSatelliteListener.Models;
using AlohaSatelliteListener.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;

namespace AlohaSatelliteListener.Clients.TerminalApi
{
    class TerminalApiCreatePaymentRequest
    {
        [JsonProperty("sellemex_payment_id")]
        public string PaymentId
        {
            get;
            set;
        }
        /// <summary>
        /// Serialized by TicketIdFromExternalId, so the JSON value is whatever that converter
        /// produces from the business date and check id held here, not a nested object.
        /// </summary>
        [JsonProperty("sellemex_ticket_id")]
        [JsonConverter(typeof(TicketIdFromExternalId))]
        public TicketId TicketId
        {
            get;
            set;
        }

        [JsonProperty("table_id")]
        public string TableId
        {
            get;
            set;
        }

        [JsonProperty("employee_id")]
        public string EmployeeId
        {
            get;
            set;
        }

        [JsonProperty("tender_id")]
        public string TenderId
        {
            get;
            set;
        }

        [JsonProperty("term_id")]
        public string TermId
        {
            get;
            set;
        }

        /// <summary>
        /// Passed through from Payment.RequestedAmount without conversion; RequestedTip below is
        /// treated the same way.
        /// </summary>
        [JsonProperty("requested_amount")]
        public int RequestedAmount
        {
            get;
            set;
        }

        [JsonProperty("requested_tip")]
        public int RequestedTip
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the ToString text of Payment.Status, so the JSON carries that text rather than the
        /// value's numeric form.
        /// </summary>
        [JsonProperty("status")]
        public string Status
        {
            get;
            set;
        }

        [JsonProperty("display_id")]
        public string DisplayId
        {
            get;
            set;
        }

        [JsonProperty("error_message")]
        public string ErrorMessage
        {
            get;
            set;
        }

        /// <summary>
        /// String.Format writes null arguments as empty text, so unset string fields show as a
        /// label with nothing after it rather than throwing.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("TerminalApiPaymentResponse:");
            sb.AppendFormat("\tPaymentId: {0}{1}", PaymentId, Environment.NewLine);
            sb.AppendFormat("\tTicketId: {0}{1}", TicketId, Environment.NewLine);
            sb.AppendFormat("\tTableId: {0}{1}", TableId, Environment.NewLine);
            sb.AppendFormat("\tEmployeeId: {0}{1}", EmployeeId, Environment.NewLine);
            sb.AppendFormat("\tTenderId: {0}{1}", TenderId, Environment.NewLine);
            sb.AppendFormat("\tTermId: {0}{1}", TermId, Environment.NewLine);
            sb.AppendFormat("\tRequestedAmount: {0}{1}", RequestedAmount, Environment.NewLine);
            sb.AppendFormat("\tRequestedTip: {0}{1}", RequestedTip, Environment.NewLine);
            sb.AppendFormat("\tStatus: {0}{1}", Status, Environment.NewLine);
            sb.AppendFormat("\tDisplayId: {0}{1}", DisplayId, Environment.NewLine);
            sb.AppendFormat("\tErrorMessage: {0}{1}", ErrorMessage, Environment.NewLine);

            return sb.ToString();
        }

        /// <summary>
        /// pmt must not be null. Its TicketId is built from BusinessDate and CheckId, the same pair
        /// that TerminalApiPaymentResponse.ToPayment reads back as DOB and InternalId. DisplayId
        /// and ErrorMessage are copied as they are, including null.
        /// </summary>
        public static TerminalApiCreatePaymentRequest FromPayment(Payment pmt)
        {
            return new TerminalApiCreatePaymentRequest
            {
                PaymentId = pmt.PaymentId.ToString(),
                TicketId = new TicketId(pmt.BusinessDate, pmt.CheckId),
                TableId = pmt.TableId.ToString(),
                EmployeeId = pmt.EmployeeId.ToString(),
                TenderId = pmt.TenderId.ToString(),
                TermId = pmt.TermId.ToString(),
                RequestedAmount = pmt.RequestedAmount,
                RequestedTip = pmt.RequestedTip,
                Status = pmt.Status.ToString(),
                DisplayId = pmt.DisplayId,
                ErrorMessage = pmt.ErrorMessage
            };
        }
    }
}
