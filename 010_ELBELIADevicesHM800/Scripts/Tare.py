# H2Classic Tare Script (the title the H2 Classic's loader looks for), shipped for every HM800
# gauge: tares weight, moisture and the level detects of the analog module.
import clr
clr.AddReference("ELBELIA.Devices.HM800")
from ELBELIA.Devices.HM800.Python import HM800AnalogControlModule

HM800AnalogControlModule.AnalogControl(device, logger).tare(HM800AnalogControlModule.TARE_ALL)
