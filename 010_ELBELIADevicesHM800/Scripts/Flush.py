# Flush cycle: empties the gauge without weighing.
import clr
clr.AddReference("ELBELIA.Devices.HM800")
from ELBELIA.Devices.HM800.Python import HM800ActuatorControlModule

gates = HM800ActuatorControlModule.ActuatorControl(device, logger)
gates.cycle_multiple([actuator_module1.Actuator1, actuator_module1.Actuator2])
