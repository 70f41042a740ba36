/*
 * Provides the JSON pieces for reading the agent configuration from the terminal API.
 * TicketIdFromExternalId writes a TicketId as its bare ExternalId string and reads it back by
 * building a TicketId from the raw token. BooleanJsonConverter only reads; it accepts several
 * textual and numeric spellings of true and false. TerminalApiConfigResponse maps the snake_case
 * keys of the config payload onto IAgentConfig properties and applies the boolean converter to
 * every flag field. Its ToString gives a tab-indented, one-setting-per-line dump for logging.
 */
using AlohaSatelliteListener.Services;
using AlohaSatelliteListener.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

namespace AlohaSatelliteListener.Utilities
{
    public class TicketIdFromExternalId : JsonConverter
    {
        /// <summary>
        /// The equality test matches only the exact TicketId type, not types derived from it.
        /// </summary>
        public override bool CanConvert(Type objectType) => objectType == typeof(TicketId);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Only ExternalId is written, so the JSON holds a plain string rather than an object,
            // and ReadJson expects that same shape.
            writer.WriteValue(((TicketId)value).ExternalId);
        }

        /// <summary>
        /// The token value is cast straight to string, so a numeric token makes the cast throw, and
        /// a JSON null produces a TicketId built from null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => new TicketId((string)reader.Value);
    }

}

namespace AlohaSatelliteListener.Clients.TerminalApi
{
    public class BooleanJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(bool));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Lowercasing and trimming let " YES " match "yes". A JSON true arrives as a boxed
            // bool whose text is "True", which becomes "true". A JSON 1 arrives as a long whose
            // text is "1".
            switch (reader.Value.ToString().ToLower().Trim())
            {
                case "true":
                case "1":
                case "y":
                case "yes":
                    return true;
                case "false":
                case "0":
                case "n":
                case "no":
                    return false;
                default:
                    // Any other text, such as "2" or "maybe", goes to a fresh default serializer,
                    // which does not carry the caller's serializer settings.
                    return new JsonSerializer().Deserialize(reader, objectType);
            }
        }

        /// <summary>
        /// With CanWrite false, Newtonsoft writes bools the default way and never calls WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // not implemented
        }
    }

    class TerminalApiConfigResponse : IAgentConfig
    {
        /// <summary>
        /// Holds the tender ids the agent should intercept. ToString joins this list, so it needs
        /// to be non-null there.
        /// </summary>
        [JsonProperty("tenders")]
        public List<int> TendersToIntercept { get; set; }

        [JsonProperty("foh_decline_item_id")]
        public int DeclineItemId { get; set; }

        [JsonProperty("foh_new_order_screen_id")]
        public int NewOrderScreenId { get; set; }

        [JsonProperty("foh_polling_frequency")]
        public int FohPollingFrequency { get; set; }

        /// <summary>
        /// Through the converter, "1", "y", "yes" or true all turn debug on.
        /// </summary>
        [JsonProperty("debug"), JsonConverter(typeof(BooleanJsonConverter))]
        public bool Debug { get; set; }

        [JsonProperty("enable_terminal_integration"), JsonConverter(typeof(BooleanJsonConverter))]
        public bool EnableIntegration { get; set; }

        [JsonProperty("log_all_queries"), JsonConverter(typeof(BooleanJsonConverter))]
        public bool LogQueries { get; set; }

        [JsonProperty("order_mode_id")]
        public int OrderModeId { get; set; }

        [JsonProperty("foh_work_timeout")]
        public int FohWorkTimeout { get; set; }

        [JsonProperty("overlay_timeout")]
        public int OverlayTimeout { get; set; }

        [JsonProperty("overlay_x")]
        public int OverlayX { get; set; }

        [JsonProperty("overlay_y")]
        public int OverlayY { get; set; }

        [JsonProperty("overlay_height")]
        public int OverlayHeight { get; set; }

        [JsonProperty("overlay_width")]
        public int OverlayWidth { get; set; }

        [JsonProperty("overlay_id_width")]
        public int OverlayIdWidth { get; set; }

        [JsonProperty("overlay_show_tender_name"), JsonConverter(typeof(BooleanJsonConverter))]
        public bool OverlayShowTenderName { get; set; }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();

            sb.AppendLine("TerminalApiConfigResponse:");
            // Joins the tender ids with ", ", so a list [3, 7] prints as "3, 7".
            sb.AppendFormat("\tTendersToIntercept: {0}{1}", String.Join(", ", TendersToIntercept.ConvertAll(id => id.ToString()).ToArray()), System.Environment.NewLine);
            sb.AppendFormat("\tDeclineItemId: {0}{1}", DeclineItemId, System.Environment.NewLine);
            sb.AppendFormat("\tNewOrderScreenId: {0}{1}", NewOrderScreenId, System.Environment.NewLine);
            sb.AppendFormat("\tFohPollingFrequency: {0}{1}", FohPollingFrequency, System.Environment.NewLine);
            sb.AppendFormat("\tDebug: {0}{1}", Debug, System.Environment.NewLine);
            sb.AppendFormat("\tLogQueries: {0}{1}", LogQueries, System.Environment.NewLine);
            sb.AppendFormat("\tOrderModeId: {0}{1}", OrderModeId, System.Environment.NewLine);
            sb.AppendFormat("\tFohWorkTimeout: {0}{1}", FohWorkTimeout, System.Environment.NewLine);
            sb.AppendFormat("\tOverlayTimeout: {0}{1}", OverlayTimeout, System.Environment.NewLine);
            sb.AppendFormat("\tOverlayX: {0}{1}", OverlayX, System.Environment.NewLine);
            sb.AppendFormat("\tOverlayY: {0}{1}", OverlayY, System.Environment.NewLine);
            sb.AppendFormat("\tOverlayHeight: {0}{1}", OverlayHeight, System.Environment.NewLine);
            sb.AppendFormat("\tOverlayWidth: {0}{1}", OverlayWidth, System.Environment.NewLine);
            sb.AppendFormat("\tOverlayIdWidth: {0}{1}", OverlayIdWidth, System.Environment.NewLine);
            sb.AppendFormat("\tOverlayShowTenderName: {0}{1}", OverlayShowTenderName, System.Environment.NewLine);

            return sb.ToString();
        }
    }

}
