# Strip cycle of a single gauge.
h2.cycle(True)
