# Tares weight, moisture, test weight and the level detects.
h2.tare_all()
