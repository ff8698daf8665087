# Tares weight, moisture and the level detects of the analog module.
import clr
clr.AddReference("ELBELIA.Devices.HM800")
from ELBELIA.Devices.HM800.Python import HM800AnalogControlModule

HM800AnalogControlModule.AnalogControl(device, logger).tare(HM800AnalogControlModule.TARE_ALL)
