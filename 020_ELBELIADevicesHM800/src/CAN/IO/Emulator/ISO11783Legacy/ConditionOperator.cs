namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    /// <summary>
    /// Used to evaluate a conditional (single or compound) expression
    /// </summary>
    public enum ConditionOperator
    {
        /// <summary>
        /// ==
        /// </summary>
        Equals,

        /// <summary>
        /// !=
        /// </summary>
        NotEquals,

        /// <summary>
        /// >
        /// </summary>
        GreaterThan,

        /// <summary>
        /// <
        /// </summary>
        LessThan,

        /// <summary>
        /// >=
        /// </summary>
        GreaterThanOrEqual,

        /// <summary>
        /// <=
        /// </summary>
        LessThanOrEqual
    }
}
