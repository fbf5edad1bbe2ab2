using System;
using System.IO;

namespace GALRANIA.Common
{
    /// <summary>
    /// Writes the settings blob that the host stores; Deserializer reads it back in the same
    /// order.
    /// </summary>
    public class Serializer
    {
        private readonly BinaryWriter m_Writer;

        public Serializer(Stream stream)
        {
            m_Writer = new BinaryWriter(stream);
        }

        public void Write(int value)
        {
            m_Writer.Write(value);
        }

        public void Write(Guid value)
        {
            m_Writer.Write(value.ToByteArray());
        }

        public void Write(string value)
        {
            m_Writer.Write(value);
        }
    }
}
