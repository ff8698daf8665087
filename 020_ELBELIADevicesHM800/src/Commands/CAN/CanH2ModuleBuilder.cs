/*
 * Builds the H2 analog module as a DSP module at the DSP analog address. The DSP command set,
 * kernel command set and actuator command set all talk to that one address over the shared CAN
 * communication, and are joined by a single DspCommandExecutor. BuildAnalogModule then insists
 * that the module the base builder returns is a DspModule.
 */
using System;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.CAN
{
    /// <summary>Defines a type representing a CAN module builder for H2 modules.</summary>
	public class CanH2ModuleBuilder : CanModuleBuilder
	{
		public CanH2ModuleBuilder(ICanCommunication messageProvider, IDeviceLogger logger) : base(messageProvider, true, logger)
		{
			AdditionalDspActuators = true;
		}

		/// <summary>Gets or sets a Boolean value indicating whether the DSP actuators are extra.</summary>
		public bool AdditionalDspActuators { get; set; }

        protected  ELBELIA.Devices.HM800.Modules.DspModule BuildDspModule(int baseModuleAddress, int number, IDeviceLogger logger, string namePrefix = "{0}")
		{
			// Module numbers count from 1, so number 1 gives the base address itself and number 2
			// gives base plus 1.
			var address = (byte)(baseModuleAddress + number - 1);
			var dspCommands = new CanDspAnalogCommands(address, CanCommunication, logger);
			var kernelCommands = new CANKernelCommands(address, CanCommunication, logger);

			// The default namePrefix "{0}" leaves the resource name unchanged.
			var commander = new DspCommandExecutor(dspCommands, kernelCommands, address, string.Format(namePrefix, Resource.DspAnalogModuleName), logger);

			// The actuator builder takes the executor's module name, so both report under one
			// name.
			var actuatorBuilder = new GateActuatorBuilder(new CanActuatorCommands(address, CanCommunication, logger), address, commander.ModuleName, logger);

			return new DspModule(commander, actuatorBuilder, AdditionalDspActuators, logger);
		}

		public override AnalogModule BuildAnalogModule()
		{
            // The "as" cast yields null for any module that is not a DspModule, which the next
            // check turns into an InvalidOperationException.
            var module = base.BuildAnalogModule() as DspModule;
            if (module == null)
            {
                throw new InvalidOperationException(
                    Properties.Resources.CanH2ModuleBuilder_BuildAnalogModule_The_module_was_not_a_DSP_module_);
            }
            return module;
        }

        protected virtual  ELBELIA.Devices.HM800.Modules.DspModule GetDspAnalogModule()
        {
            // Passes the builder's own Logger, so every command object built for this module
            // shares it.
            return BuildDspModule(HM800ModuleAddresses.DspAnalog, 1, Logger);
        }

        protected override AnalogModule GetAnalogModule()
		{
			return GetDspAnalogModule();
		}

    }
}
