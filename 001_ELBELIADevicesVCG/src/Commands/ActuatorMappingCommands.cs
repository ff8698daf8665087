/*
 * Keeps the firmware's mapping from each actuator role to a physical actuator number, read from
 * SDO replies, and keeps the actuators' own role assignments in step with it. The constructor
 * registers nine integer settings, one per mapping sub-index, all checked by the same
 * ActuatorNumberValidator. ProcessSdoReply decodes a reply and stores it in the matching setting.
 * It then moves the role onto the named actuator, demoting any previous holder to Aux, and records
 * that this role's mapping has arrived. GetAssignedActuator and GetFirmwareRoleAssignment only
 * answer for roles whose reply has been recorded since construction or the last Reset, so a value
 * sitting in a setting before any reply is never reported.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using static ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class ActuatorMappingCommands : SDOCommand<IVCGDevice, ActuatorMapping>
    {
        /// <summary>
        /// Records which roles have had a mapping reply since construction or the last Reset. Only
        /// true is ever stored, so a role's presence as a key is what matters.
        /// </summary>
        private readonly Dictionary<ActuatorRole, bool> _mappingReceived = new Dictionary<ActuatorRole, bool>(); 

        public ActuatorMappingCommands(IVCGDevice grainGageDevice) : 
            base(0x5102, 0x15, grainGageDevice)
        {
            // Format string with one placeholder; each setting's description fills it with that
            // actuator's display name.
            var actuatorDescription = ELBELIA.Devices.Properties.Resource.ActuatorMappingCommands_ActuatorMappingCommands_Defines_the_actuator_port_assigned_to_control_the__0_;
            // One validator instance serves all nine settings; it declares no fields of its own,
            // so sharing it carries no per-setting state.
            var numberValidator = new ActuatorNumberValidator();
            // Each registration pairs a mapping sub-index with a setting. ProcessSdoReply switches
            // on the same nine sub-indexes to route reply values into these properties, so adding
            // a mapping means touching the constructor, that switch, GetRole and
            // GetAssignedActuator together.
            TopGate = 
                RegisterSetting<int>(ActuatorMapping.Top, "TopGate", ELBELIA.Devices.Properties.Resource.TopGateActuatorName, string.Format(actuatorDescription, ELBELIA.Devices.Properties.Resource.TopGateActuatorName), PropertyGroup, 
                validator: numberValidator);
            BottomGate =
                RegisterSetting<int>(ActuatorMapping.Bottom, "BottomGate", ELBELIA.Devices.Properties.Resource.BottomGateActuatorName, string.Format(actuatorDescription, ELBELIA.Devices.Properties.Resource.BottomGateActuatorName), PropertyGroup, 
                validator: numberValidator);
            Separator =
                RegisterSetting<int>(ActuatorMapping.Separator, "Separator", ELBELIA.Devices.Properties.Resource.SeparatorActuatorName, string.Format(actuatorDescription, ELBELIA.Devices.Properties.Resource.SeparatorActuatorName), PropertyGroup,
                validator: numberValidator);
            Isolation = RegisterSetting<int>(ActuatorMapping.Isolation, "Isolation", ELBELIA.Devices.Properties.Resource.Isolation, string.Format(actuatorDescription, ELBELIA.Devices.Properties.Resource.Isolation), PropertyGroup, 
                validator: numberValidator);
            Left = RegisterSetting<int>(ActuatorMapping.Left, "Left", ELBELIA.Devices.Properties.Resource.LeftHopperActuatorName, string.Format(actuatorDescription, ELBELIA.Devices.Properties.Resource.LeftHopperActuatorName), PropertyGroup, 
                validator: numberValidator);
            Right = RegisterSetting<int>(ActuatorMapping.Right, "Right", ELBELIA.Devices.Properties.Resource.RightHopperActuatorName, string.Format(actuatorDescription, ELBELIA.Devices.Properties.Resource.RightHopperActuatorName), PropertyGroup,
                validator: numberValidator);
            Right2 = RegisterSetting<int>(ActuatorMapping.Right2, "Right2", ELBELIA.Devices.Properties.Resource.RightHopper2ActuatorName, string.Format(actuatorDescription, ELBELIA.Devices.Properties.Resource.RightHopper2ActuatorName), PropertyGroup,
                validator: numberValidator);
            Diverter = RegisterSetting<int>(ActuatorMapping.Diverter, "Diverter", ELBELIA.Devices.Properties.Resource.DiverterActuatorName, string.Format(actuatorDescription, ELBELIA.Devices.Properties.Resource.DiverterActuatorName), PropertyGroup,
                validator: numberValidator);
            Evac = RegisterSetting<int>(ActuatorMapping.Evac, "Evac", ELBELIA.Devices.Properties.Resource.EvacuationGateActuatorName, string.Format(actuatorDescription, ELBELIA.Devices.Properties.Resource.EvacuationGateActuatorName), PropertyGroup,
                validator: numberValidator);
        }

        /// <summary>
        /// Property initializers run before the constructor body, so PropertyGroup already holds
        /// the system settings group when the constructor passes it to every RegisterSetting call.
        /// </summary>
        public DevicePropertyGrouping PropertyGroup { get; } = DeviceProperties.VCGPropertyGroups.SystemSettings;

        public DeviceSetting<int> TopGate { get; }

        public DeviceSetting<int> BottomGate { get; }

        public DeviceSetting<int> Separator { get; }

        public DeviceSetting<int> Isolation { get; }

        public DeviceSetting<int> Left { get; }

        public DeviceSetting<int> Right { get; }

        public DeviceSetting<int> Right2 { get; }

        public DeviceSetting<int> Diverter { get; }

        public DeviceSetting<int> Evac { get; }

        /// <summary>
        /// The reply's sub-index selects the setting and the role. For an unknown sub-index the
        /// switch throws before any role change, bookkeeping or command completion happens.
        /// </summary>
        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            var subIndex = (ActuatorMapping)args.Data.SubIndex;
            // The first four data bytes are read big-endian as an unsigned 32-bit number and cast
            // to int. For example, bytes 00 00 00 11 give actuator 17.
            var value = (int)EndianAwareBitConverter.ToUInt32(args.Data.Data, 0, Endianness.BigEndian);

            switch (subIndex)
            {
                case ActuatorMapping.Top:
                    TopGate.SetValue(value);
                    break;
                case ActuatorMapping.Bottom:
                    BottomGate.SetValue(value);
                    break;
                case ActuatorMapping.Separator:
                    Separator.SetValue(value);
                    break;
                case ActuatorMapping.Isolation:
                    Isolation.SetValue(value);
                    break;
                case ActuatorMapping.Left:
                    Left.SetValue(value);
                    break;
                case ActuatorMapping.Right:
                    Right.SetValue(value);
                    break;
                case ActuatorMapping.Right2:
                    Right2.SetValue(value);
                    break;
                case ActuatorMapping.Diverter:
                    Diverter.SetValue(value);
                    break;
                case ActuatorMapping.Evac:
                    Evac.SetValue(value);
                    break;
                default:
                    // An unrecognised sub-index leaves args unhandled and the command incomplete.
                    throw new ArgumentOutOfRangeException();
            }

            // Reassignment of actuator function, before reassigning need to remove the role from any existing assigned actuator
            // Also know by default already from the firmware there is an assigned actuator
            ActuatorCommands actuator = Device.VcgCommands.ActuatorCommands.Get(value);
            // GetRole accepts exactly the sub-indexes the switch above accepted, so it cannot
            // throw at this point.
            ActuatorRole newRole = GetRole(subIndex);

            // Acts only when an actuator with this number exists and does not already hold the
            // role. For example, if Top reports 17 while actuator 3 holds TopGate, actuator 3
            // becomes Aux and actuator 17 becomes TopGate, so the role moves instead of being held
            // twice.
            if (actuator != null && actuator.Role != newRole)
            {
                // Clear role on existing actuator to prepare to assign it to the current ActuatorRole
                ActuatorCommands currentRoleHolder = Device.VcgCommands.ActuatorCommands.Get(newRole);
                // No actuator may hold the role yet; in that case only the new assignment below is
                // made.
                if (currentRoleHolder != null)
                {
                    Logger.Info($"Removing actuator {currentRoleHolder.Name} from the role {newRole} and assigning it the role of aux");
                    currentRoleHolder.SetRole(ActuatorRole.Aux);
                }

                // Assign role to follow the firmware's knowledge of the ActuatorRole
                Logger.Warn($"Assigning actuator {value:X2}({actuator.Name}) to the role of {subIndex}");
                actuator.SetRole(newRole);
            }
            // The add followed by the assignment leaves the entry true whether or not an earlier
            // reply for the role was seen, so repeated replies are harmless.
            if (!_mappingReceived.ContainsKey(newRole))
            {
                _mappingReceived.Add(newRole, true);
            }
            _mappingReceived[newRole] = true;
            // The reply is marked consumed only after the setting, the roles and the receipt flag
            // are all updated, and only then is the pending command completed.
            args.Handled = true;
            CompleteCommand(false);
        }

        /// <summary>
        /// True only after a reply for this role since the last Reset. Roles that no sub-index maps
        /// to, such as Aux, are never added and always give false.
        /// </summary>
        public bool HasReceivedMappedAssignment(ActuatorRole role)
        {
            return (_mappingReceived.ContainsKey(role) && _mappingReceived[role]);
        }

        /// <summary>
        /// Call first that the assigned value was actually received from the firmware
        /// Otherwise the value may be the built in default assignments in firmware
        /// </summary>
        /// <param name="role"> ActuatorRole to get the assigned number of</param>
        /// <returns> returns null if not received from firmware</returns>
        public int? GetAssignedActuator(ActuatorRole role)
        {
            // Before a reply arrives the setting may still hold its initial value, so null is
            // returned rather than a number the firmware never sent.
            if (!HasReceivedMappedAssignment(role))
            {
                return null;
            }

            // The inverse of GetRole: each role reads back the setting that ProcessSdoReply fills
            // for its sub-index.
            switch (role)
            {
                case ActuatorRole.TopGate:
                    return TopGate.Value;
                case ActuatorRole.BottomGate:
                    return BottomGate.Value;
                case ActuatorRole.Separator:
                    return Separator.Value;
                case ActuatorRole.Evacuation:
                    return Evac.Value;
                case ActuatorRole.Isolation:
                    return Isolation.Value;
                case ActuatorRole.Diverter:
                    return Diverter.Value;
                case ActuatorRole.LeftHopper:
                    return Left.Value;
                case ActuatorRole.RightHopper:
                    return Right.Value;
                case ActuatorRole.Right2Hopper:
                    return Right2.Value;
            }
            return null;
        }

        /// <summary>
        /// Clearing the receipt flags makes every query return null until fresh replies arrive.
        /// This method itself leaves the nine setting values as they are.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _mappingReceived.Clear();
        }

        /// <summary>
        /// Translates sub-index names to role names, for example Top to TopGate, Evac to Evacuation
        /// and Left to LeftHopper.
        /// </summary>
        private ActuatorRole GetRole(ActuatorMapping subIndex)
        {
            switch (subIndex)
            {
                case ActuatorMapping.Top:
                    return ActuatorRole.TopGate;
                case ActuatorMapping.Bottom:
                    return ActuatorRole.BottomGate;
                case ActuatorMapping.Separator:
                    return ActuatorRole.Separator;
                case ActuatorMapping.Isolation:
                    return ActuatorRole.Isolation;
                case ActuatorMapping.Left:
                    return ActuatorRole.LeftHopper;
                case ActuatorMapping.Right:
                    return ActuatorRole.RightHopper;
                case ActuatorMapping.Right2:
                    return ActuatorRole.Right2Hopper;
                case ActuatorMapping.Diverter:
                    return ActuatorRole.Diverter;
                case ActuatorMapping.Evac:
                    return ActuatorRole.Evacuation;
                default:
                    throw new ArgumentOutOfRangeException(nameof(subIndex), subIndex, null);
            }
        }

        /// <summary>
        /// Same lookup as GetFirmwareRoleAssignment, indexed by absolute actuator number.
        /// </summary>
        public ActuatorRole? this[int absoluteActuatorNumber] => GetFirmwareRoleAssignment(absoluteActuatorNumber);

        /// <summary>
        /// Checks roles in a fixed order and returns the first one whose value matches and whose
        /// reply has arrived. If two roles report the same number, the earlier check wins; for
        /// example, TopGate beats BottomGate.
        /// </summary>
        public ActuatorRole? GetFirmwareRoleAssignment(int absoluteActuatorNumber)
        {
            // The receipt check stops a setting's initial value from matching before the firmware
            // has reported it.
            if ((TopGate.Value == absoluteActuatorNumber) && HasReceivedMappedAssignment(ActuatorRole.TopGate))
            {
                return ActuatorRole.TopGate;
            }
            if ((BottomGate.Value == absoluteActuatorNumber) && HasReceivedMappedAssignment(ActuatorRole.BottomGate))
            {
                return ActuatorRole.BottomGate;
            }
            if ((Separator.Value == absoluteActuatorNumber) && HasReceivedMappedAssignment(ActuatorRole.Separator))
            {
                return ActuatorRole.Separator;
            }
            if ((Evac.Value == absoluteActuatorNumber) && HasReceivedMappedAssignment(ActuatorRole.Evacuation))
            {
                return ActuatorRole.Evacuation;
            }
            if ((Right.Value == absoluteActuatorNumber) && HasReceivedMappedAssignment(ActuatorRole.RightHopper))
            {
                return ActuatorRole.RightHopper;
            }
            if ((Right2.Value == absoluteActuatorNumber) && HasReceivedMappedAssignment(ActuatorRole.Right2Hopper))
            {
                return ActuatorRole.Right2Hopper;
            }
            if ((Left.Value == absoluteActuatorNumber) && HasReceivedMappedAssignment(ActuatorRole.LeftHopper))
            {
                return ActuatorRole.LeftHopper;
            }
            if ((Isolation.Value == absoluteActuatorNumber) && HasReceivedMappedAssignment(ActuatorRole.Isolation))
            {
                return ActuatorRole.Isolation;
            }
            return null;
        }
    }
}
