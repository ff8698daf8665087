# Flush cycle of the right side.
h2.cycle(True)
