using ELBELIA.Devices.Actuators;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.Properties;
using JS.Common.Units;

namespace ELBELIA.Devices.HM800.Modules.Actuators
{
  /// <summary>
  /// Base class for the grain gage actuators, provides the base behavior and dictates the contract for concrete types.
  /// </summary>
  public abstract class Actuator : ComponentContainer, IActuator
  {
    #region Fields

    /// <summary>
    /// Command key used for cycle actuation results.
    /// </summary>
    private const int CycleCommandKey = 8;

    /// <summary>
    /// Command key used for open actuation results.
    /// </summary>
    private const int OpenCommandKey = 9;

    /// <summary>
    /// Command key used for close actuation results.
    /// </summary>
    private const int CloseCommandKey = 10;

    /// <summary>
    /// Provides synchronized access to key actuator properties
    /// </summary>
    private readonly object _actuationLock;

    private readonly IDeviceLogger _deviceLogger;
    private string _name;

    /// <summary>
    /// The actuator states
    /// </summary>
    private ActuatorState _state;

    /// <summary>
    /// The actuation that has been requested and has not completed yet.
    /// </summary>
    private ActuationType? _pendingActuation;

    /// <summary>
    /// Name of <see cref="DeviceProperty"/> for <see cref="OpenStateTime"/> Setting.
    /// </summary>
    public static readonly string OpenStateTimePropertyName = "OpenStateTime";

    #endregion

    #region Constructors

