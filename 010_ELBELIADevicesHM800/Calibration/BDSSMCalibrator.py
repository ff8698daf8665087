# Slope and motion calibration of the BDS module: with the gauge level, the module calibrates its
# accelerometer; completing the calibration saves the accelerometer settings.
import clr
clr.AddReference("ELBELIA.Devices.HM800")
import System
from ELBELIA.Devices.HM800.Python import HM800CalibrationModule
from ELBELIA.Devices.Properties import Resource

class LevelState(CalibrationState):
    def __init__(self, calibrator):
        self.calibrator = calibrator
        self.Message = Resource.Cal_EnsureLevelGrainGage
        self.TransitionMessage = Resource.Cal_SMTransitionMessage
        self.DataProperties.Add(calibrator.proxy.s_m_voltage_property)

    CanTransition = property(lambda self: True)

    def Transition(self):
        # The module's 1 G voltage before the step, for the summary.
        previous = device.BDSModule.SlopeAndMotion1GVoltage
        try:
            self.calibrator.run(self.calibrator.proxy.calibrate_accelerometer)
        except System.Exception as error:
            return CalibrationStateTransition(error.Message, error)
        return CalibrationStateTransition(SummaryState(self.calibrator, previous))

class SummaryState(CalibrationState):
    def __init__(self, calibrator, previous):
        voltage = device.BDSModule.GetProperty(BDSModule.SlopeAndMotion1GVoltagePropertyName)
        self.Message = Resource.Cal_SMVoltageSummary.format(
            voltage.DisplayName,
            voltage.GetConvertedValueAsStringInDisplayUnits(previous),
            voltage.GetConvertedValueAsStringInDisplayUnits(calibrator.proxy.s_m_voltage_property.Value),
            voltage.DevicePropertyUnits.ConvertToDisplayUnitsShort())

    CanTransition = property(lambda self: False)

    def Transition(self):
        return None

class BDSSMCalibrator(object):
    TareOnCompletion = True

    def StartCalibration(self):
        self.proxy = HM800CalibrationModule.BDSWeightCalibrationProxy(device)
        self.running = False
        return LevelState(self)

    def run(self, step):
        self.running = True
        try:
            step()
        finally:
            self.running = False

    def CancelCalibration(self):
        try:
            if self.running:
                self.proxy.abort()
        finally:
            self.proxy.cleanup()

    def CompleteCalibration(self):
        try:
            self.proxy.save_accelerometer_settings()
        finally:
            self.proxy.cleanup()
