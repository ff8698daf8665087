/*
 * Holds one cycle's optional weight, moisture and test-weight readings and turns them into display
 * strings for a list row. Each reading is kept raw as a nullable double and converted into display
 * units only when its string property is read. The constructor stamps the row with the local time
 * at which it was created.
 */
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.ViewModels;

public class CycleDataListItem
{
    /// <summary>
    /// The raw readings stay nullable so that a missing value can be told apart from a zero
    /// reading; the Has flags below expose that difference.
    /// </summary>
    private readonly double? _moisture;
    private readonly double? _testWeight;
    private readonly double? _weight;

    public CycleDataListItem(double? weight, double? moisture, double? testWeight, Map.PlotPosition displayPlot, int observer, int cycleCount, bool flush)
    {
        _weight = weight;
        _moisture = moisture;
        _testWeight = testWeight;
        IsFlush = flush;
        DisplayPlot = displayPlot;
        Observer = observer;
        CycleCount = cycleCount;
        // The time is fixed once at construction in the current culture's short time format, so it
        // records when the row was built, not when it is shown.
        TimeStamp = DateTime.Now.ToShortTimeString();
    }

    public int CycleCount { get; set; }

    public Map.PlotPosition DisplayPlot { get; set; }

    public bool HasMoisture => _moisture.HasValue;

    public bool HasTestWeight => _testWeight.HasValue;

    public bool HasWeight => _weight.HasValue;

    public bool IsFlush { get; }

    /// <summary>
    /// Returns an empty string when no moisture was recorded; otherwise the formatter converts the
    /// value from the moisture source units into the display units.
    /// </summary>
    public string Moisture
    {
        get
        {
            if (!_moisture.HasValue)
            {
                return string.Empty;
            }

            return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.MoistureDataSourceFormatter, GrainGageDataUnits.MoistureDataSourceUnits, _moisture.Value);
        }
    }

    /// <summary>
    /// The unit label does not depend on whether a reading exists, so the view must check
    /// HasMoisture itself to hide the unit on empty rows.
    /// </summary>
    public string MoistureUnits => DevicePropertyFormatter.ConvertToDisplayUnitsShort(GrainGageDataUnits.MoistureDataSourceUnits);

    public int Observer { get; set; }

    public string TestWeight
    {
        get
        {
            if (!_testWeight.HasValue)
            {
                return string.Empty;
            }

            return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.TestWeightDataSourceFormatter, GrainGageDataUnits.TestWeightDataSourceUnits, _testWeight.Value);
        }
    }

    public string TestWeightUnits => DevicePropertyFormatter.ConvertToDisplayUnitsShort(GrainGageDataUnits.TestWeightDataSourceUnits);

    public string TimeStamp { get; set; }

    /// <summary>
    /// Uses the same empty-or-converted pattern as Moisture, with the weight formatter and units.
    /// </summary>
    public string Weight
    {
        get
        {
            if (!_weight.HasValue)
            {
                return string.Empty;
            }

            return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.WeightDataSourceFormatter, GrainGageDataUnits.WeightDataSourceUnits, _weight.Value);
        }
    }

    public string WeightUnits => DevicePropertyFormatter.ConvertToDisplayUnitsShort(GrainGageDataUnits.WeightDataSourceUnits);
}
