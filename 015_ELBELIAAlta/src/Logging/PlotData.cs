using System.Collections.Generic;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.Logging
{
  public class PlotData
  {
    /// <summary>
    /// AdditionalData always starts as a new empty dictionary. Callers fill it after construction.
    /// </summary>
    public PlotData(GrainGagePlotValue weight, GrainGagePlotValue moisture, GrainGagePlotValue testWeight)
    {
      Weight = weight;
      Moisture = moisture;
      TestWeight = testWeight;
      AdditionalData = new Dictionary<IDeviceProperty, object>();
    }

    /// <summary>
    /// The reference is fixed, but its contents can still be changed.
    /// </summary>
    public Dictionary<IDeviceProperty, object> AdditionalData { get; private set; }

    public GrainGagePlotValue Moisture { get; private set; }

    public GrainGagePlotValue TestWeight { get; private set; }

    public GrainGagePlotValue Weight { get; private set; }
  }
}
