/*
 * Runs the Box connector against the local Box server that TestBox starts on a copy of the sample
 * account. The tests cover signing in by trading a redirect code for tokens, renewing an access
 * token over an hour old, the folder browse and setup dialogs, and export with metadata, new
 * versions and refusals. Each test signs in under its own job name, because tokens are kept in a
 * folder per job. Dialogs are shown without a modal loop, and their controls are looked up by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CB_Box.Box;
using CB_Box.Dialog;
using GALRANIA.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CB_Box.Tests
{
    public class BoxTests
    {
        public BoxTests()
        {
            // TestBox.Start has an empty body. Calling it makes TestBox's static constructor run
            // before any connector is built; that constructor starts the server and sets
            // CB_BOX_URL and the config directory.
            TestBox.Start();
        }

        [Fact]
        public void SignInTradesTheRedirectCodeForTokensAndRefusesAnError()
        {
            var settings = TestBox.SignIn("Job2");
            Assert.True(settings.Connected);
            var connector = new BoxConnector("Job2", settings);
            Assert.Equal(2, connector.GetFolders(connector.MainFolder).Length);

            var refused = new ConnectionSettings();
            // A redirect query that carries an error instead of a code gives false, and so does a
            // code the server never issued. Neither call leaves the settings connected.
            Assert.False(BoxConnector.NewTokens("Job2", refused, "?error=access_denied&error_description=denied"));
            Assert.False(BoxConnector.NewTokens("Job2", refused, "?code=never-issued"));
            Assert.False(refused.Connected);
        }

        [Fact]
        public void AnAccessTokenOverAnHourOldIsRenewedFirst()
        {
            var settings = TestBox.SignIn("Job2Old");
            var tokens = Directory.GetFiles(Path.Combine(Utilities.GetSpecialName(Utilities.SpecialName.ConnectorDataDirectory, ExportConnector.StringId), "Tokens", "Job2Old"))[0];
            var lines = File.ReadAllLines(tokens);
            lines[2] = DateTime.Now.AddHours(-2).ToString(CultureInfo.InvariantCulture);
            File.WriteAllLines(tokens, lines);
            settings.LoadTokens("Job2Old");

            // GetTemplates is only a call that reaches Box. The asserts expect both tokens
            // replaced and the access time fresh after it.
            new BoxConnector("Job2Old", settings).GetTemplates();

            Assert.NotEqual(lines[1], settings.AccessToken);
            Assert.NotEqual(lines[3], settings.RefreshToken);
            Assert.True(DateTime.Now - settings.AccessTime < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void BrowseFolderDialogFocusesTheSavedPathOrItsLastFoundParent()
        {
            var connector = new BoxConnector("Job4", TestBox.SignIn("Job4"));

            // The sample account has 2026 but not 1999. The second path therefore ends at its last
            // found parent, All Files/Invoices.
            foreach (var path in new[] { "All Files/Invoices/2026", "All Files/Invoices/1999" })
                using (var dialog = new BrowseFolderDialog(connector) { Folder = path })
                {
                    // Show keeps the test in control. Pump then runs the messages for 1.5 seconds
                    // so the dialog can work through the saved path.
                    dialog.Show();
                    TestBox.Pump(1500);

                    Assert.Equal("All Files/Invoices/2026" == path ? path : "All Files/Invoices", dialog.Folder);
                    var tree = (TreeView)dialog.Controls["lstFolders"];
                    Assert.Equal(new[] { "Contracts", "Invoices" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(node => node.Text));
                }
        }

        [Fact]
        public void SetupDialogOffersNoTemplateThenTheVisibleOnesAndShowsTheChosenFields()
        {
            var connector = new BoxConnector("Job5", TestBox.SignIn("Job5"));

            using (var dialog = new SetupDialog(connector, "All Files/Contracts", new Template("Invoice", "invoice")))
            {
                dialog.Show();
                var templates = (ComboBox)dialog.Controls["cboTemplate"];
                // The first entry has an empty name and stands for no template. It comes ahead of
                // the templates read from Box.
                Assert.Equal(new[] { "", "Invoice" }, templates.Items.Cast<Template>().Select(template => template.Name));
                Assert.Equal("invoice", dialog.Template.Id);
                Assert.Equal(new[] { "Vendor", "Amount", "Invoice Date", "Status", "Tags" },
                    ((ListBox)dialog.Controls["lstFields"]).Items.Cast<IndexField>().Select(field => field.Name));

                // Choosing the empty entry clears the field list but leaves the folder as given.
                templates.SelectedIndex = 0;
                Assert.Empty(((ListBox)dialog.Controls["lstFields"]).Items);
                Assert.Equal("All Files/Contracts", dialog.Folder);
            }

            var status = connector.GetFields(new Template("Invoice", "invoice")).Single(field => "status" == field.Id);
            Assert.Equal(new[] { "Open", "Paid" }, status.Options);
        }

        [Fact]
        public void ExportUploadsWithMetadataThenAddsAVersionAndUpdatesIt()
        {
            var connector = new BoxConnector("Job6", TestBox.SignIn("Job6"));
            var invoice = new Template("Invoice", "invoice");
            // The name is new on each run, so the first export is a fresh upload. In the server's
            // account All Files maps to the account root, so the file lands under Invoices/2026.
            var scan = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            var landed = Path.Combine(TestBox.Account, "Invoices", "2026", Path.GetFileName(scan));
            // Batch matches no field of the Invoice template and is left out of the metadata.
            var values = new Dictionary<string, string>
            {
                { "Vendor", "ACME" }, { "Amount", "12.50" }, { "Invoice Date", "2026-12-01" },
                { "Status", "Open" }, { "Tags", "Tax; Urgent" }, { "Batch", "7" }
            };

            File.WriteAllText(scan, "first scan");
            connector.Export("All Files/Invoices/2026", invoice, scan, values);

            var metadata = JObject.Parse(File.ReadAllText(landed + ".invoice.metadata"));
            Assert.Equal("first scan", File.ReadAllText(landed));
            // Traced: Amount 12.50 becomes the number 12.5, and Invoice Date becomes invoiceDate
            // at midnight UTC. Tags "Tax; Urgent" is split on the semicolon and trimmed into an
            // array. The keys are the field ids.
            Assert.Equal(JToken.Parse("{'vendor':'ACME','amount':12.5,'invoiceDate':'2026-12-01T00:00:00Z','status':'Open','tags':['Tax','Urgent']}").ToString(), metadata.ToString());

            File.WriteAllText(scan, "second scan");
            values["Status"] = "Paid";
            // Exporting the same file name again replaces the content as a new version and updates
            // the metadata instead of failing.
            connector.Export("All Files/Invoices/2026", invoice, scan, values);

            Assert.Equal("second scan", File.ReadAllText(landed));
            Assert.Equal("Paid", (string)JObject.Parse(File.ReadAllText(landed + ".invoice.metadata"))["status"]);

            values["Tags"] = "Tax;Lunch";
            // A value outside a field's options makes the export throw, and the message names both
            // the value and the field.
            var refused = Assert.Throws<Exception>(() => connector.Export("All Files/Invoices/2026", invoice, scan, values));
            Assert.Equal("\"Lunch\" is not an option of the field Tags.", refused.Message);

            var missing = Assert.Throws<Exception>(() => connector.Export("All Files/Invoices/1999", invoice, scan, values));
            // A missing folder is reported by its last path segment only.
            Assert.Equal("The Box folder \"1999\" does not exist.", missing.Message);
        }
    }
}
