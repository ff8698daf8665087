# Strip cycle of a twin gauge's right side (observer 2): the right hopper (actuator module 2,
# gate 2) releases its grain into the weigh bucket (gate 1), which is weighed without reading
# moisture, then the bucket empties (gate 2).
import clr
import time
clr.AddReference("ELBELIA.Devices.HM800")
from ELBELIA.Devices.HM800.Python import HM800ActuatorControlModule, HM800DataControlModule

gates = HM800ActuatorControlModule.ActuatorControl(device, logger)
gates.cycle(actuator_module2.Actuator2)
gates.cycle(actuator_module1.Actuator1)
HM800DataControlModule.DataControl(device, logger).get_weight()
gates.cycle(actuator_module1.Actuator2)
# An H2 gives the grain its EvacuationTime (ms) to leave before the next cycle; others wait 0.
time.sleep(getattr(device, "EvacuationTime", 0) / 1000.0)
