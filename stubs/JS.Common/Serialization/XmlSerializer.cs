// Stand-in for JS.Common.Serialization.XmlSerializer<T>: a typed XML serializer of one settings type.
using System.IO;
using System.Xml;

namespace JS.Common.Serialization
{
    public class XmlSerializer<T>
    {
        private readonly System.Xml.Serialization.XmlSerializer _serializer = new(typeof(T));

        public T Deserialize(Stream stream) => (T)_serializer.Deserialize(stream);

        public void Serialize(XmlWriter writer, T value) => _serializer.Serialize(writer, value);
    }
}
