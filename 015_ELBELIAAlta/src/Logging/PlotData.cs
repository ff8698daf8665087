using System.Collections.Generic;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.Logging
{
  public class PlotData
  {
    /// <summary>A plot with no readings and no additional data.</summary>
    public static readonly PlotData Empty = new PlotData(null, null, null);

    /// <summary>
    /// AdditionalData always starts empty.
    /// </summary>
    public PlotData(GrainGagePlotValue weight, GrainGagePlotValue moisture, GrainGagePlotValue testWeight)
      : this(weight, moisture, testWeight, new List<DataSourcePlotValue>())
    {
    }

    public PlotData(GrainGagePlotValue weight, GrainGagePlotValue moisture, GrainGagePlotValue testWeight, IReadOnlyList<DataSourcePlotValue> additionalData)
    {
      Weight = weight;
      Moisture = moisture;
      TestWeight = testWeight;
      AdditionalData = additionalData ?? new List<DataSourcePlotValue>();
    }

    /// <summary>
    /// The values of the other data sources read for the plot.
    /// </summary>
    public IReadOnlyList<DataSourcePlotValue> AdditionalData { get; private set; }

    public GrainGagePlotValue Moisture { get; private set; }

    public GrainGagePlotValue TestWeight { get; private set; }

    public GrainGagePlotValue Weight { get; private set; }
  }
}
