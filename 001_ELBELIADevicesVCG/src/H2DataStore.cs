/*
 * Collects property values reported for one observer and data type, grouped by an integer counter.
 * Each counter gets its own H2Data, which holds the values by property name along with flush and
 * minimum-weight flags. AddData creates a counter's container the first time that counter is seen,
 * then hands the value to it. GetData reads either the requested counter or the highest one. The
 * store's methods lock the dictionary, and H2Data has no lock of its own; here it is only reached
 * under that lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;
using JS.Common;

namespace ELBELIA.Devices.VCG
{
    internal class H2DataStore
    {
        /// <summary>
        /// Maps each counter to its container; entries are added only by AddData and removed only
        /// by Reset.
        /// </summary>
        readonly Dictionary<int, H2Data> _dataMap = new Dictionary<int, H2Data>();

        public H2DataStore(int observer, GrainGageDataType type, IDeviceLogger logger)
        {
            Observer = observer;
            DataType = type;
            Logger = logger;
        }

        public IDeviceLogger Logger { get; }
        public int Observer { get; }
        public GrainGageDataType DataType { get; }

        public int Count
        {
            get { return _dataMap.Count; }
        }

        public int CurrentCounter
        {
            get
            {
                lock (_dataMap)
                {
                    // The current counter is the largest key, not the most recently added one.
                    return _dataMap.MaxOrDefault(m => m.Key);
                }
            }
        }

        /// <summary>
        /// A null flag leaves that counter's stored flag as it was, so values and flags for one
        /// counter can arrive in separate calls.
        /// </summary>
        public void AddData(IDeviceProperty property, int counter, object value, bool? isFlush = null, 
            bool? minimumWeightSatisfied = null)
        {
            lock (_dataMap)
            {
                if (!_dataMap.ContainsKey(counter))
                {
                    Logger.Debug($"Creating data property container for {DataType} {counter} observer {Observer}");
                    _dataMap.Add(counter, new H2Data(this, counter));
                }

                _dataMap[counter].AddData(property, value, isFlush, minimumWeightSatisfied);
            }
        }

        public bool? IsFlushData(int counter)
        {
            lock (_dataMap)
            {
                // Null means no data exists for this counter, which callers can tell apart from a
                // stored false.
                return _dataMap.ContainsKey(counter) ? _dataMap[counter].IsFlushData : null;
            }
        }

        public bool? MinimumWeightSatisfied(int counter)
        {
            lock (_dataMap)
            {
                return _dataMap.ContainsKey(counter) ? _dataMap[counter].MinimumWeightSatisfied : null;
            }
        }

        public object GetData(IDeviceProperty property, int? counter = null)
        {
            lock (_dataMap)
            {
                if (_dataMap.Count == 0)
                {
                    return null;
                }

                // Without a counter, the largest key is read; with keys 3 and 7 the lookup uses 7.
                // The empty check above is needed because Max throws on an empty sequence.
                var counterToLookUp = counter ?? _dataMap.Keys.Max();

                return _dataMap.ContainsKey(counterToLookUp) ? _dataMap[counterToLookUp].GetData(property) : null;
            }
        }

        public void Reset()
        {
            lock (_dataMap)
            {
                if (_dataMap.Count > 0)
                {
                    Logger.Debug(
                        $"Clearing {_dataMap.Count} {DataType} data values for observer {Observer} upon reset");
                }

                _dataMap.Clear();
            }
        }

        /// <summary>
        /// Copies the parent's logger, observer and data type so its log messages can name them.
        /// </summary>
        public class H2Data
        {
            readonly Dictionary<string, object> _dataValues = new Dictionary<string, object>();

            public H2Data(H2DataStore parent, int counter)
            {
                Counter = counter;
                Logger = parent.Logger;
                Observer = parent.Observer;
                DataType = parent.DataType;
            }

            public IDeviceLogger Logger { get; }
            public int Observer { get; }
            public GrainGageDataType DataType { get; }
            public int Counter { get; }
            public bool? IsFlushData { get; set; }
            public bool? MinimumWeightSatisfied { get; set; }

            public void AddData(IDeviceProperty property, object value, bool? isFlush = null,
                bool? minimumWeightSatisfied = null)
            {
                // Flags are applied before the value, so they update even when the value itself is
                // unchanged.
                InvalidateFlush(isFlush);
                InvalidateMinimumWeightSatisfied(minimumWeightSatisfied);

                var updated = false;
                if (!_dataValues.ContainsKey(property.Name))
                {
                    _dataValues.Add(property.Name, value);
                    updated = true;
                }
                else if (_dataValues[property.Name] != value && !Equals(_dataValues[property.Name], value))
                {
                    Logger.Warn(
                        $"Replacing {DataType} {Counter} {property.Name} on observer {Observer} with {value}. Discarding {_dataValues[property.Name]}");

                    _dataValues[property.Name] = value;
                    updated = true;
                }

                // Formatting runs only when debug logging is on and a value was stored or
                // replaced, so a repeated identical value logs nothing.
                if(updated && Logger.IsDebugEnabled)
                {                    
                    var valueString = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(property, value);
                    var unitsString = DevicePropertyFormatter.ConvertToDisplayUnitsShort(property.DevicePropertyUnits);
                    Logger.Debug($"Received {DataType} {Counter} {property.Name} data: {valueString} {unitsString}");
                }
            }

            public object GetData(IDeviceProperty property)
            {
                if (!_dataValues.ContainsKey(property.Name))
                {
                    // These two names fall back to the flags only when no value was stored under
                    // that name; a stored value wins.
                    if (property.Name.Equals("IsFlush"))
                    {
                        return IsFlushData;
                    }

                    // The name is the negated form, so it returns MinimumWeightSatisfied inverted;
                    // a flag that was never reported stays null.
                    if (property.Name.Equals("MinWeightNotSatisfied"))
                    {
                        return !MinimumWeightSatisfied;
                    }

                    Logger.Debug(
                        $"{DataType} {Counter} {property.Name} data for observer {Observer} does not exist");

                    return null;
                }

                return _dataValues[property.Name];
            }

            private void InvalidateMinimumWeightSatisfied(bool? minimumWeightSatisfied)
            {
                if (!minimumWeightSatisfied.HasValue)
                {
                    return;
                }

                // A change is warned about only when an earlier value is known, so a null-to-true
                // transition is silent.
                if (MinimumWeightSatisfied != null && MinimumWeightSatisfied != minimumWeightSatisfied)
                {
                    Logger.Warn(
                        $"{DataType} data previously indicated minimum weight satisfied: {MinimumWeightSatisfied} but has changed to: {minimumWeightSatisfied}");
                }

                MinimumWeightSatisfied = minimumWeightSatisfied;

                // A false is logged on every call that reports it, even if it was already false.
                if (minimumWeightSatisfied == false)
                {
                    Logger.Warn($"MinimumWeightSatisfied: {false}");
                }
            }

            private void InvalidateFlush(bool? isFlush)
            {
                if (!isFlush.HasValue)
                {
                    return;
                }

                // As with the weight flag, the first value reported is stored without a warning,
                // and later differing values are logged as they overwrite it.
                if (IsFlushData != null && IsFlushData != isFlush)
                {
                    Logger.Warn(
                        $"{DataType} data previously indicated flush {IsFlushData} but has changed to {isFlush}");
                }

                IsFlushData = isFlush;
            }
        }
    }
}
