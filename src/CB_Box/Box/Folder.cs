/*
 * Describes a remote folder by name and id, with a slash-separated path built from its parent's
 * path.
 */
namespace CB_Box.Box
{
    public class Folder
    {
        internal string Name;
        internal string Id;
        internal string Path;

        internal Folder(string name, string id, string parentPath)
        {
            Name = name;
            Id = id;
            Path = string.IsNullOrEmpty(parentPath) ? Name : parentPath+"/"+Name;
        }
    }
}
