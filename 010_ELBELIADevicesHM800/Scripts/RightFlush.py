# Flush cycle of a twin gauge's right side (observer 2): empties the right hopper (actuator module
# 2, gate 2) through the weigh bucket (gates 1 and 2) without weighing.
import clr
import time
clr.AddReference("ELBELIA.Devices.HM800")
from ELBELIA.Devices.HM800.Python import HM800ActuatorControlModule

gates = HM800ActuatorControlModule.ActuatorControl(device, logger)
gates.cycle_multiple([actuator_module2.Actuator2, actuator_module1.Actuator1, actuator_module1.Actuator2])
# An H2 gives the grain its EvacuationTime (ms) to leave before the next cycle; others wait 0.
time.sleep(getattr(device, "EvacuationTime", 0) / 1000.0)
