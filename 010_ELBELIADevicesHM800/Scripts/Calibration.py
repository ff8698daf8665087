# Calibration cycle: weighs the empty bucket so its weight can be checked.
import clr
clr.AddReference("ELBELIA.Devices.HM800")
from ELBELIA.Devices.HM800.Python import HM800DataControlModule

HM800DataControlModule.DataControl(device, logger).get_weight()
