/*
 * Exposes an actuator's configurable properties by forwarding each IActuatorProperties member,
 * unchanged, to the wrapped ActuatorImplementation. Every member is virtual, so a subclass can
 * override single properties or the name-restore behaviour while the rest keep delegating. Nothing
 * is cached, so each read reflects the wrapped object's current setting instances.
 */
namespace ELBELIA.Devices.VCG.Commands
{
  using System;
  using Actuators;
  using DeviceProperties;
  using ELBELIA.Devices.DeviceProperties;

  /// <summary>
  /// Provides wrapper functionality for IActuatorProperties types
  /// </summary>
  /// <typeparam name="T">The type to wrap</typeparam>
  public abstract class ActuatorPropertiesWrapper<T> : VCGActuatorWrapper<T>, IActuatorProperties where T : IActuatorProperties
  {
    #region Delegate Properties

    /// <inheritdoc />
    public virtual DevicePropertyGrouping PropertyGroup => ActuatorImplementation.PropertyGroup;

    /// <inheritdoc />
    public virtual DeviceSetting<int> OpenTransitionTimeProperty => ActuatorImplementation.OpenTransitionTimeProperty;

    /// <inheritdoc />
    public virtual DeviceSetting<int> CloseTransitionTimeProperty => ActuatorImplementation.CloseTransitionTimeProperty;

    /// <inheritdoc />
    public virtual DeviceSetting<int> OpenStateTimeProperty => ActuatorImplementation.OpenStateTimeProperty;

    /// <inheritdoc />
    public virtual DeviceSetting<ActuatorType> ActuatorTypeProperty => ActuatorImplementation.ActuatorTypeProperty;

    /// <inheritdoc />
    public virtual DeviceSetting<bool> LimitSwitchOnCloseProperty => ActuatorImplementation.LimitSwitchOnCloseProperty;

    /// <inheritdoc />
    public virtual DeviceSetting<bool> LimitSwitchOnOpenProperty => ActuatorImplementation.LimitSwitchOnOpenProperty;

    /// <inheritdoc />
    public virtual DeviceSetting<string> CustomNameProperty => ActuatorImplementation.CustomNameProperty;

    /// <inheritdoc />
    public virtual DeviceSetting<string> CustomOpenNameProperty => ActuatorImplementation.CustomOpenNameProperty;

    /// <inheritdoc />
    public virtual DeviceSetting<string> CustomCloseNameProperty => ActuatorImplementation.CustomCloseNameProperty;

    /// <inheritdoc />
    public virtual String PropertyNameSuffix => ActuatorImplementation.PropertyNameSuffix;


    /// <inheritdoc />
    public virtual void RestoreDefaultActuatorName()
    {
      // Delegates entirely, so the restore rules and any resulting change to the custom-name
      // settings are those of the wrapped implementation.
      ActuatorImplementation.RestoreDefaultActuatorName();
    }

    #endregion
  }
}
