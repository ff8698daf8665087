/*
 * Keeps typed emulator settings in memory as key to value-and-type pairs, and saves or loads them
 * as an XML document. FromFile answers a missing file, or any failure while reading one, with an
 * empty store and a logged warning. Readers return a default for an absent key and throw
 * InvalidOperationException on a type mismatch. Writers enforce the same type and set Dirty only
 * when an existing value changes; Save clears it. Values are written as text: numbers in invariant
 * culture, byte arrays and strings as hex pairs.
 */
using System;
using System.Text;
using System.Linq;
using System.Xml;
using System.IO;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Collections.Generic;

namespace ELBELIA.Devices.HM800.CAN.IO.Emulator
{
	[Localizable(false)]
	[SuppressMessage ("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Error opening storage settings file: {0}.")]
	internal class EmulatorStorageManager
	{
		/// <summary>
		/// Set only by a Write call that changes an existing key's value. Adding a new key, or
		/// ReadIntegerProperty inserting one, leaves it false.
		/// </summary>
		private bool _dirty;
		private readonly IDeviceLogger _logger;
		/// <summary>
		/// Each key maps to its boxed value and a type tag; the tag is checked on every read and
		/// write and is saved as the Type attribute.
		/// </summary>
		private readonly Dictionary<string, Tuple<object, EmulatorStorageValueType>> _values;

		public bool Dirty
		{
			get
			{
				return _dirty;
			}
		}

		/// <summary>
		/// Private: instances come only from FromFile.
		/// </summary>
		private EmulatorStorageManager(Dictionary<string, Tuple<object, EmulatorStorageValueType>> values, IDeviceLogger logger)
		{
			_values = values;
			_logger = logger;
		}

		/// <summary>
		/// An absent key gives an empty array without storing anything. The stored array itself is
		/// returned, so changes to it alter the store without setting Dirty.
		/// </summary>
		public byte[] ReadByteArrayProperty(string key)
		{
			if (!_values.ContainsKey(key))
				return new byte[0];

			if (_values[key].Item2 != EmulatorStorageValueType.ByteArray)
				throw new InvalidOperationException("Property type is not of type ByteArray");

			return (byte[]) _values[key].Item1;
		}

		public double ReadDoubleProperty(string key)
		{
			if (!_values.ContainsKey(key))
				return 0.0;

			if (_values[key].Item2 != EmulatorStorageValueType.Double)
				throw new InvalidOperationException("Property type is not of type Double");

			return (double) _values[key].Item1;
		}

		/// <summary>
		/// Unlike the other readers, this one stores an absent key as Integer 0 and traces it, so
		/// the key appears in the next Save. Dirty is not set.
		/// </summary>
		public int ReadIntegerProperty(string key)
		{
			if (!_values.ContainsKey(key))
			{
				_values.Add(key, new Tuple<object, EmulatorStorageValueType>(0, EmulatorStorageValueType.Integer));
				System.Diagnostics.Trace.WriteLine("Adding key: " + key + ".");
			}

			if (!_values.ContainsKey(key))
				return 0;

			if (_values[key].Item2 != EmulatorStorageValueType.Integer)
				throw new InvalidOperationException("Property type is not of type Integer");

			return (int) _values[key].Item1;
		}

		public string ReadStringProperty(string key)
		{
			if (!_values.ContainsKey(key))
				return "";

			if (_values[key].Item2 != EmulatorStorageValueType.String)
				throw new InvalidOperationException("Property type is not of type String");

			return (string) _values[key].Item1;
		}

		/// <summary>
		/// For byte arrays the change test compares references, so writing a new array with equal
		/// contents still sets Dirty.
		/// </summary>
		public void WriteByteArrayProperty(string key, byte[] value)
		{
			if (_values.ContainsKey(key) && _values[key].Item2 != EmulatorStorageValueType.ByteArray)
				throw new InvalidOperationException("Existing property is not of type ByteArray");

			if (_values.ContainsKey(key) && (byte[]) _values[key].Item1 != value)
				_dirty = true;

			_values[key] = new Tuple<object, EmulatorStorageValueType>(value, EmulatorStorageValueType.ByteArray);
		}

