# Strip cycle: weighs the grain without reading moisture, then empties the bucket.
import clr
import time
clr.AddReference("ELBELIA.Devices.HM800")
from ELBELIA.Devices.HM800.Python import HM800ActuatorControlModule, HM800DataControlModule

# An H2 names its gates top and bottom (the H2 Mini's are its DSP module's; its actuator_module1
# holds optional auxiliary outputs); other gauges use actuator module 1's first two.
h2 = hasattr(device, "EvacuationTime")
top_gate = top if h2 else actuator_module1.Actuator1
bottom_gate = bottom if h2 else actuator_module1.Actuator2
gates = HM800ActuatorControlModule.ActuatorControl(device, logger)
gates.cycle(top_gate)
HM800DataControlModule.DataControl(device, logger).get_weight()
gates.cycle(bottom_gate)
# An H2 gives the grain its EvacuationTime (ms) to leave before the next cycle; others wait 0.
time.sleep(getattr(device, "EvacuationTime", 0) / 1000.0)
