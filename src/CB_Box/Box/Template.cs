/*
 * Pairs a template's display name and id, both empty by default; ToString returns the name for
 * display.
 */
namespace CB_Box.Box
{
    public class Template
    {
        internal string Name = string.Empty;
        internal string Id = string.Empty;

        internal Template()
        {
        }

        internal Template(string name, string id)
        {
            Name = name;
            Id = id;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
