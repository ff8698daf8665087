# The demo's test calibration. The demo's simulated modules answer no command (a command is sent
# and never completed), so this calibration sends none: it shows the demo's own weight, moisture
# and test weight readings, then ends.
import clr
clr.AddReference("ELBELIA.Devices")
from ELBELIA.Devices.Properties import Resource


def add_readings(state):
    state.DataProperties.Add(device.WeightDataSource)
    state.DataProperties.Add(device.MoistureDataSource)
    state.DataProperties.Add(device.TestWeightDataSource)


class ReadingState(CalibrationState):
    def __init__(self):
        self.Message = Resource.Cal_EnsureLevelGrainGage
        self.TransitionMessage = Resource.Cal_GenericTransitionMessage
        add_readings(self)

    CanTransition = property(lambda self: True)

    def Transition(self):
        return CalibrationStateTransition(CompletedState())


class CompletedState(CalibrationState):
    def __init__(self):
        self.Message = Resource.CompletedMeasurement_
        add_readings(self)

    CanTransition = property(lambda self: False)

    def Transition(self):
        return None


class TestCalibrator(object):
    def StartCalibration(self):
        return ReadingState()

    def CancelCalibration(self):
        pass

    def CompleteCalibration(self):
        pass
