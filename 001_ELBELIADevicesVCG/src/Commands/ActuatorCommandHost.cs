using JS.Common;
using JetBrains.Annotations;
using ELBELIA.Devices.Actuators;
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.VCG.Commands
    {
    /// <inheritdoc cref="H2VCGCommand{IVCGDevice}" />
    /// <inheritdoc cref="IActuatorProvider" />
    [PublicAPI]
    public class ActuatorCommandHost: H2VCGCommand<IVCGDevice>, IActuatorProvider,
        IReadOnlyList<IVCGActuator>
        {
        /// <summary>
        /// The commands
        /// </summary>
        protected readonly List<ActuatorCommands> _commands = new List<ActuatorCommands> ();

        /// <summary>
        /// Initializes a new instance of the <see cref="ActuatorCommandHost"/> class. 
        /// </summary>
        /// <param name="registry">The registry.</param>
        /// <param name="gatewayNodeId">The gateway node ID.</param>
        /// <param name="actuatorCommands">The actuator commands.</param>
        public ActuatorCommandHost(VcgDeviceCommands registry, byte gatewayNodeId, IEnumerable<ActuatorCommands> actuatorCommands = null) :
            base(H2VCGCommandKeys.ActuatorModules, registry.Parent)
            {
            ReceiverNodeId = 0; // This is required to catch the echo if required
            var gateActuators = new List<IGateActuator> ();
            if (actuatorCommands == null)
                {
                // The default set covers command indexes 0x5110 through 0x5125 inclusive, which is
                // 22 actuators. Each is registered with the registry, and the registered object is
                // what goes into the actuator list.
                for (short index = 0x5110; index <= 0x5125; index++)
                    {
                    var actuator = new ActuatorCommands (index, H2, gatewayNodeId);
                    _commands.Add (actuator);
                    gateActuators.Add ((IGateActuator) registry.RegisterCommand (actuator));
                    }
                }
            else
                {
                // Supplied commands are used as they are and are not registered here. Each one
                // must also implement IGateActuator, or the cast on the next line fails when the
                // list is filled.
                _commands.AddRange (actuatorCommands);
                gateActuators.AddRange ((IEnumerable<IGateActuator>) actuatorCommands);
                }

            // The list is sorted by Order before it is published, so the indexer and Actuators
            // follow Order rather than the order of creation.
            Sort (gateActuators);
            GateActuators = gateActuators;
            Actuators = gateActuators.Cast<IActuator> ().ToList ();
            ((IEnableable) H2).Enabled += WhenDeviceIsEnabled;
            }

        #pragma warning disable 1591
        /// <summary>
        /// This cast requires the device to implement IScriptedDevice. It is evaluated on each
        /// access.
        /// </summary>
        protected internal IDeviceScriptRunner ScriptRunner => ((IScriptedDevice) H2).ScriptRunner;
        #pragma warning restore 1591

        /// <inheritdoc />
        public IReadOnlyCollection<ActuatorCommands> Commands => _commands;

        /// <summary>
        /// Enabling the device refreshes the actuator names and script variables. Dispose detaches
        /// this handler.
        /// </summary>
        private void WhenDeviceIsEnabled (object sender, EnabledEventArgs e)
            {
            InvalidateActuatorNames ();
            }
        /// <summary>
        /// Detaches from the device's enabled event.
        /// </summary>
        public void Dispose ()
            {
            ((IEnableable) H2).Enabled -= WhenDeviceIsEnabled;
            }

        #region IActuatorCollection Implementation

        /// <inheritdoc />
        public IReadOnlyList<IGateActuator> GateActuators
            {
            get;
            private set;
            }

        /// <inheritdoc />
        public IList <IActuator> Actuators
            {
            get;
            private set;
            }
        #endregion

        #region IReadOnlyList Implementation

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<IVCGActuator> GetEnumerator()
            {
            // Enumeration, Count and the indexer all read the GateActuators snapshot from the
            // last rebuild.
            return GateActuators.Cast<IVCGActuator>().GetEnumerator();
            }
        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Gets the number of elements in the collection.
        /// </summary>
        /// <returns>
        /// The number of elements in the collection.
        /// </returns>
        public int Count => GateActuators.Count;

        /// <summary>
        /// Gets the <see cref="IVCGActuator"/> at the specified index.
        /// </summary>
        /// <returns>
        /// The element at the specified index.
        /// </returns>
        /// <param name="index">The zero-based index of the element to get.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// <paramref name="index" /> is not a valid index in the <see cref="T:System.Collections.Generic.IReadOnlyList`1" />.
        /// </exception>
        public IVCGActuator this [int index] => (IVCGActuator) GateActuators [index];
        #endregion

        #region H2VCGCommand Overrides
        /// <summary>
        /// Sorts the specified actuators.
        /// </summary>
        /// <param name="actuators">The actuators.</param>
        protected static void Sort(List<IGateActuator> actuators)
            {
            // The sort casts every element to ActuatorCommands. A list holding any other
            // IGateActuator throws InvalidCastException.
            actuators?.Sort ((a, b) => ((ActuatorCommands) a).Order.CompareTo (((ActuatorCommands) b).Order));
            }

        /// <summary>
        /// Loads the actuator script variables.
        /// </summary>
        protected virtual void LoadActuatorScriptVariables()
            {
            foreach (var actuator in GateActuators)
                {
                // Actuators without a name get no script variables at all, not even the numeric
                // act aliases.
                if (actuator.Name != null)
                    {
                    ScriptRunner.AddVariable (new ScriptVariable ($"act{actuator.AbsoluteActuatorNumber}", actuator));
                    // This registers a module-relative alias, for example act2_3 for the third
                    // actuator on module 2, next to the absolute act number.
                    ScriptRunner.AddVariable (new ScriptVariable ($"act{actuator.ModuleNumber}_{actuator.RelativeModuleActuatorNumber}", actuator));
                    ScriptRunner.AddVariable (new ScriptVariable (actuator.Name, actuator));
                    ScriptRunner.AddVariable (new ScriptVariable (actuator.Name.ToLowerInvariant (), actuator));
                    // Removing "gate" and trimming lets scripts use a short name, for example
                    // "Gate 3" becomes "3". Two actuators that shorten to the same text share one
                    // variable name.
                    ScriptRunner.AddVariable (new ScriptVariable (actuator.Name.ToLowerInvariant ().Replace ("gate", string.Empty).Trim (), actuator));
                    }
                }
            }

        /// <summary>
        /// Invalidates our local copy of the actuator names.
        /// </summary>
        protected internal virtual void InvalidateActuatorNames()
            {
            // Every actuator is re-initialized for the current grain gage type before the script
            // variables are loaded. The names and numbers used for variables come from that step.
            foreach (var actuatorCommandse in _commands)
                {
                actuatorCommandse.Initialize (H2.GrainGageType);
                }
            // Loading the variables runs again on every enable. Each pass re-adds the same
            // variable names.
            LoadActuatorScriptVariables ();
            H2.NotifySettingsChanged ();
            // GateActuators is always assigned a List in this class, so the cast succeeds and the
            // list is re-sorted. Initialize may have changed each actuator's Order.
            Sort(GateActuators as List<IGateActuator>);
            }

        /// <summary>
        /// Called when the set of actuator modules updates
        /// </summary>
        /// <param name="actuatorModules">The actuator modules list</param>
        protected internal void InvalidatedConnectedModules([NotNull] IReadOnlyCollection<ActuatorModuleStatus> actuatorModules)
            {
            var invalid = false;
            ActuatorModuleStatus status = null;
            foreach (var actuator in _commands)
                {
                var module = actuatorModules.FirstOrDefault(m => m.ModuleNumber == actuator.ModuleNumber);
                // Actuators whose module is missing from the update keep their previous connection
                // state.
                if (module != null)
                    {
                    // Present counts as connected so that actuators stay usable while a module is
                    // still booting. Any other status marks the module's actuators disconnected.
                    var isConnected = module.Status == ModuleStatus.Connected
                                      || module.Status == ModuleStatus.Present; // Allow for the device to still be booting up
                    if (isConnected != actuator.IsConnected)
                        {
                        invalid = true;
                        status = module;
                        }
                    actuator.InvalidateConnected(isConnected);
                    }
                }

            if (invalid)
                {
                // Only the last module whose connection state flipped is logged. If several
                // modules change in one update, the earlier ones go unreported, but every
                // actuator's state is still updated.
                if (status.PreviousStatus == ModuleStatus.Connected && status.Status == ModuleStatus.Timedout)
                    {
                    // A drop from Connected to Timedout disables the whole device, not just the
                    // module. The other two branches only log.
                    Logger.Warn($"Actuator {status.Address:X2} has timed out and must be disconnected. This may have been due to power instability.");
                    var device = H2 as Device;
                    
                    if (device != null)
                        {
                        var reason = string.Format (Resource.HM800_UnexpectedModuleResetFormat, H2.Name + $" (Actuator {status.Address:X2})");
                        var args = new DisabledEventArgs (device, reason, true, false);
                        device.RaiseDeviceDisabled (args);
                        }
                    
                    }
                else if (status.PreviousStatus == ModuleStatus.Timedout && status.Status == ModuleStatus.Connected)
                    {
                    Logger.Warn ($"Actuator {status.Address:X2} has re-connected after being timed out");
                    }
                else
                    {
                    Logger.Info($"Actuator {status.Address:X2} connection status changed when module status changed from {status.PreviousStatus} to {status.Status}");
                    }
                }

            // The public lists are rebuilt even when nothing changed. This keeps GateActuators and
            // Actuators limited to connected actuators in Order sequence.
            InvalidateConnectedActuators();
            }

        internal void InvalidateConnectedActuators()
            {
            // From here on GateActuators holds only connected actuators, while _commands always
            // keeps every actuator. Lookups through Get therefore also find disconnected ones.
            var gateActuators = _commands.Where (a => a.IsConnected).Cast<IGateActuator>().ToList ();
            Sort(gateActuators);
            GateActuators = gateActuators;
            Actuators = gateActuators.Cast<IActuator> ().ToList ();
            }

        /// <summary>
        /// Gets the send data packet.
        /// </summary>
        /// <value>
        /// The send data packet.
        /// </value>
        protected internal override CanData SendData => throw new InvalidOperationException ();

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        protected override CanCommandType Type => CanCommandType.Get;

        /// <inheritdoc />
        public override bool IsHandler => true;

        /// <summary>
        /// Processes the reply from the device.
        /// </summary>
        /// <param name="args">The <see cref="CanDataReceivedEventArgs"/> instance containing the event data.</param>
        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
            {
            if (args.Handled)
                return;
            // Only enumerate replies from senders 0x40 to 0x4F are handled here. The module number
            // is taken from the sender's low nibble plus one, so 0x43 becomes module 4 and the
            // range maps to modules 1 to 16.
            if (args.Data.Sender < (byte) 0x40 || args.Data.Sender > (byte) 0x4F)
                return;
            var device = H2 as VCGDevice;
            if (device == null)
                return;
            if (args.Data.PacketType != PacketType.HM800EnumerateReply)
                return;
            // Marking the reply handled before the lookup stops other handlers from reacting to
            // it, even when the module turns out to be known already.
            args.Handled = true;
            // As a means of splitting the workload up somewhat, the device will use an update to the actuator list as a trigger to enumerate a fake module
            // This should make to update process seem a little less intensive when new modules appear
            var knownModule = device.ActuatorModules?.FirstOrDefault (m => m.Address == args.Data.Sender);
            // An unknown module is reported as Present rather than Connected.
            // InvalidatedConnectedModules treats Present as connected, so its actuators join the
            // list straight away.
            if (knownModule == null)
                device.InvalidatedConnectedModules(new List<ActuatorModuleStatus>() { new ActuatorModuleStatus(args.Data.Sender.GetLowNibble() + 1, args.Data.Sender, ModuleStatus.Present, ModuleStatus.Unknown)});
            }

        #endregion
        /// <summary>
        /// Gets the <see cref="ActuatorCommands"/> with the specified absolute actuator number.
        /// </summary>
        /// <param name="absoluteActuatorNumber">The absolute actuator number.</param>
        /// <returns>The first actuator with the specified number.</returns>
        public ActuatorCommands Get(int absoluteActuatorNumber) => _commands.FirstOrDefault (a => a.AbsoluteActuatorNumber == absoluteActuatorNumber);

        /// <summary>
        /// Gets the <see cref="ActuatorCommands"/> with the specified role.
        /// </summary>
        /// <param name="role">The role.</param>
        /// <returns>The first actuator with the specified role.</returns>
        public ActuatorCommands Get(ActuatorRole role) => _commands.FirstOrDefault(a => a.Role == role);

        /// <summary>
        /// Gets the <see cref="ActuatorCommands"/> with the specified role.
        /// </summary>
        /// <value>
        /// The <see cref="ActuatorCommands"/>.
        /// </value>
        /// <param name="role">The role.</param>
        /// <returns>The first actuator with the specified role.</returns>
        public ActuatorCommands this[ActuatorRole role] => Get (role);
        }
    }
