/*
 * Reads the theme name from the application profile XML, but returns the current theme of the
 * running main window whenever that can be reached.
 */
using System;
using System.Xml;

namespace GALRANIA.Common
{
    /* Notes:
     * Handles just what GALRANIA needs.
     */
    internal class AppProfileSettings
    {
        internal string ThemeName
        {
            get
            {
                // Any exception while reaching the window's current theme falls back to the name
                // read from the profile.
                try
                {
                    return Utilities.KofaxExpressMainWindow().ThemesManager.CurrentTheme.Name;
                }
                catch (Exception)
                {
                    return m_ThemeName;
                }
            }
        }

        private readonly string m_ThemeName;

        /// <summary>
        /// Each read loads and parses the file again and returns a new object. It throws if the
        /// root is not SerializedRoot, and a null XmlResolver keeps external resources from being
        /// resolved.
        /// </summary>
        internal static AppProfileSettings Instance
        {
            get
            {
                var document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(Utilities.GetSpecialName(Utilities.SpecialName.ExpressAppProfileName, ""));
                var root = document.DocumentElement;

                if (root == null || "SerializedRoot" != root.Name)
                    throw new Exception("Application profile: Unexpected format.");

                return new AppProfileSettings(root.SelectSingleNode("AppSettings/Members"));
            }
        }

        private AppProfileSettings(XmlNode members)
        {
            // Throws NullReferenceException if AppSettings/Members or its ThemeName child is
            // absent.
            m_ThemeName = members.SelectSingleNode("ThemeName").InnerText;
        }
    }
}