    /// <summary>
    /// Construct a new instance of <see cref="Actuator"/>
    /// </summary>
    protected Actuator(ActuatorCommandExecutor actuatorCommandExecutor,
                       IDeviceLogger deviceLogger)
      : base(deviceLogger)
    {
      // The lock object is created before the argument checks so it is never null, even for
      // members reached through the base constructor.
      _actuationLock = new object();
      
      if (actuatorCommandExecutor == null)
      {
        throw new ArgumentNullException("actuatorCommandExecutor");
      }

      if (deviceLogger == null)
      {
        throw new ArgumentNullException("deviceLogger");
      }

      // The executor is bound to this actuator before it is stored and before the failure handler
      // is attached, so any command it starts already knows its owner.
      actuatorCommandExecutor.SetActuator(this);

      CommandExecutor = actuatorCommandExecutor;
      _deviceLogger = deviceLogger;
      OpenVerb = Resource.Open;
      CloseVerb = Resource.Close;

      // Open state time is limited to 0 to 20000 milliseconds in steps of 100, so a valid value is
      // for example 1500 but not 1550.
      RegisterProperty<int>(OpenStateTimePropertyName,
                        new DevicePropertyMetadata(Resource.OpenStateTimePropertyDescription),
                        new DevicePropertyValueMetadata(new NumericPropertyValueValidator(0, 20000) { IncrementSize = 100 },
                                                  new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
      // Failures reported by the executor are forwarded to CommandFailed subscribers through
      // WhenCommandFails.
      CommandExecutor.CommandFailed += WhenCommandFails;

      Categories = new List<string>();
    }

    #endregion

    #region Events

    /// <summary>
    /// Triggers when the actuator sends an command status for a submitted command.
    /// </summary>
    public event EventHandler<ErrorEventArgs> CommandFailed;

    /// <summary>
    /// Triggers when the actuator state has changed
    /// </summary>
    public event EventHandler<ActuatorStateChangedEventArgs> StateChanged;

    #endregion

    #region Properties

    public override IDescriptionProvider DescriptionProvider
    {
      get { return null; }
    }

    public override string DisplayName
    {
      get { return Name; }
    }

    public override string ImagePath
    {
      get { return null; }
    }

    /// <summary>
    /// The name to display in an actions category.
    /// </summary>
    public string ActionsCategory
    {
      get { return Name; }
    }

    public IList<string> Categories { get; private set; }

    /// <summary>
    /// Indicates if a close grain gage actuator actuation request is pending.
    /// </summary>
    public bool ClosePending
    {
      // Reading under ActuationLock keeps this consistent with LockPendingActuation and
      // SetLastActuationResult, which change the pending actuation under the same lock.
      get { lock (ActuationLock) return PendingActuation == ActuationType.CloseActuation; }
    }

    /// <summary>
    /// The verb to use for closing the item. 
    /// </summary>
    public string CloseVerb { get; set; }

    /// <summary>
    /// Indicates if the actuator commands should fail be failed immediately on Limit Switch Timeout.
    /// </summary>
    /// <remarks>
    /// Despite receiving a limit switch timeout indication, prior to HM801 Version 1.1 Revision 2.2.0, the GMA continued to operate the actuator. 
    /// This results in unexpectedly high value for transition times and becomes a problem for grain gages because they use the transition time for float finding their zero.    
    /// Prior to the change, the commands would rarely be failed unless the GMA itself also stopped sending the responses for the actuator commands.
    /// </remarks>
    public bool FailActuatorCommandsOnLimitSwitchTimeout { get; set; }

    /// <summary>
    /// Indicates if the grain gage is closed
    /// </summary>
    public bool IsClosed
    {
      get { return State == ActuatorState.Closed; }
    }

    /// <summary>
    /// Indicates if the grain gage is open
    /// </summary>
    public bool IsOpen
    {
      get { return State == ActuatorState.Open; }
    }

    /// <summary>
    /// Indicates the elapsed time of the last actuation.
    /// </summary>
    public int? LastActuationTime { get; private set; }

    public string Name
    {
      get
      {
        // A null or empty name falls back to the type name, and each fallback logs a warning.
        return string.IsNullOrEmpty(_name) ? GetDefaultName() : _name;
      }

      private set
      {
        _name = value;
      }
    }

    protected virtual string GetDefaultName()
    {
      var defaultName = GetType().Name;

      // Reading OpenStateTime here puts the configured time in the warning, so an unnamed actuator
      // can still be told apart in the log.
      DeviceLogger.Warn(string.Format("{0} OST: {1} was not named", defaultName, OpenStateTime));

      return defaultName;
    }
    /// <summary>
    ///  Indicates if an open grain gage actuator actuation request is pending.
    /// </summary>
    public bool OpenPending
    {
      get { lock (ActuationLock) return PendingActuation == ActuationType.OpenActuation; }
    }

    /// <summary>
    /// Controls the amount of actuation time (in milliseconds) for the device. ie. Time to fully open or fully close.
    /// </summary>
    public int OpenStateTime
    {
      get { return GetPropertyValue<int>(OpenStateTimePropertyName); }
      set { SetPropertyValue(OpenStateTimePropertyName, value); }
    }

    /// <summary>
    /// The verb to use for opening the item. 
    /// </summary>
    public string OpenVerb { get; set; }

    /// <summary>
    /// Gets and sets the state.
    /// </summary>
    public ActuatorState State
    {
      get { return _state; }

      protected set
      {
        // Setting the same state again raises no event and writes no log entry.
        if (_state == value)
        {
          return;
        }

        _state = value;

        // The handler is copied first so a subscriber leaving between the null check and the call
        // cannot cause a null reference.
        var eventHandler = StateChanged;
        if (eventHandler != null)
        {
          var eventArgs = new ActuatorStateChangedEventArgs(value, PendingActuation);
          // Subscribers are called on a thread-pool task so the setter does not block, often while
          // ActuationLock is held; handlers may therefore run after later state changes and out of
          // order.
          Task.Factory.StartNew(() => eventHandler(this, eventArgs));
        }

        DeviceLogger.DebugFormatted(CultureInfo.InvariantCulture, "{0} actuator state changed to {1}.",
                               Name, _state);
      }
    }

#endregion

    #region Internal Properties 

    /// <summary>
    /// Gets the lock object for synchronizing access to the actuator actuation.
    /// </summary>
    internal object ActuationLock { get { return _actuationLock; } }

    /// <summary>
    /// Encapsulates Actuator Commands (ex. execution thread) for the gage.
    /// </summary>
    internal ActuatorCommandExecutor CommandExecutor { get; private set; }

    /// <summary>
    /// Gets and sets the actuation type that's pending.
    /// </summary>
    internal ActuationType? PendingActuation
    {
      get { return _pendingActuation; }

      set
      {
        // Only real changes are logged; assigning the current value does nothing.
        if (_pendingActuation == value)
        {
          return;
        }
        DeviceLogger.DebugFormatted("Actuator '{0}' pending actuation changed from '{1}' to '{2}'", Name, _pendingActuation, value);
        // Replacing one pending actuation with another is expected while cycling, where open is
        // followed by close; at any other time it is logged as a warning.
        if (_pendingActuation.HasValue && value.HasValue && !Cycling)
        {
          DeviceLogger.WarnFormatted("Pending actuation '{0}' existed previously when new pending actuation changed to '{1}'", _pendingActuation, value);
        }
        _pendingActuation = value;
      }
    }
    /// <summary>
    /// Indicates if the actuator is cycling. Gets set to true once the
    /// series of cycle open, wait, cycle close actuation commands are    
    /// initiated and then set back to false after cycle close has finished.
    /// </summary>
    protected bool Cycling { get; set; }
    #endregion

    #region Methods

    /// <summary>
    /// Gets the cycle time of the actuator.
    /// </summary>
    public virtual int CycleTime
    {
      get { return OpenStateTime; }
    }

    /// <summary>
    /// Gets the logger to use 
    /// </summary>
    protected internal IDeviceLogger DeviceLogger
    {
      get { return _deviceLogger; }
    }

    /// <summary>
    /// Tells the grain gage actuator to close if it is not already closed.
    /// </summary>
    /// <param name="callback">
    /// Triggers when the GMA sends the actuator response.  
    /// May be null if caller isn't interested in monitoring the final execution result.
    /// </param>
    /// <returns>
    /// Returns an object that may be used to wait for completion and then check the execstats/result
    /// returned from the GMA (such as device invalid or disconnection, etc...)
    /// </returns>
    public virtual IDeviceCommandResult Close(DeviceCommandCallback callback = null)
    {
      return CommandExecutor.Close(CloseActuator, callback);
    }

    /// <summary>
    /// Tells the grain gage actuator to first open and then close if it is not already closed.
    /// </summary>
    /// <param name="callback">
    /// Triggers when the GMA sends the actuator response.  
    /// May be null if caller isn't interested in monitoring the final execution result.
    /// </param>
    /// <returns>
    /// Returns an object that may be used to wait for completion and then check the execstats/result
    /// returned from the GMA (such as device invalid or disconnection, etc...)
    /// </returns>
    public virtual IDeviceCommandResult Cycle(DeviceCommandCallback callback = null)
    {
      return CommandExecutor.CycleOpen(CycleOpenActuator, callback);
    }

    /// <summary>
    /// Tells the grain gage actuator to open if it is not already open.
    /// </summary>
    /// <param name="callback">
    /// Triggers when the GMA sends the actuator response.  
    /// May be null if caller isn't interested in monitoring the final execution result.
    /// </param>
    /// <returns>
    /// Returns an object that may be used to wait for completion and then check the execstats/result
    /// returned from the GMA (such as device invalid or disconnection, etc...)
    /// </returns>
    public virtual IDeviceCommandResult Open(DeviceCommandCallback callback = null)
    {
      return CommandExecutor.Open(OpenActuator, callback);
    }

    /// <summary>
    /// Reset any pending grain gage actuator actuations.
    /// </summary>
    public virtual void ResetPending()
    {
      // Cycling is cleared first so the pending actuation can be released without being taken for
      // the second half of a cycle.
      Cycling = false;
      ResetCommands();
    }

    /// <summary>
    /// Set the name of the actuator.
    /// </summary>
    /// <param name="name">
    /// The name of the actuator.
    /// </param>
    /// <remarks>
    /// This is used to set the name for gate actuators.
    /// These actuators get an actuator number from the parent gate instance using it.
    /// </remarks>
    public virtual void SetActuatorName(string name)
    {
      Name = name;
    }

    /// <summary>
    /// Method is not implemented as all the settings are read from the GMA and written separately using their dedicated methods.
    /// </summary>
    public override void SaveSettings() {}

    /// <summary>
    /// Resets the commands of the command executor and unlocks the pending actuation.
    /// </summary>
    public void ResetCommands()
    {
      CommandExecutor.ResetCommands();
      UnlockPendingActuation();
    }

    /// <summary>
    /// Handle ODE and Grain Gage error callbacks
    /// </summary>
    /// <param name="exception">An exception that indicates why the execution failed or null if error was for some other purpose that just is of interest.</param>
    /// <returns>The data describing the finalized command id.</returns>
    internal virtual ModuleCommandFinalizeResult HandleCommandError(Exception exception)
    {
      try
      {
        // A cycle failure is reported under the cycle key whichever half of the cycle was pending.
        if (Cycling)
        {
          Cycling = false;
          var commandException = new ActuationException(String.Format(CultureInfo.InvariantCulture, Resource.ActuatorCycleFailureFormat, Name), exception);
          return new ModuleCommandFinalizeResult(CycleCommandKey, commandException);
        }

        if (PendingActuation.HasValue)
        {
          var actuationException = new ActuationException(GetActuationFailureMessage(), exception);
          return new ModuleCommandFinalizeResult(PendingActuation == ActuationType.OpenActuation ? OpenCommandKey : CloseCommandKey, actuationException);
        }

        // With no cycle and nothing pending, the error belongs to no command and an empty result
        // is returned.
        return ModuleCommandFinalizeResult.Empty;
      }
      finally
      {
        // The pending actuation is always cleared, even when a result is built, so the next
        // request is not refused as conflicting.
        PendingActuation = null;
      }
    }

    /// <summary>
    /// Sets the actuation result of the last command.
    /// </summary>
    /// <param name="actuationResult">The actuation result.</param>
    /// <param name="type">The actuation type.</param>
    /// <param name="actuationTime">The actuation time.</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    protected internal virtual ModuleCommandFinalizeResult SetLastActuationResult(ActuationResult actuationResult, ActuationType type, int? actuationTime = null)
    {
      int? commandKey = null;
      Exception thrownException = null;

      // The time is recorded before the lock and before any checks, so it is kept even when the
      // result later fails.
      LastActuationTime = actuationTime;

      lock (ActuationLock)
      {
        try
        {
          // A result that arrives with nothing pending, or with Unknown pending, takes the
          // reported type so the state and command key can still be worked out.
          if (PendingActuation.HasValue == false || PendingActuation == ActuationType.Unknown)
          {
            PendingActuation = type;
          }

          if (actuationResult == ActuationResult.LimitSwitchTimeout)
          {
            // When enabled, a limit switch timeout fails the command and leaves the state Unknown
            // rather than trusting the position.
            if (FailActuatorCommandsOnLimitSwitchTimeout)
            {
              if (Cycling)
              {
                Cycling = false;
                commandKey = GetCommandKeyCycle();
              }
              else if (PendingActuation != null)
              {
                commandKey = GetCommandKey(PendingActuation.Value);
              }

              thrownException = new ActuationException(GetLimitSwitchTimeoutMessage());
              State = ActuatorState.Unknown;
            }
            else
            {
              // When not enabled, a limit switch timeout counts as reaching the requested end
              // position, the same as a normal completion.
              if (PendingActuation.HasValue)
              {
                State = PendingActuation == ActuationType.CloseActuation
                          ? ActuatorState.Closed
                          : ActuatorState.Open;
              }
              if (Cycling)
              {
                // While cycling, FinishCycle decides whether to start the close half or report the
                // cycle done; returning skips the key built below.
                return FinishCycle();
              }

              if (PendingActuation != null)
              {
                commandKey = GetCommandKey(PendingActuation.Value);
              }
            }
          }
          else if (actuationResult == ActuationResult.NormalCompletion)
          {
            if (type == ActuationType.Unknown)
            {
              DeviceLogger.Info("Setting last actuation result even though action type in Unknown.");
            }
            if (PendingActuation.HasValue)
            {              
              // Any pending type other than close, Unknown included, sets the state to Open.
              State = PendingActuation.Value == ActuationType.CloseActuation
                          ? ActuatorState.Closed
                          : ActuatorState.Open;
            }
            if (Cycling)
            {
              return FinishCycle();
            }

            if (PendingActuation != null)
            {
              commandKey = GetCommandKey(PendingActuation.Value);
            }
          }
        }
        catch (Exception exception)
        {
          // An exception thrown while handling the result is reported to the caller as the command
          // failure, not rethrown.
          thrownException = exception;
        }
        finally
        {
          // While cycling the pending close set by FinishCycle has to survive, so the pending
          // actuation is only cleared outside a cycle.
          if (!Cycling)
          {
            if (PendingActuation.HasValue)
            {
              if (PendingActuation != type && PendingActuation != ActuationType.Unknown && type != ActuationType.Unknown)
              {
                DeviceLogger.WarnFormatted("The last completed actuation result {0} did not match the pending result {1}", type, PendingActuation);
              }
            }
            DeviceLogger.DebugFormatted("Completing pending actuation '{0}' after receiving result '{1}' {2} for actuator '{3}'", PendingActuation, type, actuationResult, Name);
            PendingActuation = null;
          }
        }
      }

      // With no key the result is empty, so an exception caught without a key is not reported
      // here.
      return commandKey == null ? ModuleCommandFinalizeResult.Empty : new ModuleCommandFinalizeResult(commandKey.Value, thrownException);
    }

    /// <summary>
    /// Gets the command key for actuation command results.
    /// </summary>
    /// <param name="actuationType">Type of the actuation.</param>
    protected virtual int GetCommandKey(ActuationType actuationType)
    {
      // The key comes from PendingActuation, not from the argument; any pending value other than
      // open, Unknown included, maps to the close key.
      return PendingActuation == ActuationType.OpenActuation ? OpenCommandKey : CloseCommandKey;
    }

    /// <summary>
    /// Gets the command key for cycling actuation command results.
    /// </summary>
    protected virtual int GetCommandKeyCycle()
    {
      return CycleCommandKey;
    }

    /// <summary>
    /// Locks the cycle actuation.
    /// </summary>
    /// <param name="cycleType">Start the cycle open or closed actuation type.</param>
    internal Exception LockCycleActuation(ActuationType cycleType = ActuationType.OpenActuation)
    {
      InvalidOperationException exception = null;
      lock (ActuationLock)
      {
        // A cycle is refused while any actuation is pending, whatever its type.
        if (PendingActuation.HasValue)
        {
          exception = new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resource.ActuationPendingFormat, Name));
        }
        else
        {
          Cycling = true;
          PendingActuation = cycleType;
        }
      }
      return exception;
    }