		public void WriteDoubleProperty(string key, double value)
		{
			if (_values.ContainsKey(key) && _values[key].Item2 != EmulatorStorageValueType.Double)
				throw new InvalidOperationException("Existing property is not of type Double");

			if (_values.ContainsKey(key) && (double) _values[key].Item1 != value)
				_dirty = true;

			_values[key] = new Tuple<object, EmulatorStorageValueType>(value, EmulatorStorageValueType.Double);
		}

		public void WriteIntegerProperty(string key, int value)
		{
			if (_values.ContainsKey(key) && _values[key].Item2 != EmulatorStorageValueType.Integer)
				throw new InvalidOperationException("Existing property is not of type Integer");

			if (_values.ContainsKey(key) && (int) _values[key].Item1 != value)
				_dirty = true;

			_values[key] = new Tuple<object, EmulatorStorageValueType>(value, EmulatorStorageValueType.Integer);
		}

		public void WriteStringProperty(string key, string value)
		{
			if (_values.ContainsKey(key) && _values[key].Item2 != EmulatorStorageValueType.String)
				throw new InvalidOperationException("Existing property is not of type String");

			// Strings compare by value, so rewriting the same text leaves Dirty unchanged.
			if (_values.ContainsKey(key) && (string) _values[key].Item1 != value)
				_dirty = true;

			_values[key] = new Tuple<object, EmulatorStorageValueType>(value, EmulatorStorageValueType.String);
		}

		/// <summary>
		/// Produces &lt;EmulatorProperties&gt;&lt;Properties&gt; with one &lt;Property Key="…"
		/// Type="…"&gt; element per entry. Entries are ordered by key, so equal contents give the
		/// same element order.
		/// </summary>
		public void Save(string path)
		{
			var document = new XmlDocument();
			var rootNode = document.CreateElement("EmulatorProperties");

			document.AppendChild(rootNode);

			var propertiesNode = document.CreateElement("Properties");
			rootNode.AppendChild(propertiesNode);

			foreach (var item in _values.OrderBy(n => n.Key))
			{
				var newPropertyElement = document.CreateElement("Property");

				var keyAttribute = document.CreateAttribute("Key");
				keyAttribute.InnerText = item.Key;
				newPropertyElement.Attributes.SetNamedItem(keyAttribute);

				var typeAttribute = document.CreateAttribute("Type");
				typeAttribute.InnerText = GetStorageTypeNameString(item.Value.Item2);
				newPropertyElement.Attributes.SetNamedItem(typeAttribute);

				newPropertyElement.InnerText = SerializeValue(item.Value.Item1, item.Value.Item2);

				propertiesNode.AppendChild(newPropertyElement);
			}

			document.Save(path);

			// Dirty is cleared only after document.Save returns; if writing throws, the exception
			// propagates and Dirty keeps its value.
			_dirty = false;
		}

