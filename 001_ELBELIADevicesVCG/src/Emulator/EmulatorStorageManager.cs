using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using JS.Common;

namespace ELBELIA.Devices.VCG.Emulator
{
    public class EmulatorStorageManager
    {
        /// <summary>
        /// Shared by every BinaryFormatter call in SerializeValue and DeserializeValue. Each
        /// deserialization replaces its Binder before reading.
        /// </summary>
        private readonly BinaryFormatter _binaryFormatter;
        private readonly IDeviceLogger _logger;
        /// <summary>
        /// Guards _document for the settings load and store methods, Save and CreateDocument. Load
        /// itself replaces _document without taking it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Stays null until Load or a Store*Settings call creates it. The Load*Settings methods
        /// refuse to run while it is null.
        /// </summary>
        private XmlDocument _document;

        public EmulatorStorageManager(string storagePath, IDeviceLogger logger)
        {
            _logger = logger;
            _binaryFormatter = new BinaryFormatter();

            StoragePath = storagePath;
        }

        public string StoragePath { get; set; }

        /// <summary>
        /// Reads the XML file at StoragePath if it exists. Otherwise it builds an empty skeleton in
        /// memory only, and nothing is written to disk until Save is called.
        /// </summary>
        public void Load()
        {
            if (File.Exists(StoragePath))
            {
                _document = LoadDocument(StoragePath);
            }
            else
            {
                _logger.Info($"No emulator settings found at path {StoragePath}.");
                CreateDocument();
            }
        }

        /// <summary>
        /// Fills the emulator's persistent properties from the first General element. Failures are
        /// logged and rethrown to the caller.
        /// </summary>
        public void LoadGeneralSettings(Emulator emulator)
        {
            lock (_lock)
            {
                if (_document == null)
                    throw new InvalidOperationException("Load must be called prior to loading settings.");

                try
                {
                    var node = _document.GetElementsByTagName("General")[0];

                    DeserializeObject(emulator, node);
                }
                catch (Exception ex)
                {
                    _logger.Error($"An error occcurred while deserializing general emulator settings: {ex}.");
                    throw;
                }
            }
        }

        /// <summary>
        /// Finds the child of the first Modules element whose Name attribute equals module.Name and
        /// copies its stored properties into the module. Unlike LoadGeneralSettings, errors are
        /// only logged, so the module keeps whatever values it already had.
        /// </summary>
        public void LoadModuleSettings(IEmulatorModule module)
        {
            lock (_lock)
            {
                if (_document == null)
                    throw new InvalidOperationException("Load must be called prior to loading settings.");

                try
                {
                    var moduleNode = _document.GetElementsByTagName("Modules")[0]
                        .ChildNodes.OfType<XmlNode>()
                        .FirstOrDefault(n => n.GetAttributeValueOrNull("Name").NullableFlatMap2<string, bool>(val => val == module.Name).GetValueOrDefault());

                    // A module with no stored entry is left untouched rather than reset.
                    if (moduleNode != null)
                        DeserializeObject(module, moduleNode);
                    else
                        _logger.Debug($"No settings found for module {module.Name}.");
                }
                catch (Exception ex)
                {
                    _logger.Error("An error occcurred while deserializing emulator " +
                                  $"module settings for module {module.Name}: {ex}.");
                }
            }
        }

        /// <summary>
        /// Writes the whole in-memory document to StoragePath, replacing the file's previous
        /// contents.
        /// </summary>
        public void Save()
        {
            lock (_lock)
                _document.Save(StoragePath);
        }

