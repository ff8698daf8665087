namespace ELBELIA.Devices.VCG.Emulator.H2
{
    /// <summary>
    /// Sequence: wait for Begin, tare, and set the gates. Then stay in the awaiting-sample state,
    /// handling ProcessSample until Finish arrives. An abort command at any wait ends the sequence
    /// through WaitCommandOrAbort.
    /// </summary>
    internal class ChamberCalibrator : Calibrator
    {
        private const byte CommandBegin = 0x01;
        private const byte CommandProcessSample = 0x02;
        private const byte CommandFinish = 0x04;
        private const byte CommandDeleteSample = 0x06;

        private const byte StateBusy = 0x01;
        private const byte StateAwaitingSample = 0x02;
        private const byte StateFinished = 0x04;

        public ChamberCalibrator(EmulatedGatewayModule gateway)
            : base(gateway)
        {
        }

        /// <summary>
        /// Gets the calibration mode.
        /// </summary>
        /// <value>
        /// The calibration mode.
        /// </value>
        public override CalibrationMode CalibrationMode => CalibrationMode.Chamber;

        /// <inheritdoc />
        protected override void ControlTask()
        {
            // Begin calibration when receiving the begin message:
            WaitCommandOrAbort(CommandBegin);

            // When received, enter busy state and then command the gateway to open/close actuators for the process:
            CalibrationState = StateBusy;

            // Tare gateway acquisition devices:
            Gateway.Tare(EmulatedGatewayModule.TareCommand.TareAll);

            // Command gate positions:
            Gateway.TopGate?.Close();
            Gateway.BottomGate?.Close();
            Gateway.Separator?.Close();
            Gateway.EvacuationGate?.Close();
            Gateway.LeftGate?.Open();
            Gateway.RightGate?.Open();
            Gateway.Right2Gate?.Open();
            // The awaiting-sample state is published only after WaitActuations returns, so the
            // first sample prompt follows the gate moves. Gates this gateway lacks are skipped by
            // the null-conditional calls.
            Gateway.WaitActuations();

            var finished = false;
            var counter = 0;

            while (!finished)
            {
                // Enter awaiting sample state:
                CalibrationState = StateAwaitingSample;

                // Block on next command message:
                var inboundCommand = WaitCommandOrAbort();
                var commandByte = inboundCommand[1];
                switch (commandByte)
                {
                    case CommandProcessSample:
                        CalibrationState = StateBusy;

                        // NOTE: counter increment does not control when to exit
                        // the loop, therefore the user could send any number
                        // of samples if the counter is incremented, and desires
                        // to complete the calibration.
                        // Also, if incremented and no more data is sent,
                        // the UI will still update the prompt to send another
                        // sample, giving a chance to finish.
                        Gateway.DataAggregator.Reset();
                        // The counter is cast to byte and wraps, so the 256th sample is numbered
                        // 0.
                        Gateway.DataAggregator.CycleData.Counter = (byte)(++counter);
                        Gateway.RunCalibrationCycle();
                        break;
                    case CommandFinish:
                        CalibrationState = StateFinished;
                        finished = true;
                        break;
                    // A delete request, like an unknown command, changes nothing. The counter is
                    // not decremented, and the loop returns to awaiting a sample.
                    case CommandDeleteSample:
                        break;
                    default :
                        break;
                }
            }

            CompleteCalibration();
            Gateway.DataAggregator.Reset();
        }
    }
}
