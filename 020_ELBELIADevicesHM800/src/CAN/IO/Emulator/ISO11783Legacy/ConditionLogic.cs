namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    /// <summary>
    /// The logic table used to evaluate a compound expression
    /// </summary>
    public enum ConditionLogic
    {
        /// <summary>
        /// Condition logic is not set
        /// </summary>
        None,

        /// <summary>
        /// Used to AND two expressions
        /// </summary>
        And,

        /// <summary>
        /// Used to OR two expressions
        /// </summary>
		Or
    }
}
