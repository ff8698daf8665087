/*
 * Emulates a three-run load-cell calibration: an empty run, then a first and a second weight run.
 * Each run waits for its begin command, reports its Calibrating state for 500 ms, then reports the
 * matching Done state and waits for the next command. The fourth command, finish, completes the
 * calibration. States 1 to 6 advance in step with commands 1 to 4.
 */
using System.Threading.Tasks;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
    internal class WeightLoadCellCalibrator : Calibrator
    {
        private const byte CommandBeginEmpty = 1;
        private const byte CommandBeginFirst = 2;
        private const byte CommandBeginSecond = 3;
        private const byte CommandFinish = 4;

        private const byte StateCalibratingEmpty = 1;
        private const byte StateEmptyDone = 2;
        private const byte StateCalibratingFirst = 3;
        private const byte StateFirstDone = 4;
        private const byte StateCalibratingSecond = 5;
        private const byte StateSecondDone = 6;
        private const byte StateDone = 7;

        public WeightLoadCellCalibrator(EmulatedGatewayModule gateway)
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
            WaitCommandOrAbort(CommandBeginFirst);

            CalibrationState = StateCalibratingFirst;
            Task.Delay(500).Wait();

            CalibrationState = StateFirstDone;
            WaitCommandOrAbort(CommandBeginSecond);

            CalibrationState = StateCalibratingSecond;
            Task.Delay(500).Wait();

            CalibrationState = StateSecondDone;
            WaitCommandOrAbort(CommandFinish);

            // Done is set only after the finish command, just before completion, so SecondDone is
            // the state reported while waiting for finish. This differs from the test-weight
            // calibrator, which reports Done while waiting.
            CalibrationState = StateDone;

            CompleteCalibration();
        }

        public override CalibrationMode CalibrationMode => CalibrationMode.Weight;

        #endregion
    }
}
