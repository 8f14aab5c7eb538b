using System.Linq;
using System.Threading.Tasks;
using RCSMessage.Services;
using Xunit;

namespace RCSMessage.Tests
{
    [Collection("StandIn")]
    public class RegisterFormTests
    {
        private readonly StandInFixture _stand;

        public RegisterFormTests(StandInFixture stand)
        {
            _stand = stand;
            LicenseManager.ClearLicense(stand.Db);
        }

        [Fact]
        public void ActivationIsRefusedAndTheCopyStaysUnregistered()
        {
            using var form = new RegisterForm(_stand.Db);
            _stand.Db.SaveSetting("VendorApiUrl", _stand.Server.BaseUrl);
            // Task.Run keeps the activation off the test thread, so blocking on Result cannot
            // stall its awaits. The URL is set after the form is built, and the second call shows
            // it is read on each call.
            Assert.Equal("This licence key is not valid.", Task.Run(() => form.ActivateAsync("user@example.com", "ABCD-1234")).Result);
            Assert.False(LicenseManager.IsRegistered(_stand.Db));

            // A port just freed by FreePort has no listener, so the connection fails.
            _stand.Db.SaveSetting("VendorApiUrl", "http://127.0.0.1:" + StandInFixture.FreePort());
            Assert.Contains("could not be reached", Task.Run(() => form.ActivateAsync("user@example.com", "ABCD-1234")).Result);
            Assert.False(LicenseManager.IsRegistered(_stand.Db));
        }

        [Fact]
        public void TheAdministratorPasswordOpensTheSoftwareMode()
        {
            using var prompt = new PasswordPromptForm();
            prompt.Show();
            var box = prompt.Controls.OfType<System.Windows.Forms.TextBox>().Single();
            box.Text = "admin@123";
            prompt.AcceptButton.PerformClick();
            Assert.Equal(System.Windows.Forms.DialogResult.OK, prompt.DialogResult);
        }
    }
}
