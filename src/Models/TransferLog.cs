/*
 * Holds one TransferLogs row as DatabaseService writes and reads it; text fields start as empty
 * strings, and LogId comes from the database.
 */
using System;

namespace RCSMessage.Models
{
    public class TransferLog
    {
        public int LogId { get; set; }
        public string TxnId { get; set; } = string.Empty;
        public string Mobile { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public string Status { get; set; } = string.Empty;
        public string Response { get; set; } = string.Empty;
        public DateTime Timestamp { get; set; }
    }
}
