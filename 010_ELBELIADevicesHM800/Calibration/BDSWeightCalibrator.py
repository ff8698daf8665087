# Weight calibration of the BDS module's load cell: the module weighs its empty cup (told the
# calibration weight the user enters) and then the cup with that weight in it; completing the
# calibration saves the weight settings.
import clr
clr.AddReference("ELBELIA.Devices.HM800")
import System
from ELBELIA.Devices.HM800.Python import HM800CalibrationModule
from ELBELIA.Devices.Properties import Resource

class EmptyCupState(CalibrationState):
    def __init__(self, calibrator):
        self.calibrator = calibrator
        self.Message = Resource.Cal_EnsureLevelGrainGage + System.Environment.NewLine + System.Environment.NewLine + Resource.Cal_EnterCalibrationWeight
        self.TransitionMessage = Resource.Cal_EmptyBucketTransitionMessage
        self.SettingProperties.Add(device.BDSModule.GetProperty(BDSModule.CalibrationWeightPropertyName))
        self.DataProperties.Add(calibrator.proxy.load_cell_property)

    CanTransition = property(lambda self: True)

    def Transition(self):
        try:
            self.calibrator.run(self.calibrator.proxy.calibrate_empty)
        except System.Exception as error:
            return CalibrationStateTransition(error.Message, error)
        return CalibrationStateTransition(WeightedCupState(self.calibrator))

class WeightedCupState(CalibrationState):
    def __init__(self, calibrator):
        self.calibrator = calibrator
        self.Message = Resource.CAL_H2TestWeightAddWeight
        self.TransitionMessage = Resource.Cal_GenericTransitionMessage
        self.DataProperties.Add(calibrator.proxy.load_cell_property)

    CanTransition = property(lambda self: True)

    def Transition(self):
        try:
            self.calibrator.run(self.calibrator.proxy.calibrate_weighted)
        except System.Exception as error:
            return CalibrationStateTransition(error.Message, error)
        return CalibrationStateTransition(RemoveWeightState())

class RemoveWeightState(CalibrationState):
    def __init__(self):
        self.Message = Resource.Cal_RemoveCalibrationWeight

    CanTransition = property(lambda self: False)

    def Transition(self):
        return None

class BDSWeightCalibrator(object):
    TareOnCompletion = True

    def StartCalibration(self):
        self.proxy = HM800CalibrationModule.BDSWeightCalibrationProxy(device)
        self.running = False
        return EmptyCupState(self)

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
            self.proxy.save_weight_settings()
        finally:
            self.proxy.cleanup()
