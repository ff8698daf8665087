/*
 * Runs DSP tilt calibration retrieve, reset and store commands through a shared
 * DspCommandExecutor, using its CommandProcessor's key locks to keep related calibration commands
 * apart. The constructor registers lock exclusions in three groups: the retrieve pair with 19, the
 * reset pair with 16, and the store pair with 20. Each callback-taking method first tries to lock
 * its own key. If that fails, it builds a result and reports an InvalidOperationException through
 * ProcessImmediateFailure instead of executing. Otherwise, it hands the matching IDspTiltCommands
 * call to DspExecutor.ExecuteCommand. The two parameterless retrieve methods call the tilt
 * commands directly, with no locking or ExecuteCommand.
 */
using System;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Executors
{
    public class DspTiltSettingsCommandExecutor
    {
        readonly IDspTiltCommands _tiltCommands;

        public DspTiltSettingsCommandExecutor(DspCommandExecutor dspExecutor, IDspTiltCommands tiltCommands)
        {
            _tiltCommands = tiltCommands;

            // Both dependencies are required because every command path below uses
            // DspExecutor.CommandProcessor and _tiltCommands.
            if (dspExecutor == null) { throw new ArgumentNullException("dspExecutor"); }
            if (tiltCommands == null) { throw new ArgumentNullException("tiltCommands"); }

            DspExecutor = dspExecutor;

            // The retrieve group takes three registrations, each led by a different one of 19,
            // RetrieveChassisCalibration and RetrieveModuleCalibration, with the other keys
            // following. None of these calls links keys across the retrieve, reset and store
            // groups.
            DspExecutor.CommandProcessor.RegisterLockExclusion(
                19,
                DspTiltSettingsCommands.RetrieveChassisCalibration,
                DspTiltSettingsCommands.RetrieveModuleCalibration);
            DspExecutor.CommandProcessor.RegisterLockExclusion(
                DspTiltSettingsCommands.RetrieveModuleCalibration,
                19,
                DspTiltSettingsCommands.RetrieveChassisCalibration,
                DspTiltSettingsCommands.RetrieveModuleCalibration);
            DspExecutor.CommandProcessor.RegisterLockExclusion(
                DspTiltSettingsCommands.RetrieveChassisCalibration,
                19,
                DspTiltSettingsCommands.RetrieveModuleCalibration,
                DspTiltSettingsCommands.RetrieveChassisCalibration);

            // The reset group repeats the same three-registration pattern with 16 and the two
            // reset keys. Its third call lists ResetChassisCalibration before 16, an order that
            // differs from the retrieve group.
            DspExecutor.CommandProcessor.RegisterLockExclusion(
                16,
                DspTiltSettingsCommands.ResetChassisCalibration,
                DspTiltSettingsCommands.ResetModuleCalibration);
            DspExecutor.CommandProcessor.RegisterLockExclusion(
                DspTiltSettingsCommands.ResetChassisCalibration,
                16,
                DspTiltSettingsCommands.ResetModuleCalibration,
                DspTiltSettingsCommands.ResetChassisCalibration);
            DspExecutor.CommandProcessor.RegisterLockExclusion(
                DspTiltSettingsCommands.ResetModuleCalibration,
                DspTiltSettingsCommands.ResetChassisCalibration,
                16,
                DspTiltSettingsCommands.ResetModuleCalibration);

            // The store group repeats the pattern with 20 and the two store keys, in the same
            // order as the reset group.
            DspExecutor.CommandProcessor.RegisterLockExclusion(
                20,
                DspTiltSettingsCommands.StoreChassisCalibration,
                DspTiltSettingsCommands.StoreModuleCalibration);
            DspExecutor.CommandProcessor.RegisterLockExclusion(
                DspTiltSettingsCommands.StoreChassisCalibration,
                20,
                DspTiltSettingsCommands.StoreModuleCalibration,
                DspTiltSettingsCommands.StoreChassisCalibration);
            DspExecutor.CommandProcessor.RegisterLockExclusion(
                DspTiltSettingsCommands.StoreModuleCalibration,
                DspTiltSettingsCommands.StoreChassisCalibration,
                20,
                DspTiltSettingsCommands.StoreModuleCalibration);
        }

        /// <summary>
        /// The shared executor. Its CommandProcessor holds the key locks, and its InDiagnosticMode
        /// sets the immediate-failure flags.
        /// </summary>
        public DspCommandExecutor DspExecutor { get; private set; }

        /// <summary>
        /// Calls the tilt command immediately and returns its execution state, bypassing TryLockKey
        /// and ExecuteCommand entirely.
        /// </summary>
        internal CommandExecutionState RetrieveChassisCalibration()
        {
            return _tiltCommands.RetrieveChassisCalibration();
        }

        internal CommandExecutionState RetrieveModuleCalibration()
        {
            return _tiltCommands.RetrieveModuleCalibration();
        }

        internal virtual IDeviceCommandResult RetrieveChassisCalibration(DeviceCommandCallback callback)
        {
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;
            int _key;
            // A failed lock means an excluded or identical key is already held. The command is
            // then answered with an immediate failure and never sent.
            if (!DspExecutor.CommandProcessor.TryLockKey(DspTiltSettingsCommands.RetrieveChassisCalibration, out _key))
            {
                // Every lock failure in the retrieve and reset methods reports the same
                // SettingsResetInProcessErrorMessage, whichever command holds the conflicting key.
                exception = new InvalidOperationException(Devices.Properties.Resource.SettingsResetInProcessErrorMessage);
                result = new DeviceCommandResult(DspTiltSettingsCommands.RetrieveChassisCalibration);
            }

            if (exception != null)
            {
                // Both trailing flags are true outside diagnostic mode and false inside it,
                // matching how the other executors call ProcessImmediateFailure.
                DspExecutor.CommandProcessor.ProcessImmediateFailure(DspTiltSettingsCommands.RetrieveChassisCalibration, result, callback, exception, !DspExecutor.InDiagnosticMode, !DspExecutor.InDiagnosticMode);

                return result;
            }

            // The tilt method group is passed as the delegate, so ExecuteCommand decides when it
            // runs.
            var execution = DspExecutor.ExecuteCommand(DspTiltSettingsCommands.RetrieveChassisCalibration, callback, _tiltCommands.RetrieveChassisCalibration);
            // Only this method overwrites CommandKey on the returned result; the other methods
            // return the ExecuteCommand result as is. A null or non-DeviceCommandResult value
            // fails the type test and is returned unchanged.
            if (execution is DeviceCommandResult)
            {
                (execution as DeviceCommandResult).CommandKey = DspTiltSettingsCommands.RetrieveChassisCalibration;
            }

            return execution;
        }

        /// <summary>
        /// This follows the same lock-then-execute path as the chassis retrieve, but without the
        /// CommandKey overwrite.
        /// </summary>
        internal virtual IDeviceCommandResult RetrieveModuleCalibration(DeviceCommandCallback callback)
        {
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;
            int _key;
            if (!DspExecutor.CommandProcessor.TryLockKey(DspTiltSettingsCommands.RetrieveModuleCalibration, out _key))
            {
                exception = new InvalidOperationException(Devices.Properties.Resource.SettingsResetInProcessErrorMessage);
                result = new DeviceCommandResult(DspTiltSettingsCommands.RetrieveModuleCalibration);
            }

            if (exception != null)
            {
                DspExecutor.CommandProcessor.ProcessImmediateFailure(DspTiltSettingsCommands.RetrieveModuleCalibration, result, callback, exception, !DspExecutor.InDiagnosticMode, !DspExecutor.InDiagnosticMode);

                return result;
            }
            return DspExecutor.ExecuteCommand(DspTiltSettingsCommands.RetrieveModuleCalibration, callback, _tiltCommands.RetrieveModuleCalibration);
        }

        internal IDeviceCommandResult ResetChassisCalibration(GrainGageSystem grainGageSystem, DeviceCommandCallback callback)
        {
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;
            int _key;
            if (!DspExecutor.CommandProcessor.TryLockKey(DspTiltSettingsCommands.ResetChassisCalibration, out _key))
            {
                exception = new InvalidOperationException(Devices.Properties.Resource.SettingsResetInProcessErrorMessage);
                result = new DeviceCommandResult(DspTiltSettingsCommands.ResetChassisCalibration);
            }

            if (exception != null)
            {
                DspExecutor.CommandProcessor.ProcessImmediateFailure(DspTiltSettingsCommands.ResetChassisCalibration, result, callback, exception, !DspExecutor.InDiagnosticMode, !DspExecutor.InDiagnosticMode);

                return result;
            }

            // The lambda captures grainGageSystem, so the reset call happens only when
            // ExecuteCommand invokes the delegate, not here.
            return DspExecutor.ExecuteCommand(DspTiltSettingsCommands.ResetChassisCalibration, callback, () => { return _tiltCommands.ResetChassisCalibration(grainGageSystem); });
        }

        internal IDeviceCommandResult ResetModuleCalibration(GrainGageSystem grainGageSystem, DeviceCommandCallback callback)
        {
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;
            int _key;
            if (!DspExecutor.CommandProcessor.TryLockKey(DspTiltSettingsCommands.ResetModuleCalibration, out _key))
            {
                exception = new InvalidOperationException(Devices.Properties.Resource.SettingsResetInProcessErrorMessage);
                result = new DeviceCommandResult(DspTiltSettingsCommands.ResetModuleCalibration);
            }

            if (exception != null)
            {
                DspExecutor.CommandProcessor.ProcessImmediateFailure(DspTiltSettingsCommands.ResetModuleCalibration, result, callback, exception, !DspExecutor.InDiagnosticMode, !DspExecutor.InDiagnosticMode);

                return result;
            }
            return DspExecutor.ExecuteCommand(DspTiltSettingsCommands.ResetModuleCalibration, callback, () => { return _tiltCommands.ResetModuleCalibration(grainGageSystem); });
        }

        /// <summary>
        /// The two StoreSettings overloads are chosen at compile time by coefficient type: module
        /// coefficients lock and run StoreModuleCalibration. A lock failure reports
        /// StoreSettingsMultipleTryErrorMessage.
        /// </summary>
        internal IDeviceCommandResult StoreSettings(ModuleCalibrationCoefficients coefficients, DeviceCommandCallback callback)
        {
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;
            int _key;
            if (!DspExecutor.CommandProcessor.TryLockKey(DspTiltSettingsCommands.StoreModuleCalibration, out _key))
            {
                exception = new InvalidOperationException(Devices.Properties.Resource.StoreSettingsMultipleTryErrorMessage);
                result = new DeviceCommandResult(DspTiltSettingsCommands.StoreModuleCalibration);
            }

            if (exception != null)
            {
                DspExecutor.CommandProcessor.ProcessImmediateFailure(DspTiltSettingsCommands.StoreModuleCalibration, result, callback, exception, !DspExecutor.InDiagnosticMode, !DspExecutor.InDiagnosticMode);

                return result;
            }

            return DspExecutor.ExecuteCommand(DspTiltSettingsCommands.StoreModuleCalibration, callback, () => { return _tiltCommands.StoreModuleCalibration(coefficients); });
        }

        /// <summary>
        /// Chassis coefficients lock and run StoreChassisCalibration, and report the same
        /// multiple-try message on a lock failure.
        /// </summary>
        internal IDeviceCommandResult StoreSettings(ChassisCalibrationCoefficients coefficients, DeviceCommandCallback callback)
        {
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;
            int _key;
            if (!DspExecutor.CommandProcessor.TryLockKey(DspTiltSettingsCommands.StoreChassisCalibration, out _key))
            {
                exception = new InvalidOperationException(Devices.Properties.Resource.StoreSettingsMultipleTryErrorMessage);
                result = new DeviceCommandResult(DspTiltSettingsCommands.StoreChassisCalibration);
            }

            if (exception != null)
            {
                DspExecutor.CommandProcessor.ProcessImmediateFailure(DspTiltSettingsCommands.StoreChassisCalibration, result, callback, exception, !DspExecutor.InDiagnosticMode, !DspExecutor.InDiagnosticMode);

                return result;
            }
            return DspExecutor.ExecuteCommand(DspTiltSettingsCommands.StoreChassisCalibration, callback, () => { return _tiltCommands.StoreChassisCalibration(coefficients); });
        }
    }
}
