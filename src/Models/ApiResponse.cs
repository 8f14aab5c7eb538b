/*
 * Describes a JSON payload; System.Text.Json attributes map its lowercase names onto these
 * properties, and every value is held as a string.
 */
using System;
using System.Text.Json.Serialization;

namespace RCSMessage.Models
{
    public class ApiResponse
    {
        [JsonPropertyName("lapuid")]
        public string LapuId { get; set; }

        [JsonPropertyName("txnid")]
        public string TxnId { get; set; }

        [JsonPropertyName("mobile")]
        public string Mobile { get; set; }

        [JsonPropertyName("amount")]
        public string Amount { get; set; }

        [JsonPropertyName("opt")]
        public string Opt { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; } = string.Empty;

        [JsonPropertyName("reason")]
        public string Reason { get; set; }

        /// <summary>
        /// Set to the local machine time, to the second, when the object is created, so it keeps
        /// that value unless deserialized JSON supplies a timestamp.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public string Timestamp { get; set; } = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }
}
