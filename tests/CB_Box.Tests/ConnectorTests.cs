/*
 * Tests activation, the saving of connection and export settings, the refusal of an export before
 * activation, and where the theme name comes from. The class is itself the host application handed
 * to the connector and its dialog, and the Express ID is computed from its serial number and
 * license level. xUnit builds a new instance for each test, so clearing SerialNumber in one test
 * leaves the others alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CB_Box.Box;
using GALRANIA.Common;
using Kofax.Eclipse.Base;
using Xunit;

namespace CB_Box.Tests
{
    public class ConnectorTests : IApplication
    {
        public string SerialNumber { get; set; } = "EX-1234-5678";
        public int LicenseLevel { get; set; } = 2;

        public ConnectorTests()
        {
            TestBox.Start();
        }

        private static string CodeFile
        {
            // The asserts expect a refused code to leave this file absent.
            get { return Path.Combine(Utilities.GetSpecialName(Utilities.SpecialName.ConnectorDataDirectory, ExportConnector.StringId), "Activation.code"); }
        }

        [Fact]
        public void ActivationDialogShowsTheExpressIdAndRefusesAWrongCode()
        {
            using (var dialog = new ActivationDialog(this))
            {
                dialog.Show();
                Assert.Equal(Utilities.ExpressId(SerialNumber, LicenseLevel), dialog.Controls["txtExpressID"].Text);
                // The Express ID is five groups of four uppercase hex digits joined by hyphens.
                Assert.Matches("^([0-9A-F]{4}-){4}[0-9A-F]{4}$", dialog.Controls["txtExpressID"].Text);

                var activate = (Button)dialog.Controls["btnActivate"];
                Assert.True(activate.Enabled);

                // The refusal comes in a message box; close it when it shows.
                var refusals = 0;
                // A WinForms timer ticks on the UI thread, and the message box's own modal loop
                // keeps dispatching those ticks. The handler can therefore close the box while
                // PerformClick is still blocked in it.
                var closer = new Timer { Interval = 200, Enabled = true };
                closer.Tick += (sender, e) =>
                {
                    // Every open form other than the dialog is taken as the refusal box.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(form => form != dialog).ToList())
                    {
                        refusals++;
                        box.Close();
                    }
                };

                dialog.ActivationCode = Convert.ToBase64String(new byte[256]);
                activate.PerformClick();
                // PerformClick returns only after the box has been closed, so the timer can be
                // disposed here.
                closer.Dispose();

                Assert.Equal(1, refusals);
                Assert.True(dialog.Visible);
                Assert.False(File.Exists(CodeFile));
            }
        }

        [Fact]
        public void ActivationDialogWithoutSerialNumberShowsWhyAndCannotActivate()
        {
            SerialNumber = string.Empty;

            using (var dialog = new ActivationDialog(this))
            {
                dialog.Show();
                Assert.Equal("The host has no serial number: activate the host first.", dialog.Controls["txtExpressID"].Text);
                Assert.False(dialog.Controls["btnActivate"].Enabled);
            }
        }

        [Fact]
        public void EmptyAndWrongCodesAreRefusedEachWithItsReason()
        {
            // A code of only spaces counts as empty.
            var empty = Assert.Throws<Exception>(() => ExportConnectorSettings.Instance.Load("  ", SerialNumber, LicenseLevel));
            Assert.Equal("Please enter the activation code.", empty.Message);

            // Malformed base64 and well-formed but unaccepted bytes get the same message.
            foreach (var code in new[] { "not base64!", Convert.ToBase64String(new byte[256]) })
            {
                var wrong = Assert.Throws<Exception>(() => ExportConnectorSettings.Instance.Load(code, SerialNumber, LicenseLevel));
                Assert.Equal("The activation code is not valid for this Express ID.", wrong.Message);
            }
        }

        [Fact]
        public void ConnectionSettingsKeepTheirIdTimeoutAndTokensFile()
        {
            var settings = new ConnectionSettings { Timeout = 30 };
            // The tokens are saved to a file for the job. The copy read back gets them through
            // LoadTokens with the same job name.
            settings.SaveTokens("Job3", "access", "refresh");

            var blob = new MemoryStream();
            settings.Serialize(new Serializer(blob));

            var back = ConnectionSettings.Deserialize(new Deserializer(new MemoryStream(blob.ToArray())));
            back.LoadTokens("Job3");
            Assert.Equal(30, back.Timeout);
            Assert.Equal("access", back.AccessToken);
            Assert.Equal("refresh", back.RefreshToken);
            Assert.True(back.Connected);

            var other = new MemoryStream();
            // A blob of 1, a Guid and 30 reads back with a Timeout of 100, not the 30 written
            // after the Guid.
            new Serializer(other).Write(1);
            new Serializer(other).Write(Guid.NewGuid());
            new Serializer(other).Write(30);
            Assert.Equal(100, ConnectionSettings.Deserialize(new Deserializer(new MemoryStream(other.ToArray()))).Timeout);
        }

        [Fact]
        public void ExportConnectorSettingsKeepFolderTemplateAndConnection()
        {
            var blob = new MemoryStream();
            var writer = new Serializer(blob);
            // Export settings are laid out as a leading 0, the connection settings, the folder
            // path, the template id and the template name. The round trip must give back the same
            // bytes.
            writer.Write(0);
            new ConnectionSettings { Timeout = 45 }.Serialize(writer);
            writer.Write("All Files/Invoices/2026");
            writer.Write("invoice");
            writer.Write("Invoice");

            var connector = new ExportConnector(this);
            connector.DeserializeSettings(new MemoryStream(blob.ToArray()));

            var again = new MemoryStream();
            connector.SerializeSettings(again);
            Assert.Equal(blob.ToArray(), again.ToArray());
        }

        [Fact]
        public void ExportIsRefusedWhenNotActivatedAndSendsNothing()
        {
            // After the refusal, nothing by this name may appear in the root of the server's
            // account.
            var file = Path.Combine(Path.GetTempPath(), "not-activated.txt");
            File.WriteAllText(file, "scan");

            var refused = Assert.Throws<Exception>(() => new ExportConnector(this).Export("Job1", file, new System.Collections.Generic.Dictionary<string, string>()));

            Assert.Equal("The export connector is not activated.", refused.Message);
            Assert.False(File.Exists(Path.Combine(TestBox.Account, "not-activated.txt")));
        }

        [Fact]
        public void ThemeNameComesFromTheMainWindowElseFromTheProfile()
        {
            // With an empty argument, GetSpecialName gives the path of the host's profile file,
            // and a theme name is written into it.
            var profile = Utilities.GetSpecialName(Utilities.SpecialName.ExpressAppProfileName, "");
            Directory.CreateDirectory(Path.GetDirectoryName(profile));
            File.WriteAllText(profile, "<SerializedRoot><AppSettings><Members><ThemeName>Office 2019 Black</ThemeName></Members></AppSettings></SerializedRoot>");

            // No main window is open yet, so the name is read from the profile.
            Assert.Equal("Office 2019 Black", AppProfileSettings.Instance.ThemeName);

            using (var host = new MainWindow())
            {
                host.ThemesManager.CurrentTheme.Name = "Bezier";
                // Once a MainWindow is among the open forms, its current theme wins over the
                // profile.
                host.Show();
                Assert.Equal("Bezier", AppProfileSettings.Instance.ThemeName);
            }
        }
    }
}
