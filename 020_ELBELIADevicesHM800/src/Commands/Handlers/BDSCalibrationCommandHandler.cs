using System;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.Actuators;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Represents a command handler for handing replies to the BDS calibration command.
    /// </summary>
    public class BDSCalibrationCommandHandler : CalibrationReplyCommandHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BDSCalibrationCommandHandler"/> class.
        /// </summary>
        /// <param name="calibrator">
        /// The BDS-based calibrator the handler is being used by.
        /// </param>
        public BDSCalibrationCommandHandler(BDSWeightCalibrator calibrator)
            : base(calibrator)
        {
        }

        /// <summary>
        /// Called and handles any error that was propagated out of the command.
        /// </summary>
        /// <param name="error">
        /// The exception that was thrown by the command.
        /// </param>
        /// <param name="commandFinalizer">The command finalizer used to finalize the commands.</param>
        /// <returns>
        ///	<c>true</c> if the error was handled; otherwise <c>false</c>.
        /// </returns>
        protected override bool HandleErrorInternal(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // An error fails both the abort-zero command and the test weight duration and
            // tolerance command.
            commandFinalizer.Finalize(Command.BDSCalibrationAbortZero, error);
            commandFinalizer.Finalize(Command.BDSSetTestWeightDurationAndTolerance, error);
            return true;
        }

        /// <summary>
        /// Parses the data using the sub-data handler.
        /// </summary>
        /// <param name="unsolicited">
        /// A value indicating whether this is reply data from an unsolicited command.
        /// </param>
        /// <param name="data">
        /// The data that needs to be parsed. The first byte of <paramref name="data"/> will contain the
        /// expected status code.
        /// </param>
        /// <param name="commandFinalizer">The command finalizer used to finalize replies.</param>
        /// <returns>
        /// <c>true</c> if the command reply was handled; otherwise <c>false</c>.
        /// </returns>
        protected override bool ParseDataInternal(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // A null reply is ignored but still reported as handled.
            if (data == null)
                return true;

            // check for error reply
            if (data.Length == 1 || data.Length == 2)
                ParseCalibrationStatus(data, commandFinalizer);
            
            // check calibration abort reply
            if(data.Length == 5)
                ParseDataReply(data);

            return true;
        }

        private void ParseCalibrationStatus(byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // Statuses 1, 2, 4, 6 and 7 complete abort-zero without error. Status 8 fails it,
            // using error code 0 when no code byte is present, and also completes the test weight
            // command. Any other status leaves both pending.
            switch(data[0])
            {
                // handle proposed success
                case 1:
                case 2:
                case 4:
                case 6:
                case 7:
                    commandFinalizer.Finalize(Command.BDSCalibrationAbortZero);
                    break;
                // error - but might have error code
                case 8:
                    if (data.Length == 2)
                    {
                        var errorCode = data[1];
                        commandFinalizer.Finalize(Command.BDSCalibrationAbortZero, GetExceptionForErrorCode(errorCode));
                    }
                    else
                        commandFinalizer.Finalize(Command.BDSCalibrationAbortZero, GetExceptionForErrorCode(0));
                    commandFinalizer.Finalize(Command.BDSSetTestWeightDurationAndTolerance);
                    break;
                default:
                    // wait for more, only one or two statuses are really known
                    break;
            }
        }
    }
}
