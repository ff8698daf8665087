# Weight calibration of the Classic's weigh pan, one load cell, by its analog module: as
# WeightCalibrator.py, with the weight on the pan.
import clr
clr.AddReference("ELBELIA.Devices")
from ELBELIA.Devices.Properties import Resource
import WeightCalibrator as bucket

bucket.device = device


class WeighPanCalibrator(bucket.WeightCalibrator):
    load_cell_count = 1

    def sides(self):
        return [(Resource.Cal_PlaceCalibrationWeightOnPan, Resource.Cal_GenericTransitionMessage, self.proxy.calibrate_first)]
