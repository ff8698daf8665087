// Stand-in for JS.Common.Extensions.HelperMethods and its serialization extensions: an object (ISerializable or data contract) to text and back, optionally gzip-compressed as base64.
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace JS.Common.Extensions
{
    public static class HelperMethods
    {
        /// <summary>
        /// The text holds the object's type name on the first line and its XML after it.
        /// </summary>
        public static string SerializeToString(object value, bool preferCompression)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            var type = value.GetType();
            var text = new StringBuilder(type.AssemblyQualifiedName).Append('\n');
            using (var writer = XmlWriter.Create(new StringWriter(text), new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                Serializer(type).WriteObject(writer, value);
            }

            if (!preferCompression) return text.ToString();

            using (var buffer = new MemoryStream())
            {
                using (var zip = new GZipStream(buffer, CompressionLevel.Optimal))
                {
                    var bytes = Encoding.UTF8.GetBytes(text.ToString());
                    zip.Write(bytes, 0, bytes.Length);
                }

                return Convert.ToBase64String(buffer.ToArray());
            }
        }

        /// <summary>
        /// Reads what SerializeToString wrote; compressed text is recognised only when
        /// usingCompression is set.
        /// </summary>
        public static T Deserialize<T>(string value, bool usingCompression)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            string text = usingCompression ? Decompress(value) : value;
            int newLine = text.IndexOf('\n');
            if (newLine < 0) throw new SerializationException("The text holds no serialized object.");

            var type = Type.GetType(text.Substring(0, newLine), true);
            using (var reader = XmlReader.Create(new StringReader(text.Substring(newLine + 1))))
            {
                return (T)Serializer(type).ReadObject(reader);
            }
        }

        private static DataContractSerializer Serializer(Type type)
        {
            return new DataContractSerializer(type, new DataContractSerializerSettings { DataContractResolver = new TypeNameResolver() });
        }

        private static string Decompress(string value)
        {
            using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(value)), CompressionMode.Decompress))
            using (var reader = new StreamReader(zip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// Names every type by its assembly-qualified name, so values of any type (enums in an
    /// ISerializable's data, for one) need no list of known types.
    /// </summary>
    internal sealed class TypeNameResolver : DataContractResolver
    {
        private const string TypeNamespace = "urn:type:";

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            if (knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace)) return true;
            var dictionary = new XmlDictionary();
            typeName = dictionary.Add(XmlConvert.EncodeLocalName(type.FullName));
            typeNamespace = dictionary.Add(TypeNamespace + type.Assembly.FullName);
            return true;
        }

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            return typeNamespace.StartsWith(TypeNamespace, StringComparison.Ordinal)
                ? Type.GetType(XmlConvert.DecodeName(typeName) + ", " + typeNamespace.Substring(TypeNamespace.Length), true)
                : knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }
    }

    public static class SerializationExtensions
    {
        public static string SerializeToString(this object value, bool preferCompression = false)
        {
            return HelperMethods.SerializeToString(value, preferCompression);
        }

        public static T Deserialize<T>(this string value, bool usingCompression = false)
        {
            return HelperMethods.Deserialize<T>(value, usingCompression);
        }
    }
}
