namespace ELBELIA.Devices.HM800.Modules.Actuators
{
  /// <summary>
  /// Class to store grain gage setup information.
  /// </summary>
  public class ActuationSetup
  {
    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="ActuationSetup"/> class.
    /// </summary>
    /// <param name="actuatorModule">The actuator module.</param>
    /// <param name="actuatorNumber">The actuator number.</param>
    /// <param name="actuatorType">The actuator type.</param>
    /// <param name="transitionTime">The transition time.</param>
    /// <param name="limitSwitchPresent">if set to <c>true</c> [limit switch present].</param>    
    public ActuationSetup(int actuatorModule,
                          int actuatorNumber,
                          ActuatorType actuatorType,                                            
                          int transitionTime,
                          bool limitSwitchPresent)
    {
      // The values are set only here and cannot change afterwards.
      ActuatorModule = actuatorModule;
      ActuatorNumber = actuatorNumber;
      ActuatorType = actuatorType;      
      TransitionTime = transitionTime;
      LimitSwitchPresent = limitSwitchPresent;
    }
    #endregion

    #region Module Commands       

    /// <summary>
    /// Gets or sets the actuator module.
    /// </summary>
    public int ActuatorModule { get; private set; }

    /// <summary>
    /// Gets or sets the actuator number.
    /// </summary>
    public int ActuatorNumber { get; private set; }

    /// <summary>
    /// Gets or sets the actuator type.
    /// </summary>
    public ActuatorType ActuatorType { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether [limit switch present].
    /// </summary>
    public bool LimitSwitchPresent { get; private set; }
   
    /// <summary>
    /// Gets or sets the transition time.
    /// </summary>
    public int TransitionTime { get; private set; }

    #endregion
  }
}
