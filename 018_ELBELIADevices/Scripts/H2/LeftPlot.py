# Plot cycle of the left side.
h2.cycle(True)
