# Bucket weight calibration of an H2's analog module, two load cells: as WeightCalibrator.py, with
# the weight on one side and on the other.
import clr
clr.AddReference("ELBELIA.Devices")
from ELBELIA.Devices.Properties import Resource
import WeightCalibrator as bucket

bucket.device = device


class H2WeightCalibrator(bucket.WeightCalibrator):
    load_cell_count = 2

    def sides(self):
        return [
            (Resource.CAL_H2PlaceCalibrationWeightOneSide, Resource.Cal_GenericTransitionMessage, self.proxy.calibrate_first),
            (Resource.CAL_H2MoveCalibrationWeightOtherSide, Resource.Cal_GenericTransitionMessage, self.proxy.calibrate_second),
        ]
