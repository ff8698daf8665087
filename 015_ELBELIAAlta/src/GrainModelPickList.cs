/*
 * Lists GrainModel values in a pick list and uses each value's display description as its text. It
 * shows every value unless it is built with a non-empty set of supported models.
 */
using System;
using System.Linq;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta
{
  public class GrainModelPickList : EnumPickListValueFormatter<GrainModel>
  {
    private readonly GrainModel[] _supportedTypes;


    public GrainModelPickList()
    {
      _supportedTypes = (GrainModel[])Enum.GetValues(typeof(GrainModel));
    }

    public GrainModelPickList(params GrainModel[] supportedTypes)
    {
      _supportedTypes = supportedTypes;
    }

    protected override bool OnShouldDisplay(GrainModel arg)
    {
      // A null or empty set, as the params constructor gets when called with no arguments, leaves
      // the choice to the base formatter.
      if (_supportedTypes == null || _supportedTypes.Length == 0)
        return base.OnShouldDisplay(arg);

      return _supportedTypes.Contains(arg) ? true : false;
    }

    protected override string GetDisplayValue(GrainModel enumValue)
    {
      // A value without a display description throws instead of showing blank text.
      return enumValue.GetDisplayDescription() ?? throw new ArgumentOutOfRangeException("enumValue", enumValue, null);
    }
  }
}
