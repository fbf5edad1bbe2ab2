/*
 * Binding target for a JSON field description with type, key, display name and options. The
 * options can only be set, and they are read back through OptionLabels as a plain list of their
 * keys.
 */
using System.Collections.Generic;

namespace CB_Box.Box.Json
{
    public class JsonField
    {
        private string m_Type;
        private string m_Key;
        private string m_DisplayName;
        private List<JsonOption> m_Options;

        public string Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public string Key
        {
            get { return m_Key; }
            set { m_Key = value; }
        }

        public string DisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        }

        public List<JsonOption> Options
        {
            set { m_Options = value; }
        }

        /// <summary>
        /// Builds a new list on every read and returns an empty list, not null, when no options
        /// were set.
        /// </summary>
        internal List<string> OptionLabels
        {
            get { 
                var labels = new List<string>();

                if (m_Options != null)
                    foreach (var option in m_Options)
                        labels.Add(option.Key);

                return labels;
            }
        }
    }
}
