/*
 * Decodes received PDO payloads into properties marked with PdoByte and PdoFlag attributes,
 * keeping a shadow value per property name. Process compares each mapped byte and bit with its
 * shadow value and records any change. Only after the whole payload is read does it call the
 * setters of writable properties whose values changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using JS.Common;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
    public abstract class StatefulRpdoHandler
    {
        private Dictionary<int, PropertyInfo> _pdoByteProperties;
        private Dictionary<Tuple<int, int>, PropertyInfo> _pdoFlagProperties;

        /// <summary>
        /// Shadow values keyed by property name; change detection compares against these, not
        /// against the properties themselves.
        /// </summary>
        private readonly Dictionary<string, Tuple<Type, object>> _propertyValues = new Dictionary<string, Tuple<Type, object>>();

        protected StatefulRpdoHandler()
        {
            BuildReflectionCache();
            // Defaults of 0 and false go only into the store and no setters run, so the first
            // payload fires setters only for values that differ from those defaults.
            RestoreDefaults();
        }

        private void RestoreDefaults()
        {
            foreach (PropertyInfo property in _pdoByteProperties.Values)
            {
                SetValue<byte>(0, property.Name);
            }

            foreach (PropertyInfo property in _pdoFlagProperties.Values)
            {
                SetValue(false, property.Name);
            }
        }

        public void Process(byte[] data)
        {
            Queue<Action> propertySetters = new Queue<Action>();

            // Indices past the end of a short payload are not visited, so their mapped properties
            // keep their last values.
            for (int byteIndex = 0; byteIndex < data.Length; ++byteIndex)
            {
                byte currentByte = data[byteIndex];
                for (int bitIndex = 0; bitIndex < 8; ++bitIndex)
                {
                    foreach (PropertyInfo prop in _pdoFlagProperties
                        .Where(pair => pair.Key.Item1 == byteIndex && pair.Key.Item2 == bitIndex)
                        .Select(pair => pair.Value))
                    {
                        // Example: byte 0x05 sets bits 0 and 2.
                        bool flagSet = (currentByte & (1 << bitIndex)) != 0;
                        if (GetValue<bool>(prop.Name) != flagSet)
                        {
                            SetValue(flagSet, prop.Name);
                            // Read-only mapped properties still get their shadow value updated, so
                            // a getter that uses GetValue sees the new value.
                            if (prop.CanWrite)
                            {
                                // flagSet is declared inside the loop, so each queued lambda
                                // captures its own value; the same holds for currentByte below.
                                propertySetters.Enqueue(() =>
                                {
                                    prop.SetValue(this, flagSet);
                                });
                            }
                        }
                    }
                }

                foreach (PropertyInfo prop in _pdoByteProperties
                    .Where(pair => pair.Key == byteIndex)
                    .Select(pair => pair.Value))
                {
                    if (GetValue<byte>(prop.Name) != currentByte)
                    {
                        SetValue(currentByte, prop.Name);
                        if (prop.CanWrite)
                        {
                            propertySetters.Enqueue(() =>
                            {
                                prop.SetValue(this, currentByte);
                            });
                        }
                    }
                }
            }

            // Setters run only after every shadow value for this payload has been updated, in the
            // order they were queued: for each byte, flags come before byte properties.
            foreach (Action setter in propertySetters)
            {
                setter();
            }
        }

        /// <summary>
        /// Because of CallerMemberName, a property getter can call GetValue&lt;T&gt;() and its own
        /// name becomes the key.
        /// </summary>
        public T GetValue<T>([CallerMemberName] string property = null)
        {
            return (T)_propertyValues.TryGetValue1(property)?.Item2;
        }

        public void SetValue<T>(T value, [CallerMemberName] string property = null)
        {
            _propertyValues[property] = new Tuple<Type, object>(typeof(T), value);
        }

        private void BuildReflectionCache()
        {
            _pdoByteProperties = GetType().BuildPropertyReflectionCache<int, PdoByteAttribute>(attr => attr.ByteIndex);
            _pdoFlagProperties = GetType().BuildPropertyReflectionCache<Tuple<int, int>, PdoFlagAttribute>(attr => new Tuple<int, int>(attr.ByteIndex, attr.BitIndex));
        }
    }
}
