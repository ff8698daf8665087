# Slope and motion calibration of the gauge's analog module: with the grain gage level, the module
# calibrates its accelerometer; completing the calibration stores the accelerometer settings.
import clr
clr.AddReference("ELBELIA.Devices")
clr.AddReference("ELBELIA.Devices.HM800")
import System
from ELBELIA.Devices.DeviceProperties import DevicePropertyFormatter
from ELBELIA.Devices.Properties import Resource
from ELBELIA.Devices.HM800.Python import HM800CalibrationModule


class LevelState(CalibrationState):
    def __init__(self, calibrator):
        self.calibrator = calibrator
        self.Message = Resource.Cal_EnsureLevelGrainGage
        self.TransitionMessage = Resource.Cal_SMTransitionMessage
        self.DataProperties.Add(calibrator.proxy.s_m_voltage_property)

    CanTransition = property(lambda self: True)

    def Transition(self):
        try:
            # The module's 1 G voltage before the step, for the summary.
            old_voltage = self.calibrator.module.SlopeAndMotion1GVoltage
            self.calibrator.running = True
            self.calibrator.proxy.calibrate_accelerometer()
            return CalibrationStateTransition(SummaryState(self.calibrator.proxy.s_m_voltage_property, old_voltage))
        except System.Exception as e:
            return CalibrationStateTransition(e.Message, e)


class SummaryState(CalibrationState):
    def __init__(self, voltage, old_voltage):
        self.Message = Resource.Cal_SMVoltageSummary.format(
            voltage.DisplayName,
            DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(voltage, old_voltage),
            DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(voltage),
            DevicePropertyFormatter.ConvertToDisplayUnitsShort(voltage.DevicePropertyUnits))
        self.DataProperties.Add(voltage)

    CanTransition = property(lambda self: False)

    def Transition(self):
        return None


class SMCalibrator(object):
    TareOnCompletion = True

    def StartCalibration(self):
        self.module = device.AnalogModule
        self.proxy = HM800CalibrationModule.AnalogWeightCalibrationProxy(self.module)
        # Whether a step was sent, so that a cancel aborts the module's calibration.
        self.running = False
        return LevelState(self)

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