		public static EmulatorStorageManager FromFile(string path, IDeviceLogger logger)
		{
			if (!File.Exists(path))
			{
				logger.Warn("Emulator storage file did not exist. Loading default settings.");
				return new EmulatorStorageManager(new Dictionary<string, Tuple<object, EmulatorStorageValueType>>(), logger);
			}

			try
			{
				var document = new XmlDocument();
				document.Load(path);
				var root = document.DocumentElement;

				if (root == null)
					throw new XmlException("Document is missing root element.");

				if (root.Name != "EmulatorProperties")
					throw new XmlException("Document root element is invalid.");

				var values = new Dictionary<string, Tuple<object, EmulatorStorageValueType>>();

				// First throws when there is no Properties element, and the catch below turns that
				// into an empty store.
				var propertiesNode = root.GetElementsByTagName("Properties").Cast<XmlNode>().First();

				foreach (var node in propertiesNode.ChildNodes.Cast<XmlNode>())
				{
					// Any other child node, an XML comment included, rejects the whole file.
					if (node.Name != "Property")
						throw new XmlException("Invalid property tag.");

					// A missing Type or Key attribute makes GetNamedItem return null, so the
					// InnerText access throws and also ends in the catch.
					var valueType = GetStorageTypeFromString(node.Attributes?.GetNamedItem("Type").InnerText);
					var key = node.Attributes?.GetNamedItem("Key").InnerText;

					if (key == null)
						throw new XmlException("Property node is missing key attributes.");

					var value = DeserializeValue(node.InnerText, valueType);

					// A duplicate key makes Add throw, which discards the file.
					values.Add(key, new Tuple<object, EmulatorStorageValueType>(value, valueType));
				}

				return new EmulatorStorageManager(values, logger);
			}
			catch (Exception ex)
			{
				// Every failure above lands here. The entries parsed so far are dropped and an
				// empty store is returned.
				logger.Warn("Emulator storage file was corrupt or invalid.");
				logger.Debug("Error opening emulator storage file: " + ex.Message + ".");

				return new EmulatorStorageManager(new Dictionary<string, Tuple<object, EmulatorStorageValueType>>(), logger);
			}
		}

		/// <summary>
		/// Unknown names throw ArgumentException; inside FromFile that discards the whole file.
		/// </summary>
		private static EmulatorStorageValueType GetStorageTypeFromString(string type)
		{
			switch (type)
			{
				case "ByteArray":
					return EmulatorStorageValueType.ByteArray;
				case "Double":
					return EmulatorStorageValueType.Double;
				case "Integer":
					return EmulatorStorageValueType.Integer;
				case "String":
					return EmulatorStorageValueType.String;
				default:
					throw new ArgumentException("Invalid emulator storage type: \"" + type + "\".", nameof(type));
			}
		}

		private static string GetStorageTypeNameString(EmulatorStorageValueType type)
		{
			switch (type)
			{
				case EmulatorStorageValueType.ByteArray:
					return "ByteArray";
				case EmulatorStorageValueType.Double:
					return "Double";
				case EmulatorStorageValueType.Integer:
					return "Integer";
				case EmulatorStorageValueType.String:
					return "String";
				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		/// <summary>
		/// Inverse of SerializeValue. Hex text is read two characters at a time, so "0AFF" gives
		/// {0x0A, 0xFF}. An odd trailing character is ignored because Length / 2 rounds down.
		/// </summary>
		private static object DeserializeValue(string value, EmulatorStorageValueType type)
		{
			switch (type)
			{
				case EmulatorStorageValueType.ByteArray:
					return Enumerable.Range(0, value.Length / 2).Select(i => value.Substring(i * 2, 2))
					                 .Select(n => byte.Parse(n, NumberStyles.HexNumber)).ToArray();
				case EmulatorStorageValueType.Double:
					return double.Parse(value, CultureInfo.InvariantCulture);
				case EmulatorStorageValueType.Integer:
					return int.Parse(value);
				case EmulatorStorageValueType.String:
					// Strings are stored as the hex of their UTF-8 bytes, so "Hi" is kept as
					// "4869" and any text fits in the XML.
					return
						Encoding.UTF8.GetString(
							Enumerable.Range(0, value.Length / 2)
							          .Select(i => value.Substring(i * 2, 2))
							          .Select(n => byte.Parse(n, NumberStyles.HexNumber)).ToArray());

				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		private static string SerializeValue(object value, EmulatorStorageValueType type)
		{
			switch (type)
			{
				case EmulatorStorageValueType.ByteArray:
					// Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF".
					return string.Join("", ((byte[]) value).Select(n => n.ToString("X2")));
				case EmulatorStorageValueType.Double:
					return ((double) value).ToString(CultureInfo.InvariantCulture);
				case EmulatorStorageValueType.Integer:
					return ((int) value).ToString(CultureInfo.InvariantCulture);
				case EmulatorStorageValueType.String:
					return string.Join("", Encoding.UTF8.GetBytes((string) value).Select(n => n.ToString("X2")));
				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}
	}
}
