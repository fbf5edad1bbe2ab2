/*
 * Checks and stores the connector's activation code. Load verifies the code as a Base64 RSA
 * signature over the UTF-8 Express ID derived from the host's serial number and licence level, and
 * keeps the code only if it verifies. Save writes the kept code to a file in the connector's data
 * directory, and Code reads that file back. One shared instance is used.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CB_Box;

namespace GALRANIA.Common
{
    /// <summary>
    /// The activation code is an RSA signature (SHA-256, Base64) of the Express ID. Only the
    /// public half of the key is held here.
    /// </summary>
    internal class ExportConnectorSettings
    {
        private const string PublicKey = "<RSAKeyValue><Modulus>xR7iPcqz6bsohZ/5cosXD9t93Zb1gmYQ0tl9PsjsSDUMDfhtZ0wGX3CC9oEc5r6z7y5T5dIl4BW4yyC3ZFmfeFRuBsQoY8yDr67lGaUA5sLN4OjiadQt0eLnbB19zG1JCYXldG0Aa79kScXkYEKBJlL5JpFFYN+HJIlySQIE40xZ522XVfOeWWLWV/+ykNox5CAizMobAtQ4OenPWvKkJ6FK4BfinmlfZsZpHcLBnppI8cDOCK2tl7OLFI+/BJtVSn7OuRg8DtUAPupNWGSbxt9Lf+GtBvj0+CIVW0V45xwkhwSyH0Fy8j/a/pCme281T4Gn2ts701YjZygWCfRsbw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        internal static readonly ExportConnectorSettings Instance = new ExportConnectorSettings();

        private string m_Code = string.Empty;

        /// <summary>
        /// The code that Save wrote, or empty.
        /// </summary>
        internal string Code
        {
            get
            {
                var codeFile = CodeFile;

                // Read from the file on every access; Load never changes what it returns, only
                // Save does.
                return File.Exists(codeFile) ? File.ReadAllText(codeFile) : string.Empty;
            }
        }

        private static string CodeFile
        {
            get
            {
                // Creates the directory as well, so even reading Code makes it exist.
                var dir = Utilities.GetSpecialName(Utilities.SpecialName.ConnectorDataDirectory, ExportConnector.StringId);

                Utilities.CreateDirectory(dir);

                return Path.Combine(dir, "Activation.code");
            }
        }

        /// <summary>
        /// Throws with the reason when the code does not activate this installation.
        /// </summary>
        internal void Load(string code, string serialNumber, int licenseLevel)
        {
            // Trimmed so a code pasted with spaces or a line break still verifies; the trimmed
            // form is the one kept.
            code = code.Trim();

            if (0 == code.Length)
                throw new Exception("Please enter the activation code.");

            var expressId = Encoding.UTF8.GetBytes(Utilities.ExpressId(serialNumber, licenseLevel));
            var valid = false;

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PublicKey);

                try
                {
                    // Bad Base64 is caught so it gets the same message as a wrong signature.
                    valid = rsa.VerifyData(expressId, "SHA256", Convert.FromBase64String(code));
                }
                catch (FormatException)
                {
                }
            }

            if (!valid)
                throw new Exception("The activation code is not valid for this Express ID.");

            // Kept only after it verifies; Save before any successful Load writes an empty file.
            m_Code = code;
        }

        internal void Save()
        {
            File.WriteAllText(CodeFile, m_Code);
        }
    }
}
