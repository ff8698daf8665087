# Runs once the modules are validated: initializes the gateway.
h2.initialize()