        /// <summary>
        /// Writes the emulator's persistent properties under the General element. A missing
        /// document is created first, so this can run before Load.
        /// </summary>
        public void StoreGeneralSettings(Emulator emulator)
        {
            lock (_lock)
            {
                try
                {
                    if (_document == null)
                        CreateDocument();

                    var node = _document.GetElementsByTagName("General")[0];

                    if (node == null)
                    {
                        node = _document.CreateElement("General");
                    }
                    else
                    {
                        // Drops the previous child elements, so properties from an earlier store
                        // do not remain beside the new ones.
                        node.InnerText = "";
                    }

                    SerializeObject(emulator, node);
                }
                catch (Exception ex)
                {
                    _logger.Error($"An error occcurred while deserializing emulator settings: {ex}.");
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes one module's persistent properties into a Module element named after module.Name.
        /// The element is appended to Modules on first store and reused on later stores.
        /// </summary>
        public void StoreModuleSettings(IEmulatorModule module)
        {
            lock (_lock)
            {
                try
                {
                    if (_document == null)
                        CreateDocument();

                    var modules = _document.GetElementsByTagName("Modules")[0];
                    var moduleNode = modules.ChildNodes.OfType<XmlElement>()
                        .FirstOrDefault(n => n.GetAttributeValueOrNull("Name") == module.Name);

                    if (moduleNode == null)
                    {
                        moduleNode = _document.CreateElement("Module");
                        moduleNode.SetAttribute("Name", module.Name);
                        modules.AppendChild(moduleNode);
                    }
                    else
                    {
                        // Setting IsEmpty on an XmlElement removes all its children but keeps its
                        // attributes, so the Name attribute survives while the old properties are
                        // cleared.
                        moduleNode.IsEmpty = true;
                    }

                    SerializeObject(module, moduleNode);
                }
                catch (Exception ex)
                {
                    _logger.Error($"An error occcurred while serializing emulator settings: {ex}.");
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds the skeleton that the Load and Store methods look up by tag name: an
        /// EmulatorStorage root holding empty General and Modules elements. The lock is re-entrant
        /// for the same thread, so calls from Store*Settings, which already hold it, do not block.
        /// </summary>
        private void CreateDocument()
        {
            lock (_lock)
            {
                _document = new XmlDocument();
                var declaration = _document.CreateXmlDeclaration("1.0", "UTF-8", null);
                _document.AppendChild(declaration);

                var rootNode = _document.CreateElement("EmulatorStorage");
                _document.AppendChild(rootNode);

                var generalNode = _document.CreateElement("General");
                rootNode.AppendChild(generalNode);

                var modulesNode = _document.CreateElement("Modules");
                rootNode.AppendChild(modulesNode);
            }
        }

        /// <summary>
        /// Walks the Property children of node and assigns each one to the matching property of
        /// obj. It only considers properties that carry a PersistentPropertyAttribute (or a
        /// subclass such as SdoAttribute) with PersistToFile true and that are both readable and
        /// writable. Stored names with no such property are ignored, and marked properties with no
        /// stored node keep their current values.
        /// </summary>
        private void DeserializeObject(object obj, XmlNode node)
        {
            var dictProperties = obj.GetType().GetProperties()
                .Where(p => p.GetCustomAttribute<PersistentPropertyAttribute>(false)?.PersistToFile ?? false)
                .Where(p => p.CanRead && p.CanWrite)
                .ToDictionary(p => p.Name, p => p);

            var properties = node.ChildNodes.OfType<XmlNode>().Where(n => n.Name == "Property");
            foreach (var prop in properties)
            {
                var name = prop.GetAttributeValueOrNull("Name");
                if (dictProperties.ContainsKey(name))
                {
                    var propertyInfo = dictProperties[name];

                    // Value types and strings are parsed from the node text, for example <Property
                    // Name="Speed">5</Property> for an int. Other classes are built with a
                    // parameterless constructor and filled recursively from the node's own
                    // Property children.
                    if (!propertyInfo.PropertyType.IsArray)
                    {
                        // Singular property
                        if (!propertyInfo.PropertyType.IsClass || propertyInfo.PropertyType == typeof(string))
                        {
                            var value = DeserializeValue(prop.InnerText, propertyInfo.PropertyType);
                            propertyInfo.SetValue(obj, value);
                        }
                        else
                        {
                            // Nested subclass
                            var value = Activator.CreateInstance(propertyInfo.PropertyType);
                            DeserializeObject(value, prop);
                            propertyInfo.SetValue(obj, value);
                        }
                    }
                    else
                    {
                        // Array
                        var elements = prop.ChildNodes.OfType<XmlElement>().ToArray();
                        var elementType = propertyInfo.PropertyType.GetElementType();
                        var values = elements.Select(n =>
                        {
                            if (!elementType.IsClass)
                            {
                                return DeserializeValue(n.InnerText, elementType);
                            }
                            else
                            {
                                // Nested subclass
                                var obj2 = Activator.CreateInstance(elementType);
                                DeserializeObject(obj2, n);
                                return obj2;
                            }
                        }).ToArray();

                        // The values are boxed objects, so they are copied into an array of the
                        // real element type before assignment. For example, two items "1" and "2"
                        // for an int[] property become a new int[2] { 1, 2 }.
                        var propertyArray = Array.CreateInstance(elementType, values.Length);
                        Array.Copy(values, propertyArray, values.Length);
                        propertyInfo.SetValue(obj, propertyArray);
                    }
                }
            }
        }

        /// <summary>
        /// Turns node text back into a value of the given type, mirroring SerializeValue. Numbers
        /// and bools use the current culture's Parse, so a file round-trips when it is saved and
        /// loaded under the same culture. A parse failure throws FormatException.
        /// </summary>
        private object DeserializeValue(string value, Type type)
        {
            if (type == typeof(string))
                return value;

            // An empty text yields a space, because there is no first character to take.
            if (type == typeof(char))
                return (value.Length > 0) ? value[0] : ' ';

            if (type == typeof(byte))
                return byte.Parse(value);

            if (type == typeof(short))
                return short.Parse(value);

            if (type == typeof(ushort))
                return ushort.Parse(value);

            if (type == typeof(int))
                return int.Parse(value);

            if (type == typeof(uint))
                return uint.Parse(value);

            if (type == typeof(float))
                return float.Parse(value);

            if (type == typeof(double))
                return double.Parse(value);
            
            if (type == typeof(bool))
                return bool.Parse(value);

            if (type == typeof(char[]))
                return value.ToCharArray();

            if (type == typeof(byte[]))
                return Convert.FromBase64String(value);

            // Enums are stored as their integer value. For example, "2" becomes the enum member
            // whose value is 2 via Enum.ToObject.
            if (type.IsEnum)
                return Enum.ToObject(type, int.Parse(value));

            // Reached from DeserializeObject only for non-class types that carry [Serializable].
            // The text is the base64 of a BinaryFormatter stream written by SerializeValue.
            if (Attribute.IsDefined(type, typeof(SerializableAttribute)))
            {
                using (var stream = new MemoryStream(Convert.FromBase64String(value)))
                {
                    // Only the property's own type and the types of its fields, which are what
                    // SerializeValue writes for it, may be read back.
                    _binaryFormatter.Binder = new StoredTypeBinder(type);
                    return _binaryFormatter.Deserialize(stream);
                }
            }

            throw new InvalidOperationException($"Cannot deserialize type {type.Name}.");
        }

        private static XmlDocument LoadDocument(string path)
        {
            var document = new XmlDocument();
            document.Load(path);

            return document;
        }

        /// <summary>
        /// Mirror of DeserializeObject: it writes each persistent, readable and writable property
        /// of obj as a Property element named by its Name attribute under node. Nested class values
        /// and arrays recurse, so obj and any such values must be non-null, otherwise GetType or
        /// the Array cast throws.
        /// </summary>
        private void SerializeObject(object obj, XmlNode node)
        {
            var dict = obj.GetType().GetProperties()
                .Where(p => p.GetCustomAttribute<PersistentPropertyAttribute>(false)?.PersistToFile ?? false)
                .Where(p => p.CanRead && p.CanWrite)
                .ToDictionary(p => p.Name, p => p);

            foreach (var prop in dict.Values)
            {
                var propNode = node.ChildNodes.OfType<XmlElement>()
                    .FirstOrDefault(n => n.Name == prop.Name);

                // A new Property element carries the property name as an attribute, which is how
                // DeserializeObject finds it again.
                if (propNode == null)
                {
                    propNode = node.OwnerDocument.CreateElement("Property");
                    propNode.SetAttribute("Name", prop.Name);
                    node.AppendChild(propNode);
                }

                var value = prop.GetValue(obj);
                if (!prop.PropertyType.IsArray)
                {
                    if (!prop.PropertyType.IsClass || prop.PropertyType == typeof(string))
                    {
                        var strValue = SerializeValue(value, prop.PropertyType);
                        propNode.InnerText = strValue;
                    }
                    else
                    {
                        // Nested subclass
                        SerializeObject(value, propNode);
                    }
                }
                else
                {
                    // Clears any earlier Element children before the current items are appended,
                    // so a shorter array does not leave old items behind.
                    propNode.IsEmpty = true;
                    foreach (var element in (Array)value)
                    {
                        var elementNode = propNode.OwnerDocument.CreateElement("Element");
                        propNode.AppendChild(elementNode);

                        if (!prop.PropertyType.GetElementType().IsClass)
                        {
                            var strValue = SerializeValue(element, prop.PropertyType.GetElementType());
                            elementNode.InnerText = strValue;
                        }
                        else
                        {
                            SerializeObject(element, elementNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a value into node text. Numeric types, char and bool use ToString in the current
        /// culture, char[] becomes its string, byte[] becomes base64, and enums become their Int32
        /// value. Other [Serializable] types are written as a base64 BinaryFormatter stream. Any
        /// other type throws InvalidOperationException.
        /// </summary>
        private string SerializeValue(object value, Type type)
        {
            if (type == typeof(string))
                return (string)value;

            if (type == typeof(char))
                return value.ToString();

            if (type == typeof(byte))
                return value.ToString();

            if (type == typeof(short))
                return value.ToString();

            if (type == typeof(ushort))
                return value.ToString();

            if (type == typeof(int))
                return value.ToString();

            if (type == typeof(uint))
                return value.ToString();

            if (type == typeof(float))
                return value.ToString();

            if (type == typeof(double))
                return value.ToString();

            if (type == typeof(bool))
                return value.ToString();

            if (type == typeof(char[]))
                return new string((char[])value);

            if (type == typeof(byte[]))
                return Convert.ToBase64String((byte[])value);

            // Convert.ToInt32 gives the underlying number, for example a member with value 3 is
            // written as "3". DeserializeValue reads it back with int.Parse.
            if (type.IsEnum)
                return Convert.ToInt32(value).ToString();

            if (Attribute.IsDefined(type, typeof(SerializableAttribute)))
            {
                using (var stream = new MemoryStream())
                {
                    _binaryFormatter.Serialize(stream, value);

                    // GetBuffer can be longer than the data written, so only the first Length
                    // bytes are encoded.
                    return Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length);
                }
            }

            throw new InvalidOperationException($"Cannot serialize type {type.Name}.");
        }

        /// <summary>
        /// Binds only the stored property type and the types of its fields, at any depth; any
        /// other type named in the data is refused.
        /// </summary>
        private sealed class StoredTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Holds every type that may be bound during one deserialization. The set also stops
            /// the recursion in Add on types already seen, such as a type with a field of its own
            /// type.
            /// </summary>
            private readonly HashSet<Type> _types = new HashSet<Type>();

            public StoredTypeBinder(Type type)
            {
                // A Nullable<T> property is unwrapped, so T and its fields are registered.
                Add(Nullable.GetUnderlyingType(type) ?? type);
            }

            /// <summary>
            /// Matches on the full type name only, ignoring assemblyName. Any name not in _types
            /// throws SerializationException, which aborts the Deserialize call.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                return _types.FirstOrDefault(t => t.FullName == typeName)
                       ?? throw new SerializationException($"Type {typeName} is not stored in emulator settings.");
            }

            /// <summary>
            /// Registers a type, then its array element type, then the types of the instance fields
            /// GetFields returns, recursively. For example, a type with an int[] field adds itself,
            /// int[] and int. Null, as returned by GetElementType for non-arrays, or an
            /// already-present type ends the branch.
            /// </summary>
            private void Add(Type type)
            {
                if (type == null || !_types.Add(type))
                    return;

                Add(type.GetElementType());
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    Add(field.FieldType);
            }
        }
    }

    /// <summary>
    /// Marks a property for storage. GetCustomAttribute&lt;PersistentPropertyAttribute&gt; also
    /// finds the subclasses below, and since they all call base() with the default true, properties
    /// marked with them are stored as well.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PersistentPropertyAttribute : Attribute
    {
        /// <summary>
        /// Passing false keeps the property out of both SerializeObject and DeserializeObject.
        /// </summary>
        public PersistentPropertyAttribute(bool persistToFile = true)
        {
            PersistToFile = persistToFile;
        }

        public bool PersistToFile { get; set; }
    }

    /// <summary>
    /// A PersistentPropertyAttribute that also carries Index, SubIndex, SdoType and Multiplier. Any
    /// of these not set by a constructor or initializer stays at its default of 0 or null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SdoAttribute : PersistentPropertyAttribute
    {
        public SdoAttribute() : base()
        {
        }

        /// <summary>
        /// Sets only SubIndex, so Index stays 0 unless it is set by name.
        /// </summary>
        public SdoAttribute(int subIndex) : base()
        {
            SubIndex = subIndex;
        }

        public SdoAttribute(int index, int subIndex) : base()
        {
            Index = index;
            SubIndex = subIndex;
        }

        public int Index { get; set; }

        public int SubIndex { get; set; }

        public Type SdoType { get; set; }

        public float Multiplier { get; set; }
    }

    /// <summary>
    /// A PersistentPropertyAttribute carrying one Index. It is left at 0 by the parameterless
    /// constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IndexedSdoAttribute : PersistentPropertyAttribute
    {
        public IndexedSdoAttribute() : base()
        { }

        public IndexedSdoAttribute(int index) : base()
        {
            Index = index;
        }

        public int Index { get; set; }
    }

    /// <summary>
    /// A PersistentPropertyAttribute carrying a StartIndex and a Count, both required by its only
    /// constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MultiIndexSdoAttribute : PersistentPropertyAttribute
    {
        public MultiIndexSdoAttribute(int startIndex, int count) : base()
        {
            Count = count;
            StartIndex = startIndex;
        }

        public int StartIndex { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// Base for the exceptions below. It records the Index and SubIndex pair given when it was
    /// thrown and has no message of its own.
    /// </summary>
    public abstract class SdoException : Exception
    {
        protected SdoException(int index, int subIndex)
        {
            Index = index;
            SubIndex = subIndex;
        }

        public int Index { get; }

        public int SubIndex { get; }
    }

    /// <summary>
    /// Carries the same Index and SubIndex as its base. The exception type alone tells callers
    /// which case was raised.
    /// </summary>
    public class InvalidSdoIndexException : SdoException
    {
        public InvalidSdoIndexException(int index, int subIndex) : base(index, subIndex)
        {
        }
    }

    public class InvalidSdoSubIndexException : SdoException
    {
        public InvalidSdoSubIndexException(int index, int subIndex) : base(index, subIndex)
        {
        }
    }
}
