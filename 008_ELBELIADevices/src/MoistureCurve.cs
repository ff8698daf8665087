/*
 * Models a moisture calibration curve as an ordered list of moisture-to-voltage points, plus the
 * temperature, EM, chamber, M2, SCiO and constituent-offset values tied to it, and stores it as
 * XML through XmlSerializer. Points compare with a small tolerance, which AreSame reuses when
 * comparing whole curves. GetErrorMessage decides whether a curve is usable, and Copy gives a
 * curve whose point and offset collections are independent of the source. The curve-generation
 * helpers fit either a logarithmic or a straight line through a wet and a dry sample and sample it
 * into points. Two interfaces describe devices that supply the active curve or manage several
 * named curves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>One point of a moisture curve: a moisture percent and the probe voltage.</summary>
    public class MoisturePoint : IEquatable<MoisturePoint>
    {
        /// <summary>
        /// Parameterless constructor needed by XmlSerializer.
        /// </summary>
        public MoisturePoint()
        {
        }

        public MoisturePoint(double moisture, double voltage)
        {
            Moisture = moisture;
            Voltage = voltage;
        }

        public double Moisture { get; set; }

        public double Voltage { get; set; }

        public bool Equals(MoisturePoint other)
        {
            // Both values must differ by less than 0.0005, so (12.0001, 1.5) equals (12.0, 1.5); a
            // null other is never equal.
            return other != null && Math.Abs(Moisture - other.Moisture) < 0.0005 && Math.Abs(Voltage - other.Voltage) < 0.0005;
        }

        public override bool Equals(object obj) => Equals(obj as MoisturePoint);

        public override int GetHashCode() => Math.Round(Moisture, 3).GetHashCode() ^ Math.Round(Voltage, 3).GetHashCode();

        /// <summary>
        /// The invariant culture keeps the decimal point regardless of locale: (12.5, 1.25) prints
        /// "12.5% @ 1.25 V".
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.###}% @ {1:0.####} V", Moisture, Voltage);
    }

    /// <summary>
    /// A moisture calibration: the points mapping probe voltage to moisture, with the temperature,
    /// EM, chamber, M2 and SCiO values that go with it. Stored as XML files.
    /// </summary>
    [XmlRoot("MoistureCurve")]
    public class MoistureCurve
    {
        [XmlIgnore]
        public string Extension => ".xml";

        public MoistureCurve()
        {
        }

        public MoistureCurve(string name, double calibrationTemperature)
        {
            Name = name;
            CalibrationTemperature = calibrationTemperature;
        }

        /// <summary>
        /// Must be non-blank for GetErrorMessage to pass; CurveName is an alias that is not written
        /// to XML.
        /// </summary>
        public string Name { get; set; }

        [XmlIgnore]
        public string CurveName => Name;

        public double CalibrationTemperature { get; set; }

        [XmlIgnore]
        public double CalibrationTemp => CalibrationTemperature;

        public double TemperatureCoefficient { get; set; }

        public double EMVCoefficient { get; set; }

        public double EMFCoefficient { get; set; }

        public double EMZCoefficient { get; set; }

        public double EffectiveCupVolume { get; set; }

        public double FullChamberWeight { get; set; }

        public double FullBucketWeight { get; set; }

        public int ChamberInsertsCount { get; set; }

        public GrainModel M2GrainModel { get; set; }

        public float M2Offset { get; set; }

        public string ScioCrop { get; set; }

        public int SampleCount { get; set; }

        /// <summary>
        /// Kept in the order given; GetErrorMessage requires that moisture never falls from one
        /// point to the next.
        /// </summary>
        public Collection<MoisturePoint> MoisturePoints { get; set; } = new Collection<MoisturePoint>();

        /// <summary>
        /// Kept out of the XML because XmlSerializer cannot write a Dictionary;
        /// ConstituentOffsetList carries it instead.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, double> ConstituentOffsets { get; set; } = new Dictionary<string, double>();

        /// <summary>The constituent offsets as XML can hold them.</summary>
        [XmlArray("ConstituentOffsets")]
        [XmlArrayItem("Offset")]
        public List<ConstituentOffset> ConstituentOffsetList
        {
            // The getter builds a new list from the dictionary on each call. The setter treats
            // null as empty and, when two entries share a name, keeps the value of the last one,
            // so [A=1, A=2] becomes A=2. A null Name would make ToDictionary throw.
            get => ConstituentOffsets.Select(p => new ConstituentOffset { Name = p.Key, Value = p.Value }).ToList();
            set => ConstituentOffsets = (value ?? new List<ConstituentOffset>()).GroupBy(o => o.Name).ToDictionary(g => g.Key, g => g.Last().Value);
        }

        /// <summary>
        /// Any non-whitespace crop makes this a SCiO curve, which skips the point checks in
        /// GetErrorMessage.
        /// </summary>
        [XmlIgnore]
        public bool IsScio => !string.IsNullOrWhiteSpace(ScioCrop);

        /// <summary>True when the curve cannot be used (see <see cref="GetErrorMessage"/>).</summary>
        [XmlIgnore]
        public bool IsInvalid => GetErrorMessage(this) != null;

        /// <summary>
        /// Why a curve cannot be used, or null: it needs a name and, unless it is a SCiO curve, at
        /// least two points with moisture rising.
        /// </summary>
        public static string GetErrorMessage(MoistureCurve curve)
        {
            // Checks run in order, so the first rule that fails decides the message: a null curve,
            // then a blank name. A SCiO curve passes with any points.
            if (curve == null)
            {
                return Properties.Resource.MoistureCurveIsMissing;
            }

            if (string.IsNullOrWhiteSpace(curve.Name))
            {
                return Properties.Resource.MoistureCurveHasNoName;
            }

            if (curve.IsScio)
            {
                return null;
            }

            if (curve.MoisturePoints == null || curve.MoisturePoints.Count < 2)
            {
                return Properties.Resource.MoistureCurveNeedsAtLeastTwoPoints;
            }

            // Equal neighbouring moistures are accepted and only a fall fails, so 10, 12, 12
            // passes and 10, 12, 11 fails at the third point.
            for (var i = 1; i < curve.MoisturePoints.Count; i++)
            {
                if (curve.MoisturePoints[i].Moisture < curve.MoisturePoints[i - 1].Moisture)
                {
                    return Properties.Resource.MoistureCurvePointsMustRise;
                }
            }

            return null;
        }

        /// <summary>Whether two curves hold the same name, points and coefficients.</summary>
        public static bool AreSame(MoistureCurve first, MoistureCurve second)
        {
            // The same reference, including two nulls, counts as the same curve.
            if (ReferenceEquals(first, second))
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            bool Near(double a, double b) => Math.Abs(a - b) < 0.0005;

            // Name is compared exactly, and ScioCrop treats null and empty as equal. Numbers use
            // the 0.0005 tolerance, and points must match in order through MoisturePoint.Equals.
            // Offsets must have the same count and matching keys with near values. SampleCount is
            // not compared.
            return first.Name == second.Name
                   && Near(first.CalibrationTemperature, second.CalibrationTemperature)
                   && Near(first.TemperatureCoefficient, second.TemperatureCoefficient)
                   && Near(first.EMVCoefficient, second.EMVCoefficient)
                   && Near(first.EMFCoefficient, second.EMFCoefficient)
                   && Near(first.EMZCoefficient, second.EMZCoefficient)
                   && Near(first.EffectiveCupVolume, second.EffectiveCupVolume)
                   && Near(first.FullChamberWeight, second.FullChamberWeight)
                   && Near(first.FullBucketWeight, second.FullBucketWeight)
                   && first.ChamberInsertsCount == second.ChamberInsertsCount
                   && first.M2GrainModel == second.M2GrainModel
                   && Near(first.M2Offset, second.M2Offset)
                   && (first.ScioCrop ?? string.Empty) == (second.ScioCrop ?? string.Empty)
                   && first.MoisturePoints.SequenceEqual(second.MoisturePoints)
                   && first.ConstituentOffsets.Count == second.ConstituentOffsets.Count
                   && first.ConstituentOffsets.All(p => second.ConstituentOffsets.TryGetValue(p.Key, out var v) && Near(p.Value, v));
        }

        public static MoistureCurve Copy(MoistureCurve curve)
        {
            if (curve == null)
            {
                return null;
            }

            // MemberwiseClone copies every field; the point list and the offset dictionary are
            // then rebuilt, so changing the copy's points or offsets leaves the source untouched.
            var copy = (MoistureCurve)curve.MemberwiseClone();
            copy.MoisturePoints = new Collection<MoisturePoint>(curve.MoisturePoints.Select(p => new MoisturePoint(p.Moisture, p.Voltage)).ToList());
            copy.ConstituentOffsets = new Dictionary<string, double>(curve.ConstituentOffsets);
            return copy;
        }

        public static void Serialize(string path, MoistureCurve curve)
        {
            // Creates any missing folders first; a bare file name has no directory part and skips
            // this step. File.Create replaces an existing file.
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(MoistureCurve)).Serialize(stream, curve);
            }
        }

        public static MoistureCurve Deserialize(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                // Throws InvalidOperationException when the XML does not match the type; the
                // stream is closed either way.
                return (MoistureCurve)new XmlSerializer(typeof(MoistureCurve)).Deserialize(stream);
            }
        }

        #region Curve generation

        /// <summary>Slope of a line through (dry %, dry V) and (wet %, wet V), in volts per percent.</summary>
        public static double GetSlope(double wetVoltage, double dryVoltage, double wetMoisture, double dryMoisture)
        {
            // Example: dry 10 % at 1.0 V and wet 30 % at 2.0 V give 1.0 / 20 = 0.05 V per percent.
            // Equal moistures divide by zero and give infinity or NaN rather than an exception.
            return (wetVoltage - dryVoltage) / (wetMoisture - dryMoisture);
        }

        /// <summary>Voltage of the line at 0 % moisture.</summary>
        public static double GetYOffset(double dryVoltage, double dryMoisture, double slope)
        {
            // With the example above, 1.0 - 0.05 * 10 = 0.5 V.
            return dryVoltage - slope * dryMoisture;
        }

        /// <summary>a of the log curve V = a ln(%) + b through both samples.</summary>
        public static double GetA(double wetVoltage, double dryVoltage, double wetMoisture, double dryMoisture)
        {
            // Uses natural logarithms: with dry 10 % at 1.0 V and wet 30 % at 2.0 V, a = 1 / ln 3
            // ≈ 0.910. A moisture of zero or below gives an infinite or NaN logarithm.
            return (wetVoltage - dryVoltage) / (Math.Log(wetMoisture) - Math.Log(dryMoisture));
        }

        /// <summary>b of the log curve V = a ln(%) + b.</summary>
        public static double GetB(double a, double dryVoltage, double dryMoisture)
        {
            // Continuing the example, b = 1.0 - 0.910 * ln 10 ≈ -1.096.
            return dryVoltage - a * Math.Log(dryMoisture);
        }

        /// <summary>
        /// Builds a log curve through a wet and a dry sample: the origin, then every 3 % from the
        /// first whole percent (9 to 39) whose voltage is positive, up to 39 %.
        /// </summary>
        public static MoistureCurve CreateNewCurve(string curveName, double probeTemperature, double wetVoltage, double dryVoltage,
            double wetMoisture, double dryMoisture)
        {
            if (string.IsNullOrEmpty(curveName))
            {
                throw new ArgumentNullException(nameof(curveName));
            }

            var curve = new MoistureCurve(curveName, probeTemperature);
            var a = GetA(wetVoltage, dryVoltage, wetMoisture, dryMoisture);
            var b = GetB(a, dryVoltage, dryMoisture);
            // The origin point is added first, whatever the samples.
            curve.MoisturePoints.Add(new MoisturePoint(0, 0));
            var count = 9;
            // Finds the first whole percent from 9 whose voltage is positive; if none up to 39 is,
            // count ends at 40 and the curve keeps only the origin. With a ≈ 0.910 and b ≈ -1.096,
            // 9 % gives 2.0 - 1.096 ≈ 0.904 V, so count stays 9.
            for (; count <= 39; count++)
            {
                if (a * Math.Log(count) + b > 0)
                {
                    break;
                }
            }

            // Samples every 3 % up to 39, so the example yields 9, 12, … 39: eleven points, or
            // twelve with the origin.
            for (var moisture = count; moisture <= 39; moisture += 3)
            {
                curve.MoisturePoints.Add(new MoisturePoint(moisture, a * Math.Log(moisture) + b));
            }

            return curve;
        }

        /// <summary>Builds a straight curve through a wet and a dry sample, from 0 to 40 %.</summary>
        public static MoistureCurve CreateNewLinearCurve(string curveName, double probeTemperature, double wetVoltage, double dryVoltage,
            double wetMoisture, double dryMoisture)
        {
            if (string.IsNullOrEmpty(curveName))
            {
                throw new ArgumentNullException(nameof(curveName));
            }

            var curve = new MoistureCurve(curveName, probeTemperature);
            var slope = GetSlope(wetVoltage, dryVoltage, wetMoisture, dryMoisture);
            var offset = GetYOffset(dryVoltage, dryMoisture, slope);
            // Only the two end points are stored; with slope 0.05 and offset 0.5 they are (0 %,
            // 0.5 V) and (40 %, 2.5 V).
            foreach (var moisture in new[] { 0d, 40d })
            {
                curve.MoisturePoints.Add(new MoisturePoint(moisture, slope * moisture + offset));
            }

            return curve;
        }

        #endregion

        public override string ToString()
        {
            // Writes the name on the first line, then one point per line in MoisturePoint's
            // format; a null name gives an empty first line.
            var text = new StringBuilder(Name ?? string.Empty);
            foreach (var point in MoisturePoints)
            {
                text.AppendLine().Append(point);
            }

            return text.ToString();
        }

        /// <summary>A constituent offset as stored in XML.</summary>
        public class ConstituentOffset
        {
            /// <summary>
            /// Stored as attributes of each Offset element in the ConstituentOffsets array.
            /// </summary>
            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute]
            public double Value { get; set; }
        }
    }

    /// <summary>Gives the moisture curve active on the device.</summary>
    public interface IMoistureCurveProvider
    {
        MoistureCurve MoistureCurve { get; }

        IDeviceProperty ProbeTemperatureProperty { get; }

        IDeviceProperty MoistureVoltageProperty { get; }

        IDeviceCommandResult LoadMoistureCurve(MoistureCurve moistureCurve, DeviceCommandCallback callback = null);

        IDeviceCommandResult RetrieveMoistureCurve(DeviceCommandCallback callback = null);

        IDeviceCommandResult ResetMoistureCurve(DeviceCommandCallback callback = null);
    }

    /// <summary>Manages the moisture curves of a device and which one is active.</summary>
    public interface IMoistureCurveConfigurable
    {
        string MoistureCurveDirectory { get; }

        bool IsLinearCurveDevice { get; }

        string DisplayName { get; }

        string SubTitle { get; }

        ICalibrator Calibrator { get; }

        MoistureCurve ActiveCurve { get; }

        IDataSourceProperty MoistureDataSource { get; }

        IDeviceProperty MoistureProbeTemperatureProperty { get; }

        IDeviceProperty MoistureVoltageProperty { get; }

        void ActivateCurve(string curveName);

        void ActivateCurve(MoistureCurve curve);

        void DeleteCurve(string curveName);

        IList<string> GetAvailableMoistureCurveNames();

        bool HasCurve(string curveName);

        MoistureCurve GetCurve(string curveName);

        bool RefreshActiveCurve();

        void UpdateCurve(MoistureCurve moistureCurve);

        void RunCalibrationCycle();

        /// <summary>Whether the curve is of a kind the device can use; by default SCiO curves are not.</summary>
        bool ValidateCurveType(MoistureCurve moistureCurve) => !moistureCurve.IsScio;
    }
}
