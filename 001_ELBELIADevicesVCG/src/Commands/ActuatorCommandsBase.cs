/*
 * Models one actuator on a VCG module. It sends open, close and cycle requests to the module node
 * as RPDO2 frames. It reads the actuator's settings back from SDO replies and tracks live state
 * and limit-switch bits from TPDO2 frames. Each command method sets a pending flag and a timeout,
 * then calls Send, which builds the frame and parks any callback. ProcessReply stores the reported
 * state and calls InvalidatePendingCommands, which clears the flags as the requested end state
 * arrives and finishes the command through CompleteCommand, where the parked callbacks run. The
 * connection flag decides whether the settings are registered in the property container, and
 * Initialize applies the role-based validator ranges before re-registering them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.Properties;
using static ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;
using IComponent = ELBELIA.Devices.IComponent;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// ProcessSdoReply reads each SDO reply's sub-index as an ActuatorSettings value. That is how
    /// one reply is routed to the matching setting property.
    /// </summary>
    public class ActuatorCommandsBase< T > : VCG.Commands.SDOCommand< T, VCG.Sdo.ActuatorSettings >, VCG.IVCGActuatorCommands
        where T : VCG.IVCGModule
    {
        /// <summary>
        /// This is the node that hosts the actuator. When its high nibble is 0x30, Send addresses
        /// the actuator by its absolute number and ProcessReply records this actuator's state from
        /// frames sent by other nodes. Otherwise the relative number is used and that recording is
        /// skipped.
        /// </summary>
        private readonly byte _moduleNodeId;
        protected readonly DeviceProperty< VCGActuatorState > _stateProperty;
        /// <summary>
        /// Each entry pairs a caller's callback with the result Send returned. Entries are added in
        /// Send and drained in CompleteCommand, and both sides lock on the list itself.
        /// </summary>
        private readonly List< ValueTuple< DeviceCommandCallback, DeviceCommandResult > > _pendingCallbacksAndResults = new List< ValueTuple< DeviceCommandCallback, DeviceCommandResult > >();
        /// <summary>
        /// Restarted whenever a pending flag is set to true and stopped when one is cleared. It is
        /// used only to log how long an open, close or cycle took.
        /// </summary>
        private readonly Stopwatch _timer = new Stopwatch();
        private bool _closePending;
        protected int _closeTransitionTimeDefault;
        protected NumericPropertyValueValidator _closeTransitionValidator;
        /// <summary>
        /// Holds the last state seen for this actuator in a frame from another node.
        /// CompleteCommand reads it only to decide whether a timed-out open or close actually
        /// reached its end state.
        /// </summary>
        private VCGActuatorState _interceptedState;
        private bool _isConnected;
        private bool _openPending;
        protected int _openStateTimeDefault;
        protected NumericPropertyValueValidator _openStateValidator;
        protected int _openTransitionTimeDefault;
        protected NumericPropertyValueValidator _openTransitionValidator;
        /// <summary>
        /// Built on first use by PropertyNameSuffix and reused after that.
        /// </summary>
        private string _suffix;

        public IList< string > Categories { get; } = new List< string >();

        public ActuatorCommandsBase ( short sdoIndex, int commandKey, T device, byte moduleNodeId ) : base( sdoIndex, commandKey, device )
        {
            _moduleNodeId = moduleNodeId;
            // The three numbers are derived from the SDO index and the module node. All later
            // naming, ordering and frame matching in this class depends on them.
            RelativeModuleActuatorNumber = GetRelativeActuatorNumber( sdoIndex );
            ModuleNumber = GetActuatorModuleNumber( sdoIndex, _moduleNodeId );
            AbsoluteActuatorNumber = GetAbsoluteActuatorNumber( ModuleNumber, RelativeModuleActuatorNumber );
            // The default sort position is the absolute actuator number plus 6. For example,
            // absolute actuator 3 gets order 9 unless SortOrder is set.
            DefaultOrder = AbsoluteActuatorNumber + 6;
            IsConnected = false;
            ReceiverNodeId = 0;
            // Module 0 treats every relative actuator except 1, 2 and 5 as unipolar. Other modules
            // treat relative actuators 5 and above as unipolar. For example, module 0 actuator 3
            // is unipolar, while module 2 actuator 3 is not.
            if ( ModuleNumber == 0 )
            {
                if ( RelativeModuleActuatorNumber != 1 && RelativeModuleActuatorNumber != 2 && RelativeModuleActuatorNumber != 5 )
                {
                    IsUnipolar = true;
                }
            }
            else
            {
                if ( RelativeModuleActuatorNumber > 4 )
                {
                    IsUnipolar = true;
                }
            }


            // For example, module 1 and relative actuator 3 give the name "actuator 1.3". This
            // internal name stays fixed, while DisplayName can be edited.
            Name = $"actuator {ModuleNumber}.{RelativeModuleActuatorNumber}";

            // The pick list is built from IsUnipolar, so the unipolar decision above has to come
            // first.
            ActuatorTypeProperty = RegisterSetting( VCG.Sdo.ActuatorSettings.ActuatorType, nameof( ActuatorType ) + PropertyNameSuffix,
                Resource.ActuatorTypePropertyDescription, Resource.ActuatorType_Description, PropertyGroup,

                validator: null, formatter: new VCG.DeviceProperties.ActuatorTypePickList( IsUnipolar ) );
            // The validator and default given here come from the protected fields as they stand
            // during construction. ReregisterSettings later replaces the validator with the field
            // value, or with a 0–60000 fallback when the field is null.
            OpenTransitionTimeProperty = RegisterSetting( VCG.Sdo.ActuatorSettings.OpenTransitionTime,
                nameof( OpenTransitionTime ) + PropertyNameSuffix, Resource.OpenTransitionTimePropertyDescription,
                Resource.OpenTransitionTime_Description, PropertyGroup,
                advanced: TransitionSettingsIsAdvanced(),
                validator: _openTransitionValidator, units: VCG.DeviceProperties.VCGProperties.Milliseconds, defaultValue: _openTransitionTimeDefault);
            CloseTransitionTimeProperty = RegisterSetting( VCG.Sdo.ActuatorSettings.CloseTransitionTime,
                nameof( CloseTransitionTime ) + PropertyNameSuffix, Resource.CloseTransitionTimePropertyDescription,
                Resource.CloseTransitionTime_Description, PropertyGroup,
                advanced: TransitionSettingsIsAdvanced(),
                validator: _closeTransitionValidator, units: VCG.DeviceProperties.VCGProperties.Milliseconds, defaultValue: _closeTransitionTimeDefault);
            OpenStateTimeProperty = RegisterSetting( VCG.Sdo.ActuatorSettings.OpenStateTime,
                nameof( OpenStateTime ) + PropertyNameSuffix, Resource.OpenStateTimePropertyDescription,
                Resource.OpenStateTime_Description, PropertyGroup,
                advanced: OpenStateIsAdvanced(),
                validator: _openStateValidator, units: VCG.DeviceProperties.VCGProperties.Milliseconds, defaultValue: _openStateTimeDefault);
            LimitSwitchOnCloseProperty = RegisterSetting( VCG.Sdo.ActuatorSettings.LimitSwitchOnClose,
                nameof( LimitSwitchOnClose ) + PropertyNameSuffix, Resource.LimitSwitchOnClosePropertyDescription,
                Resource.LimitSwitchOnClose_Description, PropertyGroup,

                formatter: new BooleanValueFormatter() );
            LimitSwitchOnOpenProperty = RegisterSetting( VCG.Sdo.ActuatorSettings.LimitSwitchOnOpen,
                nameof( LimitSwitchOnOpen ) + PropertyNameSuffix, Resource.LimitSwitchOnOpenPropertyDescription,
                Resource.LimitSwitchOnOpen_Description, PropertyGroup,

                formatter: new BooleanValueFormatter() );
            // The aux display name fills the labels of the three text settings and is the default
            // custom name. RestoreDefaultActuatorName goes through GetDefaultDisplayName instead,
            // which derived classes can override.
            string auxDisplayName = this.GetAuxDisplayName();

            CustomNameProperty = PropertyContainer.RegisterProperty( new DeviceSetting< string >(
                nameof( CustomNameProperty ) + PropertyNameSuffix, string.Format( Resource.ActuatorSettings_Name, auxDisplayName ),
                Resource.ActuatorSettings_NameDescription, PropertyGroup, DeviceCommandResult.Completed,
                DeviceCommandResult.Completed, false, formatter: new TextValueFormatter(), defaultValue: auxDisplayName ) );
            CustomOpenNameProperty = PropertyContainer.RegisterProperty( new DeviceSetting< string >(
                nameof( CustomOpenNameProperty ) + PropertyNameSuffix, string.Format( Resource.ActuatorSettings_OpenStateName, auxDisplayName ),
                Resource.ActuatorSettings_OpenStateNameDescription, PropertyGroup, DeviceCommandResult.Completed,
                DeviceCommandResult.Completed, false, formatter: new TextValueFormatter(), defaultValue: Resource.Open ) );
            CustomCloseNameProperty = PropertyContainer.RegisterProperty( new DeviceSetting< string >( nameof( CustomCloseNameProperty ) + PropertyNameSuffix,
                string.Format( Resource.ActuatorSettings_CloseStateName, auxDisplayName ), Resource.ActuatorSettings_CloseStateNameDescription,
                PropertyGroup, DeviceCommandResult.Completed, DeviceCommandResult.Completed, false, formatter: new TextValueFormatter(),
                defaultValue: Resource.Close ) );
            // The state property is created directly rather than through PropertyContainer. For
            // that reason UnregisterProperties and UnregisterSettings never touch it.
            _stateProperty = new DeviceProperty< VCGActuatorState >( "State", Resources.ActuatorCommands_ActuatorCommands_State, armConfigurable: false,
                defaultValue: VCGActuatorState.Unknown );
            // The predicate ignores its argument and reads State. It is true only while the
            // actuator reports OpenFail or CloseFail.
            AddTimeoutDependency( _stateProperty, state => State == VCGActuatorState.CloseFail || State == VCGActuatorState.OpenFail );
        }

        protected int DefaultOrder { get; }


        /// <summary>
        /// SDO traffic for this actuator goes to the hosting module node, not to the device's own
        /// node.
        /// </summary>
        protected override byte SdoReceiverNodeId => _moduleNodeId;

        protected int? SortOrder { get; set; }

        public void Dispose ()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        #region IVcgActuator
        public event EventHandler< ValueChangedEventArgs< bool > > IsConnectedChanged;

        public DevicePropertyGrouping PropertyGroup { get; protected set; }

        public override bool IsHandler => true;
        public DeviceSetting< int > OpenTransitionTimeProperty { get; }

        public DeviceSetting< int > CloseTransitionTimeProperty { get; }

        public DeviceSetting< int > OpenStateTimeProperty { get; }

        public DeviceSetting< ActuatorType > ActuatorTypeProperty { get; }

        public DeviceSetting< bool > LimitSwitchOnCloseProperty { get; }

        public DeviceSetting< bool > LimitSwitchOnOpenProperty { get; }

        public DeviceSetting< string > CustomNameProperty { get; }
        public DeviceSetting< string > CustomOpenNameProperty { get; }

        public DeviceSetting< string > CustomCloseNameProperty { get; }

        public override string Name { get; }

        /// <summary>
        /// The suffix is an underscore plus the absolute number as two uppercase hex digits. For
        /// example, absolute actuator 10 gives "_0A". It keeps the property names of different
        /// actuators distinct.
        /// </summary>
        public string PropertyNameSuffix => _suffix ?? ( _suffix = $"_{AbsoluteActuatorNumber:X2}" );

        public bool CyclePending { get; protected set; }

        /// <summary>
        /// The setter raises IsConnectedChanged on every assignment, even when the value does not
        /// change. It rebuilds the settings only when the new value is true.
        /// </summary>
        public virtual bool IsConnected
        {
            get => _isConnected;
            protected set
            {
                bool old = _isConnected;
                _isConnected = value;
                if ( value )
                {
                    // Going online unregisters the settings and registers them again under a fresh
                    // property group. Going offline leaves them registered until
                    // InvalidateSettings runs, as InvalidateConnected does.
                    InvalidateSettings();
                }

                IsConnectedChanged?.Invoke( this, new ValueChangedEventArgs< bool >( value, old ) );
            }
        }

        public VCGActuatorState State
        {
            get => _stateProperty.Value;
            private set => _stateProperty.SetValue( value );
        }

        public string DisplayName
        {
            get => CustomNameProperty.Value;
            set => CustomNameProperty.SetValue( value );
        }

        /// <summary>
        /// An explicit SortOrder overrides the derived DefaultOrder. The result also orders the
        /// property group built in ReregisterSettings.
        /// </summary>
        public int Order => SortOrder ?? DefaultOrder;

        public ActuatorRole Role { get; protected set; }

        public ActuatorType ActuatorType
        {
            get => ActuatorTypeProperty.Value;
            protected set => ActuatorTypeProperty.SetValue( value );
        }

        #endregion

        #region IActuator<VCGModule>

        /// <summary>
        /// Through the IActuator interface, Name is the editable display name rather than the fixed
        /// "actuator m.n" name.
        /// </summary>
        string IActuator.Name => DisplayName;
        public event EventHandler< ActuatorStateChangedEventArgs > StateChanged;

        /// <summary>
        /// Setting the flag to true restarts the timer. Clearing it logs the time elapsed since the
        /// restart.
        /// </summary>
        public bool ClosePending
        {
            get => _closePending;
            private set
            {
                _closePending = value;
                InvalidateTimer( value );
            }
        }

        public string CloseVerb
        {
            get => CustomCloseNameProperty.Value;
            set => CustomCloseNameProperty.SetValue( value );
        }

        public bool IsClosed => State == VCGActuatorState.Close;

        public bool IsOpen => State == VCGActuatorState.Open;

        public bool OpenPending
        {
            get => _openPending;
            private set
            {
                _openPending = value;
                InvalidateTimer( value );
            }
        }

        public string OpenVerb
        {
            get => CustomOpenNameProperty.Value;
            set => CustomOpenNameProperty.SetValue( value );
        }

        ActuatorState IActuator.State
        {
            // Only the settled Open and Close states map to a definite generic state. Transitions
            // and both failure states are reported as Unknown.
            get
            {
                switch ( State )
                {
                    case VCGActuatorState.Unknown:
                        return ActuatorState.Unknown;
                    case VCGActuatorState.Close:
                        return ActuatorState.Closed;
                    case VCGActuatorState.Open:
                        return ActuatorState.Open;
                    case VCGActuatorState.Closing:
                        return ActuatorState.Unknown;
                    case VCGActuatorState.Opening:
                        return ActuatorState.Unknown;
                    case VCGActuatorState.OpenFail:
                        return ActuatorState.Unknown;
                    case VCGActuatorState.CloseFail:
                        return ActuatorState.Unknown;
                    // State is cast from a raw byte in ProcessReply, so an undefined value can
                    // reach this point and throw.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public IDeviceCommandResult Close ()
        {
            return Close( null );
        }

        public IDeviceCommandResult Open ()
        {
            return Open( null );
        }

        public IDeviceCommandResult Cycle ()
        {
            return Cycle( null );
        }

        public IDeviceCommandResult Close ( DeviceCommandCallback callback )
        {
            // The pending name labels the command for the base class.
            PendingCommandName = "CLOSE " + DisplayName;
            ClosePending = true;
            // The timeout is the configured close transition plus 500 ms. For example, a 400 ms
            // transition gives a 900 ms timeout.
            Timeout = 500 + CloseTransitionTime;
            return Send( callback, 0x11 );
        }

        public IDeviceCommandResult Cycle ( DeviceCommandCallback callback )
        {
            // A cycle runs one transition, holds for OpenStateTime, and then runs the other
            // transition. For this reason its timeout covers all three times.
            PendingCommandName = $"Cycle {DisplayName} {CycleTime} ms";
            // The first leg goes in the direction away from the current state. Only a fully Open
            // actuator starts by closing, so Unknown or Closing states start with opening.
            // InvalidatePendingCommands hands the cycle over to the other direction later.
            if ( IsOpen )
            {
                ClosePending = true;
            }
            else
            {
                OpenPending = true;
            }

            CyclePending = true;
            // For example, 400 ms open + 0 ms open state + 400 ms close gives CycleTime 800 ms and
            // a 1300 ms timeout.
            Timeout = CycleTime + 500;
            // The open-state time is cast to short and appended as two little-endian bytes after
            // the sub-index and actuator number.
            return Send( callback, 0x12, (short?) OpenStateTime );
        }

        public IDeviceCommandResult Open ( DeviceCommandCallback callback )
        {
            // Opening mirrors Close. It sets its own pending flag, allows the open transition time
            // plus 500 ms, and sends sub-index 0x10.
            PendingCommandName = "OPEN " + DisplayName;
            OpenPending = true;
            Timeout = 500 + OpenTransitionTime;
            return Send( callback, 0x10 );
        }

        /// <summary>
        /// Clears all three flags without completing the command. Clearing an open or close flag
        /// while the timer runs logs the elapsed time.
        /// </summary>
        public void ResetPending ()
        {
            OpenPending = false;
            ClosePending = false;
            CyclePending = false;
        }

        public int ModuleNumber { get; }

        public int AbsoluteActuatorNumber { get; }

        public bool IsUnipolar { get; set; }
        public bool CloseLimitSwitchActive { get; private set; }

        public int CloseTransitionTime => CloseTransitionTimeProperty.Value;

        public bool LimitSwitchOnClose => LimitSwitchOnCloseProperty.Value;

        public bool LimitSwitchOnOpen => LimitSwitchOnOpenProperty.Value;

        public bool OpenLimitSwitchActive { get; private set; }

        public int OpenTransitionTime => OpenTransitionTimeProperty.Value;

        public int RelativeModuleActuatorNumber { get; }

        /// <summary>
        /// Gets the total cycle time. This cycle time is equal to the transition time when opening plus the open state time, plus the transition time
        /// when closing.
        /// </summary>
        /// <value>
        ///     The cycle time.
        /// </value>
        public int CycleTime => OpenTransitionTime + OpenStateTime + CloseTransitionTime;

        public int OpenStateTime => OpenStateTimeProperty.Value;

        /// <inheritdoc />
        public event EventHandler CloseLimitSwitchChanged;

        /// <inheritdoc />
        public event EventHandler OpenLimitSwitchChanged;

        public IDeviceCommandResult Pulse ( int drive, int end, int transitionTime, DeviceCommandCallback callback )
        {
            throw new NotSupportedException();
        }

        public event EventHandler< LimitSwitchTimedOutEventArgs > LimitSwitchTimedOut;

        /// <summary>
        /// OverrideActuatorSettings goes through SetRole, which can swap in the aux validators.
        /// InvalidateSettings then re-registers the settings so those validators take effect.
        /// </summary>
        public virtual void Initialize ()
        {
            OverrideActuatorSettings();
            InvalidateSettings();
        }

        public override void ProcessReply ( CanDataReceivedEventArgs args )
        {
            // The base class gets the first chance at the frame. Anything it marks as handled,
            // such as an SDO reply, is not read as a state frame.
            base.ProcessReply( args );
            if ( args.Handled )
            {
                return;
            }

            if ( args.Data.PacketType != PacketType.TransmitPdo2 )
            {
                return;
            }

            // The sender's high nibble decides the frame layout. 0x30 senders carry state in TPDO2
            // index 0x0a, and 0x40 senders carry it in index 0x01. Frames that match neither are
            // ignored.
            bool isActuatorModule = ( args.Data.Sender & 0xF0 ) == 0x30;
            bool isIoModule = ( args.Data.Sender & 0xF0 ) == 0x40;
            bool validData = ( isActuatorModule && args.Data.Index == 0x0a ) || ( isIoModule && args.Data.Index == 0x01 );
            if ( !validData )
            {
                return;
            }

            // This branch handles state frames from this actuator's own module node.
            if ( args.Data.Sender == _moduleNodeId )
            {
                byte[] data = args.Data.Data;

                // Actuator-module frames carry the module number at byte 1, the actuator number at
                // byte 2, the state at byte 3 and the limit bits at byte 4. Frames from a 0x40
                // sender have no module byte, so everything shifts down by one. The module number
                // then counts as this actuator's own.
                int absModuleNumberOffset = isActuatorModule ? 1 : 0;
                int absActNumberOffset = absModuleNumberOffset + 1;
                int stateOffset = absModuleNumberOffset + 2;
                int actModuleNumber = isActuatorModule ? data[ 1 ] : ModuleNumber;

                byte actNumber = data[ absActNumberOffset ];
                // Several actuators share one module node, so the frame is claimed only when both
                // the module and actuator numbers match.
                if ( actModuleNumber != ModuleNumber || actNumber != RelativeModuleActuatorNumber )
                {
                    return;
                }

                VCGActuatorState state = (VCGActuatorState) data[ stateOffset ];
                // Bit 0 of the byte after the state is the open limit switch, and bit 1 is the
                // close limit switch.
                bool openLimitSwitchActive = Convert.ToBoolean( data[ stateOffset + 1 ].IsBitSet( 0 ) );
                bool closeLimitSwitchActive = Convert.ToBoolean( data[ stateOffset + 1 ].IsBitSet( 1 ) );

                args.Handled = true;

                VCGActuatorState oldState = State;

                bool stateChanged = state != oldState;
                if ( stateChanged )
                {
                    // The state is stored before InvalidatePendingCommands runs, so any command
                    // completion triggered there already sees the new State.
                    State = state;
                }

                //early on should signal that one of the actuators we are waiting on has called back, but don't mark it as complete yet.
                InvalidatePendingCommands( state );
                // Any report other than Unknown counts as proof that the actuator is online. The
                // first such report runs the IsConnected setter and re-registers the settings.
                if ( state != VCGActuatorState.Unknown && !IsConnected )
                {
                    Logger.Debug( Name + "(" + DisplayName + ") is connected" );
                    IsConnected = true;
                }

                // A repeated frame with the same state and the same limit bits stops here. It then
                // causes no validation logging and no events, although pending commands were
                // already checked above.
                if ( !stateChanged &&
                     ( openLimitSwitchActive == OpenLimitSwitchActive && closeLimitSwitchActive == CloseLimitSwitchActive ) )
                {
                    return;
                }


                ValidateStateChange( openLimitSwitchActive, state, closeLimitSwitchActive );

                if ( stateChanged )
                {
                    // Only a change into OpenFail or CloseFail raises a device warning. Repeated
                    // fail reports are filtered out by the stateChanged test.
                    switch ( state )
                    {
                        case VCGActuatorState.OpenFail:
                            Device.NotifyWarningOccurred( new WarningEventArgs(
                                string.Format( Resource.OpenLimitSwitchTimeoutFormat, DisplayName ), Resource.LimitSwitchTimeout,
                                WarningCodes.Failure ) );
                            break;
                        case VCGActuatorState.CloseFail:
                            Device.NotifyWarningOccurred( new WarningEventArgs(
                                string.Format( Resource.CloseLimitSwitchTimeoutFormat, DisplayName ), Resource.LimitSwitchTimeout,
                                WarningCodes.Failure ) );
                            break;
                    }

                    Logger.Info( $"{Name}({DisplayName}) changed from {oldState} to {state}" );

                    // Subscribers get the raw VCG state change first, then the mapped generic
                    // state through StateChanged.
                    RaiseVcgActuatorStateChange( State, oldState );

                    RaiseStateChanged( new ActuatorStateChangedEventArgs( ( (IActuator) this ).State ) );
                }

                // The limit-switch properties are updated after the state events. A handler of
                // those events therefore still sees the old limit-switch values.
                if ( openLimitSwitchActive != OpenLimitSwitchActive )
                {
                    Logger.Info( openLimitSwitchActive ? Name + " open limit switch activated" : Name + " open limit switch deactivated" );
                    OpenLimitSwitchActive = openLimitSwitchActive;
                    RaiseOpenLimitSwitchChanged();
                }

                if ( closeLimitSwitchActive != CloseLimitSwitchActive )
                {
                    Logger.Info( closeLimitSwitchActive ? Name + " close limit switch activated" : Name + " close limit switch deactivated" );
                    CloseLimitSwitchActive = closeLimitSwitchActive;
                    RaiseCloseLimitSwitchChanged();
                }

                return;
            }

            // Other actuator modules' frames are ignored. Only frames from 0x40 senders continue
            // below.
            if ( isActuatorModule )
            {
                return;
            }

            // When this actuator sits on an actuator module, its state can also appear in frames
            // from a 0x40 node. That state is recorded for timeout suppression but is never
            // applied to State.
            bool actuatorModuleNode = ( _moduleNodeId & 0xF0 ) == 0x30;
            if ( actuatorModuleNode )
            {
                ProcessActuatorModuleData( args );
            }
        }

        /// <summary>
        /// This does nothing when the status is already the requested one. Otherwise it updates
        /// IsConnected and rebuilds the settings, which for an offline actuator just unregisters
        /// them.
        /// </summary>
        public virtual void InvalidateConnected ( bool isConnected )
        {
            if ( IsConnected == isConnected )
            {
                return;
            }

            IsConnected = isConnected;

            InvalidateSettings();

            Logger.Debug( $"Updated {DisplayName}({Name}) connection status to: {IsConnected}" );
        }

        public void RestoreDefaultActuatorName ()
        {
            // The display name comes from the overridable GetDefaultDisplayName. The open and
            // close verbs go back to the defaults set in the constructor.
            CustomNameProperty.SetValue( GetDefaultDisplayName() );
            CustomOpenNameProperty.SetValue( CustomOpenNameProperty.DefaultValue );
            CustomCloseNameProperty.SetValue( CustomCloseNameProperty.DefaultValue );
        }

        public virtual void SetRole ( ActuatorRole role )
        {
            // The name is captured before any change so the log line can show both the old and the
            // current display name.
            string name = DisplayName;
            if ( role == ActuatorRole.Aux )
            {
                // Assigning the Aux role only replaces the validator fields and defaults. The new
                // ranges reach the settings the next time ReregisterSettings runs.
                OverrideAuxRangeChecks();
            }

            // A role change is logged only when the old role is not None, so the first assignment
            // is silent.
            if ( Role != role && Role != ActuatorRole.None )
            {
                Logger.Info( $"Changed {Name} role from {Role} ({name}) to {role} ({DisplayName})" );
            }

            Role = role;
        }

        public event EventHandler< ValueChangedEventArgs< VCGActuatorState > > VcgActuatorStateChanged;

        protected override async Task CompleteCommand ( Exception ex, bool synchronous = false )
        {
            // Any failure ends a running cycle. A timeout is still reported as success when the
            // command is pending in one direction and the intercepted state already equals that
            // direction's end state.
            if ( ex != null )
            {
                Logger.Warn( "Aborting cycle command because of failure: " + ex.Message );
                CyclePending = false;
                //handle case where the actuator achieved the desired final state just as the command timed out.
                //we will only get this far if the variables are still pending, but never got an ack, so we need to suppress the exception.
                if ( ( ClosePending && _interceptedState == VCGActuatorState.Close ) ||
                     ( OpenPending && _interceptedState == VCGActuatorState.Open ) )
                {
                    Logger.Warn( "Suppressing actuator command timeout because final state was received from actuator module.", ex );
                    ex = null;
                }
            }

            // Both direction flags are cleared only when the base class still counts a command as
            // pending. Clearing them also logs the elapsed time through InvalidateTimer.
            if ( IsPending )
            {
                ClosePending = false;
                OpenPending = false;
            }

            // Parked callbacks run only after the base completion, so each one sees its result
            // finished.
            await base.CompleteCommand( ex, synchronous );

            lock ( _pendingCallbacksAndResults )
            {
                // Iterating over a copy lets each tuple be removed from the list inside the loop.
                // The callbacks run while the lock is held.
                foreach ( ValueTuple< DeviceCommandCallback, DeviceCommandResult > tuple in _pendingCallbacksAndResults.ToArray() )
                {
                    tuple.Item1( tuple.Item2 );
                    _pendingCallbacksAndResults.Remove( tuple );
                }
            }
        }

        #endregion

        protected virtual void Dispose ( bool disposing )
        {
            // The finalizer path does nothing. Only an explicit Dispose drops the connection and
            // the properties.
            if ( !disposing )
            {
                return;
            }
            // Setting the flag to false raises IsConnectedChanged but does not rebuild the
            // settings.
            IsConnected = false;
            UnregisterProperties();
        }

        /// <summary>
        /// Removes from the container the nine properties the constructor registered. The state
        /// property is not among them.
        /// </summary>
        private void UnregisterProperties ()
        {
            PropertyContainer.UnregisterProperty( OpenStateTimeProperty );
            PropertyContainer.UnregisterProperty( OpenTransitionTimeProperty );
            PropertyContainer.UnregisterProperty( CloseTransitionTimeProperty );
            PropertyContainer.UnregisterProperty( ActuatorTypeProperty );
            PropertyContainer.UnregisterProperty( LimitSwitchOnCloseProperty );
            PropertyContainer.UnregisterProperty( LimitSwitchOnOpenProperty );

            PropertyContainer.UnregisterProperty( CustomNameProperty );
            PropertyContainer.UnregisterProperty( CustomOpenNameProperty );
            PropertyContainer.UnregisterProperty( CustomCloseNameProperty );
        }

        protected virtual string GetDefaultDisplayName ()
        {
            return this.GetAuxDisplayName();
        }

        protected virtual void InvalidateSettings ()
        {
            // The settings are always taken down first, and they are registered again, including
            // the custom name settings, only while the actuator is connected. The result is one
            // fresh group per online actuator and none while it is offline.
            UnregisterSettings();
            if ( !IsConnected )
            {
                return;
            }

            ReregisterSettings( true );
        }

        /// <summary>
        /// Derived classes can mark the open-state setting as advanced. ReregisterSettings reads
        /// this again on every rebuild.
        /// </summary>
        protected virtual bool OpenStateIsAdvanced ()
        {
            return false;
        }

        protected virtual void OverrideActuatorSettings ()
        {
            // This runs SetRole with the current role so its side effects, such as the aux range
            // checks, apply during Initialize.
            SetRole( Role );
        }

        protected virtual void OverrideAuxRangeChecks ()
        {
            // Aux actuators allow transitions from 1 to 30000 ms and an open-state time from 0 to
            // 30000 ms, all in steps of 100. The defaults are 0 ms open state and 400 ms per
            // transition.
            _openTransitionValidator = new NumericPropertyValueValidator( minValue: 1, 30000 ) {IncrementSize = 100};
            _openStateValidator = new NumericPropertyValueValidator( minValue: 0, maxValue: 30000 ) {IncrementSize = 100};
            _closeTransitionValidator = new NumericPropertyValueValidator( minValue: 1, maxValue: 30000 ) {IncrementSize = 100};
            _openStateTimeDefault = 0;
            _openTransitionTimeDefault = 400;
            _closeTransitionTimeDefault = 400;
        }

        protected override void ProcessSdoReply ( CanDataReceivedEventArgs args )
        {
            CanData data = args.Data;

            // The actuator number is taken from the SDO index. A reply for another actuator on the
            // same node is left unhandled for that actuator's instance.
            int actuatorNumber = GetActuatorNumberFromSdoIndex( data.Index, _moduleNodeId );
            if ( actuatorNumber != AbsoluteActuatorNumber )
            {
                return;
            }

            args.Handled = true;

            switch ( (ActuatorSettings) data.SubIndex )
            {
                case ActuatorSettings.ActuatorType:
                    // The setting value arrives as a little-endian Int32. A value that matches no
                    // listed ActuatorType leaves the current type unchanged.
                    switch ( EndianAwareBitConverter.ToInt32( data.Data, 0, Endianness.LittleEndian ) )
                    {
                        case (int) VCG.ActuatorType.None:
                            ActuatorType = VCG.ActuatorType.None;
                            break;
                        case (int) VCG.ActuatorType.Pneumatic:
                            ActuatorType = VCG.ActuatorType.Pneumatic;
                            break;
                        case (int) VCG.ActuatorType.ReversePnuematic:
                            ActuatorType = VCG.ActuatorType.ReversePnuematic;
                            break;
                        case (int) VCG.ActuatorType.Dual:
                            ActuatorType = VCG.ActuatorType.Dual;
                            break;
                        case (int) VCG.ActuatorType.Electromechanical:
                            ActuatorType = VCG.ActuatorType.Electromechanical;
                            break;
                    }

                    break;
                case ActuatorSettings.OpenStateTime:
                    // TrySetValue is used for values read from the device instead of SetValue.
                    OpenStateTimeProperty.TrySetValue( EndianAwareBitConverter.ToInt32( data.Data, 0, Endianness.LittleEndian ) );
                    break;
                case ActuatorSettings.OpenTransitionTime:
                    OpenTransitionTimeProperty.TrySetValue( EndianAwareBitConverter.ToInt32( data.Data, 0, Endianness.LittleEndian ) );
                    break;
                case ActuatorSettings.CloseTransitionTime:
                    CloseTransitionTimeProperty.TrySetValue( EndianAwareBitConverter.ToInt32( data.Data, 0, Endianness.LittleEndian ) );
                    break;
                case ActuatorSettings.LimitSwitchOnClose:
                    // Any value of 1 or more enables the limit switch. 0 or a negative value
                    // disables it.
                    LimitSwitchOnCloseProperty.TrySetValue( EndianAwareBitConverter.ToInt32( data.Data, 0, Endianness.LittleEndian ) >= 1 );
                    break;
                case ActuatorSettings.LimitSwitchOnOpen:
                    LimitSwitchOnOpenProperty.TrySetValue( EndianAwareBitConverter.ToInt32( data.Data, 0, Endianness.LittleEndian ) >= 1 );
                    break;
                default:
                    // An unrecognised sub-index fails the pending command, if one exists. The
                    // reply is still marked as handled.
                    if ( IsPending )
                    {
                        FailCommand( new DeviceCommandException( "Invalid Actuator SDO sub-index" ) );
                    }

                    break;
            }

            if ( !IsPending )
            {
                Logger.WarnFormatted( "Incoming actuator reply had no pending command" );
            }

            // Every reply for this actuator ends with a completion attempt, including replies with
            // an unknown sub-index and replies that arrive with nothing pending.
            CompleteCommand( false );
        }

        protected virtual void RaiseCloseLimitSwitchChanged ()
        {
            CloseLimitSwitchChanged?.Invoke( this, EventArgs.Empty );
        }

        protected virtual void RaiseLimitSwitchTimedOut ( LimitSwitchTimedOutEventArgs e )
        {
            LimitSwitchTimedOut?.Invoke( this, e );
        }


        protected virtual void RaiseOpenLimitSwitchChanged ()
        {
            OpenLimitSwitchChanged?.Invoke( this, EventArgs.Empty );
        }


        protected virtual void RaiseStateChanged ( ActuatorStateChangedEventArgs e )
        {
            StateChanged?.Invoke( this, e );
        }


        protected virtual void RaiseVcgActuatorStateChange ( VCGActuatorState currentState, VCGActuatorState previousState )
        {
            VcgActuatorStateChanged?.Invoke( this, new ValueChangedEventArgs< VCGActuatorState >( currentState, previousState ) );
        }

        protected void ReregisterSettings ( bool includeCustomProps )
        {
            // A new grouping is built on each call. It takes the current Order and DisplayName, so
            // renames and order changes show up after the next rebuild.
            PropertyGroup = new DevicePropertyGrouping( "Actuator", Name, 0, Order )
            {
                CategoryDisplayName = Resource.Actuator,
                GroupDisplayName = DisplayName
            };

            // Each setting is registered only if the container does not already hold it. Calling
            // this twice therefore does not add duplicates.
            if ( !PropertyContainer.HasSetting( OpenStateTimeProperty ) )
            {
                OpenStateTimeProperty.Advanced = OpenStateIsAdvanced();
                PropertyContainer.RegisterSetting( OpenStateTimeProperty, PropertyGroup );
            }

            if ( !PropertyContainer.HasSetting( OpenTransitionTimeProperty ) )
            {
                OpenTransitionTimeProperty.Advanced = TransitionSettingsIsAdvanced();
                PropertyContainer.RegisterSetting( OpenTransitionTimeProperty, PropertyGroup );
            }

            if ( !PropertyContainer.HasSetting( CloseTransitionTimeProperty ) )
            {
                CloseTransitionTimeProperty.Advanced = TransitionSettingsIsAdvanced();
                PropertyContainer.RegisterSetting( CloseTransitionTimeProperty, PropertyGroup );
            }

            if ( !PropertyContainer.HasSetting( ActuatorTypeProperty ) )
            {
                PropertyContainer.RegisterSetting( ActuatorTypeProperty, PropertyGroup );
            }

            if ( !PropertyContainer.HasSetting( LimitSwitchOnCloseProperty ) )
            {
                PropertyContainer.RegisterSetting( LimitSwitchOnCloseProperty, PropertyGroup );
            }

            if ( !PropertyContainer.HasSetting( LimitSwitchOnOpenProperty ) )
            {
                PropertyContainer.RegisterSetting( LimitSwitchOnOpenProperty, PropertyGroup );
            }

            // The validators are applied on every call. The role-specific field wins when it is
            // set; otherwise the fallback allows 0–60000 ms in steps of 100.
            if ( OpenStateTimeProperty != null )
            {
                OpenStateTimeProperty.Validator = _openStateValidator ?? new NumericPropertyValueValidator( 0, 60000 ) {IncrementSize = 100};
            }

            if ( OpenTransitionTimeProperty != null )
            {
                OpenTransitionTimeProperty.Validator = _openTransitionValidator ?? new NumericPropertyValueValidator( 0, 60000 ) {IncrementSize = 100};
            }

            if ( CloseTransitionTimeProperty != null )
            {
                CloseTransitionTimeProperty.Validator = _closeTransitionValidator ?? new NumericPropertyValueValidator( 0, 60000 ) {IncrementSize = 100};
            }

            // Passing false refreshes the timing, type and limit-switch settings but leaves the
            // three custom name settings untouched.
            if ( !includeCustomProps )
            {
                return;
            }


            if ( !PropertyContainer.HasSetting( CustomNameProperty ) )
            {
                PropertyContainer.RegisterSetting( CustomNameProperty, PropertyGroup );
            }

            if ( !PropertyContainer.HasSetting( CustomOpenNameProperty ) )
            {
                PropertyContainer.RegisterSetting( CustomOpenNameProperty, PropertyGroup );
            }

            if ( !PropertyContainer.HasSetting( CustomCloseNameProperty ) )
            {
                PropertyContainer.RegisterSetting( CustomCloseNameProperty, PropertyGroup );
            }
        }

        protected virtual bool TransitionSettingsIsAdvanced ()
        {
            return false;
        }

        protected void UnregisterSettings ()
        {
            // PropertyGroup stays null until the first ReregisterSettings call, so before then
            // there is nothing to unregister.
            if ( PropertyGroup == null )
            {
                return;
            }

            PropertyContainer.UnregisterSetting( OpenStateTimeProperty );
            PropertyContainer.UnregisterSetting( OpenTransitionTimeProperty );
            PropertyContainer.UnregisterSetting( CloseTransitionTimeProperty );
            PropertyContainer.UnregisterSetting( ActuatorTypeProperty );
            PropertyContainer.UnregisterSetting( LimitSwitchOnCloseProperty );
            PropertyContainer.UnregisterSetting( LimitSwitchOnOpenProperty );
            PropertyContainer.UnregisterSetting( CustomNameProperty );
            PropertyContainer.UnregisterSetting( CustomOpenNameProperty );
            PropertyContainer.UnregisterSetting( CustomCloseNameProperty );
        }

        private void InvalidatePendingCommands ( VCGActuatorState state )
        {
            // Frames that arrive while nothing is pending do not affect command completion.
            if ( !OpenPending && !ClosePending && !CyclePending )
            {
                return;
            }

            //if the pending command is to open, we stop waiting when we get an open ack.
            if ( OpenPending )
            {
                // Only the settled Open state clears OpenPending. Opening or failure states keep
                // the command waiting until it completes or times out.
                if ( state == VCGActuatorState.Open )
                {
                    OpenPending = false;
                }

                // A plain open completes here as soon as the actuator reports Open.
                if ( !CyclePending && !OpenPending )
                {
                    CompleteCommand( false );
                    return;
                }

                // While a cycle is pending, the first reply handled in this branch clears
                // CyclePending and sets ClosePending. The command then waits on both direction
                // flags until a later reply clears them.
                if ( CyclePending )
                {
                    ClosePending = true;
                    CyclePending = false;
                }
            }
                //if the pending command is to close, we stop waiting when we get a close ack.
            else if ( ClosePending )
            {
                // The close branch mirrors the open branch. For a cycle it sets OpenPending, so a
                // cycle can start from either direction.
                if ( state == VCGActuatorState.Close )
                {
                    ClosePending = false;
                }

                if ( !CyclePending && !ClosePending )
                {
                    CompleteCommand( false );
                    return;
                }

                if ( CyclePending )
                {
                    OpenPending = true;
                    CyclePending = false;
                }
            }
            else
            {
                // Cycle always sets one direction flag along with CyclePending. Reaching this
                // point means that rule was broken.
                throw new InvalidOperationException( "Cycle pending should not be set without the corresponding open or close pending" );
            }
        }

        /// <summary>
        /// CallerMemberName supplies the name of the property setter that called, such as
        /// OpenPending. That name is used for the log line.
        /// </summary>
        private void InvalidateTimer ( bool value, [CallerMemberName] string name = null )
        {
            if ( value )
            {
                _timer.Restart();
            }
            else
            {
                // The timer stops on the first clear, so clearing several flags in a row logs the
                // duration only once.
                if ( _timer.IsRunning )
                {
                    _timer.Stop();
                    // For example, a call from OpenPending logs "to Open". A null name falls back
                    // to "actuate".
                    Logger.Debug( $"It took {_timer.ElapsedMilliseconds} ms to {name?.Replace( "Pending", string.Empty ) ?? "actuate"} '{DisplayName}' ({Name})" );
                }
            }
        }

        private void ProcessActuatorModuleData ( CanDataReceivedEventArgs args )
        {
            // The module number is the sender's low nibble plus one. For example, sender 0x42
            // means module 3. The actuator number is read from byte 1 and the state from byte 2.
            int moduleNumber = ( args.Data.Sender & 0x0F ) + 1;
            byte number = args.Data.Data[ 1 ];

            if ( moduleNumber != ModuleNumber || number != RelativeModuleActuatorNumber )
            {
                return;
            }

            // Only the recorded state changes here. No events are raised, and State is left as it
            // was.
            _interceptedState = (VCGActuatorState) args.Data.Data[ 2 ];
        }

        private IDeviceCommandResult Send ( DeviceCommandCallback callback, byte pdoSubIndex, short? cycleTime = null )
        {
            bool actuatorModule = ( _moduleNodeId & 0xF0 ) == 0x30;
            // Actuator modules are addressed by absolute actuator number, and other nodes by the
            // number relative to the module.
            int actuatorNumber = actuatorModule ? AbsoluteActuatorNumber : RelativeModuleActuatorNumber;
            List< byte > bytes = new List< byte >
            {
                pdoSubIndex,
                (byte) actuatorNumber
            };

            // Only Cycle passes a time. Open and close frames are just two bytes: the sub-index
            // and the actuator number.
            if ( cycleTime != null )
            {
                bytes.AddRange( EndianAwareBitConverter.GetBytes( cycleTime.Value, Endianness.LittleEndian ) );
            }

            CanData data = CanData.CreateRpdo2Data( bytes.ToArray(), _moduleNodeId );
            DeviceCommandResult result = Send( false, CanCommandType.Unknown, data );
            // A null callback is not stored. The caller then relies on the returned result alone.
            lock ( _pendingCallbacksAndResults )
            {
                if ( callback != null )
                {
                    _pendingCallbacksAndResults.Add( ( callback, result ) );
                }
            }

            return result;
        }

        /// <summary>
        /// This only logs. It reports disagreements between the reported state and the limit-switch
        /// bits or their enabled settings, and the start of a requested movement. It never changes
        /// state or flags.
        /// </summary>
        private void ValidateStateChange ( bool openLimitSwitchActive, VCGActuatorState state, bool closeLimitSwitchActive )
        {
            if ( openLimitSwitchActive && state == VCGActuatorState.Close )
            {
                Logger.WarnFormatted( "Actuator '{0}' limit switch was open but current state was {1}", Name, state );
            }

            if ( closeLimitSwitchActive && state == VCGActuatorState.Open )
            {
                Logger.WarnFormatted( "Actuator '{0}' limit switch was closed but current state was {1}", Name, state );
            }

            if ( openLimitSwitchActive && !LimitSwitchOnOpen )
            {
                Logger.DebugFormatted( "WARN Actuator '{0}' signaled limit switch open, but open limit switch was disabled", Name );
            }

            if ( closeLimitSwitchActive && !LimitSwitchOnClose )
            {
                Logger.DebugFormatted( "WARN Actuator '{0}' signaled limit switch close, but open limit switch was disabled", Name );
            }

            // An enabled switch that is inactive while the state is settled on that side is logged
            // at debug level.
            if ( LimitSwitchOnClose && state == VCGActuatorState.Close && !closeLimitSwitchActive )
            {
                Logger.Debug( "WARN Actuator " + DisplayName + "(" + Name + ") close limit switch is not active but the actuator state is closed" );
            }

            if ( LimitSwitchOnOpen && state == VCGActuatorState.Open && !openLimitSwitchActive )
            {
                Logger.Debug( "WARN Actuator " + DisplayName + "(" + Name + ") open limit switch is not active but the actuator state is open" );
            }

            // Opening and Closing are logged only while the matching command is pending, so
            // movements not requested through this object are not logged here.
            if ( state == VCGActuatorState.Opening && OpenPending )
            {
                Logger.Info( "'" + DisplayName + "'(" + Name + ") is opening" );
            }

            if ( state == VCGActuatorState.Closing && ClosePending )
            {
                Logger.Info( "'" + DisplayName + "'(" + Name + ") is closing" );
            }
        }
    }
}
