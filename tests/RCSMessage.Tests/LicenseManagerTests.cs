/*
 * Checks the trial and licence rules in LicenseManager against a database of its own. The trial
 * ends exactly three days after the stored UTC install date, and only a non-blank stored key
 * counts as registered.
 */
using System;
using RCSMessage.Services;
using Xunit;

namespace RCSMessage.Tests
{
    public class LicenseManagerTests
    {
        private readonly DatabaseService _db = new DatabaseService();

        [Fact]
        public void TrialEndsThreeDaysAfterInstallInUtc()
        {
            var installed = DateTime.UtcNow.AddHours(-1);
            // The round-trip O format keeps full precision and the UTC kind, so the end can be
            // compared exactly; Kind is asserted separately because DateTime equality ignores it.
            _db.SaveSetting("InstallDate", installed.ToString("O"));
            LicenseManager.Initialize(_db);

            var end = LicenseManager.GetTrialEndTime(_db);
            Assert.Equal(DateTimeKind.Utc, end.Kind);
            Assert.Equal(installed.AddDays(3), end);
            Assert.False(LicenseManager.IsTrialExpired(_db));
        }

        [Fact]
        public void TrialIsExpiredAfterThreeDays()
        {
            _db.SaveSetting("InstallDate", DateTime.UtcNow.AddDays(-3).AddMinutes(-1).ToString("O"));
            Assert.True(LicenseManager.IsTrialExpired(_db));
        }

        [Fact]
        public void RegisteredOnlyWithAStoredKey()
        {
            LicenseManager.ClearLicense(_db);
            Assert.False(LicenseManager.IsRegistered(_db));
            // A key of only whitespace leaves the copy unregistered.
            LicenseManager.SaveLicense(_db, "  ", "a@b.example");
            Assert.False(LicenseManager.IsRegistered(_db));
            LicenseManager.SaveLicense(_db, "KEY-1", "a@b.example");
            Assert.True(LicenseManager.IsRegistered(_db));
            LicenseManager.ClearLicense(_db);
            Assert.False(LicenseManager.IsRegistered(_db));
        }
    }
}
