using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Linq.Expressions;
using JS.Common;

namespace ELBELIA.Devices.VCG.Emulator
{
    public abstract class EmulatorModule : IDisposable
    {
        #region Fields

        private readonly Dictionary<Type, List<CyclicEvent>> _cyclicActions;

        private readonly Emulator _parent;

        private RunState _runState;

        private SdoPropertyTypeMetadata _thisMetadata;

        #endregion Fields

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="EmulatorModule" /> class.</summary>
        /// <param name="name">The name.</param>
        /// <param name="address">The address.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="logger">The logger.</param>
        protected EmulatorModule(string name, byte address, Emulator parent, IDeviceLogger logger)
        {
            this._parent = parent;
            this.Address = address;
            this.Logger = logger;
            this.Name = name;
            this._cyclicActions = new Dictionary<Type, List<CyclicEvent>>();
            this._runState = RunState.Stopped;
            this.BuildSdoPropertyCache();
        }

        ~EmulatorModule()
        {
            Dispose(false);
        }

        #endregion Constructors

        #region Properties

        /// <summary>Gets the address.</summary>
        public byte Address { get; }

        /// <summary>Gets or sets the logger.</summary>
        public IDeviceLogger Logger { get; set; }

        /// <summary>Gets the name.</summary>
        public string Name { get; }

