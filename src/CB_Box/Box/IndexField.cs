/*
 * Holds one index field's name, id, type and option labels; ToString returns the name, so anything
 * displaying the object shows it.
 */
namespace CB_Box.Box
{
    using System.Collections.Generic;

    public class IndexField
    {
        internal string Name;
        internal string Id;
        internal string Type;
        internal List<string> Options;

        internal IndexField(string name, string id, string type, List<string> options)
        {
            Name = name;
            Id = id;
            Type = type;
            Options = options;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
