namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy;

    /// <summary>
    /// Reprsents a parameter used by action to calculate data
    /// </summary>
    /// <seealso cref="ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy.EmulatorObject" />
    [Serializable]
    [XmlRoot(ElementName = "Parameter", Namespace = "urn:example:hm800emulator", IsNullable = false)]
    [XmlType(TypeName = "Parameter")]
    public class EmulatorParameter : EmulatorObject
    {
        #region Static Fields

        /// <summary>
        /// The random calculator
        /// </summary>
        private static Random _rand = new Random();

        /// <summary>
        /// The default drift rate to be applied for a RandomEx
        /// </summary>
        private const double DefaultRandomDriftRate = 0.2;

        /// <summary>
        /// The default refresh time to consider a RandomEx variable to be active
        /// </summary>
        private const double DefaultRandomRefreshTime = 200;

        #endregion

        #region Fields

        /// <summary>
        /// Shared by Random and RandomEx. It is null until the first value is drawn, and RandomEx
        /// takes that null as "seed around the mean".
        /// </summary>
        private double? _lastRandom;
        private DateTime _lastRandomTime;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        [XmlAttribute]
        public ParameterType Type { get; set; }

        /// <summary>
        ///     Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }

        /// <summary>
        ///     Gets or sets the length.
        /// </summary>
        /// <value>The length.</value>
        [XmlAttribute("Length")]
        public string RawLength
        {
            // When Length is null this gives an empty string. It is only written when
            // ShouldSerializeRawLength is true.
            get { return Length.ToString(); }
            // A non-numeric Length attribute throws FormatException during deserialization.
            set { Length = Convert.ToInt32(value); }
        }

        /// <summary>
        /// Length when storing <see cref="ParameterValueType.ByteArray"/>
        /// </summary>
        [XmlIgnore]
        public int? Length { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="RawLength"/> should be serialized.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance should serialize raw length; otherwise, <c>false</c>.
        /// </returns>
        public bool ShouldSerializeRawLength()
        {
            // Length is only needed for ByteArray, so the attribute is omitted whenever it was not
            // set.
            return Length.HasValue;
        }

        /// <summary>
        ///     Gets or sets the type of the value.
        /// </summary>
        /// <value>The type of the value.</value>
        [XmlAttribute]
        public ParameterValueType ValueType { get; set; }

        /// <summary>
        ///     Gets or sets the inner param a.
        /// </summary>
        /// <value>The inner param a.</value>
        [XmlElement]
        public EmulatorParameter InnerParamA { get; set; }

        /// <summary>
        ///     Gets or sets the inner param b.
        /// </summary>
        /// <value>The inner param b.</value>
        [XmlElement]
        public EmulatorParameter InnerParamB { get; set; }

        /// <summary>
        /// Gets or sets the inner param c.
        /// </summary>
        /// <value>The inner param c.</value>
        [XmlElement]
        public EmulatorParameter InnerParamC { get; set; }

        /// <summary>
        /// Gets or sets the inner param d.
        /// </summary>
        /// <value>The inner param d.</value>
        [XmlElement]
        public EmulatorParameter InnerParamD { get; set; }

        /// <summary>
        ///     Determines whether the specified <see cref="InnerParamA" /> should be serialized.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if this instance should serialize inner param a; otherwise, <c>false</c>.
        /// </returns>
        public bool ShouldSerializeInnerParamA()
        {
            return this.InnerParamA != null;
        }

        /// <summary>
        ///     Determines whether the specified <see cref="InnerParamB" /> should be serialized.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if this instance should serialize inner param b; otherwise, <c>false</c>.
        /// </returns>
        public bool ShouldSerializeInnerParamB()
        {
            return this.InnerParamB != null;
        }

        /// <summary>
        /// Determines whether the specified <see cref="InnerParamC" /> should be serialized.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance should serialize inner param c; otherwise, <c>false</c>.
        /// </returns>
        public bool ShouldSerializeInnerParamC()
        {
            return this.InnerParamC != null;
        }

        /// <summary>
        /// Determines whether the specified <see cref="InnerParamD" /> should be serialized.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance should serialize inner param d; otherwise, <c>false</c>.
        /// </returns>
        public bool ShouldSerializeInnerParamD()
        {
            return this.InnerParamD != null;
        }
        #endregion

        #region Public Methods

        /// <summary>
        ///     Gets the value.
        /// </summary>
        /// <param name="emulator">The emulator.</param>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public object GetParameterValue(ISO11783LegacyHM800Emulator emulator, CanData request)
        {
            // This public entry point forwards to the private switch, which both GetBytes and
            // conditions use.
            return this.GetValue(emulator, request);
        }
        #endregion

        #region Methods

        /// <summary>
        ///     Gets the value.
        /// </summary>
        /// <param name="emulator">The emulator.</param>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        private object GetValue(ISO11783LegacyHM800Emulator emulator, CanData request)
        {
            switch (this.Type)
            {
                case ParameterType.Number:
                    return this.CastToValueType(this.Value);
                case ParameterType.ByteIndex:
                    // Validation checks that Value parses as an int, but not that it is in range.
                    // A negative index is not rejected here.
                    int index = Convert.ToInt32(this.Value);

                    // Index 0 is the command id, index 1 is the sequence number, and payload bytes
                    // start at index 2. For example, Value "2" reads the first data byte.
                    var bytes = new List<byte> { request.CommandId, request.SequenceNumber };
                    if (request.Data != null)
                    {
                        bytes.AddRange(request.Data);
                    }

                    var items = bytes.ToArray();

                    // This only checks the start index. A multi-byte read that runs past the end,
                    // such as Int32 at the last byte, fails inside the converter instead.
                    if (index > items.Length - 1)
                    {
                        throw new IndexOutOfRangeException($"Emulator parameter {this.Id} of type {this.Type} cannot retrieve value from index {index} of request {request.CommandId:X2}");
                    }

                    switch (this.ValueType)
                    {
                        case ParameterValueType.Byte:
                            return items[index];
                        case ParameterValueType.Int32:
                            // Request payloads are read as little-endian regardless of host order.
                            return EndianAwareBitConverter.ToInt32(items, index, Endianness.Little);
                        case ParameterValueType.Int16:
                            return EndianAwareBitConverter.ToInt16(items, index, Endianness.Little);
                        case ParameterValueType.UInt16:
                            return EndianAwareBitConverter.ToUInt16(items, index, Endianness.Little);
                        case ParameterValueType.UInt32:
                            return EndianAwareBitConverter.ToUInt32(items, index, Endianness.Little);
                        case ParameterValueType.Double:
                            return EndianAwareBitConverter.ToDouble(items, index, Endianness.Little);
                        case ParameterValueType.Float:
                            return EndianAwareBitConverter.ToSingle(items, index, Endianness.Little);
                        case ParameterValueType.ByteArray:
                            // Take clamps at the end of the array, so the result can be shorter
                            // than Length. Length is guaranteed set by ValidateSyntax.
                            return items.Skip(index).Take(this.Length.Value).ToArray();
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                case ParameterType.Variable:
                    // A missing variable throws InvalidOperationException from GetVariableValue.
                    // Load-time validation catches only names absent from the file.
                    var variableValue = emulator.GetVariableValue(Convert.ToString(this.Value));
                    return CastToValueType(variableValue);
                case ParameterType.Random:
                    double min;
                    double max;

                    if (!string.IsNullOrEmpty(this.Value))
                    {
                        // Value has the form "min-max", for example "10-20". Because '-' is the
                        // separator, negative bounds cannot be written.
                        var range = this.Value.Split('-');
                        min = Convert.ToDouble(range[0]);
                        // A single number means a minimum with an upper bound of 255, for example
                        // "100" gives 100..254.
                        max = range.Length > 1 ? Convert.ToDouble(range[1]) : 255;
                    }
                    else
                    {
                        min = 0;
                        max = 255;
                    }

                    // Random.Next excludes max, so "0-255" yields 0..254. Fractional bounds are
                    // truncated, and min greater than max throws.
                    var current = _rand.Next((int)min, (int)max);

                    // Storing the draw here means a later switch to RandomEx on the same instance
                    // would drift from this value.
                    this._lastRandom = current;
                    this._lastRandomTime = DateTime.Now;

                    switch (this.ValueType)
                    {
                        case ParameterValueType.Byte:
                            return Convert.ToByte(current);
                        case ParameterValueType.Int32:
                            return Convert.ToInt32(current);
                        case ParameterValueType.Int16:
                            return Convert.ToInt16(current);
                        case ParameterValueType.UInt16:
                            return Convert.ToUInt16(current);
                        case ParameterValueType.UInt32:
                            return Convert.ToUInt32(current);
                        case ParameterValueType.Double:
                        case ParameterValueType.Float:
                            // Fractional bounds such as "0.2-0.8" take this path. Otherwise the
                            // integer draw is used, so a Double range of 1-10 returns whole
                            // numbers only.
                            if (min >= 0 && max < 1)
                            {

                                // This is a fresh draw clamped to [min,max], not scaled into it.
                                // Values outside the range pile up at the bounds.
                                var random = _rand.NextDouble();

                                if (random < min)
                                {
                                    random = min;
                                }

                                if (random > max)
                                {
                                    random = max;
                                }

                                if (this.ValueType == ParameterValueType.Float)
                                {
                                    return Convert.ToSingle(random);
                                }

                                return random;
                            }
                            
                            // The integer draw in current is returned as the value type.
                            return this.CastToValueType(current);
                        case ParameterValueType.ByteArray:
                            // The whole array is random; the range in Value is ignored for
                            // ByteArray.
                            var bytes2 = new byte[Length.Value];
                            _rand.NextBytes(bytes2);
                            return bytes2;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                case ParameterType.RandomEx:
                    // InnerParamA is the centre and InnerParamB is the half-width of the band.
                    // Both are re-evaluated on every call, so either one can be a variable.
                    var mean = Convert.ToDouble(this.InnerParamA.GetParameterValue(emulator, request));
                    var stdDev = Convert.ToDouble(this.InnerParamB.GetParameterValue(emulator, request));


                    // No previous value, generate a new one around the mean parameter (which becomes last)
                    if (!this._lastRandom.HasValue)
                    {
                        // This seeds uniformly within mean ± stdDev. It is passed through
                        // CastToValueType like later values.
                        var newEx = (_rand.NextDouble() * 2 - 1) * stdDev + mean;
                        this._lastRandom = newEx;
                        this._lastRandomTime = DateTime.Now;
                        return this.CastToValueType(newEx);
                    }

                    // Wall-clock time is used, so changes to the system clock alter deltaT.
                    var now = DateTime.Now;

                    // Time difference from last random value
                    var deltaT = now.Subtract(this._lastRandomTime).TotalSeconds;

                    // Get the drift coefficient
                    var driftRate = this.InnerParamC != null
                        ? Convert.ToDouble(this.InnerParamC.GetParameterValue(emulator, request))
                        : DefaultRandomDriftRate;

                    // Get the refresh time required to consider the variable active
                    var refreshTime = this.InnerParamD != null
                        ? Convert.ToDouble(this.InnerParamD.GetParameterValue(emulator, request))
                        : DefaultRandomRefreshTime;

                    // Value was refreshed within the refresh time, keep the last value
                    if (deltaT * 1000 < refreshTime)
                    {
                        // Calls within refreshTime milliseconds of the last update (200 by
                        // default) return the same value, so rapid repeated requests see a stable
                        // reading.
                        return this.CastToValueType(this._lastRandom.Value);
                    }

                    // Scale the deviation by the drift rate, the elapsed time and the mean value
                    var stdDeviation = driftRate * deltaT * mean;

                    // The walk starts from the previous value, not the mean, so the readings drift
                    // rather than jump.
                    var next = GenerateGaussianRandom(this._lastRandom.Value, stdDeviation);

                    // Ensure the range is bounded
                    if (next > mean + stdDev)
                    {
                        // Find wave interval
                        var value = (next - (mean + stdDev)) / (stdDev * 2);
                        // A stdDev of zero divides to infinity or NaN here; the int cast of those
                        // values is undefined.
                        var interval = (int)Math.Floor(value);

                        // Get the local value within the wave interval [0, 1] of wave
                        var localValue = value - interval;

                        // if the remainder is even, descend the wave multiple from max
                        if (interval % 2 == 0)
                        {
                            next = mean - stdDev * ((localValue * 2) - 1);
                        }
                        else
                        {
                            next = mean + stdDev * ((localValue * 2) - 1);
                        }
                    }
                    else if (next < mean - stdDev)
                    {
                        // Find wave interval
                        var value = ((mean - stdDev) - next) / (stdDev * 2);
                        // This mirrors the upper case. With band 40..60, next 35 gives value 0.25,
                        // which becomes 50+10*(-0.5)=45, mirrored 5 above the bottom.
                        var interval = (int)Math.Floor(value);

                        // Get the local value within the wave interval [0, 1] of wave
                        var localValue = value - interval;

                        // if the remainder is even, ascend the wave multiple from min
                        if (interval % 2 == 0)
                        {
                            next = mean + stdDev * ((localValue * 2) - 1);
                        }
                        else
                        {
                            next = mean - stdDev * ((localValue * 2) - 1);
                        }
                    }

                    // The folded value is stored before the cast, so the drift continues at full
                    // precision even for integer output types.
                    this._lastRandom = next;
                    this._lastRandomTime = now;

                    return this.CastToValueType(next);
                case ParameterType.Expression:
                    // The expression sees the shared Python scope, so emulator variables are
                    // readable by name.
                    var result = emulator.PythonHost.ExecuteExpression(this.Value);
                    return this.CastToValueType(result);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Convert throws OverflowException when a value does not fit, such as 300 as Byte.
        /// ByteArray requires the value to already be a byte[].
        /// </summary>
        private object CastToValueType(object value)
        {
            switch (this.ValueType)
            {
                case ParameterValueType.Byte:
                    return Convert.ToByte(value);
                case ParameterValueType.Int32:
                    return Convert.ToInt32(value);
                case ParameterValueType.Int16:
                    return Convert.ToInt16(value);
                case ParameterValueType.UInt16:
                    return Convert.ToUInt16(value);
                case ParameterValueType.UInt32:
                    return Convert.ToUInt32(value);
                case ParameterValueType.Double:
                    return Convert.ToDouble(value);
                case ParameterValueType.Float:
                    return Convert.ToSingle(value);
                case ParameterValueType.ByteArray:
                    // For a ByteArray Number or Variable parameter, a string Value does not cast
                    // to byte[] and throws.
                    return (byte[]) value;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        ///     Determines whether the specified <see cref="ValueType" /> should be serialized.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if this instance should serialize value type; otherwise, <c>false</c>.
        /// </returns>
        public bool ShouldSerializeValueType()
        {
            // Double is the enum default here, so it is omitted from the file and restored when
            // the attribute is absent.
            return this.ValueType != ParameterValueType.Double;
        }
        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <param name="emulator">The emulator.</param>
        /// <param name="request">The request.</param>
        /// <returns>IEnumerable{System.Byte}.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        public IEnumerable<byte> GetBytes(ISO11783LegacyHM800Emulator emulator, CanData request)
        {
            // Output uses BitConverter, which follows host byte order. Incoming values are always
            // read little-endian.
            switch (ValueType)
            {
                case ParameterValueType.Byte:
                    return new[] { Convert.ToByte(GetValue(emulator, request)) };
                case ParameterValueType.Int32:
                    // These direct unboxing casts require GetValue to return exactly that type.
                    return BitConverter.GetBytes((int)GetValue(emulator, request));
                case ParameterValueType.Int16:
                    return BitConverter.GetBytes(Convert.ToInt16(GetValue(emulator, request)));
                case ParameterValueType.UInt16:
                    return BitConverter.GetBytes((ushort)GetValue(emulator, request));
                case ParameterValueType.UInt32:
                    return BitConverter.GetBytes((uint)GetValue(emulator, request));
                case ParameterValueType.Double:
                    return BitConverter.GetBytes((double)GetValue(emulator, request));
                case ParameterValueType.Float:
                    return BitConverter.GetBytes(Convert.ToSingle(GetValue(emulator, request)));
                case ParameterValueType.ByteArray:
                    return ((byte[])GetValue(emulator, request));
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Validates syntax of object
        /// </summary>
        public override void ValidateSyntax(ISO11783LegacyHM800Emulator emulator)
        {
            // ByteArray rules are checked before the per-type rules, so a missing Length is
            // reported first.
            if (this.ValueType == ParameterValueType.ByteArray)
            {
                // If the value type is a byte array, the user MUST specify a length to infer the resulting array
                if (!this.Length.HasValue)
                {
                    throw new System.Security.XmlSyntaxException(
                        $"Emulator parameter '{Id}' of ValueType 'ByteArray' is missing 'Length' attribute.");
                }

                // If the value type is a byte array, FORBID the constructs that CANNOT occur
                if (this.Type == ParameterType.Expression || this.Type == ParameterType.RandomEx)
                {
                    throw new System.Security.XmlSyntaxException(
                        $"Emulator parameter '{Id}' cannot return 'ByteArray' from Expression or RandomEx.");
                }
            }

            switch (this.Type)
            {
                case ParameterType.Number:
                    if (!string.IsNullOrEmpty(Value) && double.TryParse(Value, out var _))
                    {
                        break;
                    }

                    throw new System.Security.XmlSyntaxException(
                        $"Emulator parameter '{Id}' of type 'Number' has an invalid or missing value {Value}");
                case ParameterType.ByteIndex:
                    if (!string.IsNullOrEmpty(Value) && int.TryParse(Value, out var _))
                    {
                        break;
                    }

                    throw new System.Security.XmlSyntaxException(
                        $"Emulator parameter '{Id}' of type 'ByteIndex' has an invalid or missing value {Value}");
                case ParameterType.Variable:
                    if (string.IsNullOrEmpty(Value))
                    {
                        throw new System.Security.XmlSyntaxException(
                            $"Emulator parameter '{Id}' of type 'Variable' is missing a value for the variable name");
                    }

                    // Names are compared case-sensitively, the same as GetVariableValue.
                    if (!emulator.Variables.Any(variable => variable.Name == this.Value))
                    {
                        throw new System.Security.XmlSyntaxException(
                            $"Emulator parameter '{Id}' of type 'Variable' is referencing a variable '{this.Value}' that does not exist");
                    }
                    break;
                case ParameterType.RandomEx:
                    if (this.InnerParamA == null)
                    {
                        throw new System.Security.XmlSyntaxException(
                            $"Emulator parameter '{Id}' of type 'RandomEx' is missing InnerParamA (base value)");
                    }

                    // InnerParamC and InnerParamD are optional and fall back to the drift and
                    // refresh defaults. The inner parameters themselves are not validated.
                    if (this.InnerParamB == null)
                    {
                        throw new System.Security.XmlSyntaxException(
                            $"Emulator parameter '{Id}' of type 'RandomEx' is missing InnerParamB (range value)");
                    }
                    break;
                case ParameterType.Expression:
                    if (string.IsNullOrEmpty(this.Value))
                    {
                        throw new System.Security.XmlSyntaxException(
                            $"Emulator parameter '{Id}' of type 'Expression' has an invalid or missing value {Value}");
                    }
                    break;
                case ParameterType.Random:
                    // Any Value is accepted here. A malformed range only fails when the parameter
                    // is first evaluated.
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// This is the Box-Muller transform. NextDouble can return 0, which makes Log(u1) infinite
        /// and yields an infinite sample.
        /// </summary>
        private static double GenerateGaussianRandom(double mean, double stdDev)
        {
            var u1 = _rand.NextDouble();
            var u2 = _rand.NextDouble();
            var randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2); //random normal(0,1)
            return mean + stdDev * randStdNormal; //random normal(mean,stdDev^2)
        }

        #endregion
    }
}
