// Stand-in for the host program's SDK (not served here): what the connector reads of the host.
// The host program itself is not rebuilt.
using System.Windows.Forms;

namespace Kofax.Eclipse.Base
{
    public interface IApplication
    {
        string SerialNumber { get; }
        int LicenseLevel { get; }
    }

    public class Theme
    {
        public string Name { get; set; }
    }

    public class ThemesManager
    {
        public Theme CurrentTheme { get; } = new Theme();
    }

    /// <summary>
    /// The host's main window; the connector finds it among the open forms.
    /// </summary>
    public class MainWindow : Form
    {
        public ThemesManager ThemesManager { get; } = new ThemesManager();
    }
}
