# Bucket weight calibration of the gauge's analog module, three load cells: the calibration weight
# the user enters (or keeps) is stored to the module, then the module calibrates the empty bucket
# and the weight on the first, second and third side; completing the calibration stores the
# weight settings. H2WeightCalibrator.py and WeighPanCalibrator.py import it, with their own sides
# and load cells, and hand it their device.
import clr
clr.AddReference("ELBELIA.Devices")
clr.AddReference("ELBELIA.Devices.HM800")
import System
from ELBELIA.Devices.Calibration import CalibrationState, CalibrationStateTransition
from ELBELIA.Devices.Commands import CommandHandler
from ELBELIA.Devices.Properties import Resource
from ELBELIA.Devices.HM800.Modules import AnalogModule
from ELBELIA.Devices.HM800.Python import HM800CalibrationModule


class WeightState(CalibrationState):
    # The calibrator's step at index: the user readies the bucket as Message says, Transition runs
    # the step.
    def __init__(self, calibrator, index):
        self.calibrator = calibrator
        self.index = index
        self.Message, self.TransitionMessage, self.step = calibrator.steps[index]
        if index == 0:
            self.SettingProperties.Add(calibrator.module.GetProperty(AnalogModule.CalibrationWeightPropertyName))
        else:
            for load_cell in calibrator.load_cells:
                self.DataProperties.Add(load_cell)

    CanTransition = property(lambda self: True)

    def Transition(self):
        try:
            if self.index > 0:
                self.calibrator.running = True
            self.step()
            if self.index + 1 < len(self.calibrator.steps):
                return CalibrationStateTransition(WeightState(self.calibrator, self.index + 1))
            return CalibrationStateTransition(RemoveWeightState(self.calibrator))
        except System.Exception as e:
            return CalibrationStateTransition(e.Message, e)


class RemoveWeightState(CalibrationState):
    def __init__(self, calibrator):
        self.Message = Resource.Cal_RemoveCalibrationWeight
        for load_cell in calibrator.load_cells:
            self.DataProperties.Add(load_cell)

    CanTransition = property(lambda self: False)

    def Transition(self):
        return None


class WeightCalibrator(object):
    TareOnCompletion = True
    load_cell_count = 3

    def sides(self):
        return [
            (Resource.CAL_H2PlaceCalibrationWeightOneSide, Resource.Cal_GenericTransitionMessage, self.proxy.calibrate_first),
            (Resource.CAL_H2MoveCalibrationWeightOtherSide, Resource.Cal_GenericTransitionMessage, self.proxy.calibrate_second),
            (Resource.Cal_MoveCalibrationWeightThirdSide, Resource.Cal_GenericTransitionMessage, self.proxy.calibrate_third),
        ]

    def StartCalibration(self):
        self.module = device.AnalogModule
        self.proxy = HM800CalibrationModule.AnalogWeightCalibrationProxy(self.module)
        # Whether a step was sent, so that a cancel aborts the module's calibration.
        self.running = False
        self.load_cells = [self.proxy.load_cell_1_property, self.proxy.load_cell_2_property, self.proxy.load_cell_3_property][:self.load_cell_count]
        self.steps = [
            (Resource.Cal_EnsureLevelGrainGage + System.Environment.NewLine * 2 + Resource.Cal_EnterCalibrationWeight,
             Resource.Cal_BucketSettingWeight, self.store_calibration_weight),
            (Resource.CAL_H2RemoveWeightFromBucket, Resource.Cal_EmptyBucketTransitionMessage, self.proxy.calibrate_empty),
        ] + self.sides()
        return WeightState(self, 0)

    def store_calibration_weight(self):
        CommandHandler.ProcessResult(self.module.StoreSettings(), False, 5000)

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
