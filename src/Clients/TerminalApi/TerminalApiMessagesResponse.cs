/*
 * Wraps the "messages" array returned by the terminal API, and logs each
 * TerminalApiMessageResponse on its own space-prefixed line using that item's ToString.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace AlohaSatelliteListener.Clients.TerminalApi
{
    class TerminalApiMessagesResponse
    {
        [JsonProperty("messages")]
        public List<TerminalApiMessageResponse> Messages
        {
            get;
            set;
        }

        /// <summary>
        /// Messages must be non-null here, because the foreach enumerates it directly; an empty
        /// list prints only the header line.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("TerminalApiMessagesResponse:");
            foreach (var msg in Messages)
            {
                sb.AppendFormat(" {0}{1}", msg, Environment.NewLine);
            }

            return sb.ToString();
        }
    }
}
