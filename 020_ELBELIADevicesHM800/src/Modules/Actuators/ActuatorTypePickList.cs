/*
 * Converts actuator types between the ActuatorType enum, its integer value and display strings
 * from resources, so a device property can offer them as a pick list. The constructor builds one
 * string-to-type map, and every string conversion searches that map, so removing an entry hides
 * that type from both the choice list and the string lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.HM800.Modules.Actuators
{
  /// <summary>
  /// ActuatorTypes property can be set to the following values.
  /// <see cref="ActuatorType"/>
  /// </summary>
  public class ActuatorTypePickList : PickListValueFormatter
  {
    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="ActuatorTypePickList"/> class.
    /// </summary>
    public ActuatorTypePickList() : this(false) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ActuatorTypePickList"/> class.
    /// </summary>
    /// <param name="isUnipolar">if set to <c>true</c> is a unipolar module.</param>
    public ActuatorTypePickList(bool isUnipolar)
    {
      _actuatorTypesMap = new Dictionary<string, ActuatorType>
                            {
                                {Devices.Properties.Resource.PneumaticActuator , ActuatorType.PneumaticType},
                                {Devices.Properties.Resource.HighCapacityPneumatic, ActuatorType.HighCapacityPneumaticType},
                                {Devices.Properties.Resource.GrainGagePneumaticActuator , ActuatorType.GrainGageType},
                                {Devices.Properties.Resource.ElectorMechanicalActuator , ActuatorType.InductiveType},
                                {Devices.Properties.Resource.HydraulicActuator , ActuatorType.HydraulicType},
                                {Devices.Properties.Resource.WiperMotorActuator, ActuatorType.WiperMotorType},
                                {Devices.Properties.Resource.DualActuatorType, ActuatorType.DualAirType},
                                {Devices.Properties.Resource.DisabledActuator, ActuatorType.DisabledType},
                            };

      // Unipolar modules keep only three entries: the grain gage pneumatic, dual and disabled
      // types.
      if (isUnipolar)
      {
        _actuatorTypesMap.Remove(Devices.Properties.Resource.PneumaticActuator);
        _actuatorTypesMap.Remove(Devices.Properties.Resource.HighCapacityPneumatic);
        _actuatorTypesMap.Remove(Devices.Properties.Resource.ElectorMechanicalActuator);
        _actuatorTypesMap.Remove(Devices.Properties.Resource.HydraulicActuator);
        _actuatorTypesMap.Remove(Devices.Properties.Resource.WiperMotorActuator);
      }
    }
    #endregion

    #region Internal Classes     
    /// <summary>
    /// Map of actuator types.
    /// </summary>
    private readonly Dictionary<string, ActuatorType> _actuatorTypesMap;
    #endregion

    #region Inherited from PickListValueFormatter
    public override IList<string> PickListValues
    {
      get
      {
        // The map's keys become the choices offered to the user.
        return (_actuatorTypesMap.Select(pair => pair.Key)).ToList();
      }
    }

    public override int? GetValueAsInt(object value)
    {
      // Only a boxed ActuatorType is converted; any other object, including null, yields null.
      if (value is ActuatorType)
        return (int) (ActuatorType) value;
      return null;
    }

    public override string GetValueAsString(object value,Units units)
    {
      // Searches by value and returns the first matching key, or null when the type is not in the
      // map, such as PneumaticType on a unipolar list.
      return (_actuatorTypesMap.Where(pair => pair.Value == (ActuatorType)value).Select(pair => pair.Key)).FirstOrDefault();
    }

    public override object GetValueFromInt(int value)
    {
      // Enum.ToObject does not check the value, so an integer with no defined member comes back as
      // an undefined ActuatorType instead of throwing.
      return (ActuatorType)Enum.ToObject(typeof(ActuatorType), value);
    }

    public override object GetValueFromString(string value)
    {
      // Keys are compared exactly; an unknown string returns the enum's zero value, not null.
      return (_actuatorTypesMap.Where(pair => pair.Key == value).Select(pair => pair.Value)).FirstOrDefault();
    }
    #endregion    
  }
}
