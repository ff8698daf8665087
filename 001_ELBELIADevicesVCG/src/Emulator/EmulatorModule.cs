/*
 * Emulates an addressed CANopen-style module. ProcessPacket routes each incoming CanData by packet
 * type, but only while RunState is Running. SDO downloads and uploads go through metadata that
 * reflection builds once per instance from attributes on the runtime type's properties. That
 * metadata maps each (index, subindex) pair to a property getter or setter, and values cross the
 * bus as little-endian bytes. Replies and aborts go out through Parent.Send. Cyclic events are
 * grouped by the type of their key value, and their HighPrecisionTimers are started and stopped by
 * RunState transitions and disposed by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using JS.Common;

namespace ELBELIA.Devices.VCG.Emulator
{
    /// <summary>
    /// Derived modules expose SDO objects by marking public properties with Sdo, IndexedSdo or
    /// MultiIndexSdo attributes, and override the Handle* hooks for PDO and non-CANopen traffic.
    /// </summary>
    public abstract class EmulatorModule<TEmulator> : IDisposable, IEmulatorModule
        where TEmulator : Emulator
    {
        #region Fields

        /// <summary>
        /// Keyed by typeof(T) from RegisterCyclicEvent, so each list holds only
        /// CyclicEvent&lt;T&gt; entries for that one T, and TriggerCyclicEvent can filter them with
        /// OfType.
        /// </summary>
        private readonly Dictionary<Type, List<CyclicEvent>> _cyclicActions;
        /// <summary>
        /// Starts as Stopped, so the first assignment of Running passes the equality check in the
        /// setter and starts the timers.
        /// </summary>
        private RunState _runState;
        /// <summary>
        /// Built once in the constructor and reused for every SDO read and write on this instance.
        /// </summary>
        private SdoPropertyTypeMetadata _thisMetadata;

        #endregion Fields

        #region Constructors

        protected EmulatorModule(string name, byte address, TEmulator parent, IDeviceLogger logger)
        {
            Parent = parent;
            Address = address;
            Logger = logger;
            Name = name;

            _cyclicActions = new Dictionary<Type, List<CyclicEvent>>();
            _runState = RunState.Stopped;

            // GetType() returns the most derived type here, so the metadata covers properties
            // declared on subclasses. It reads only property metadata, not values, so it does not
            // depend on the derived constructor having run.
            BuildSdoPropertyCache();
        }

        ~EmulatorModule()
        {
            // Dispose(false) skips the timer cleanup, so the finalizer never touches the other
            // managed objects.
            Dispose(false);
        }

        #endregion Constructors

        #region Properties

        public byte Address { get; }
        public IDeviceLogger Logger { get; set; }
        public string Name { get; }

        public TEmulator Parent { get; }

        /// <summary>
        /// The new value is stored before Start or Stop runs, so overrides see the updated state.
        /// RunStateChanged fires afterwards with the new value first and the previous value second.
        /// </summary>
        public RunState RunState
        {
            get => _runState;
            set
            {
                // Assigning the current value does nothing at all: no timer calls and no event.
                if (value == _runState)
                    return;

                var prevState = _runState;
                _runState = value;

                // Only Running and Stopped touch the timers. Any other RunState value just changes
                // the field and raises the event.
                if (_runState == RunState.Running)
                    Start();
                else if (_runState == RunState.Stopped)
                    Stop();

                RunStateChanged?.Invoke(this, new ValueChangedEventArgs<RunState>(value, prevState));
            }
        }

        #endregion Properties

        #region Methods

        protected virtual void Start()
        {
            // Starts the timer of every cyclic event registered so far, across all key types.
            foreach (var evt in _cyclicActions.SelectMany(v => v.Value))
                evt.Timer.Start();
        }

        protected virtual void Stop()
        {
            foreach (var evt in _cyclicActions.SelectMany(v => v.Value))
                evt.Timer.Stop();
        }

        /// <summary>
        /// When the module is not Running, every packet is dropped, so SDO requests then get no
        /// reply of any kind.
        /// </summary>
        public virtual void ProcessPacket(CanData data)
        {
            if (RunState != RunState.Running)
                return;

            switch (data.PacketType)
            {
                case PacketType.Sdo:
                    // Any exception thrown while handling the SDO request, including one from a
                    // derived override, is turned into a TransferAbort reply instead of escaping
                    // to the caller.
                    try
                    {
                        switch (data.CommandSpecifier)
                        {
                            case CanOpenSdoCommandSpecifiers.DownloadRequest:
                                {
                                    // The acknowledgement is sent only after the write returns, so
                                    // a write that throws yields just the abort.
                                    HandleSdoWrite(data.Index, data.SubIndex, data.Data);
                                    var response = CanData.CreateSdoResponse(CanOpenSdoCommandSpecifiers.DownloadAcknowledgement,
                                        data.Index, data.SubIndex, Address, data.Sender);
                                    Parent.Send(response);
                                    break;
                                }
                            // Command specifiers other than download and upload fall through the
                            // inner switch and get no response.
                            case CanOpenSdoCommandSpecifiers.UploadRequest:
                                {
                                    var value = HandleSdoRead(data.Index, data.SubIndex);
                                    var response = CanData.CreateSdoResponse(CanOpenSdoCommandSpecifiers.UploadAcknowledgement, data.Index,
                                        data.SubIndex, Address, data.Sender, value);
                                    Parent.Send(response);
                                    break;
                                }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Debug($"Error occurred while processing SDO request for {data.Index:X4}:{data.SubIndex:X}: {e}.");
                        // Only InvalidSdoSubIndexException maps to the bad-subindex code. Unknown
                        // indexes, unsupported types and conversion failures all report the
                        // bad-parameter code.
                        var errorCode = e is InvalidSdoSubIndexException ? VCG.SdoBadSubIndex : VCG.SdoBadParameter;
                        // The abort code becomes the reply payload, encoded little-endian by the
                        // same converter used for data values.
                        var response = CanData.CreateSdoResponse(CanOpenSdoCommandSpecifiers.TransferAbort, data.Index,
                            data.SubIndex, Address, data.Sender, EndianAwareBitConverter.GetBytes(errorCode, Endianness.LittleEndian));
                        Parent.Send(response);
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
                // NMT packets are accepted and ignored so they don't reach the default branch.
                case PacketType.Nmt:
                    break;
                default:
                    // Non-CANopen packets go to HandleLegacyPacket. A CANopen type with no case is
                    // only logged.
                    if (!data.IsCanOpen)
                        HandleLegacyPacket(data);
                    else // left only for debugging in case we add a packet type that hasn't been handled
                        Logger.Debug($"Module of type {GetType().Name} did not handle packet of type {data.PacketType}.");
                    break;
            }
        }

        /// <summary>
        /// Hard and soft resets behave the same. Both block the calling thread for 50 ms and leave
        /// the module Running even if it was Stopped before. Each of the two transitions raises
        /// RunStateChanged.
        /// </summary>
        public virtual void Reset(bool isHardReset)
        {
            RunState = RunState.Stopped;
            Thread.Sleep(50);
            RunState = RunState.Running;
        }

        protected virtual byte[] HandleSdoRead(int index, int subindex)
        {
            // A read is resolved by the metadata lookup and then encoded by SerializeValue.
            // Overriding this changes both request replies and unsolicited sends.
            return SerializeValue(GetSdoValue(index, subindex));
        }

        /// <summary>
        /// Writes a data packet sending the current value of the specified index and subindex.
        /// </summary>
        /// <param name="index">The index to send.</param>
        /// <param name="subindex">The subindex to send.</param>
        /// <remarks>Typically one or more variables will call this with each iteration. Please ensure this
        ///     is *only* called on variables known to be transmitted unsolicited, otherwise this may cause
        ///     overloading in some device interface buffers.
        /// </remarks>
        protected void SendUnsolicitedSdoReadResponse(int index, int subindex)
        {
            // The index is cast to short and the subindex to byte, and the reply goes to the fixed
            // destination 0x30 rather than to a requester. RunState is not checked, so this sends
            // even while Stopped.
            Parent.Send(CanData.CreateSdoResponse(CanOpenSdoCommandSpecifiers.UploadAcknowledgement, (short)index,
                (byte)subindex, Address, 0x30, HandleSdoRead(index, subindex)));
        }

        protected virtual void HandleSdoWrite(int index, int subindex, byte[] data)
        {
            // Passes DeserializeValue as the converter, so the metadata picks the target type and
            // this class decodes the bytes into it.
            SetSdoValue(index, subindex, data, DeserializeValue);
        }

        protected virtual void HandleRpdo1(byte[] data)
        {
            // By default, this does nothing.
        }

        protected virtual void HandleRpdo2(byte[] data)
        {
            // By default, this does nothing.
        }

        protected virtual void HandleRpdo3(byte[] data)
        {
            // By default, this does nothing.
        }

        protected virtual void HandleRpdo4(byte[] data)
        {
            // By default, this does nothing.
        }

        protected virtual void HandleLegacyPacket(CanData data)
        {
            // By default, this does nothing.
        }

        /// <summary>
        /// Duplicate values are allowed: registering the same value twice adds two events, and a
        /// trigger runs both. A null filter means the timer always runs the action.
        /// </summary>
        protected void RegisterCyclicEvent<T>(T value, Action action, int period, Func<bool> filter = null)
        {
            _cyclicActions.GetOrCreateValue(typeof(T), () => new List<CyclicEvent>())
                .Add(new CyclicEvent<T>(value, action, period, filter));
        }

        protected void TriggerCyclicEvent<T>(T value, bool useFilter = false)
        {
            // A type that was never registered yields null here, and the trigger does nothing.
            var evt = _cyclicActions.TryGetValue1(typeof(T));
            if (evt != null)
            {
                // Matches on Value.Equals, so every registered event whose key equals the argument
                // runs, in registration order.
                foreach (var e in evt.OfType<CyclicEvent<T>>().Where(n => n.Value.Equals(value)))
                {
                    // With useFilter set, an event is skipped when its filter returns false, as
                    // the timer callback runs the action only when the filter returns true.
                    if (useFilter)
                        if (e.Filter?.Invoke() == false)
                            continue;

                    // The timer is restarted first, then the action runs right away on the
                    // caller's thread. RunState is not checked.
                    e.Timer.Restart();
                    e.Action();
                }
            }
        }

        private void BuildSdoPropertyCache()
        {
            _thisMetadata = SdoPropertyTypeMetadata.CreateFromType(GetType());
        }

        /// <summary>
        /// Decoding is little-endian. For example, bytes 10 27 00 00 read as int give 0x2710 =
        /// 10000. Byte and bool use only the first byte, enums are always read from four bytes as
        /// Int32, and byte[] returns the same array passed in.
        /// </summary>
        private static object DeserializeValue(byte[] value, Type type)
        {
            if (type == typeof(int))
                return EndianAwareBitConverter.ToInt32(value, 0, Endianness.LittleEndian);
            if (type == typeof(uint))
                return EndianAwareBitConverter.ToUInt32(value, 0, Endianness.LittleEndian);
            if (type == typeof(short))
                return EndianAwareBitConverter.ToInt16(value, 0, Endianness.LittleEndian);
            if (type == typeof(ushort))
                return EndianAwareBitConverter.ToUInt16(value, 0, Endianness.LittleEndian);
            if (type == typeof(byte))
                return value[0];
            if (type == typeof(float))
                return EndianAwareBitConverter.ToSingle(value, 0, Endianness.LittleEndian);
            if (type == typeof(byte[]))
                return value;
            if (type == typeof(char[]))
                return value.Select(c => (char)c).ToArray();
            if (type == typeof(bool))
                return value[0] != 0;
            if (type.IsEnum)
                return Enum.ToObject(type, EndianAwareBitConverter.ToInt32(value, 0, Endianness.LittleEndian));
            // Any other target type throws. In ProcessPacket that becomes a bad-parameter abort.
            throw new InvalidOperationException($"Invalid SDO property type {type?.Name}.");
        }

        /// <summary>
        /// Resolves against this instance, so the metadata getters read this module's own
        /// properties.
        /// </summary>
        private object GetSdoValue(int index, int subindex)
        {
            return _thisMetadata.GetSdoValue(index, subindex, this);
        }

        private static byte[] SerializeValue(object value)
        {
            // Every integer type up to 32 bits is widened to a four-byte reply. For example,
            // ushort 5 becomes 05 00 00 00.
            if (value is int || value is uint ||
                value is short || value is ushort ||
                value is byte)
                return EndianAwareBitConverter.GetBytes(value is uint ? unchecked((int)(uint)value) : Convert.ToInt32(value), Endianness.LittleEndian);
            if (value is float)
                return EndianAwareBitConverter.GetBytes((float)value, Endianness.LittleEndian);
            if (value is byte[])
                return (byte[])value;
            if (value is char[])
                return ((char[])value).Select(c => (byte)c).ToArray();
            // Bool is padded to four bytes, so true is sent as 01 00 00 00.
            if (value is bool)
                return new[] { ((bool)value ? (byte)1 : (byte)0), (byte)0, (byte)0, (byte)0 };
            // Enums are converted to Int32 and sent as four little-endian bytes, which matches how
            // DeserializeValue reads them back.
            if (value.GetType().IsEnum)
                return EndianAwareBitConverter.GetBytes(Convert.ToInt32(value), Endianness.LittleEndian);
            throw new InvalidOperationException($"Invalid SDO property type {value.GetType().Name}.");
        }

        private void SetSdoValue(int index, int subindex, byte[] value, Func<byte[], Type, object> deserializeProc)
        {
            _thisMetadata.SetSdoValue(index, subindex, this, value, deserializeProc);
        }

        #endregion Methods

        /// <summary>
        /// Holds the four lookup tables for one type. It is built recursively, so the element types
        /// of multi-index arrays get their own instance in SubTypeMetadata.
        /// </summary>
        private class SdoPropertyTypeMetadata
        {
            #region Constructors

            private SdoPropertyTypeMetadata(
                Dictionary<int, PropertyDelegatePair> indexedSdoProperties,
                List<Tuple<int, int, PropertyDelegatePair>> multiIndexSdoProperties,
                Dictionary<Tuple<int, int>, PropertyDelegatePair> sdoProperties,
                Dictionary<Type, SdoPropertyTypeMetadata> subTypeMetadata)
            {
                IndexedSdoProperties = indexedSdoProperties;
                MultiIndexSdoProperties = multiIndexSdoProperties;
                SdoProperties = sdoProperties;
                SubTypeMetadata = subTypeMetadata;
            }

            #endregion Constructors

            #region Properties

            /// <summary>
            /// Maps each element type of a multi-index array property to the metadata used to
            /// resolve properties on the array's elements.
            /// </summary>
            private Dictionary<Type, SdoPropertyTypeMetadata> SubTypeMetadata { get; }
            /// <summary>
            /// Maps an index to an array-valued property. The requested subindex is used as the
            /// position in that array.
            /// </summary>
            private Dictionary<int, PropertyDelegatePair> IndexedSdoProperties { get; }
            /// <summary>
            /// Each entry is (start index, count, array property). Index start + k selects element
            /// k of the array.
            /// </summary>
            private List<Tuple<int, int, PropertyDelegatePair>> MultiIndexSdoProperties { get; }
            /// <summary>
            /// Keyed by the exact (index, subindex) pair. An entry with index 0 also acts as a
            /// wildcard that matches that subindex under any index.
            /// </summary>
            private Dictionary<Tuple<int, int>, PropertyDelegatePair> SdoProperties { get; }
            #endregion Properties

            #region Methods

            /// <summary>
            /// Lookup order is exact pair, then the index-0 wildcard, then an indexed array, then a
            /// multi-index range. If nothing matches, InvalidSdoIndexException is thrown.
            /// </summary>
            public object GetSdoValue(int index, int subindex, object obj)
            {
                var specificSubindex = new Tuple<int, int>(index, subindex);
                if (SdoProperties.ContainsKey(specificSubindex))
                    return SdoProperties[specificSubindex].Get(obj);

                var wildcardSubindex = new Tuple<int, int>(0, subindex);
                if (SdoProperties.ContainsKey(wildcardSubindex))
                    return SdoProperties[wildcardSubindex].Get(obj);

                // Array.GetValue throws IndexOutOfRangeException for a subindex past the array's
                // end. Only this branch turns that into a bad-subindex error.
                try
                {
                    // ReSharper disable once UseIndexedProperty
                    if (IndexedSdoProperties.ContainsKey(index))
                        return ((Array)IndexedSdoProperties[index].Get(obj)).GetValue(subindex);
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidSdoSubIndexException(index, subindex);
                }

                // Ranges are half-open: start 0x2100 with count 4 covers 0x2100 to 0x2103. When
                // ranges overlap, the first registered wins.
                var multiIndex = MultiIndexSdoProperties.FirstOrDefault(t => index >= t.Item1 && index < t.Item1 + t.Item2);
                if (multiIndex != null)
                {
                    // For example, request 0x2102:3 against start 0x2100 picks element 2. The
                    // nested lookup keeps the full index 0x2102, so element properties are usually
                    // found through the index-0 wildcard with subindex 3.
                    var value = ((Array)multiIndex.Item3.Get(obj)).GetValue(index - multiIndex.Item1);
                    // The nested metadata is looked up by the element's runtime type, so a null
                    // element would throw here.
                    return SubTypeMetadata[value.GetType()].GetSdoValue(index, subindex, value);
                }
                throw new InvalidSdoIndexException(index, subindex);
            }

            /// <summary>
            /// Follows the same resolution order as GetSdoValue. Each branch asks deserializeProc
            /// to decode the raw bytes into the type that branch expects.
            /// </summary>
            public void SetSdoValue(int index, int subindex, object obj, byte[] value, Func<byte[], Type, object> deserializeProc)
            {
                var specificSubindex = new Tuple<int, int>(index, subindex);
                if (SdoProperties.ContainsKey(specificSubindex))
                {
                    // An exact match decodes into the declared SdoType, or into the property type
                    // when none was given. Set then converts the result to the property's own
                    // type.
                    SdoProperties[specificSubindex].Set(obj, deserializeProc(value, SdoProperties[specificSubindex].SdoType));
                    return;
                }

                var wildcardSubindex = new Tuple<int, int>(0, subindex);
                if (SdoProperties.ContainsKey(wildcardSubindex))
                {
                    SdoProperties[wildcardSubindex].Set(obj, deserializeProc(value, SdoProperties[wildcardSubindex].PropertyType));
                    return;
                }

                try
                {
                    if (IndexedSdoProperties.ContainsKey(index))
                    {
                        ((Array)IndexedSdoProperties[index].Get(obj)).SetValue(
                            deserializeProc(value, IndexedSdoProperties[index].PropertyType.GetElementType()), subindex);
                        return;
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidSdoSubIndexException(index, subindex);
                }

                var multiIndex = MultiIndexSdoProperties.FirstOrDefault(t => index >= t.Item1 && index < t.Item1 + t.Item2);
                if (multiIndex != null)
                {
                    var valueObject = ((Array)multiIndex.Item3.Get(obj)).GetValue(index - multiIndex.Item1);
                    // The write is delegated to the element object's own metadata, using the same
                    // full index and subindex.
                    SubTypeMetadata[valueObject.GetType()].SetSdoValue(index, subindex, valueObject, value, deserializeProc);
                    return;
                }
                throw new InvalidSdoIndexException(index, subindex);
            }

            /// <summary>
            /// Default GetProperties returns only public properties. ToDictionary throws on
            /// duplicate keys, so two properties with the same (index, subindex), or the same
            /// indexed index, make construction fail.
            /// </summary>
            public static SdoPropertyTypeMetadata CreateFromType(Type type)
            {
                var sdoProperties = type.GetProperties()
                    .Select(p => new Tuple<PropertyInfo, SdoAttribute>(p, p.GetCustomAttribute<SdoAttribute>())).ToArray()
                    .Where(t => t.Item2 != null)
                    .ToDictionary(t => new Tuple<int, int>(t.Item2.Index, t.Item2.SubIndex), t => MakePropertyDelegatePair(t.Item1, t.Item2.Multiplier == 0 ? (float?)null : t.Item2.Multiplier, t.Item2.SdoType));

                var indexedSdoProperties = type.GetProperties()
                    .Select(p => new Tuple<PropertyInfo, IndexedSdoAttribute>(p, p.GetCustomAttribute<IndexedSdoAttribute>())).ToArray()
                    .Where(t => t.Item2 != null)
                    .ToDictionary(t => t.Item2.Index, t => MakePropertyDelegatePair(t.Item1));

                var multiIndexSdoProperties = type.GetProperties()
                    .Select(p => new Tuple<PropertyInfo, MultiIndexSdoAttribute>(p, p.GetCustomAttribute<MultiIndexSdoAttribute>()))
                    .Where(t => t.Item2 != null)
                    .Select(t => new Tuple<int, int, PropertyDelegatePair>(t.Item2.StartIndex, t.Item2.Count, MakePropertyDelegatePair(t.Item1)))
                    .ToList();

                // Distinct ensures each element type's metadata is built once, even when several
                // multi-index properties share an element type.
                var subTypeMetadata = multiIndexSdoProperties.Select(p => p.Item3.PropertyType.GetElementType()).Distinct()
                    .Select(t => new Tuple<Type, SdoPropertyTypeMetadata>(t, CreateFromType(t)))
                    .ToDictionary(t => t.Item1, t => t.Item2);

                return new SdoPropertyTypeMetadata(indexedSdoProperties, multiIndexSdoProperties, sdoProperties, subTypeMetadata);
            }

            private static PropertyDelegatePair MakePropertyDelegatePair(PropertyInfo propertyInfo, float? multiplier = null, Type sdoType = null)
            {
                // PropertyDelegatePair<,> is nested in the generic EmulatorModule<TEmulator>, so
                // its open definition has three type parameters. The outer TEmulator must be
                // supplied first, then the declaring type and the property type.
                var method = typeof(PropertyDelegatePair<,>).MakeGenericType(
                    typeof(TEmulator),
                    propertyInfo.ReflectedType,
                    propertyInfo.PropertyType).GetMethod("FromPropertyInfo");

                // The static FromPropertyInfo factory of the closed generic type is invoked
                // through reflection to build the typed pair.
                return (PropertyDelegatePair)method.Invoke(null, new object[] { propertyInfo, multiplier, sdoType });
            }

            #endregion Methods
        }

        /// <summary>
        /// Gives the metadata a type-erased view of a property, so getters and setters of any type
        /// can be called on object.
        /// </summary>
        private abstract class PropertyDelegatePair
        {
            #region Constructors

            protected PropertyDelegatePair(Type propertyType, float? multiplier, Type sdoType)
            {
                PropertyType = propertyType;
                Multiplier = multiplier;
                // SdoType falls back to the property type, so it is never null after construction
                // and the null checks in Get and Set always pass.
                SdoType = sdoType ?? propertyType;
            }

            #endregion Constructors

            #region Properties

            public Type PropertyType { get; }
            public float? Multiplier { get; }
            public Type SdoType { get; }

            #endregion Properties

            #region Methods

            public abstract object Get(object obj);
            public abstract void Set(object obj, object value);

            #endregion Methods
        }

        private class PropertyDelegatePair<TParent, TProperty> : PropertyDelegatePair
        {
            #region Fields

            private readonly Func<TParent, TProperty> _get;
            private readonly Action<TParent, TProperty> _set;

            #endregion Fields

            #region Constructors

            public PropertyDelegatePair(Func<TParent, TProperty> get, Action<TParent, TProperty> set, Type propertyType, float? multiplier,
                Type sdoType)
                : base(propertyType, multiplier, sdoType)
            {
                _get = get;
                _set = set;
            }

            #endregion Constructors

            #region Methods

            public override object Get(object obj)
            {
                // For example, a float property holding 12.5 with multiplier 10 and SdoType int
                // becomes 125f, and Convert.ChangeType then yields the int 125.
                var value = (object)_get((TParent)obj);
                if (Multiplier != null)
                    value = Convert.ToSingle(value) * Multiplier;

                if (SdoType != null)
                    value = Convert.ChangeType(value, SdoType);

                return value;
            }

            /// <summary>
            /// The incoming value is first converted to TProperty. When a multiplier is set, the
            /// value is divided and converted again.
            /// </summary>
            public override void Set(object obj, object value)
            {
                if (SdoType != null)
                    value = Convert.ChangeType(value, typeof(TProperty));

                if (Multiplier != null)
                    value = Convert.ChangeType(Convert.ToSingle(value) / Multiplier, typeof(TProperty));

                _set((TParent)obj, (TProperty)value);
            }

            public static PropertyDelegatePair<TParent, TProperty> FromPropertyInfo(PropertyInfo property, float? multiplier, Type sdoType)
            {
                // Delegate.CreateDelegate with a null target binds the instance accessor as an
                // open delegate. One delegate then serves any instance, passed as its first
                // argument.
                return new PropertyDelegatePair<TParent, TProperty>(
                    property.GetMethod.NullableFlatMap1(m => (Func<TParent, TProperty>)Delegate.CreateDelegate(typeof(Func<TParent, TProperty>), null, m)),
                    property.SetMethod.NullableFlatMap1(m => (Action<TParent, TProperty>)Delegate.CreateDelegate(typeof(Action<TParent, TProperty>), null, m)),
                    property.PropertyType, multiplier, sdoType);
            }

            #endregion Methods
        }

        /// <summary>
        /// Raised only by the RunState setter, after Start or Stop has run.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<RunState>> RunStateChanged;

        /// <summary>
        /// Pairs an action with a HighPrecisionTimer of the given period. The timer callback runs
        /// the action only when the filter is null or returns true.
        /// </summary>
        private abstract class CyclicEvent : IDisposable
        {
            #region Constructors

            protected CyclicEvent(Action action, int period, Func<bool> filter)
            {
                Action = action;
                Period = period;
                Filter = filter;
                Timer = new HighPrecisionTimer(period, obj =>
                {
                    if (filter?.Invoke() ?? true)
                        action();
                });
            }

            ~CyclicEvent()
            {
                // Dispose(false) leaves the timer alone, so the finalizer does no cleanup.
                Dispose(false);
            }

            #endregion Constructors

            #region Properties

            public Action Action { get; set; }

            public Func<bool> Filter { get; set; }

            public int Period { get; set; }

            public HighPrecisionTimer Timer { get; set; }

            #endregion Properties

            #region Methods

            public void Dispose()
            {
                Dispose(true);
            }

            /// <summary>
            /// Only an explicit Dispose releases the timer.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Timer.Dispose();
                }
            }

            #endregion Methods
        }

        /// <summary>
        /// Value is the key that TriggerCyclicEvent compares with Equals to choose which events to
        /// fire.
        /// </summary>
        private class CyclicEvent<T> : CyclicEvent
        {
            #region Constructors

            public CyclicEvent(T value, Action action, int period, Func<bool> filter)
                : base(action, period, filter)
            {
                Value = value;
            }

            #endregion Constructors

            #region Properties

            public T Value { get; set; }

            #endregion Properties
        }

        #region Destructors

        public void Dispose()
        {
            // Disposes every cyclic timer but does not change RunState or raise RunStateChanged.
            Dispose(true);
        }

        /// <summary>
        /// Overrides must call the base method, or the cyclic timers are never disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var evt in _cyclicActions.Values.SelectMany(v => v))
                {
                    evt.Dispose();
                }
            }
        }
        #endregion Destructors
    }
}
