using System;
using System.Threading;
using System.Threading.Tasks;
using static ELBELIA.Devices.VCG.VCG;
using ScioCalibration = ELBELIA.Devices.Commands.Scio.Calibration;

namespace ELBELIA.Devices.VCG.Emulator.H3
{
    /// <summary>
    /// The SCiO behind the emulated gateway, as its self-test sees it. Started, it takes the
    /// airlines as removed and runs step 1 under the caps; each stage the host writes then
    /// computes its results, and after stage 5 it aligns and validates on its own. Each result is
    /// sent to the host as the gateway sends it (results first, the value the host waits on last).
    /// A sound sensor passes; <see cref="ReferenceReading"/> set off <see cref="ExpectedReference"/>
    /// fails step 1.
    /// </summary>
    public class EmulatedScio
    {
        private const int StepTime = 300;

        private readonly Action<int, int> _send;
        private int _run;

        /// <param name="send">Sends the entry (index, sub-index) to the host.</param>
        public EmulatedScio(Action<int, int> send)
        {
            _send = send;
        }

        /// <summary>What the sensor reads under the caps in step 1.</summary>
        public int ReferenceReading { get; set; } = ExpectedReference;

        public const int ExpectedReference = 1000;

        /// <summary>The exposure time the sensor settles on for its level (stage 3).</summary>
        public ushort LevelExposureTime { get; set; } = 100;

        public int[] Wavelengths { get; set; } = { 1350, 1450, 1550, 1650, 1750 };

        public ushort ExposureTime { get; set; } = 100;
        public int AlignPeakIntensity1450 { get; private set; }
        public bool ResultCorrectExposureTime { get; private set; }
        public bool ResultDataPresent { get; private set; }
        public bool AirlinesConnected { get; private set; } = true;

        public int Stage { get; private set; }
        public int Step1Result { get; private set; }
        public int Step1Expected { get; private set; }
        public ushort SelfTestExposureTime { get; private set; }
        public int Step2Result { get; private set; }
        public int Step5Result { get; private set; }
        public int BeginAlign { get; private set; }
        public int EndAlign { get; private set; }
        public int Validate { get; private set; }
        public int[] CalibrationWavelengths { get; private set; } = new int[0];

        /// <summary>A self-test command of the gateway's calibration PDO; only the start is known.</summary>
        public bool Command(int command)
        {
            if (command != ScioCalibration.StartSelfTest)
                return false;

            var run = Interlocked.Increment(ref _run);
            Stage = ScioCalibration.StartSelfTest;
            AirlinesConnected = true;
            Later(run, () =>
            {
                AirlinesConnected = false;
                Send(Sdo.ScioSensorIndex, Sdo.ScioSensor.AirlinesConnected);
                Thread.Sleep(3 * StepTime);
                SelfTestExposureTime = ExposureTime;
                Step1Expected = ExpectedReference;
                Step1Result = ReferenceReading;
                Send(Sdo.ScioSelfTestIndex, Sdo.ScioSelfTest.ExposureTime);
                Send(Sdo.ScioSelfTestIndex, Sdo.ScioSelfTest.Step1Expected);
                Send(Sdo.ScioSelfTestIndex, Sdo.ScioSelfTest.Step1Result);
            });
            return true;
        }

        /// <summary>The stage the host wrote.</summary>
        public void SetStage(int stage)
        {
            Stage = stage;
            var run = _run;
            switch (stage)
            {
                case ScioCalibration.SelfTestStep3:
                    Later(run, () =>
                    {
                        ExposureTime = LevelExposureTime;
                        ResultCorrectExposureTime = true;
                        ResultDataPresent = true;
                        Send(Sdo.ScioSensorIndex, Sdo.ScioSensor.ExposureTime);
                        Send(Sdo.ScioSensorIndex, Sdo.ScioSensor.ResultCorrectExposureTime);
                        Send(Sdo.ScioSensorIndex, Sdo.ScioSensor.ResultDataPresent);
                        Step2Result = Stage;
                        Send(Sdo.ScioSelfTestIndex, Sdo.ScioSelfTest.Step2Result);
                    });
                    break;
                case ScioCalibration.SelfTestStep5:
                    Later(run, () =>
                    {
                        CalibrationWavelengths = (int[])Wavelengths.Clone();
                        Send(Sdo.ScioSelfTestIndex, Sdo.ScioSelfTest.CalibrationWavelengthCount);
                        for (var i = 0; i < CalibrationWavelengths.Length; i++)
                            _send(Sdo.ScioCalibrationWavelengthsIndex, i);
                        ResultDataPresent = true;
                        Send(Sdo.ScioSensorIndex, Sdo.ScioSensor.ResultDataPresent);
                        Step5Result = Stage;
                        Send(Sdo.ScioSelfTestIndex, Sdo.ScioSelfTest.Step5Result);

                        // Align and validate follow on the sensor's own.
                        Thread.Sleep(2 * StepTime);
                        Stage = BeginAlign = 7;
                        Send(Sdo.ScioSelfTestIndex, Sdo.ScioSelfTest.BeginAlign);
                        Thread.Sleep(2 * StepTime);
                        AlignPeakIntensity1450 = 41000;
                        Send(Sdo.ScioSensorIndex, Sdo.ScioSensor.AlignPeakIntensity1450);
                        Stage = EndAlign = 8;
                        Send(Sdo.ScioSelfTestIndex, Sdo.ScioSelfTest.EndAlign);
                        Thread.Sleep(2 * StepTime);
                        Stage = 9;
                        Validate = ScioCalibration.SelfTestSuccess;
                        Send(Sdo.ScioSelfTestIndex, Sdo.ScioSelfTest.Validate);
                    });
                    break;
            }
        }

        public int CalibrationWavelengthCount => CalibrationWavelengths.Length;

        private void Send<TSubIndex>(short index, TSubIndex subIndex) where TSubIndex : Enum
        {
            _send(index, Convert.ToInt32(subIndex));
        }

        /// <summary>Runs a stage's work after the stage time, unless the self-test was started again.</summary>
        private void Later(int run, Action work)
        {
            Task.Delay(StepTime).ContinueWith(t =>
            {
                if (run == _run)
                    work();
            });
        }
    }
}
