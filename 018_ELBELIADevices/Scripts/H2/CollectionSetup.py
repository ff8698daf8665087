# Runs before collection starts; the H2 needs no set-up of its own.
pass
