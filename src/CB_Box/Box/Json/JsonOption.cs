/*
 * Holds one option's key; JsonField collects these keys as labels.
 */
namespace CB_Box.Box.Json
{
    public class JsonOption
    {
        private string m_Key;

        public string Key
        {
            get { return m_Key; }
            set { m_Key = value; }
        }
    }
}
