/*
 * Wraps the "payments" array returned by the terminal API, and logs every
 * TerminalApiPaymentResponse in the list under one header.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace AlohaSatelliteListener.Clients.TerminalApi
{
    class TerminalApiPaymentsResponse
    {
        [JsonProperty("payments")]
        public List<TerminalApiPaymentResponse> Payments
        {
            get;
            set;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("TerminalApiPaymentsResponse:");
            foreach (var pmt in Payments)
            {
                // Each payment's ToString already ends in a newline, so adding Environment.NewLine
                // leaves a blank line between entries; Payments must be non-null for the loop.
                sb.AppendFormat(" {0}{1}", pmt.ToString(), Environment.NewLine);
            }

            return sb.ToString();
        }
    }
}
