namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    /// Bit-flag helpers that return a new value and never change the argument, since
    /// WeightErrorStatus is a value type. Each one accepts several flags combined with OR.
    /// </summary>
    public static class WeightHealthStatusExtensions
    {
        /// <summary>
        ///     Clears the specified weight error statuses.
        /// </summary>
        /// <param name="currentWeightStatuses">The current weight error statuses.</param>
        /// <param name="weightErrorStatuses">The weight error statuses.</param>
        /// <returns>WeightErrorStatus.</returns>
        public static WeightErrorStatus Clear(this WeightErrorStatus currentWeightStatuses, WeightErrorStatus weightErrorStatuses)
        {
            // Removes only the given bits, so clearing 0b0110 from 0b0111 leaves 0b0001. Clearing
            // zero changes nothing.
            return currentWeightStatuses & ~weightErrorStatuses;
        }

        /// <summary>
        ///     Determines whether the current statuses is Not Set for the specified weight error statuses.
        /// </summary>
        /// <param name="currentWeightStatuses">The current weight error statuses.</param>
        /// <param name="weightErrorStatuses">The weight error statuses.</param>
        /// <returns><c>true</c> if is not set is the specified weight error statuses; otherwise, <c>false</c>.</returns>
        public static bool IsNotSet(this WeightErrorStatus currentWeightStatuses, WeightErrorStatus weightErrorStatuses)
        {
            // True only when none of the given bits are set. An argument of zero always gives
            // true.
            return (currentWeightStatuses & weightErrorStatuses) == 0;
        }

        /// <summary>
        ///     Determines whether the current statuses is Set for the specified weight error statuses.
        /// </summary>
        /// <param name="currentWeightStatuses">The current weight error statuses.</param>
        /// <param name="weightErrorStatuses">The weight error statuses.</param>
        /// <returns><c>true</c> if is set for the specified weight error statuses; otherwise, <c>false</c>.</returns>
        public static bool IsSet(this WeightErrorStatus currentWeightStatuses, WeightErrorStatus weightErrorStatuses)
        {
            // Requires all of the given bits, so it is not the negation of IsNotSet when several
            // flags are passed. An argument of zero always gives true.
            return (currentWeightStatuses & weightErrorStatuses) == weightErrorStatuses;
        }

        /// <summary>
        ///     Sets the specified weight error statuses.
        /// </summary>
        /// <param name="currentWeightStatuses">The current weight error statuses.</param>
        /// <param name="weightErrorStatuses">The weight error statuses.</param>
        /// <returns>WeightErrorStatus.</returns>
        public static WeightErrorStatus Set(this WeightErrorStatus currentWeightStatuses, WeightErrorStatus weightErrorStatuses)
        {
            // Adding bits that are already set leaves the value unchanged.
            return currentWeightStatuses | weightErrorStatuses;
        }
    }
}
