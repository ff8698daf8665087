/*
 * Emulates a two-step test-weight load-cell calibration. After the begin-empty command it reports
 * CalibratingEmpty for 500 ms, then EmptyDone. After the begin-weight command it reports
 * CalibratingWeight for 500 ms, then Done. The finish command completes the calibration, and each
 * command is awaited only at its own step.
 */
using System.Threading.Tasks;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
    internal class TestWeightLoadCellCalibrator : Calibrator
    {
        private const byte CommandBeginEmpty = 1;
        private const byte CommandBeginWeight = 2;
        private const byte CommandFinish = 3;

        private const byte StateCalibratingEmpty = 1;
        private const byte StateEmptyDone = 2;
        private const byte StateCalibratingWeight = 3;
        private const byte StateDone = 4;

        public TestWeightLoadCellCalibrator(EmulatedGatewayModule gateway)
            : base(gateway)
        {
        }

        #region Overrides of Calibrator

        protected override void ControlTask()
        {
            WaitCommandOrAbort(CommandBeginEmpty);

            CalibrationState = StateCalibratingEmpty;
            Task.Delay(500).Wait();

            CalibrationState = StateEmptyDone;
            WaitCommandOrAbort(CommandBeginWeight);

            CalibrationState = StateCalibratingWeight;
            Task.Delay(500).Wait();

            CalibrationState = StateDone;
            WaitCommandOrAbort(CommandFinish);

            CompleteCalibration();
        }

        public override CalibrationMode CalibrationMode => CalibrationMode.TestWeight;

        #endregion
    }
}
