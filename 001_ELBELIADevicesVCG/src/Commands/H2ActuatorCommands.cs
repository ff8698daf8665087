/*
 * Sets up an actuator's role, display name, timing limits and sort order from its absolute
 * actuator number and the grain gage type. OverrideActuatorSettings maps each number and gage type
 * to a role and passes it to SetRole. SetRole sets the display name, calls one of the private
 * Override*RangeChecks helpers and then stores the role. Those helpers replace the
 * open-transition, open-state and close-transition validators, the default times and the sort
 * order. Developer mode on the device widens most limits, and GetDefaultDisplayName returns the
 * same resource names as SetRole for the roles it names.
 */
using ELBELIA.Devices.DeviceProperties;
using JetBrains.Annotations;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Adds grain-gage-specific role logic on top of ActuatorCommands. The helpers write the base
    /// class's validator and default fields directly, so each role change replaces what the
    /// previous role left there.
    /// </summary>
    public class H2ActuatorCommands : ActuatorCommands
    {
        /// <summary>
        /// Holds the same object given to the base constructor, typed as IH2GrainGage, so that
        /// SetRole and the range helpers can read GrainGageType without a cast.
        /// </summary>
        private readonly IH2GrainGage h2GrainGage;

        /// <summary>
        /// The grain gage device goes to the base constructor and is also stored below. It is
        /// marked NotNull, and no null check is made here.
        /// </summary>
        public H2ActuatorCommands(short sdoIndex, [NotNull] IH2GrainGage grainGageDevice, byte gatewayNodeId) : base(sdoIndex, grainGageDevice, gatewayNodeId)
        {
            this.h2GrainGage = grainGageDevice;
        }

        /// <summary>
        /// Only the roles listed count as essential; Aux, Other and Undefined return
        /// true.
        /// </summary>
        protected override bool IsNonEssentialRole()
        {
            // Reads Role once into a local, so all ten comparisons below test the same value.
            ActuatorRole role = this.Role;
            // These ten roles are exactly the ones that have their own display name in SetRole and
            // GetDefaultDisplayName. A role added to one of those lists likely belongs here too.
            if ((role == ActuatorRole.Isolation || role == ActuatorRole.TopGate ||
                 role == ActuatorRole.BottomGate || role == ActuatorRole.Separator || role == ActuatorRole.Evacuation ||
                 role == ActuatorRole.Diverter || role == ActuatorRole.LeftHopper || role == ActuatorRole.RightHopper ||
                 role == ActuatorRole.RightHopper1 || role == ActuatorRole.Right2Hopper))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each known role sets its display name (for all roles but Undefined, Other and Aux on a
        /// Generic gage) and its range overrides, then jumps to the Other case. That case logs the
        /// change and stores Role. Other itself replaces neither the name nor the validators, so
        /// the previous role's limits stay in effect.
        /// </summary>
        public override void SetRole([NotNull] ActuatorRole role)
        {
            // The base call runs before the old display name is captured. Whatever the base call
            // does to DisplayName is therefore part of the "old" name in the log line below.
            base.SetRole(role);
            // Captured before any case changes DisplayName, so the log can show the name before
            // and after the change.
            string oldDisplayName = this.DisplayName;
            switch (role)
            {
                // Undefined keeps the current display name and applies the wide second-aux limits.
                // Because this helper sets no SortOrder, the sort order stays as it was.
                case ActuatorRole.Undefined:
                    this.OverrideSecondAuxRangeChecks();
                    goto case ActuatorRole.Other;

                case ActuatorRole.TopGate:
                    this.DisplayName = ELBELIA.Devices.Properties.Resource.TopGateActuatorName;
                    this.OverrideTopGateRangeChecks();
                    goto case ActuatorRole.Other;

                case ActuatorRole.BottomGate:
                    this.DisplayName = ELBELIA.Devices.Properties.Resource.BottomGateActuatorName;
                    this.OverrideBottomGateRangeChecks();
                    goto case ActuatorRole.Other;

                case ActuatorRole.Separator:
                    this.DisplayName = ELBELIA.Devices.Properties.Resource.SeparatorActuatorName;
                    this.OverrideSeparatorGateRangeChecks();
                    goto case ActuatorRole.Other;

                case ActuatorRole.Evacuation:
                    this.DisplayName = ELBELIA.Devices.Properties.Resource.EvacuationGateActuatorName;
                    this.OverrideEvacGateRangeChecks();
                    goto case ActuatorRole.Other;

                case ActuatorRole.Isolation:
                    this.DisplayName = ELBELIA.Devices.Properties.Resource.Isolation;
                    this.OverrideAuxRangeChecks();
                    goto case ActuatorRole.Other;

                // On a Generic gage an Aux actuator keeps its current display name. On any other
                // gage type the name comes from GetAuxDisplayName.
                case ActuatorRole.Aux:
                    if (this.h2GrainGage.GrainGageType != GrainGageType.Generic)
                    {
                        this.DisplayName = this.GetAuxDisplayName();
                    }

                    this.OverrideAuxRangeChecks();
                    goto case ActuatorRole.Other;

                case ActuatorRole.Diverter:
                    this.DisplayName = ELBELIA.Devices.Properties.Resource.DiverterActuatorName;
                    this.OverrideDiverterRangeChecks();
                    goto case ActuatorRole.Other;

                case ActuatorRole.LeftHopper:
                    this.DisplayName = ELBELIA.Devices.Properties.Resource.LeftHopperActuatorName;
                    this.OverrideHopperRangeChecks();
                    goto case ActuatorRole.Other;

                case ActuatorRole.RightHopper:
                    this.DisplayName = ELBELIA.Devices.Properties.Resource.RightHopperActuatorName;
                    this.OverrideHopperRangeChecks();
                    goto case ActuatorRole.Other;

                case ActuatorRole.RightHopper1:
                    this.DisplayName = ELBELIA.Devices.Properties.Resource.RightHopper1ActuatorName;
                    this.OverrideHopperRangeChecks();
                    goto case ActuatorRole.Other;

                case ActuatorRole.Right2Hopper:
                    this.DisplayName = ELBELIA.Devices.Properties.Resource.RightHopper2ActuatorName;
                    this.OverrideHopperRangeChecks();
                    goto case ActuatorRole.Other;

                // Any enum value not listed above throws here, before Role is assigned. The
                // display name and limits therefore stay unchanged for that call.
                default:
                    throw new System.ArgumentOutOfRangeException("role", role, null);

                // Shared tail that every other case reaches by goto. The log is skipped when the
                // role is unchanged, or when the actuator still reads as Undefined (for example on
                // first setup).
                case ActuatorRole.Other:
                    // This reads this.Role before the assignment below. With Role = TopGate and
                    // role = Aux, it logs "TopGate (old name) to Aux (new name)".
                    if (this.Role != role && this.Role != ActuatorRole.Undefined)
                    {
                        this.Logger.Info(
                            $"Changed {this.Name} role from {this.Role} ({oldDisplayName}) to {role} ({this.DisplayName})");
                    }

                    // Role is assigned last, so the range helpers called above still see the
                    // earlier Role value if they read it.
                    this.Role = role;
                    break;
            }
        }

        /// <summary>
        /// Picks the role from AbsoluteActuatorNumber, which falls in the groups 1–6, 17–24 and
        /// 33–40, and from grainGageType. Each branch ends in exactly one SetRole call. A gage type
        /// not covered in a branch throws ArgumentOutOfRangeException, and an unknown number logs
        /// an error and falls back to Undefined.
        /// </summary>
        protected override void OverrideActuatorSettings(GrainGageType grainGageType)
        {
            // Clears the sort order before the role is chosen, so no value from the previous role
            // carries over. The gate, hopper and diverter helpers then assign their own SortOrder
            // during SetRole.
            this.SortOrder = null;
            // Only numbers 1 to 6 assign IsConnected. For numbers 17 and up, IsConnected keeps
            // whatever value it already had.
            switch (this.AbsoluteActuatorNumber)
            {
                // Numbers 1 to 4 are always marked connected, whatever the gage type. Example:
                // number 1 on a Classic gage becomes TopGate with sort order 0.
                case 1:
                {
                    this.IsConnected = true;
                    switch (grainGageType)
                    {
                        case GrainGageType.Twin:
                        case GrainGageType.Single:
                        case GrainGageType.Triple:
                            this.SetRole(ActuatorRole.Isolation);
                            return;

                        case GrainGageType.Classic:
                            this.SetRole(ActuatorRole.TopGate);
                            return;

                        case GrainGageType.Stationary:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            return;

                        case GrainGageType.ELWS:
                            this.SetRole(ActuatorRole.BottomGate);
                            return;
                    }

                    // Reached only when grainGageType matches none of the cases above, for example
                    // an enum value cast from an unexpected integer.
                    throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);
                }
                case 2:
                {
                    this.IsConnected = true;
                    switch (grainGageType)
                    {
                        case GrainGageType.Single:
                        case GrainGageType.Triple:
                        case GrainGageType.Twin:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            return;

                        case GrainGageType.Stationary:
                            this.SetRole(ActuatorRole.Evacuation);
                            return;

                        case GrainGageType.Classic:
                            this.SetRole(ActuatorRole.BottomGate);
                            return;

                        case GrainGageType.ELWS:
                            this.SetRole(ActuatorRole.Isolation);
                            return;
                    }

                    throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);
                }
                case 3:
                {
                    this.IsConnected = true;
                    switch (grainGageType)
                    {
                        case GrainGageType.Single:
                        case GrainGageType.Triple:
                        case GrainGageType.Stationary:
                        case GrainGageType.ELWS:
                        case GrainGageType.Twin:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            return;

                        case GrainGageType.Classic:
                            this.SetRole(ActuatorRole.Separator);
                            return;
                    }

                    throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);
                }
                case 4:
                {
                    this.IsConnected = true;
                    switch (grainGageType)
                    {
                        case GrainGageType.Single:
                        case GrainGageType.Triple:
                        case GrainGageType.Stationary:
                        case GrainGageType.ELWS:
                        case GrainGageType.Twin:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            return;

                        case GrainGageType.Classic:
                            this.SetRole(ActuatorRole.Isolation);
                            // Set after SetRole so that it is the final value. Actuator 4 on a
                            // Classic gage thus sorts at 3, the same slot that Evacuation uses.
                            this.SortOrder = 3;
                            return;
                    }

                    throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);
                }
                case 5:
                    // Numbers 5 and 6 count as connected only if the DSP board type read from
                    // system settings is above zero and the gage is not Stationary. Example: board
                    // type 0 gives false for every gage type, and board type 1 on a Twin gage
                    // gives true.
                    this.IsConnected = this.Device.VcgCommands.SystemSettings.DspBoardType.Value > 0 &&
                                       grainGageType != GrainGageType.Stationary;
                    switch (grainGageType)
                    {
                        case GrainGageType.Single:
                        case GrainGageType.Twin:
                        case GrainGageType.Triple:
                        case GrainGageType.Classic:
                        case GrainGageType.ELWS:
                        case GrainGageType.Stationary:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            return;
                    }

                    throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);

                case 6:
                    this.IsConnected = this.Device.VcgCommands.SystemSettings.DspBoardType.Value > 0 &&
                                       grainGageType != GrainGageType.Stationary;
                    if (grainGageType == GrainGageType.Stationary)
                    {
                        this.IsConnected = false;
                    }

                    switch (grainGageType)
                    {
                        case GrainGageType.Single:
                        case GrainGageType.Twin:
                        case GrainGageType.Triple:
                        case GrainGageType.Classic:
                        case GrainGageType.ELWS:
                        case GrainGageType.Stationary:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            return;
                    }

                    throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);

                // Numbers 17 to 20 hold the gate roles only on Single, Triple and Twin gages, in
                // the order top gate, bottom gate, separator, evacuation. On other gage types
                // these numbers become Aux.
                case 17:
                    switch (grainGageType)
                    {
                        case GrainGageType.Single:
                        case GrainGageType.Triple:
                        case GrainGageType.Twin:
                            this.SetRole(ActuatorRole.TopGate);
                            return;

                        case GrainGageType.Classic:
                        case GrainGageType.ELWS:
                        case GrainGageType.Stationary:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            return;
                    }

                    throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);

                case 18:
                    switch (grainGageType)
                    {
                        case GrainGageType.Single:
                        case GrainGageType.Triple:
                        case GrainGageType.Twin:
                            this.SetRole(ActuatorRole.BottomGate);
                            return;

                        case GrainGageType.Classic:
                        case GrainGageType.ELWS:
                        case GrainGageType.Stationary:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            return;
                    }

                    throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);

                case 19:
                    switch (grainGageType)
                    {
                        case GrainGageType.Single:
                        case GrainGageType.Triple:
                        case GrainGageType.Twin:
                            this.SetRole(ActuatorRole.Separator);
                            return;

                        case GrainGageType.Classic:
                        case GrainGageType.ELWS:
                        case GrainGageType.Stationary:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            return;
                    }

                    throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);

                case 20:
                    switch (grainGageType)
                    {
                        case GrainGageType.Single:
                        case GrainGageType.Triple:
                        case GrainGageType.Twin:
                            this.SetRole(ActuatorRole.Evacuation);
                            return;

                        case GrainGageType.Classic:
                        case GrainGageType.ELWS:
                        case GrainGageType.Stationary:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            return;
                    }

                    throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);

                // These numbers become Aux without checking grainGageType, so no gage type value
                // makes them throw.
                case 21:
                case 22:
                case 23:
                case 24:
                    this.SetRole(ActuatorRole.Aux);
                    break;

                case 33:
                    switch (grainGageType)
                    {
                        case GrainGageType.Triple:
                        case GrainGageType.Twin:
                            this.SetRole(ActuatorRole.LeftHopper);
                            return;

                        case GrainGageType.Single:
                        case GrainGageType.Classic:
                        case GrainGageType.Stationary:
                        case GrainGageType.ELWS:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            return;
                    }

                    throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);

                // This branch uses break instead of return, with the same effect. Triple maps to
                // RightHopper1 and Twin to RightHopper, so a Twin gage has no RightHopper1
                // actuator.
                case 34:
                    switch (grainGageType)
                    {
                        case GrainGageType.Triple:
                            this.SetRole(ActuatorRole.RightHopper1);
                            break;

                        case GrainGageType.Twin:
                            this.SetRole(ActuatorRole.RightHopper);
                            break;

                        case GrainGageType.Single:
                        case GrainGageType.Classic:
                        case GrainGageType.Stationary:
                        case GrainGageType.ELWS:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            break;

                        default:
                            throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);
                    }

                    break;

                // Right2Hopper exists only on a Triple gage. Together with 33 and 34, that gives
                // Triple three hopper roles and Twin two.
                case 35:
                    switch (grainGageType)
                    {
                        case GrainGageType.Triple:
                            this.SetRole(ActuatorRole.Right2Hopper);
                            break;

                        case GrainGageType.Single:
                        case GrainGageType.Twin:
                        case GrainGageType.Classic:
                        case GrainGageType.Stationary:
                        case GrainGageType.ELWS:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            break;

                        default:
                            throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);
                    }

                    break;

                // Only a Triple gage gets a diverter, at number 36.
                case 36:
                    switch (grainGageType)
                    {
                        case GrainGageType.Triple:
                            this.SetRole(ActuatorRole.Diverter);
                            break;

                        case GrainGageType.Single:
                        case GrainGageType.Twin:
                        case GrainGageType.Classic:
                        case GrainGageType.Stationary:
                        case GrainGageType.ELWS:
                        case GrainGageType.Generic:
                            this.SetRole(ActuatorRole.Aux);
                            break;

                        default:
                            throw new System.ArgumentOutOfRangeException("grainGageType", grainGageType, null);
                    }

                    break;

                case 37:
                case 38:
                case 39:
                case 40:
                    this.SetRole(ActuatorRole.Aux);
                    break;

                // Any number outside the listed cases lands here. The {0:X2} format prints the
                // number as two hex digits, so 7 appears as 07 and 41 as 29.
                default:
                    base.Logger.ErrorFormatted("Invalid absolute actuator number {0:X2} on actuator {1}",
                        new object[]
                        {
                            this.AbsoluteActuatorNumber,
                            this.Name
                        });
                    // Falls back to Undefined, which applies the wide second-aux limits through
                    // SetRole instead of throwing.
                    this.SetRole(ActuatorRole.Undefined);
                    break;
            }
        }

        /// <summary>
        /// Override valid ranges
        /// </summary>
        private void OverrideDiverterRangeChecks()
        {
            // Diverter limits: developer mode allows 100–5000 for all three timings, and normal
            // mode allows 400–1000 for transitions and 300–600 for the open state, all in steps of
            // 25. The defaults of 400/400/500 fall inside both ranges, and sort order 6 puts the
            // diverter after the hoppers (4).
            if (this.Device.IsDeveloperModeActive)
            {
                _openTransitionValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 25
                };
                _openStateValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 25
                };
                _closeTransitionValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 25
                };
            }
            else
            {
                _openTransitionValidator = new NumericPropertyValueValidator(400, 1000)
                {
                    IncrementSize = 25
                };
                _openStateValidator = new NumericPropertyValueValidator(300, 600)
                {
                    IncrementSize = 25
                };
                _closeTransitionValidator = new NumericPropertyValueValidator(400, 1000)
                {
                    IncrementSize = 25
                };
            }

            _openTransitionTimeDefault = 400;
            _closeTransitionTimeDefault = 400;
            _openStateTimeDefault = 500;
            SortOrder = 6;
        }

        /// <summary>
        /// Override valid ranges
        /// </summary>
        private void OverrideTopGateRangeChecks()
        {
            // Top gate limits: normal mode allows an open transition of 300–600, an open state of
            // 400–800 and a close transition of 400–1600, all in steps of 25. The defaults are
            // 300, 800 and 400, each at or inside its bound, and sort order 0 lists the top gate
            // first.
            if (this.Device.IsDeveloperModeActive)
            {
                _openTransitionValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 25
                };
                _openStateValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 25
                };
                _closeTransitionValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 25
                };
            }
            else
            {
                _openTransitionValidator = new NumericPropertyValueValidator(300, 600)
                {
                    IncrementSize = 25
                };
                _openStateValidator = new NumericPropertyValueValidator(400, 800)
                {
                    IncrementSize = 25
                };
                _closeTransitionValidator = new NumericPropertyValueValidator(400, 1600)
                {
                    IncrementSize = 25
                };
            }

            _openTransitionTimeDefault = 300;
            _closeTransitionTimeDefault = 800;
            _openStateTimeDefault = 400;
            SortOrder = 0;
        }

        /// <summary>
        /// Override valid ranges
        /// </summary>
        private void OverrideBottomGateRangeChecks()
        {
            // Bottom gate limits use steps of 25 for the open transition and 50 for the close
            // transition and open state. Normal mode's open state of 500–2000 holds the default of
            // 1100.
            if (this.Device.IsDeveloperModeActive)
            {
                _openTransitionValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 25
                };
                _closeTransitionValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 50
                };
                _openStateValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 50
                };
            }
            else
            {
                _openTransitionValidator = new NumericPropertyValueValidator(300, 600)
                {
                    IncrementSize = 25
                };
                _closeTransitionValidator = new NumericPropertyValueValidator(300, 1600)
                {
                    IncrementSize = 50
                };
                _openStateValidator = new NumericPropertyValueValidator(500, 2000)
                {
                    IncrementSize = 50
                };
            }

            // Applies in developer mode too, replacing the wider 100–5000 open-state range. An
            // ELWS bottom gate thus always allows an open state of 500–15000 in steps of 50.
            if (h2GrainGage.GrainGageType == GrainGageType.ELWS)
            {
                _openStateValidator = new NumericPropertyValueValidator(500, 15000)
                {
                    IncrementSize = 50
                };
            }

            _openTransitionTimeDefault = 300;
            _closeTransitionTimeDefault = 800;
            _openStateTimeDefault = 1100;
            SortOrder = 1;
        }

        /// <summary>
        /// Override valid ranges
        /// </summary>
        private void OverrideSeparatorGateRangeChecks()
        {
            // Separator limits: normal mode gives the open transition a band only 50 wide
            // (300–350), and the default of 300 sits on its lower bound. The separator is the only
            // role here that swaps the open and close verbs, showing Down for open and Up for
            // close.
            if (this.Device.IsDeveloperModeActive)
            {
                _openTransitionValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 25
                };
                _openStateValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 25
                };
                _closeTransitionValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 25
                };
            }
            else
            {
                _openTransitionValidator = new NumericPropertyValueValidator(300, 350)
                {
                    IncrementSize = 25
                };
                _openStateValidator = new NumericPropertyValueValidator(600, 2000)
                {
                    IncrementSize = 25
                };
                _closeTransitionValidator = new NumericPropertyValueValidator(400, 800)
                {
                    IncrementSize = 25
                };
            }
            _openStateTimeDefault = 600;
            _openTransitionTimeDefault = 300;
            _closeTransitionTimeDefault = 800;
            OpenVerb = ELBELIA.Devices.Properties.Resource.Down;
            CloseVerb = ELBELIA.Devices.Properties.Resource.Up;
            SortOrder = 2;
        }

        /// <summary>
        /// For non-Stationary gages this works like the other gate helpers, with steps of 100 and
        /// an open state of up to 30000 in developer mode or 15000 otherwise. On a Stationary gage
        /// developer mode is ignored, both transitions become 300–15000 with defaults of 1500, and
        /// the open-state validator is left as the earlier role set it.
        /// </summary>
        private void OverrideEvacGateRangeChecks()
        {
            if (this.h2GrainGage.GrainGageType != GrainGageType.Stationary)
            {
                if (this.Device.IsDeveloperModeActive)
                {
                    _openTransitionValidator = new NumericPropertyValueValidator(100, 5000)
                    {
                        IncrementSize = 100
                    };
                    _closeTransitionValidator = new NumericPropertyValueValidator(100, 5000)
                    {
                        IncrementSize = 100
                    };
                    _openStateValidator = new NumericPropertyValueValidator(100, 30000)
                    {
                        IncrementSize = 100
                    };
                }
                else
                {
                    _openTransitionValidator = new NumericPropertyValueValidator(400, 2000)
                        { IncrementSize = 100 };
                    _closeTransitionValidator = new NumericPropertyValueValidator(800, 2000) {IncrementSize = 100};
                    _openStateValidator = new NumericPropertyValueValidator(1000, 15000) {IncrementSize = 100};
                }

                _openTransitionTimeDefault = 400;
                _closeTransitionTimeDefault = 800;
            }
            else
            {
                _openTransitionValidator = new NumericPropertyValueValidator(300, 15000) {IncrementSize = 100};
                _closeTransitionValidator = new NumericPropertyValueValidator(300, 15000) {IncrementSize = 100};
                _openTransitionTimeDefault = 1500;
                _closeTransitionTimeDefault = 1500;
            }

            // Both branches share this open-state default and sort order 3. For Stationary, 1100
            // is checked against whatever open-state validator was already in place.
            _openStateTimeDefault = 1100;
            SortOrder = 3;
        }

        /// <summary>
        /// Override valid ranges
        /// </summary>
        private void OverrideSecondAuxRangeChecks()
        {
            // Used only for Undefined. It has no developer-mode branch and is the only helper that
            // allows an open state of 0, which is also its default. It leaves SortOrder and the
            // display name untouched.
            _openTransitionValidator = new NumericPropertyValueValidator(200, 20000) {IncrementSize = 100};
            _openStateValidator = new NumericPropertyValueValidator(0, 30000) {IncrementSize = 100};
            _closeTransitionValidator = new NumericPropertyValueValidator(200, 20000) {IncrementSize = 100};
            _openStateTimeDefault = 0;
            _openTransitionTimeDefault = 400;
            _closeTransitionTimeDefault = 400;
        }

        /// <summary>
        /// Shared by all four hopper roles, so left and right hoppers get identical limits and the
        /// same sort order 4. Normal mode uses 400–2000 for transitions and 300–2000 for the open
        /// state in steps of 100. The open-transition default of 600 is above the close-transition
        /// default of 400.
        /// </summary>
        private void OverrideHopperRangeChecks()
        {
            if (this.Device.IsDeveloperModeActive)
            {
                _openTransitionValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 100
                };
                _openStateValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 100
                };
                _closeTransitionValidator = new NumericPropertyValueValidator(100, 5000)
                {
                    IncrementSize = 100
                };
            }
            else
            {
                _openTransitionValidator = new NumericPropertyValueValidator(400, 2000)
                {
                    IncrementSize = 100
                };
                _openStateValidator = new NumericPropertyValueValidator(300, 2000)
                {
                    IncrementSize = 100
                };
                _closeTransitionValidator = new NumericPropertyValueValidator(400, 2000)
                {
                    IncrementSize = 100
                };
            }

            _openStateTimeDefault = 400;
            _openTransitionTimeDefault = 600;
            _closeTransitionTimeDefault = 400;
            SortOrder = 4;
        }

        /// <summary>
        /// Returns the same resource strings that SetRole assigns for the ten named roles. Aux,
        /// Other and Undefined fall through to the base implementation, so a new role name must be
        /// added both here and in SetRole.
        /// </summary>
        protected override string GetDefaultDisplayName()
        {
            switch (this.Role)
            {
                case ActuatorRole.TopGate:
                    return ELBELIA.Devices.Properties.Resource.TopGateActuatorName;

                case ActuatorRole.BottomGate:
                    return ELBELIA.Devices.Properties.Resource.BottomGateActuatorName;

                case ActuatorRole.Separator:
                    return ELBELIA.Devices.Properties.Resource.SeparatorActuatorName;

                case ActuatorRole.Evacuation:
                    return ELBELIA.Devices.Properties.Resource.EvacuationGateActuatorName;

                case ActuatorRole.Isolation:
                    return ELBELIA.Devices.Properties.Resource.Isolation;

                case ActuatorRole.Diverter:
                    return ELBELIA.Devices.Properties.Resource.DiverterActuatorName;

                case ActuatorRole.LeftHopper:
                    return ELBELIA.Devices.Properties.Resource.LeftHopperActuatorName;

                case ActuatorRole.RightHopper:
                    return ELBELIA.Devices.Properties.Resource.RightHopperActuatorName;

                case ActuatorRole.RightHopper1:
                    return ELBELIA.Devices.Properties.Resource.RightHopper1ActuatorName;

                case ActuatorRole.Right2Hopper:
                    return ELBELIA.Devices.Properties.Resource.RightHopper2ActuatorName;
            }

            return base.GetDefaultDisplayName();
        }
    }
}
