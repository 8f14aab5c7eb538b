/*
 * Keeps a local SQLite database of transfer log rows and key/value settings in data.db under the
 * user's local application data folder. The constructor fixes the connection string and creates or
 * upgrades the schema before any other method can run. Each public method then opens its own
 * short-lived connection, so the connection string is the only state they share. Rows are added by
 * LogTransfer, read by several query methods that map columns to TransferLog the same way, changed
 * by UpdateMessageStatus and removed by ClearLogs.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using RCSMessage.Models;

namespace RCSMessage.Services
{
    public class DatabaseService
    {
        /// <summary>
        /// Set once in the constructor; each method builds a fresh connection from it.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// The folder is created first because SQLite creates a missing database file but not
        /// missing parent directories.
        /// </summary>
        public DatabaseService()
        {
            // Use LocalApplicationData folder for data persistence
            string appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Northwind Labs",
                "RCSMessage"
            );

            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }

            string dbPath = Path.Combine(appDataPath, "data.db");
            _connectionString = $"Data Source={dbPath};Version=3;";
            // Runs on every construction; its statements only add what is absent, so existing data
            // is kept.
            InitializeDatabase();
        }

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS leaves an existing table untouched, so the two column checks
        /// that follow add Message and Type to a TransferLogs table created without them.
        /// </summary>
        private void InitializeDatabase()
        {
            using var connection = new SQLiteConnection(_connectionString);
            connection.Open();

            // The Settings primary key allows one row per key, which SaveSetting relies on.
            string createTableQuery = @"
            CREATE TABLE IF NOT EXISTS TransferLogs (
                LogId INTEGER PRIMARY KEY AUTOINCREMENT,
                TxnId TEXT NOT NULL,
                Mobile TEXT NOT NULL,
                Message TEXT,
                Type TEXT,
                Amount REAL NOT NULL,
                Status TEXT NOT NULL,
                Response TEXT,
                Timestamp DATETIME DEFAULT CURRENT_TIMESTAMP
            );
            
            CREATE TABLE IF NOT EXISTS Settings (
                Key TEXT PRIMARY KEY,
                Value TEXT
            );";

            using var command = new SQLiteCommand(createTableQuery, connection);
            command.ExecuteNonQuery();

            // Simple migration to add Message column if it doesn't exist
            try
            {
                using var checkCmd = new SQLiteCommand("PRAGMA table_info(TransferLogs)", connection);
                using var reader = checkCmd.ExecuteReader();
                bool hasMessage = false;
                while (reader.Read())
                {
                    if (reader["name"].ToString() == "Message")
                    {
                        hasMessage = true;
                        break;
                    }
                }
                if (!hasMessage)
                {
                    using var alterCmd = new SQLiteCommand("ALTER TABLE TransferLogs ADD COLUMN Message TEXT", connection);
                    alterCmd.ExecuteNonQuery();
                }
            }
            catch (Exception) { }

            // Force Add Type column check (Robust against duplicates)
            try
            {
                using var checkCmd = new SQLiteCommand("PRAGMA table_info(TransferLogs)", connection);
                using var reader = checkCmd.ExecuteReader();
                bool hasType = false;
                while (reader.Read())
                {
                    if (reader["name"].ToString() == "Type")
                    {
                        hasType = true;
                        break;
                    }
                }
                
                if (!hasType)
                {
                    // The DEFAULT fills the new column for rows that already exist with "TEXT",
                    // the same value the readers substitute for NULL.
                    using var alterCmd = new SQLiteCommand("ALTER TABLE TransferLogs ADD COLUMN Type TEXT DEFAULT 'TEXT'", connection);
                    alterCmd.ExecuteNonQuery();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Inserts one row and returns its new LogId. last_insert_rowid() runs on this fresh
        /// connection, so it reports this insert's id. The passed log's LogId is neither read nor
        /// updated.
        /// </summary>
        public int LogTransfer(TransferLog log)
        {
            using var connection = new SQLiteConnection(_connectionString);
            connection.Open();

            string query = @"INSERT INTO TransferLogs (TxnId, Mobile, Message, Type, Amount, Status, Response, Timestamp) 
                      VALUES (@TxnId, @Mobile, @Message, @Type, @Amount, @Status, @Response, @Timestamp);
                      SELECT last_insert_rowid();";
                      
            using var command = new SQLiteCommand(query, connection);
            command.Parameters.AddWithValue("@TxnId", log.TxnId);
            command.Parameters.AddWithValue("@Mobile", log.Mobile);
            command.Parameters.AddWithValue("@Message", log.Message);
            command.Parameters.AddWithValue("@Type", log.Type);
            // The decimal lands in a REAL column, so it is stored as floating point and converted
            // back with Convert.ToDecimal on read.
            command.Parameters.AddWithValue("@Amount", log.Amount);
            command.Parameters.AddWithValue("@Status", log.Status);
            command.Parameters.AddWithValue("@Response", log.Response);
            // Timestamp is always bound, so the column's CURRENT_TIMESTAMP default never applies
            // to rows written here.
            command.Parameters.AddWithValue("@Timestamp", log.Timestamp);

            return Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>
        /// Acts as an upsert on Key: saving "A"="1" then "A"="2" leaves one row holding "2".
        /// </summary>
        public void SaveSetting(string key, string value)
        {
            using var connection = new SQLiteConnection(_connectionString);
            connection.Open();

            string query = "INSERT OR REPLACE INTO Settings (Key, Value) VALUES (@Key, @Value)";
            using var command = new SQLiteCommand(query, connection);
            command.Parameters.AddWithValue("@Key", key);
            command.Parameters.AddWithValue("@Value", value);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns up to count rows, newest first; count 0 gives an empty list, and in SQLite a
        /// negative LIMIT gives all rows.
        /// </summary>
        public List<TransferLog> GetRecentLogs(int count = 50)
        {
            var logs = new List<TransferLog>();
            using var connection = new SQLiteConnection(_connectionString);
            connection.Open();

            string query = "SELECT * FROM TransferLogs ORDER BY Timestamp DESC LIMIT @Count";
            using var command = new SQLiteCommand(query, connection);
            command.Parameters.AddWithValue("@Count", count);

            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                // A NULL text column becomes "" because DBNull.ToString returns an empty string,
                // and a NULL Type becomes "TEXT"; the other readers map rows the same way.
                logs.Add(new TransferLog
                {
                    LogId = Convert.ToInt32(reader["LogId"]),
                    TxnId = reader["TxnId"].ToString() ?? "",
                    Mobile = reader["Mobile"].ToString() ?? "",
                    Message = reader["Message"].ToString() ?? "",
                    Type = (reader["Type"] != DBNull.Value) ? (reader["Type"].ToString() ?? "TEXT") : "TEXT",
                    Amount = Convert.ToDecimal(reader["Amount"]),
                    Status = reader["Status"].ToString() ?? "",
                    Response = reader["Response"].ToString() ?? "",
                    Timestamp = Convert.ToDateTime(reader["Timestamp"])
                });
            }
            return logs;
        }
        /// <summary>
        /// status "ALL" drops the status condition; any other value must equal Status exactly.
        /// BETWEEN includes both ends, so rows stamped exactly at from or to match.
        /// </summary>
        public List<TransferLog> GetLogsFiltered(string status, DateTime from, DateTime to)
        {
            var logs = new List<TransferLog>();
            using var connection = new SQLiteConnection(_connectionString);
            connection.Open();

            string query;
            if (status == "ALL")
            {
                query = "SELECT * FROM TransferLogs WHERE Timestamp BETWEEN @From AND @To ORDER BY Timestamp DESC";
            }
            else
            {
                query = "SELECT * FROM TransferLogs WHERE Status = @Status AND Timestamp BETWEEN @From AND @To ORDER BY Timestamp DESC";
            }

            using var command = new SQLiteCommand(query, connection);
            // @Status is bound only when the chosen query text contains it.
            if (status != "ALL")
            {
                command.Parameters.AddWithValue("@Status", status);
            }
            command.Parameters.AddWithValue("@From", from);
            command.Parameters.AddWithValue("@To", to);

            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                logs.Add(new TransferLog
                {
                    LogId = Convert.ToInt32(reader["LogId"]),
                    TxnId = reader["TxnId"].ToString() ?? "",
                    Mobile = reader["Mobile"].ToString() ?? "",
                    Message = reader["Message"].ToString() ?? "",
                    Type = (reader["Type"] != DBNull.Value) ? (reader["Type"].ToString() ?? "TEXT") : "TEXT",
                    Amount = Convert.ToDecimal(reader["Amount"]),
                    Status = reader["Status"].ToString() ?? "",
                    Response = reader["Response"].ToString() ?? "",
                    Timestamp = Convert.ToDateTime(reader["Timestamp"])
                });
            }
            return logs;
        }

        /// <summary>
        /// Uses the same status and inclusive range rules as GetLogsFiltered, so the same arguments
        /// delete exactly the rows that call would list.
        /// </summary>
        public void ClearLogs(string status, DateTime from, DateTime to)
        {
            using var connection = new SQLiteConnection(_connectionString);
            connection.Open();

            string query;
            if (status == "ALL")
            {
                query = "DELETE FROM TransferLogs WHERE Timestamp BETWEEN @From AND @To";
            }
            else
            {
                query = "DELETE FROM TransferLogs WHERE Status = @Status AND Timestamp BETWEEN @From AND @To";
            }

            using var command = new SQLiteCommand(query, connection);
            if (status != "ALL")
            {
                command.Parameters.AddWithValue("@Status", status);
            }
            command.Parameters.AddWithValue("@From", from);
            command.Parameters.AddWithValue("@To", to);
            
            command.ExecuteNonQuery();
        }
        /// <summary>
        /// Parses the path back out of the connection string, so it always names the file actually
        /// opened.
        /// </summary>
        public string GetDatabasePath()
        {
            var builder = new SQLiteConnectionStringBuilder(_connectionString);
            return builder.DataSource;
        }
        /// <summary>
        /// Returns null when no row has the key, since ExecuteScalar yields null for an empty
        /// result; a stored empty string comes back as "".
        /// </summary>
        public string? GetSetting(string key)
        {
            using var connection = new SQLiteConnection(_connectionString);
            connection.Open();

            string query = "SELECT Value FROM Settings WHERE Key = @Key";
            using var command = new SQLiteCommand(query, connection);
            command.Parameters.AddWithValue("@Key", key);

            return command.ExecuteScalar()?.ToString();
        }

        /// <summary>
        /// Oldest first, so callers handle pending rows in the order they were logged;
        /// UpdateMessageStatus takes a row out of this set by changing its Status.
        /// </summary>
        public List<TransferLog> GetPendingMessages()
        {
            var logs = new List<TransferLog>();
            using var connection = new SQLiteConnection(_connectionString);
            connection.Open();

            string query = "SELECT * FROM TransferLogs WHERE Status = 'PENDING' ORDER BY Timestamp ASC";
            using var command = new SQLiteCommand(query, connection);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                logs.Add(new TransferLog
                {
                    LogId = Convert.ToInt32(reader["LogId"]),
                    TxnId = reader["TxnId"].ToString() ?? "",
                    Mobile = reader["Mobile"].ToString() ?? "",
                    Message = reader["Message"].ToString() ?? "",
                    Type = (reader["Type"] != DBNull.Value) ? (reader["Type"].ToString() ?? "TEXT") : "TEXT",
                    Amount = Convert.ToDecimal(reader["Amount"]),
                    Status = reader["Status"].ToString() ?? "",
                    Response = reader["Response"].ToString() ?? "",
                    Timestamp = Convert.ToDateTime(reader["Timestamp"])
                });
            }
            return logs;
        }

        /// <summary>
        /// Targets the LogId returned by LogTransfer; an unknown id updates nothing and raises no
        /// error.
        /// </summary>
        public void UpdateMessageStatus(int logId, string status, string response)
        {
            using var connection = new SQLiteConnection(_connectionString);
            connection.Open();

            string query = "UPDATE TransferLogs SET Status = @Status, Response = @Response WHERE LogId = @LogId";
            using var command = new SQLiteCommand(query, connection);
            command.Parameters.AddWithValue("@Status", status);
            command.Parameters.AddWithValue("@Response", response);
            command.Parameters.AddWithValue("@LogId", logId);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Exact match on Status, newest first, with no date range or row limit.
        /// </summary>
        public List<TransferLog> GetLogsByStatus(string status)
        {
            var logs = new List<TransferLog>();
            using var connection = new SQLiteConnection(_connectionString);
            connection.Open();

            string query = "SELECT * FROM TransferLogs WHERE Status = @Status ORDER BY Timestamp DESC";
            using var command = new SQLiteCommand(query, connection);
            command.Parameters.AddWithValue("@Status", status);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                logs.Add(new TransferLog
                {
                    LogId = Convert.ToInt32(reader["LogId"]),
                    TxnId = reader["TxnId"].ToString() ?? "",
                    Mobile = reader["Mobile"].ToString() ?? "",
                    Message = reader["Message"].ToString() ?? "",
                    Type = (reader["Type"] != DBNull.Value) ? (reader["Type"].ToString() ?? "TEXT") : "TEXT",
                    Amount = Convert.ToDecimal(reader["Amount"]),
                    Status = reader["Status"].ToString() ?? "",
                    Response = reader["Response"].ToString() ?? "",
                    Timestamp = Convert.ToDateTime(reader["Timestamp"])
                });
            }
            return logs;
        }
    }
}
