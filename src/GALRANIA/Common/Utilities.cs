using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Kofax.Eclipse.Base;

namespace GALRANIA.Common
{
    public static class Utilities
    {
        public enum SpecialName
        {
            ConnectorDataDirectory,
            ExpressAppProfileName
        }

        /// <summary>
        /// ConnectorDataDirectory: the connector's own directory under the user's application
        /// data. ExpressAppProfileName: the host's profile file; the id is not used.
        /// </summary>
        public static string GetSpecialName(SpecialName name, string connectorId)
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            switch (name)
            {
                case SpecialName.ConnectorDataDirectory:
                    return Path.Combine(Path.Combine(appData, "GALRANIA"), connectorId);

                default:
                    return Path.Combine(Path.Combine(appData, "Express"), "AppProfile.xml");
            }
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Five groups of four hex digits, taken from a SHA-256 of the serial number and the
        /// licence level.
        /// </summary>
        public static string ExpressId(string serialNumber, int licenseLevel)
        {
            if (string.IsNullOrEmpty(serialNumber))
                throw new Exception("The host has no serial number: activate the host first.");

            byte[] hash;

            using (var sha = SHA256.Create())
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(serialNumber + "/" + licenseLevel));

            var id = BitConverter.ToString(hash, 0, 10).Replace("-", string.Empty);

            return string.Join("-", id.Substring(0, 4), id.Substring(4, 4), id.Substring(8, 4),
                id.Substring(12, 4), id.Substring(16, 4));
        }

        public static MainWindow KofaxExpressMainWindow()
        {
            foreach (Form form in Application.OpenForms)
                if (form is MainWindow)
                    return (MainWindow)form;

            throw new Exception("The host's main window is not open.");
        }
    }
}
