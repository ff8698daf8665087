# Plot cycle of a single gauge: the grain drops into the weigh bucket (gate 1), is weighed and
# its moisture read, then the bucket empties (gate 2).
import clr
import time
clr.AddReference("ELBELIA.Devices.HM800")
from ELBELIA.Devices.HM800.Python import HM800ActuatorControlModule, HM800DataControlModule

gates = HM800ActuatorControlModule.ActuatorControl(device, logger)
gates.cycle(actuator_module1.Actuator1)
HM800DataControlModule.DataControl(device, logger).get_weight_and_moisture()
gates.cycle(actuator_module1.Actuator2)
# An H2 gives the grain its EvacuationTime (ms) to leave before the next cycle; others wait 0.
time.sleep(getattr(device, "EvacuationTime", 0) / 1000.0)
