# Test weight (cup volume) calibration of an H2's DSP module: the gauge weighs the sample in its
# cup, the user enters the sample's known test weight, and the cup volume becomes
# measured / actual * volume, stored to the module.
import clr
clr.AddReference("ELBELIA.Devices.HM800")
import System
from ELBELIA.Devices.Commands import CommandHandler
from ELBELIA.Devices.DeviceProperties import DeviceProperty, DevicePropertyFormatter, GrainGageDataUnits
from ELBELIA.Devices.Properties import Resource
from ELBELIA.Devices.HM800.Python import HM800CalibrationModule


class SampleState(CalibrationState):
    def __init__(self):
        module = device.DspModule
        self.Message = Resource.CalibrationSampleState_CalibrationSampleState_Enter_the_known_test_weight_for_the_sample_
        self.TransitionMessage = Resource.Cal_GenericTransitionMessage
        self.actual = DeviceProperty("cal_actual_test_weight", Resource.TestWeight, None,
                                     GrainGageDataUnits.TestWeightDataSourceValidator,
                                     GrainGageDataUnits.TestWeightDataSourceFormatter,
                                     GrainGageDataUnits.TestWeightDataSourceUnits)
        self.SettingProperties.Add(self.actual)
        self.DataProperties.Add(module.GetProperty(DspModule.TestWeightPropertyName))
        self.DataProperties.Add(module.GetProperty(DspModule.TestWeightCupVolumePropertyName))

    CanTransition = property(lambda self: True)

    def Transition(self):
        try:
            module = device.DspModule
            old = module.TestWeightCupVolume
            module.TestWeightCupVolume = HM800CalibrationModule.calculate_cup_volume(self.actual.Value, module.TestWeight, old)
            CommandHandler.ProcessResult(module.StoreTestWeightSettings(), False, 5000)
            return CalibrationStateTransition(VolumeState(old))
        except System.Exception as e:
            return CalibrationStateTransition(e.Message, e)


class VolumeState(CalibrationState):
    def __init__(self, old):
        volume = device.DspModule.GetProperty(DspModule.TestWeightCupVolumePropertyName)
        self.Message = Resource.Cal_TestWeightVolumeSummary.format(volume.DisplayName,
                                                            DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(volume, old),
                                                            volume.DisplayValue,
                                                            volume.DevicePropertyUnits.ConvertToDisplayUnitsShort())
        self.DataProperties.Add(volume)

    CanTransition = property(lambda self: False)

    def Transition(self):
        return None


class H2TestWeightCalibrator(object):
    def StartCalibration(self):
        CommandHandler.ProcessResult(device.DspModule.RetrieveTestWeightData(), False, 5000)
        return SampleState()

    def CancelCalibration(self):
        pass

    def CompleteCalibration(self):
        pass
