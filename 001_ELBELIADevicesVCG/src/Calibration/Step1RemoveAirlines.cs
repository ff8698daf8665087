using System;
using System.Threading;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG.Calibration
{
    /// <summary>
    /// State that instructs the user to remove the airlines, turn the flow off and place the caps on the body of the
    /// SCiO spectrometer.  See remarks.
    /// </summary>
    /// <remarks>
    /// On Transition, this class sends the self-test start command and creates the
    /// <see cref="ScioAirlineMonitor" />.  Failures are returned as a failed transition.
    /// </remarks>
    public class Step1RemoveAirlines : ScioCalibrationState
    {
        private ScioAirlineMonitor _monitor;

        public Step1RemoveAirlines(ScioCalibrationState previous)
            : base(previous)
        {
            Message = Resources.SCiOSelfTest_RemoveAirlinesMessage;
        }

        public override CalibrationStateTransition Transition()
        {
            try
            {
                // The argument 0 goes to the device as-is.
                var result = H3.Commands.Calibration.Send(Devices.Commands.Scio.Calibration.StartSelfTest, 0);
                
                if (CommandHandler.WaitOnResult(result, true, 5000) != CommandHandlerWaitResult.None ||!result.CompletedSuccessfully)
                {
                    var exception = result.Exception ?? new TimeoutException("Timeout waiting for SCiO sensor reset");
                    return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Start_self_test_failed___0_, exception);
                }
                
                _monitor = new ScioAirlineMonitor(this);
                _monitor.AirlinesRemoved += OnAirlinesRemoved;

                // A null transition keeps the wizard on this step until OnAirlinesRemoved triggers
                // the next one.
                return null;
            }
            catch (Exception ex)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Failed_to_transition___0_, ex);
            }
        }

        private void OnAirlinesRemoved(object sender, EventArgs eventArgs)
        {
            // Marshalled to the dispatcher so the handler is removed and the state changes on the
            // UI thread; unhooking first stops a repeated event from triggering twice.
            H3.Dispatcher.Invoke(delegate
            {
                _monitor.AirlinesRemoved -= OnAirlinesRemoved;
                _monitor = null;
                TriggerStateTransition(new Step2ShortenExposure(this));
            });
        }
    }
}
