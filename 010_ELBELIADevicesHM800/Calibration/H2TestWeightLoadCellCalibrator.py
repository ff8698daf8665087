# Test weight load cell calibration of an H2's DSP module: the empty cup with the calibration
# weight entered, then the cup with that weight in it; at the end the gauge saves the weight
# settings and the module reads back the load cell coefficient the gauge worked out.
import clr
clr.AddReference("ELBELIA.Devices.HM800")
import System
from ELBELIA.Devices.Commands import CommandHandler
from ELBELIA.Devices.Properties import Resource
from ELBELIA.Devices.HM800.Python import HM800CalibrationModule


class EmptyCupState(CalibrationState):
    def __init__(self, calibrator):
        self.calibrator = calibrator
        self.Message = (System.Environment.NewLine * 2).join(
            [Resource.Cal_EnsureLevelGrainGage, Resource.CAL_H2RemoveWeightFromBucket, Resource.Cal_EnterCalibrationWeight])
        self.TransitionMessage = Resource.Cal_EmptyBucketTransitionMessage
        self.SettingProperties.Add(device.DspModule.GetProperty(DspModule.TestWeightCalibrationWeightPropertyName))
        self.DataProperties.Add(calibrator.proxy.load_cell_property)
        self.DataProperties.Add(calibrator.proxy.s_m_voltage_property)

    CanTransition = property(lambda self: True)

    def Transition(self):
        try:
            self.calibrator.running = True
            self.calibrator.proxy.calibrate_empty()
            return CalibrationStateTransition(WeightedCupState(self.calibrator))
        except System.Exception as e:
            return CalibrationStateTransition(e.Message, e)


class WeightedCupState(CalibrationState):
    def __init__(self, calibrator):
        self.calibrator = calibrator
        self.Message = Resource.CAL_H2TestWeightAddWeight
        self.TransitionMessage = Resource.Cal_GenericTransitionMessage
        self.DataProperties.Add(calibrator.proxy.load_cell_property)
        self.DataProperties.Add(calibrator.proxy.s_m_voltage_property)

    CanTransition = property(lambda self: True)

    def Transition(self):
        try:
            self.calibrator.proxy.calibrate_weighted()
            return CalibrationStateTransition(RemoveWeightState(self.calibrator))
        except System.Exception as e:
            return CalibrationStateTransition(e.Message, e)


class RemoveWeightState(CalibrationState):
    def __init__(self, calibrator):
        self.Message = Resource.Cal_RemoveCalibrationWeight
        self.DataProperties.Add(calibrator.proxy.load_cell_property)
        self.DataProperties.Add(calibrator.proxy.s_m_voltage_property)

    CanTransition = property(lambda self: False)

    def Transition(self):
        return None


class H2TestWeightLoadCellCalibrator(object):
    TareOnCompletion = True

    def __init__(self):
        self.proxy = None
        self.running = False

    def StartCalibration(self):
        self.proxy = HM800CalibrationModule.DspWeightCalibrationProxy(device)
        self.running = False
        return EmptyCupState(self)

    def CancelCalibration(self):
        if self.proxy is None:
            return
        try:
            if self.running:
                self.proxy.abort()
        finally:
            self.release()

    def CompleteCalibration(self):
        try:
            self.proxy.save_weight_settings()
            CommandHandler.ProcessResult(device.DspModule.RetrieveTestWeightSettings(), False, 5000)
        finally:
            self.release()

    def release(self):
        self.proxy.cleanup()
        self.proxy = None
        self.running = False
