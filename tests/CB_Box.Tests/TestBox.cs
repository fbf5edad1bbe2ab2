using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using CB_Box.Box;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CB_Box.Tests
{
    /// <summary>
    /// Points the user's application data at a new directory and CB_BOX_URL at the Box stand-in,
    /// started once on a free loopback port over a copy of its sample account.
    /// </summary>
    internal static class TestBox
    {
        internal static readonly string Account;

        static TestBox()
        {
            var temp = Path.Combine(Path.GetTempPath(), "CB_Box.Tests." + Guid.NewGuid().ToString("N"));

            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(temp, "config"));
            Account = Path.Combine(temp, "account");

            var sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");

            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                var copy = Account + file.Substring(sample.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            new BoxServer.BoxServer(port, Account).Start();
            Environment.SetEnvironmentVariable("CB_BOX_URL", "http://127.0.0.1:" + port + "/");
        }

        internal static void Start()
        {
        }

        /// <summary>
        /// What LoginDialog does: opens LoginUrl and hands the redirect's query to NewTokens.
        /// </summary>
        internal static ConnectionSettings SignIn(string jobName)
        {
            var settings = new ConnectionSettings();
            Assert.True(BoxConnector.NewTokens(jobName, settings, Redirect(BoxConnector.LoginUrl)));
            return settings;
        }

        internal static string Redirect(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AllowAutoRedirect = false;

            using (var response = request.GetResponse())
                return new Uri(response.Headers["Location"]).Query;
        }

        /// <summary>
        /// Runs the form's messages for a while, as its modal loop would.
        /// </summary>
        internal static void Pump(int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);

            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
