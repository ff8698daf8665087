# Runs once the gauge's modules are validated: reads every module's build info and serial
# number and the analog module's settings.
import clr
clr.AddReference("ELBELIA.Devices.HM800")
from ELBELIA.Devices.HM800.Python import HM800AnalogControlModule, HM800ModuleControlModule

HM800ModuleControlModule.ModuleControl(device, logger).get_build_info_all()
HM800ModuleControlModule.ModuleControl(device, logger).get_serial_number_all()
HM800AnalogControlModule.AnalogControl(device, logger).retrieve_settings()
logger.Info("HM800 initialized.")
