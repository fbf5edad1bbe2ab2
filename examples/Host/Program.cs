// Example host: does the host program's part for the connector from the command line.
//   Host SERIAL LEVEL setup JOB
//   Host SERIAL LEVEL export JOB FILE [NAME=VALUE ...]
using System;
using System.IO;
using System.Linq;
using CB_Box;
using GALRANIA.Common;
using Kofax.Eclipse.Base;

namespace Host
{
    class Program : IApplication
    {
        public string SerialNumber { get; private set; }
        public int LicenseLevel { get; private set; }

        [STAThread]
        static int Main(string[] args)
        {
            // args[0] is the serial number and args[1] the licence level; both are checked when
            // the connector tests its activation code.
            var connector = new ExportConnector(new Program { SerialNumber = args[0], LicenseLevel = int.Parse(args[1]) });
            var job = args[3];
            // The blob is stored as JOB.settings, relative to the current directory unless JOB
            // holds a path.
            var settings = job + ".settings";
            var profile = Utilities.GetSpecialName(Utilities.SpecialName.ExpressAppProfileName, "");

            if (!File.Exists(profile))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(profile));
                File.WriteAllText(profile, "<SerializedRoot><AppSettings><Members><ThemeName>Office 2019 Colorful</ThemeName></Members></AppSettings></SerializedRoot>");
            }

            // Loaded before either command, so an export uses the folder, template and tokens that
            // setup saved; with no file the connector keeps its defaults.
            if (File.Exists(settings))
                using (var stream = File.OpenRead(settings))
                    connector.DeserializeSettings(stream);

            // Any command other than "setup" runs an export.
            if ("setup" == args[2])
            {
                if (!connector.Setup(job))
                {
                    Console.WriteLine("Setup of " + job + " was not completed.");
                    return 1;
                }

                // Only a completed setup overwrites the settings file.
                using (var stream = File.Create(settings))
                    connector.SerializeSettings(stream);

                Console.WriteLine("Settings of " + job + " saved.");
                return 0;
            }

            try
            {
                // Each NAME=VALUE splits at the first '=', e.g. "Title=a=b" gives Title → "a=b";
                // an argument with no '=' or a repeated name throws here and is reported as a
                // failed export.
                connector.Export(job, args[4], args.Skip(5).Select(value => value.Split(new[] { '=' }, 2))
                    .ToDictionary(value => value[0], value => value[1]));
                Console.WriteLine("Exported " + args[4] + ".");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Export failed: " + ex.Message);
                return 1;
            }
        }
    }
}