    /// <summary>
    /// Locks the pending actuation.
    /// </summary>
    /// <param name="actuationType">Type of the actuation.</param>
    internal Exception LockPendingActuation(ActuationType actuationType)
    {
      InvalidOperationException exception = null;
      lock (ActuationLock)
      {
        switch (actuationType)
        {
          case ActuationType.OpenActuation:

            // Only the opposite actuation is refused; a repeat open request, or one over a pending
            // Unknown, replaces it.
            if (PendingActuation.HasValue && PendingActuation == ActuationType.CloseActuation)
            {
              exception = new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, Resource.ActuationPendingFormat, Name));
            }
            else
            {
              PendingActuation = ActuationType.OpenActuation;
            }

            break;

          case ActuationType.CloseActuation:

            if (PendingActuation.HasValue && PendingActuation == ActuationType.OpenActuation)
            {
              // The message uses DisplayName, which currently returns Name, as the open case does.
              exception = new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resource.ActuationPendingFormat, DisplayName));
            }
            else
            {
              PendingActuation = ActuationType.CloseActuation;
            }

            break;
          case ActuationType.Unknown:
            // Unknown locks nothing and returns no error.
            break;

          default:
            throw new ArgumentOutOfRangeException("actuationType");
        }
      }

      return exception;
    }

    /// <summary>
    /// Unlocks the cycle actuation.
    /// </summary>
    internal void UnlockCycleActuation()
    {
      lock (ActuationLock)
      {
        PendingActuation = null;
        Cycling = false;
      }
    }

    /// <summary>
    /// Unlocks the pending actuation.
    /// </summary>
    internal void UnlockPendingActuation()
    {
      lock (ActuationLock)
      {
        PendingActuation = null;
      }
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// Called by the GMA is the response that's received indicates the actuation has finished.
    /// </summary>
    protected virtual ModuleCommandFinalizeResult FinishCycle()
    {
      // A cycle is done only once the actuator reports closed after its open half.
      if (State == ActuatorState.Closed)
      {
        Cycling = false;
        return new ModuleCommandFinalizeResult(CycleCommandKey);
      }

      if (State == ActuatorState.Open)
      {
        // Close is set as pending before the command is sent so the next result is matched to the
        // close half of the cycle.
        PendingActuation = ActuationType.CloseActuation;
        var exception = CommandProcessor.Execute(CycleCloseActuator);
        if (exception != null)
        {
          Cycling = false;
          PendingActuation = null;
          // Closing for the cycle failed, report the error to the caller.
          return new ModuleCommandFinalizeResult(CycleCommandKey, exception);
        }
      }

      // Null means the cycle is still running, or the state was neither open nor closed, and no
      // result is reported yet.
      return null;
    }

    private string GetActuationFailureMessage()
    {
      if (PendingActuation != null)
      {
        switch (PendingActuation.Value)
        {
          case ActuationType.OpenActuation:
            return String.Format(CultureInfo.InvariantCulture, Resource.ActuatorOpenFailureFormat, Name);

          case ActuationType.CloseActuation:
            return String.Format(CultureInfo.InvariantCulture, Resource.ActuatorCloseFailureFormat, Name);
        }
      }
      // An empty message is returned when nothing is pending or the pending type is Unknown.
      return String.Empty;
    }

    private string GetLimitSwitchTimeoutMessage()
    {
      if (PendingActuation != null)
      {
        switch (PendingActuation.Value)
        {
          case ActuationType.OpenActuation:
            return String.Format(CultureInfo.InvariantCulture, Resource.OpenLimitSwitchTimeoutFormat, Name);

          case ActuationType.CloseActuation:
            return String.Format(CultureInfo.InvariantCulture, Resource.CloseLimitSwitchTimeoutFormat, Name);
        }
      }
      return String.Empty;
    }
    #endregion

    #region Actuator commands        
    /// <summary>
    /// Invokes the command close actuator event
    /// </summary>
    protected abstract CommandExecutionState CloseActuator();
    
    /// <summary>
    /// Invokes the command cycle close actuator event
    /// </summary>
    protected abstract CommandExecutionState CycleCloseActuator();
    
    /// <summary>
    /// Invokes the command cycle open actuator event
    /// </summary>
    protected abstract CommandExecutionState CycleOpenActuator();
    
    /// <summary>
    /// Invokes the command open actuator event
    /// </summary>
    protected abstract CommandExecutionState OpenActuator();
    #endregion

    #region Event Handlers

    /// <summary>
    /// Raises <see cref="CommandFailed"/> when the command executor reports a failed command.
    /// </summary>
    protected void WhenCommandFails(object sender, ErrorEventArgs e)
    {      
      var eventHandler = CommandFailed;
      if (eventHandler != null)
      {
        eventHandler(this, e);
      }
    }

    #endregion
  }
}