        public RunState RunState
        {
            get
            {
                return _runState;
            }
            set
            {
                // Assigning the current state again does nothing. It does not restart timers and
                // does not raise RunStateChanged.
                if (value != _runState)
                {
                    var oldV = _runState;
                    _runState = value;
                    // Timers follow the state: Running starts every cyclic timer and Stopped stops
                    // them. Any other RunState value leaves the timers as they are, but the event
                    // is still raised.
                    if (_runState == RunState.Running)
                    {
                        Start();
                    }
                    else if (_runState == RunState.Stopped)
                    {
                        Stop();
                    }
                    // The event carries the new value first and the old value second. It is raised
                    // after the timers have been started or stopped.
                    RunStateChanged?.Invoke(this, new ValueChangedEventArgs<RunState>(value, oldV));
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>Starts this instance.</summary>
        protected virtual void Start()
        {
            foreach (var ce in _cyclicActions.SelectMany(v => v.Value))
            {
                ce.Timer.Start();
            }
        }

        /// <summary>Stops this instance.</summary>
        protected virtual void Stop()
        {
            foreach (var ce in _cyclicActions.SelectMany(v => v.Value))
            {
                ce.Timer.Stop();
            }
        }

        /// <summary>Processes the packet.</summary>
        /// <param name="data">The data.</param>
        public virtual void ProcessPacket(CanData data)
        {
            // Every packet is dropped while the module is not Running, including process data. No
            // SDO response of any kind is sent in that state.
            if (RunState != RunState.Running) { return; }

            switch (data.PacketType)
            {
                case PacketType.Sdo:
                    try
                    {
                        // Only single-frame read and write command specifiers are answered. Any
                        // other specifier falls through with no response.
                        switch (data.CommandSpecifier)
                        {
                            case CanOpenSdoCommandSpecifiers.WriteOneByte:

                                // The write is applied before the acknowledgement is built. If it
                                // throws, only the error response is sent and WriteOk is never
                                // sent.
                                HandleSdoWrite(data.Index, data.SubIndex, data.Data);

                                CanData wresp = CanData.CreateSdoResponse(
                                    CanOpenSdoCommandSpecifiers.WriteOk,
                                    data.Index,
                                    data.SubIndex,
                                    Address,
                                    data.Sender,
                                    null);

                                _parent.Send(wresp);

                                break;

                            case CanOpenSdoCommandSpecifiers.ReadOneByte:

                                // The value is read and serialized before the response is built,
                                // so a failed read produces only the error response.
                                byte[] d = HandleSdoRead(data.Index, data.SubIndex);

                                CanData rresp = CanData.CreateSdoResponse(
                                    CanOpenSdoCommandSpecifiers.ReadOneByteResponse,
                                    data.Index,
                                    data.SubIndex,
                                    Address,
                                    data.Sender,
                                    d);

                                _parent.Send(rresp);

                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The index is formatted with "4X", which is not a hex format. The
                        // subindex uses "X", so 17 prints as 11.
                        Logger.Debug($"Error occurred while processing SDO request for {data.Index:4X}:{data.SubIndex:X}: {ex}.");
                        // SDO abort codes sent back in the error response: a subindex that is out
                        // of range gets one code, and every other failure (unknown index, bad
                        // type, failed conversion) gets the other.
                        int val = ex is InvalidSdoSubIndexException ? 0x06090011 : 0x06040043;
                        // The abort code goes out as four little-endian bytes, so 0x06090011
                        // becomes 11 00 09 06.
                        byte[] data2 = EndianAwareBitConverter.GetBytes(val, Endianness.LittleEndian);

                        CanData resp = CanData.CreateSdoResponse(CanOpenSdoCommandSpecifiers.ErrorResponse, data.Index, data.SubIndex, Address, data.Sender, data2);
                        // The error response goes out through Write, while the success paths use
                        // Send.
                        _parent.Write(resp);
                    }
                    break;
                case PacketType.Rpdo1:
                    HandleRpdo1(data.Data);
                    break;
                case PacketType.Rpdo2:
                    HandleRpdo2(data.Data);
                    break;
                case PacketType.Rpdo3:
                    HandleRpdo3(data.Data);
                    break;
                case PacketType.Rpdo4:
                    HandleRpdo4(data.Data);
                    break;
            }
        }

        /// <summary>Resets the specified is hard reset.</summary>
        /// <param name="isHardReset">if set to <c>true</c> [is hard reset].</param>
        public virtual void Reset(bool isHardReset)
        {
            // A reset stops the timers, waits 50 ms on the calling thread, then sets Running
            // again. The module ends up Running even if it was Stopped before the call. The
            // isHardReset flag has no effect here.
            RunState = RunState.Stopped;
            Thread.Sleep(50);
            RunState = RunState.Running;
        }

        /// <summary>Handles the SDO read.</summary>
        /// <param name="index">The index.</param>
        /// <param name="subindex">The subindex.</param>
        /// <returns>.</returns>
        protected virtual byte[] HandleSdoRead(int index, int subindex)
        {
            return SerializeValue(GetSdoValue(index, subindex));
        }

        /// <summary>Sends an unsolicited SDO read response.</summary>
        /// <param name="index">The index.</param>
        /// <param name="subindex">The subindex.</param>
        protected void SendUnsolicitedSdoReadResponse(int index, int subindex)
        {
            // The request is built for subindex and index cast to byte and short, so values
            // outside those ranges wrap. The fixed 48 is passed where a request's sender would go.
            _parent.Send(CanData.CreateSdoResponse(
                CanOpenSdoCommandSpecifiers.ReadOneByteResponse,
                (short)index,
                (byte)subindex,
                Address,
                (byte)48,
                HandleSdoRead(index, subindex)));
        }

        /// <summary>Handles the SDO write.</summary>
        /// <param name="index">The index.</param>
        /// <param name="subindex">The subindex.</param>
        /// <param name="data">The data.</param>
        protected virtual void HandleSdoWrite(int index, int subindex, byte[] data)
        {
            SetSdoValue(index, subindex, data, DeserializeValue);
        }

        /// <summary>Handles the rpdo1.</summary>
        /// <param name="data">The data.</param>
        protected virtual void HandleRpdo1(byte[] data)
        {
        }

        /// <summary>Handles the rpdo2.</summary>
        /// <param name="data">The data.</param>
        protected virtual void HandleRpdo2(byte[] data)
        {
        }

        /// <summary>Handles the rpdo3.</summary>
        /// <param name="data">The data.</param>
        protected virtual void HandleRpdo3(byte[] data)
        {
        }

        /// <summary>Handles the rpdo4.</summary>
        /// <param name="data">The data.</param>
        protected virtual void HandleRpdo4(byte[] data)
        {
        }

        /// <summary>Registers the cyclic event.</summary>
        /// <param name="value">The value.</param>
        /// <param name="action">The action.</param>
        /// <param name="period">The period.</param>
        protected void RegisterCyclicEvent<T>(T value, Action action, int period, Func<bool> filter = null)
        {
            // Events are grouped by the type of value. Registering the same value twice adds a
            // second event rather than replacing the first. Timers are created here but are only
            // started by Start.
            _cyclicActions.GetOrCreateValue(typeof(T), () => new List<CyclicEvent>()).Add(new CyclicEvent<T>(value, action, period, filter));
        }

        /// <summary>Triggers the cyclic event.</summary>
        /// <param name="value">The value.</param>
        /// <param name="useFilter">If set to <c>true</c> the registered filter is used.</param>
        protected void TriggerCyclicEvent<T>(T value, bool useFilter = false)
        {
            var actions = _cyclicActions.TryGetValue1(typeof(T));
            if (actions != null)
            {
                // Matching uses Equals on the stored value, so every event registered with an
                // equal value of the same type fires.
                foreach (var action in actions.OfType<CyclicEvent<T>>().Where(n => n.Value.Equals(value)))
                {
                    if (useFilter)
                    {
                        // A filter that returns false skips the event when useFilter is set. A
                        // missing filter never skips. The timer callback treats the result the
                        // same way, running the action only when the filter returns true or is
                        // missing.
                        if (!(action.Filter?.Invoke() ?? true)) continue;
                    }
                    // The timer is restarted before the action runs, so the next cyclic run is a
                    // full period after this manual trigger.
                    action.Timer.Restart();
                    action.Action();
                }
            }
        }

        /// <summary>Builds the SDO property cache.</summary>
        private void BuildSdoPropertyCache()
        {
            // The property map is built by reflection over the runtime type, so properties
            // declared on derived modules are included.
            _thisMetadata = SdoPropertyTypeMetadata.CreateFromType(GetType());
        }

        /// <summary>Deserialize the the value in the object type</summary>
        /// <param name="value">The proposed value for the property in byte[] form</param>
        /// <param name="type">The type of the property that needs to be changed</param>
        private static object DeserializeValue(byte[] value, Type type)
        {
            // Every multi-byte type is read little-endian from offset 0. The payload must hold at
            // least the type's size; extra bytes are ignored.
            if (type == typeof(int))
            {
                return EndianAwareBitConverter.ToInt32(value, 0, Endianness.LittleEndian);
            }
            if (type == typeof(uint))
            {
                return EndianAwareBitConverter.ToUInt32(value, 0, Endianness.LittleEndian);
            }
            if (type == typeof(short))
            {
                return EndianAwareBitConverter.ToInt16(value, 0, Endianness.LittleEndian);
            }
            if (type == typeof(ushort))
            {
                return EndianAwareBitConverter.ToUInt16(value, 0, Endianness.LittleEndian);
            }
            if (type == typeof(byte))
            {
                return value[0];
            }
            if (type == typeof(float))
            {
                return EndianAwareBitConverter.ToSingle(value, 0, Endianness.LittleEndian);
            }
            if (type == typeof(byte[]))
            {
                return value;
            }
            if (type == typeof(char[]))
            {
                // Each byte maps to one char directly, so only single-byte character values
                // round-trip.
                return value.Select(c => (char)c).ToArray();
            }
            if (type == typeof(bool))
            {
                return value[0] != 0;
            }
            if (type.IsEnum)
            {
                // Enums are always read as a four-byte Int32, whatever their underlying type.
                return Enum.ToObject(type, EndianAwareBitConverter.ToInt32(value, 0, Endianness.LittleEndian));
            }

            // Any type not handled above throws. The caller turns this into the general abort
            // code.
            throw new InvalidOperationException("Invalid SDO property type " + type.Name + ".");
        }

        /// <summary>Gets the SDO value.</summary>
        /// <param name="index">The index.</param>
        /// <param name="subindex">The subindex.</param>
        private object GetSdoValue(int index, int subindex)
        {
            return _thisMetadata.GetSdoValue(index, subindex, this);
        }

        /// <summary>Serializes the value into the propper byte[] form</summary>
        /// <param name="value">The value.</param>
        /// <returns>.</returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        private static byte[] SerializeValue(object value)
        {
            // Every integer type up to 32 bits is widened to a four-byte Int32. A byte value of 5
            // becomes 05 00 00 00. A uint above int.MaxValue makes Convert.ToInt32 throw.
            if (value is int || value is uint || value is short || value is ushort || value is byte)
            {
                return EndianAwareBitConverter.GetBytes(Convert.ToInt32(value), Endianness.LittleEndian);
            }
            if (value is float)
            {
                return EndianAwareBitConverter.GetBytes((float)value, Endianness.LittleEndian);
            }
            if (value is byte[])
            {
                return (byte[])value;
            }
            if (value is char[])
            {
                return ((char[])value).Select(c => (byte)c).ToArray();
            }
            if (value is bool)
            {
                // A bool is padded to four bytes, matching the integer layout: true becomes 01 00
                // 00 00.
                return new[] { ((bool)value) ? (byte)1 : (byte)0, (byte)0, (byte)0, (byte)0 };
            }
            // The value is null-dereferenced here if the property returned null.
            if (value.GetType().IsEnum)
            {
                return EndianAwareBitConverter.GetBytes(Convert.ToInt32(value), Endianness.LittleEndian);
            }

            throw new InvalidOperationException("Invalid SDO property type " + value.GetType().Name + ".");
        }

        /// <summary>Sets the SDO value.</summary>
        /// <param name="index">The index.</param>
        /// <param name="subindex">The subindex.</param>
        /// <param name="value">The value.</param>
        /// <param name="deserializeProc">The deserialize proc.</param>
        private void SetSdoValue(int index, int subindex, byte[] value, Func<byte[], Type, object> deserializeProc)
        {
            _thisMetadata.SetSdoValue(index, subindex, this, value, deserializeProc);
        }

        /// <summary>Dispose all the cyclic events. This is usually used when the emulator is stopping.</summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <param name="disposing">if set to <c>true</c> if called from the dispose function otherwise called from destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Timers are managed objects, so they are only disposed on an explicit Dispose and
            // never from the finalizer.
            if (disposing)
            {
                foreach (var ce in _cyclicActions.Values.SelectMany(v => v))
                {
                    ce.Dispose();
                }
            }
        }

        #endregion Methods

        #region Other

        /// <summary>
        /// Metadata about the SDO propeties associated with a type.
        /// </summary>
        private class SdoPropertyTypeMetadata
        {
            #region Properties

            /// <summary>
            /// The metadata for the types of properties in indexed SDO properties.
            /// </summary>
            private Dictionary<Type, SdoPropertyTypeMetadata> SubTypeMetadata { get; }

            /// <summary>
            /// The properties stored as indexed SDO properties.
            /// </summary>
            private Dictionary<int, PropertyDelegatePair> IndexedSdoProperties { get; }

            /// <summary>
            /// The properties stored as multi-index SDO properties.
            /// </summary>
            private List<Tuple<int, int, PropertyDelegatePair>> MultiIndexSdoProperties { get; }

            /// <summary>
            /// The properties stored as ordinary SDO properties.
            /// </summary>
            private Dictionary<Tuple<int, int>, PropertyDelegatePair> SdoProperties { get; }

            #endregion Properties

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="SdoPropertyTypeMetadata"/> class.
            /// </summary>
            /// <param name="indexedSdoProperties">The indexed SDO properties.</param>
            /// <param name="multiIndexSdoProperties">The multiple index SDO properties.</param>
            /// <param name="sdoProperties">The SDO properties.</param>
            /// <param name="subTypeMetadata">The sub-type metadata.</param>
            private SdoPropertyTypeMetadata(
                Dictionary<int, PropertyDelegatePair> indexedSdoProperties,
                List<Tuple<int, int, PropertyDelegatePair>> multiIndexSdoProperties,
                Dictionary<Tuple<int, int>, PropertyDelegatePair> sdoProperties,
                Dictionary<Type, SdoPropertyTypeMetadata> subTypeMetadata)
            {
                this.IndexedSdoProperties = indexedSdoProperties;
                this.MultiIndexSdoProperties = multiIndexSdoProperties;
                this.SdoProperties = sdoProperties;
                this.SubTypeMetadata = subTypeMetadata;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Gets the value of the property corresponding to the provided index.
            /// </summary>
            /// <param name="index">The index to retrieve.</param>
            /// <param name="subindex">The subindex to retrieve.</param>
            /// <param name="obj">The object to read the property from.</param>
            /// <returns>The property value.</returns>
            /// <exception cref="InvalidSdoIndexException"></exception>
            public object GetSdoValue(int index, int subindex, object obj)
            {
                // Lookup order is: exact index and subindex, then a subindex-only entry registered
                // with index 0, then an array property for the index, then a multi-index range.
                // The first match wins.
                var specificSubindex = new Tuple<int, int>(index, subindex);
                if (this.SdoProperties.ContainsKey(specificSubindex))
                {
                    return this.SdoProperties[specificSubindex].Get(obj);
                }

                // An entry with index 0 acts as a wildcard for its subindex, answering for any
                // index that has no exact entry.
                var wildcardSubindex = new Tuple<int, int>(0, subindex);
                if (this.SdoProperties.ContainsKey(wildcardSubindex))
                {
                    return this.SdoProperties[wildcardSubindex].Get(obj);
                }

                try
                {
                    if (this.IndexedSdoProperties.ContainsKey(index))
                    {
                        // The subindex is used directly as the array position. Arrays throw
                        // IndexOutOfRangeException for a bad position, and that becomes the
                        // subindex error below.
                        return ((Array)this.IndexedSdoProperties[index].Get(obj)).GetValue(subindex);
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidSdoSubIndexException(index,subindex);
                }

                // A range covers StartIndex up to but not including StartIndex + Count. With
                // StartIndex 0x2000 and Count 4, index 0x2002 selects element 2. If ranges
                // overlap, the first one declared wins.
                var multiIndex = this.MultiIndexSdoProperties.FirstOrDefault(t => index >= t.Item1 && index < t.Item1 + t.Item2);
                if (multiIndex != null)
                {
                    var element = ((Array)multiIndex.Item3.Get(obj)).GetValue(index - multiIndex.Item1);

                    var elementMetadata = this.SubTypeMetadata[element.GetType()];

                    // The nested lookup keeps the full index, so the element type's own properties
                    // must use index 0 or the full index to be found.
                    return elementMetadata.GetSdoValue(index, subindex, element);
                }

                // Nothing matched. This reaches the sender as the general abort code, not the
                // subindex code.
                throw new InvalidSdoIndexException(index, subindex);
            }

            /// <summary>
            /// Sets the value of the property corresponding to the provided index.
            /// </summary>
            /// <param name="index">The index to set.</param>
            /// <param name="subindex">The subindex to set.</param>
            /// <param name="obj">The object to set the property for.</param>
            /// <param name="value">The property value to set.</param>
            /// <param name="deserializeProc">The method to convert the value from its current type to the necessary type.</param>
            /// <exception cref="InvalidSdoIndexException"></exception>
            public void SetSdoValue(int index, int subindex, object obj, byte[] value, Func<byte[], Type, object> deserializeProc)
            {
                var specificSubindex = new Tuple<int, int>(index, subindex);
                if (this.SdoProperties.ContainsKey(specificSubindex))
                {
                    // An exact match converts the payload to SdoType, the wire type, and Set then
                    // converts it to the property's own type.
                    this.SdoProperties[specificSubindex].Set(obj, deserializeProc(value, this.SdoProperties[specificSubindex].SdoType));

                    return;
                }

                var wildcardSubindex = new Tuple<int, int>(0, subindex);
                if (this.SdoProperties.ContainsKey(wildcardSubindex))
                {
                    // The wildcard path also converts the payload to SdoType, the wire type.
                    this.SdoProperties[wildcardSubindex].Set(obj, deserializeProc(value, this.SdoProperties[wildcardSubindex].SdoType));

                    return;
                }

                try
                {
                    if (this.IndexedSdoProperties.ContainsKey(index))
                    {
                        ((Array)this.IndexedSdoProperties[index].Get(obj)).SetValue(
                            deserializeProc(
                                value,
                                this.IndexedSdoProperties[index].PropertyType.GetElementType()),
                            subindex);

                        return;
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidSdoSubIndexException(index, subindex);
                }

                var multiIndex = this.MultiIndexSdoProperties.FirstOrDefault(t => index >= t.Item1 && index < t.Item1 + t.Item2);
                if (multiIndex != null)
                {
                    var element = ((Array)multiIndex.Item3.Get(obj)).GetValue(index - multiIndex.Item1);

                    var elementMetadata = this.SubTypeMetadata[element.GetType()];

                    elementMetadata.SetSdoValue(index, subindex, element, value, deserializeProc);

                    return;
                }

                throw new InvalidSdoIndexException(index, subindex);
            }

            /// <summary>
            /// Creates a new metadata structure from an object type.
            /// </summary>
            /// <param name="type">The type to compile the metadata structure for.</param>
            /// <returns>A new <see cref="SdoPropertyTypeMetadata" /> instance representing the object type.</returns>
            public static SdoPropertyTypeMetadata CreateFromType(Type type)
            {
                // ToDictionary throws if two properties share an index and subindex, so the
                // constructor fails for such a module.
                var sdoProperties = type.GetProperties()
                    .Select(p => new Tuple<PropertyInfo, SdoAttribute>(p, p.GetCustomAttribute<SdoAttribute>()))
                    .Where(t => t.Item2 != null)
                    .ToArray()
                    .ToDictionary(
                        t => new Tuple<int, int>(t.Item2.Index, t.Item2.SubIndex),
                        t => MakePropertyDelegatePair(t.Item1, t.Item2.Multiplier == 0 ? (float?)null : t.Item2.Multiplier, t.Item2.SdoType));

                var indexedSdoProperties = type.GetProperties()
                    .Select(p => new Tuple<PropertyInfo, IndexedSdoAttribute>(p, p.GetCustomAttribute<IndexedSdoAttribute>()))
                    .Where(t => t.Item2 != null)
                    .ToArray()
                    .ToDictionary(t => t.Item2.Index, t => MakePropertyDelegatePair(t.Item1));

                var multiIndexSdoProperties = type.GetProperties()
                    .Select(p => new Tuple<PropertyInfo, MultiIndexSdoAttribute>(p, p.GetCustomAttribute<MultiIndexSdoAttribute>()))
                    .Where(t => t.Item2 != null)
                    .Select(t => new Tuple<int, int, PropertyDelegatePair>(t.Item2.StartIndex, t.Item2.Count, MakePropertyDelegatePair(t.Item1)))
                    .ToList();

                // Element types are built recursively. A type that contains itself through a
                // multi-index property would recurse without end.
                var subTypeMetadata = multiIndexSdoProperties.Select(p => p.Item3.PropertyType.GetElementType())
                    .Distinct()
                    .Select(t => new Tuple<Type, SdoPropertyTypeMetadata>(t, CreateFromType(t)))
                    .ToDictionary(t => t.Item1, t => t.Item2);

                return new SdoPropertyTypeMetadata(indexedSdoProperties, multiIndexSdoProperties, sdoProperties, subTypeMetadata);
            }

            /// <summary>
            /// Creates a <see cref="PropertyDelegatePair" /> from a <see cref="PropertyInfo" /> at runtime.
            /// </summary>
            /// <param name="propertyInfo">The property information.</param>
            /// <returns>A <see cref="PropertyDelegatePair" /> representing the getter and setter.</returns>
            private static PropertyDelegatePair MakePropertyDelegatePair(PropertyInfo propertyInfo, float? multiplier = null, Type sdoType = null)
            {
                // A typed generic pair is built through reflection so that the get and set calls
                // go through typed delegates rather than PropertyInfo.
                return (PropertyDelegatePair)typeof(PropertyDelegatePair<,>).MakeGenericType(
                        propertyInfo.ReflectedType,
                        propertyInfo.PropertyType)
                    .GetMethod(nameof(PropertyDelegatePair<object, object>.FromPropertyInfo))
                    .Invoke(null, new object[] { propertyInfo, multiplier, sdoType });
            }

            #endregion Methods
        }

        /// <summary>
        /// Encapsulates the property getter, setter and type into a single object.
        /// </summary>
        private abstract class PropertyDelegatePair
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyDelegatePair"/> class.
            /// </summary>
            /// <param name="propertyType">The compiled type of the property.</param>
            protected PropertyDelegatePair(Type propertyType, float? multiplier, Type sdoType)
            {
                this.PropertyType = propertyType;
                this.Multiplier = multiplier;
                // With no explicit SDO type the property's own type is used, so SdoType is never
                // null after construction.
                this.SdoType = sdoType ?? propertyType;
            }

            #endregion Constructors

            #region Properties

            /// <summary>
            /// Gets the type of the property.
            /// </summary>
            public Type PropertyType { get; }

            /// <summary>
            /// Gets the multiplier.
            /// </summary>
            /// <value>
            /// The multiplier.
            /// </value>
            public float? Multiplier { get; }

            public Type SdoType { get; }

            #endregion Properties

            #region Methods

            /// <summary>
            /// Evaluates the getter function on the specified object.
            /// </summary>
            /// <param name="obj">The object to evaluate on.</param>
            /// <returns>The value of the property on the object.</returns>
            public abstract object Get(object obj);

            /// <summary>
            /// Evaluates the setter function on the specified object.
            /// </summary>
            /// <param name="obj">The object to evaluate on.</param>
            /// <param name="value">The value to set.</param>
            public abstract void Set(object obj, object value);
            #endregion Methods
        }

        /// <summary>
        /// Encapsulates the property getter, setter and type into a single object.
        /// </summary>
        /// <typeparam name="TParent">The type of the property's parent object.</typeparam>
        /// <typeparam name="TProperty">The type of the property.</typeparam>
        private class PropertyDelegatePair<TParent, TProperty> : PropertyDelegatePair
        {
            #region Fields

            /// <summary>
            /// A function encapsulating a get operation on the property.
            /// </summary>
            private readonly Func<TParent, TProperty> _get;

            /// <summary>
            /// A function encapsulating a set operation on the property.
            /// </summary>
            private readonly Action<TParent, TProperty> _set;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyDelegatePair{TParent, TProperty}"/> class.
            /// </summary>
            /// <param name="get">The getter function.</param>
            /// <param name="set">The setter function.</param>
            /// <param name="propertyType">The property's type.</param>
            public PropertyDelegatePair(Func<TParent, TProperty> get, Action<TParent, TProperty> set, Type propertyType, float? multiplier, Type sdoType)
                : base(propertyType, multiplier, sdoType)
            {
                this._get = get;
                this._set = set;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Evaluates the getter function on the specified object.
            /// </summary>
            /// <param name="obj">The object to evaluate on.</param>
            /// <returns>The value of the property on the object.</returns>
            public override object Get(object obj)
            {
                var value = (object)this._get((TParent)obj);

                if (Multiplier != null)
                {
                    // Scaling goes property to wire: a value of 2.5 with multiplier 10 is sent as
                    // 25.
                    value = Convert.ToSingle(value) * Multiplier.Value;
                }

                if (SdoType != null)
                {
                    // This conversion to the wire type can round or truncate, and it throws on
                    // overflow.
                    value = Convert.ChangeType(value, SdoType);
                }

                return value;
            }

            /// <summary>
            /// Evaluates the setter function on the specified object.
            /// </summary>
            /// <param name="obj">The object to evaluate on.</param>
            /// <param name="value">The value to set.</param>
            public override void Set(object obj, object value)
            {
                if (SdoType != null)
                {
                    // The conversion to the property type is done first; the unscaling below
                    // converts its result back to the property type.
                    value = Convert.ChangeType(value, typeof(TProperty));
                }

                if (Multiplier != null)
                {
                    // Unscaling is the reverse of Get: 25 received with multiplier 10 is stored as
                    // 2.5.
                    value = Convert.ChangeType(Convert.ToSingle(value) / Multiplier.Value, typeof(TProperty));
                }

                this._set((TParent)obj, (TProperty)value);
            }

            /// <summary>
            /// Creates a new <see cref="PropertyDelegatePair" /> from a <see cref="PropertyInfo" />.
            /// </summary>
            /// <param name="property">The property for which to create the pair.</param>
            /// <returns>A <see cref="PropertyDelegatePair{TParent, TProperty}"/> instance corresponding to the property.</returns>
            public static PropertyDelegatePair<TParent, TProperty> FromPropertyInfo(PropertyInfo property, float? multiplier, Type sdoType)
            {
                return new PropertyDelegatePair<TParent, TProperty>(
                    property.GetMethod.NullableFlatMap1(m => (Func<TParent, TProperty>)Delegate.CreateDelegate(typeof(Func<TParent, TProperty>), null, m)),
                    property.SetMethod.NullableFlatMap1(m => (Action<TParent, TProperty>)Delegate.CreateDelegate(typeof(Action<TParent, TProperty>), null, m)),
                    property.PropertyType,
                    multiplier,
                    sdoType);
            }

            #endregion Methods
        }

        /// <summary>
        /// A base class for cyclic events
        /// </summary>
        /// <seealso cref="CyclicEvent" />
        /// <seealso cref="System.IDisposable" />
        private abstract class CyclicEvent : IDisposable
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="CyclicEvent" /> class.
            /// </summary>
            /// <param name="action">The action.</param>
            /// <param name="period">The period.</param>
            /// <param name="filter">The filter.</param>
            protected CyclicEvent(Action action, int period, Func<bool> filter)
            {
                Action = action;
                Period = period;
                Filter = filter;
                // The timer runs the action only when the filter returns true or is missing. It
                // starts stopped and is started and stopped by the module's RunState.
                Timer = new HighPrecisionTimer(period, obj =>
                {
                    if (filter?.Invoke() ?? true)
                    {
                        action();
                    }
                });
            }

            /// <summary>Releases unmanaged resources and performs other cleanup operations before the<see cref="CyclicEvent" /> is reclaimed by garbage collection.</summary>
            ~CyclicEvent()
            {
                Dispose(false);
            }

            /// <summary>
            /// Gets or sets the action.
            /// </summary>
            /// <value>
            /// The action.
            /// </value>
            public Action Action { get; set; }

            /// <summary>
            /// Gets or sets the filter.
            /// </summary>
            /// <value>
            /// The filter.
            /// </value>
            public Func<bool> Filter { get; set; }

            /// <summary>
            /// Gets or sets the period.
            /// </summary>
            /// <value>
            /// The period.
            /// </value>
            public int Period { get; set; }

            /// <summary>
            /// Gets or sets the timer.
            /// </summary>
            /// <value>
            /// The timer.
            /// </value>
            public HighPrecisionTimer Timer { get; set; }

            /// <summary>Performs the application-defined tasks associated with freeing, releasing, or resetting unmanaged resources and releases the managed resources.</summary>
            public void Dispose()
            {
                Dispose(true);
            }

            /// <summary>Releases the unmanaged resources used by the <see cref="CyclicEvent" /> and optionally releases the managed resources.</summary>
            /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Timer.Dispose();
                }
            }
        }

        /// <summary>
        /// A cyclic event
        /// </summary>
        /// <seealso cref="CyclicEvent" />
        private class CyclicEvent<T> : CyclicEvent
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="CyclicEvent" /> class.
            /// </summary>
            /// <param name="value">The value.</param>
            /// <param name="action">The action.</param>
            /// <param name="period">The period.</param>
            /// <param name="filter">The filter.</param>
            public CyclicEvent(T value, Action action, int period, Func<bool> filter)
                : base(action, period, filter)
            {
                Value = value;
            }

            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>
            /// The value.
            /// </value>
            public T Value { get; set; }
        }
        #endregion Other

        /// <summary>
        /// Occurs when the run state of the emulator changes.
        /// </summary>
        public EventHandler<ValueChangedEventArgs<RunState>> RunStateChanged;
    }
}
