# Calibration cycle: one cycle whose data the calibration takes.
h2.cycle(True)
