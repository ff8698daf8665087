namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    using System;

    /// <summary>
    ///     Event args for a variable having a new value set
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class EmulatorVariableChangedEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="EmulatorVariableChangedEventArgs" /> class.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="newValue">The new value.</param>
        public EmulatorVariableChangedEventArgs(string variableName, object newValue)
        {
            // Carries the name and value so the Python host can mirror the change into its scope.
            VariableName = variableName;
            NewValue = newValue;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the name of the variable.
        /// </summary>
        /// <value>The name of the variable.</value>
        public string VariableName { get; set; }

        /// <summary>
        ///     Gets or sets the new value.
        /// </summary>
        /// <value>The new value.</value>
        public object NewValue { get; set; }

        #endregion
    }
}
