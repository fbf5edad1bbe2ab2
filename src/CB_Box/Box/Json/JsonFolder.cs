/*
 * Plain settable holder for a folder entry's type, id and name, shaped for JSON binding and with
 * no logic of its own.
 */
namespace CB_Box.Box.Json
{
    public class JsonFolder
    {
        private string m_Type;
        private string m_Id;
        private string m_Name;

        public string Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
    }
}
