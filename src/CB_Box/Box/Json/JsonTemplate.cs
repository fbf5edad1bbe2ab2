/*
 * Settable holder for a template's key, display name and hidden flag, shaped for JSON binding;
 * Hidden stays false unless set.
 */
namespace CB_Box.Box.Json
{
    public class JsonTemplate
    {
        private string m_TemplateKey;
        private string m_DisplayName;
        private bool m_Hidden;

        public string TemplateKey
        {
            get { return m_TemplateKey; }
            set { m_TemplateKey = value; }
        }

        public string DisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        }

        public bool Hidden
        {
            get { return m_Hidden; }
            set { m_Hidden = value; }
        }
    }
}
