# Flush cycle of a single gauge: the last cycle of the plot.
h2.cycle(True)
