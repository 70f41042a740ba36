/*
 * Models one payment as the terminal API returns it: numeric ids, a PmtStatus status, approved
 * amounts and timestamps. ToPayment maps it back into the Payment model. That mapping splits the
 * converted TicketId into the check id and the business date, the reverse of how
 * TerminalApiCreatePaymentRequest.FromPayment combines them. ToString is a log dump.
 */
using AlohaSatelliteListener.Models;
using AlohaSatelliteListener.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;
using static AlohaSatelliteListener.Models.Payment;

namespace AlohaSatelliteListener.Clients.TerminalApi
{
    class TerminalApiPaymentResponse
    {
        /// <summary>
        /// Copied into Payment.Key by ToPayment; the create request has no matching field.
        /// </summary>
        [JsonProperty("key")]
        public string Key
        {
            get;
            set;
        }

        [JsonProperty("sellemex_payment_id")]
        public int PaymentId
        {
            get;
            set;
        }

        /// <summary>
        /// Read back through the same TicketIdFromExternalId converter the create request uses to
        /// write it, so both sides agree on the JSON form.
        /// </summary>
        [JsonProperty("sellemex_ticket_id")]
        [JsonConverter(typeof(TicketIdFromExternalId))]
        public TicketId TicketId
        {
            get;
            set;
        }

        [JsonProperty("table_id")]
        public int TableId
        {
            get;
            set;
        }

        [JsonProperty("employee_id")]
        public int EmployeeId
        {
            get;
            set;
        }

        [JsonProperty("tender_id")]
        public int TenderId
        {
            get;
            set;
        }

        [JsonProperty("term_id")]
        public int TermId
        {
            get;
            set;
        }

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
        /// Json.NET maps the JSON value onto PmtStatus, and ToPayment copies it into Payment.Status
        /// unchanged.
        /// </summary>
        [JsonProperty("status")]
        public PmtStatus Status
        {
            get;
            set;
        }

        /// <summary>
        /// If "created_at" or "modified_at" is absent, the property keeps default(DateTime), and
        /// ToPayment copies that default into Payment.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt
        {
            get;
            set;
        }

        [JsonProperty("modified_at")]
        public DateTime ModifiedAt
        {
            get;
            set;
        }

        /// <summary>
        /// Approved values stay 0 when the JSON omits them, which ToPayment cannot tell apart from
        /// an approved zero.
        /// </summary>
        [JsonProperty("approved_amount")]
        public int ApprovedAmount
        {
            get;
            set;
        }

        [JsonProperty("approved_tip")]
        public int ApprovedTip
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
        /// CreatedAt and ModifiedAt are not included in this dump; null strings print as empty
        /// text.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("TerminalApiPaymentResponse:");
            sb.AppendFormat("\tKey: {0}{1}", Key, Environment.NewLine);
            sb.AppendFormat("\tPaymentId: {0}{1}", PaymentId, Environment.NewLine);
            sb.AppendFormat("\tTicketId: {0}{1}", TicketId, Environment.NewLine);
            sb.AppendFormat("\tTableId: {0}{1}", TableId, Environment.NewLine);
            sb.AppendFormat("\tEmployeeId: {0}{1}", EmployeeId, Environment.NewLine);
            sb.AppendFormat("\tTenderId: {0}{1}", TenderId, Environment.NewLine);
            sb.AppendFormat("\tTermId: {0}{1}", TermId, Environment.NewLine);
            sb.AppendFormat("\tRequestedAmount: {0}{1}", RequestedAmount, Environment.NewLine);
            sb.AppendFormat("\tRequestedTip: {0}{1}", RequestedTip, Environment.NewLine);
            sb.AppendFormat("\tStatus: {0}{1}", Status, Environment.NewLine);
            sb.AppendFormat("\tApprovedAmount: {0}{1}", ApprovedAmount, Environment.NewLine);
            sb.AppendFormat("\tApprovedTip: {0}{1}", ApprovedTip, Environment.NewLine);
            sb.AppendFormat("\tDisplayId: {0}{1}", DisplayId, Environment.NewLine);
            sb.AppendFormat("\tErrorMessage: {0}{1}", ErrorMessage, Environment.NewLine);

            return sb.ToString();
        }

        /// <summary>
        /// TicketId must be set, or reading InternalId and DOB throws. Every other property is
        /// copied one-to-one. For example, a ticket built from business date D and check 42 yields
        /// CheckId 42 and BusinessDate D.
        /// </summary>
        public Payment ToPayment()
        {
            return new Payment
            {
                Key = Key,
                Status = Status,
                CheckId = TicketId.InternalId,
                TableId = TableId,
                PaymentId = PaymentId,
                RequestedAmount = RequestedAmount,
                RequestedTip = RequestedTip,
                ApprovedAmount = ApprovedAmount,
                ApprovedTip = ApprovedTip,
                EmployeeId = EmployeeId,
                TenderId = TenderId,
                TermId = TermId,
                DisplayId = DisplayId,
                ErrorMessage = ErrorMessage,
                BusinessDate = TicketId.DOB,
                CreatedAt = CreatedAt,
                ModifiedAt = ModifiedAt
            };
        }
    }
}
