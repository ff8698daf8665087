# Test weight volume calibration of the Classic's analog module: the user enters the actual test
# weight of a sample; the module weighs the sample, and its measured test weight gives the test
# weight chamber's new volume (measured / actual x volume), set on the module and stored to it.
import clr
clr.AddReference("ELBELIA.Devices")
clr.AddReference("ELBELIA.Devices.HM800")
import System
from ELBELIA.Devices.Commands import CommandHandler
from ELBELIA.Devices.DeviceProperties import DeviceProperty, DevicePropertyFormatter, GrainGageDataUnits
from ELBELIA.Devices.Properties import Resource
from ELBELIA.Devices.HM800.Python import HM800CalibrationModule


class SampleState(CalibrationState):
    def __init__(self, module):
        self.module = module
        self.Message = Resource.CalibrationSampleState_CalibrationSampleState_Enter_the_known_test_weight_for_the_sample_
        self.TransitionMessage = Resource.Cal_GenericTransitionMessage
        self.actual = DeviceProperty("cal_actual_test_weight", Resource.TestWeight, None,
                                     GrainGageDataUnits.TestWeightDataSourceValidator,
                                     GrainGageDataUnits.TestWeightDataSourceFormatter,
                                     GrainGageDataUnits.TestWeightDataSourceUnits)
        self.SettingProperties.Add(self.actual)
        self.DataProperties.Add(module.GetProperty(AnalogModule.GHMTestWeightPropertyName))

    CanTransition = property(lambda self: True)

    def Transition(self):
        try:
            # The sample's measured test weight.
            CommandHandler.ProcessResult(self.module.RetrieveWeightData(), False, 5000)
            old_volume = self.module.TestWeightVolume
            self.module.TestWeightVolume = HM800CalibrationModule.calculate_cup_volume(
                self.actual.Value, self.module.GHMTestWeight, old_volume)
            CommandHandler.ProcessResult(self.module.StoreSettings(), False, 5000)
            return CalibrationStateTransition(VolumeState(self.module, old_volume))
        except System.Exception as e:
            return CalibrationStateTransition(e.Message, e)


class VolumeState(CalibrationState):
    def __init__(self, module, old_volume):
        volume = module.GetProperty(AnalogModule.TestWeightVolumePropertyName)
        self.Message = Resource.Cal_TestWeightVolumeSummary.format(
            volume.DisplayName,
            DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(volume, old_volume),
            DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(volume),
            DevicePropertyFormatter.ConvertToDisplayUnitsShort(volume.DevicePropertyUnits))
        self.DataProperties.Add(volume)

    CanTransition = property(lambda self: False)

    def Transition(self):
        return None


class AnalogVolumeTestWeightCalibrator(object):
    def StartCalibration(self):
        return SampleState(device.AnalogModule)

    def CancelCalibration(self):
        pass

    def CompleteCalibration(self):
        pass
