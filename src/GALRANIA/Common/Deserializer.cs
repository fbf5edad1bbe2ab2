using System;
using System.IO;

namespace GALRANIA.Common
{
    /// <summary>
    /// Reads what Serializer wrote, in the same order; a short blob throws.
    /// </summary>
    public class Deserializer
    {
        private readonly BinaryReader m_Reader;

        public Deserializer(Stream stream)
        {
            m_Reader = new BinaryReader(stream);
        }

        public int ReadInt32()
        {
            return m_Reader.ReadInt32();
        }

        public Guid ReadGuid()
        {
            return new Guid(m_Reader.ReadBytes(16));
        }

        public string ReadString()
        {
            return m_Reader.ReadString();
        }
    }
}
