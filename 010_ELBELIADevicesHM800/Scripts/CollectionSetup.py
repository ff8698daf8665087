# Runs before a harvest starts: refreshes the analog settings.
import clr
clr.AddReference("ELBELIA.Devices.HM800")
from ELBELIA.Devices.HM800.Python import HM800AnalogControlModule

HM800AnalogControlModule.AnalogControl(device, logger).retrieve_settings()
