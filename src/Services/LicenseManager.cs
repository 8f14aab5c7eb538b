/*
 * Tracks a trial period and a licence through Settings rows in DatabaseService. Initialize stores
 * the first-run time once, and the trial ends three days after it. Registration depends only on a
 * non-blank stored licence key. With no stored install date the trial never counts as expired.
 */
using System;

namespace RCSMessage.Services
{
    public static class LicenseManager
    {
        private const string InstallDateKey = "InstallDate";
        private const string LicenceKeyName = "LicenceKey";
        private const string EmailKeyName = "RegisteredEmail";
        private const int TrialDurationDays = 3;

        public static void Initialize(DatabaseService dbService)
        {
            // Save install date if missing
            if (string.IsNullOrEmpty(dbService.GetSetting(InstallDateKey)))
            {
                dbService.SaveSetting(InstallDateKey, DateTime.UtcNow.ToString("O"));
            }
        }

        public static bool IsRegistered(DatabaseService dbService)
        {
            // Registered when any licence key is stored
            string key = dbService.GetSetting(LicenceKeyName);
            return !string.IsNullOrWhiteSpace(key);
        }

        public static string GetRegisteredEmail(DatabaseService dbService)
        {
            return dbService.GetSetting(EmailKeyName);
        }

        /// <summary>
        /// The install time is saved as UTC in "O" format, and RoundtripKind keeps it UTC, so it
        /// compares directly with DateTime.UtcNow. A missing or unparsable value yields
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime GetTrialEndTime(DatabaseService dbService)
        {
            string installDateStr = dbService.GetSetting(InstallDateKey);
            if (!string.IsNullOrEmpty(installDateStr) && DateTime.TryParse(installDateStr, null, System.Globalization.DateTimeStyles.RoundtripKind, out var installDate))
            {
                return installDate.AddDays(TrialDurationDays);
            }
            return DateTime.MinValue;
        }

        public static bool IsTrialExpired(DatabaseService dbService)
        {
            var endTime = GetTrialEndTime(dbService);
            if (endTime == DateTime.MinValue) return false;
            return DateTime.UtcNow > endTime;
        }

        /// <summary>
        /// key must not be null, since it is trimmed; a blank email keeps any stored email.
        /// </summary>
        public static void SaveLicense(DatabaseService dbService, string key, string email = "")
        {
            dbService.SaveSetting(LicenceKeyName, key.Trim());
            if (!string.IsNullOrWhiteSpace(email))
            {
                dbService.SaveSetting(EmailKeyName, email.Trim());
            }
        }

        /// <summary>
        /// Writes empty strings rather than deleting rows; IsRegistered then returns false.
        /// </summary>
        public static void ClearLicense(DatabaseService dbService)
        {
            dbService.SaveSetting(LicenceKeyName, "");
            dbService.SaveSetting(EmailKeyName, "");
        }
    }
}
