namespace ELBELIA.Devices.VCG.Emulator.H2
{
    /// <summary>
    /// Provides extensions for <see cref="ICanPort"/> implementations by emulators.
    /// </summary>
    public static class CanPortExtensions
    {
        /// <summary>
        /// Sets an <see cref="H2GrainGageEmulator"/> hint, when the specified port is a grain gage emulator.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="hint">The hint.</param>
        /// <returns>A value indicating whether the hint could be set.</returns>
        public static bool SetEmulatorHint(this ICanPort port, H2EmulatorHint hint)
        {
            // The type test also fails for null, so callers may pass any port, or none, and simply
            // get false.
            if (!(port is H2GrainGageEmulator emulator))
            {
                return false;
            }

            emulator.Hint = hint;
            return true;
        }
    }
}
