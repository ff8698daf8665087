/*
 * Emulates the slope-and-motion calibration sequence. After the begin command it reports
 * Calibrating with status 0, then Saving, each for 500 ms, then Finished, and it completes once
 * the end command arrives. The delays block the control task's thread, and each wait goes through
 * WaitCommandOrAbort.
 */
using System.Threading.Tasks;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
    internal class SlopeAndMotionCalibrator : Calibrator
    {
        private const byte CommandBegin = 1;
        private const byte CommandEnd = 2;

        private const byte StateCalibrating = 1;
        private const byte StateSaving = 2;
        private const byte StateFinished = 3;

        public SlopeAndMotionCalibrator(EmulatedGatewayModule gateway)
            : base(gateway)
        {
        }

        #region Overrides of Calibrator

        protected override void ControlTask()
        {
            WaitCommandOrAbort(CommandBegin);

            CalibrationState = StateCalibrating;
            CalibrationStatus = 0;
            Task.Delay(500).Wait();

            CalibrationState = StateSaving;
            Task.Delay(500).Wait();

            CalibrationState = StateFinished;
            WaitCommandOrAbort(CommandEnd);

            CompleteCalibration();
        }

        public override CalibrationMode CalibrationMode => CalibrationMode.SlopeAndMotion;

        #endregion
    }
}
