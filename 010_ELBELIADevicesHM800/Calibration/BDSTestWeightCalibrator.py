# Cup volume calibration of the BDS module: with a sample of known test weight in the cup, the
# module weighs it, and the cup volume becomes calculate_cup_volume(actual, measured, volume); the
# new volume is set on the module and stored to it.
import clr
clr.AddReference("ELBELIA.Devices.HM800")
import System
from ELBELIA.Devices.Commands import CommandHandler
from ELBELIA.Devices.DeviceProperties import DeviceProperty, GrainGageDataUnits
from ELBELIA.Devices.HM800.Python import HM800CalibrationModule
from ELBELIA.Devices.Properties import Resource

class SampleState(CalibrationState):
    def __init__(self):
        self.Message = Resource.CalibrationSampleState_CalibrationSampleState_Enter_the_known_test_weight_for_the_sample_
        self.TransitionMessage = Resource.Cal_GenericTransitionMessage
        self.actual = DeviceProperty("cal_actual_test_weight", Resource.TestWeight, None,
            GrainGageDataUnits.TestWeightDataSourceValidator, GrainGageDataUnits.TestWeightDataSourceFormatter,
            GrainGageDataUnits.TestWeightDataSourceUnits)
        self.SettingProperties.Add(self.actual)
        self.DataProperties.Add(device.BDSModule.GetProperty(BDSModule.TestWeightPropertyName))

    CanTransition = property(lambda self: True)

    def Transition(self):
        bds = device.BDSModule
        previous = bds.CupVolume
        try:
            CommandHandler.ProcessResult(bds.RetrieveData(), False, 5000)
            bds.CupVolume = HM800CalibrationModule.calculate_cup_volume(self.actual.Value, bds.TestWeight, previous)
            bds.SaveSettings()
        except System.Exception as error:
            return CalibrationStateTransition(error.Message, error)
        return CalibrationStateTransition(SummaryState(previous))

class SummaryState(CalibrationState):
    def __init__(self, previous):
        volume = device.BDSModule.GetProperty(BDSModule.CupVolumePropertyName)
        self.Message = Resource.Cal_TestWeightVolumeSummary.format(
            volume.DisplayName,
            volume.GetConvertedValueAsStringInDisplayUnits(previous),
            volume.GetConvertedValueAsStringInDisplayUnits(volume.Value),
            volume.DevicePropertyUnits.ConvertToDisplayUnitsShort())

    CanTransition = property(lambda self: False)

    def Transition(self):
        return None

class BDSTestWeightCalibrator(object):
    def StartCalibration(self):
        return SampleState()

    def CancelCalibration(self):
        pass

    def CompleteCalibration(self):
        pass
