# Plot cycle of a single gauge: one cycle, waiting until its data is in.
h2.cycle(True)
