namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    using System.Collections.Generic;

    using IronPython.Hosting;

    using Microsoft.Scripting;
    using Microsoft.Scripting.Hosting;

    /// <summary>
    ///     Provides hosting for Python code embedded within an emulator config
    /// </summary>
    public class EmulatorPythonHost
    {
        #region Fields

        /// <summary>
        ///     The python engine
        /// </summary>
        private readonly ScriptEngine _pythonEngine;

        /// <summary>
        ///     The python scope
        /// </summary>
        private readonly ScriptScope _pythonScope;

        /// <summary>
        ///     The source cache
        /// </summary>
        private readonly Dictionary<string, ScriptSource> _sourceCache;

        /// <summary>
        /// The emulator owns this host. The host subscribes to its VariableChanged event, so the
        /// host lives as long as the emulator.
        /// </summary>
        private readonly ISO11783LegacyHM800Emulator _emulator;

        #endregion
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="EmulatorPythonHost" /> class.
        /// </summary>
        /// <param name="emulator">The emulator.</param>
        public EmulatorPythonHost(ISO11783LegacyHM800Emulator emulator)
        {
            this._emulator = emulator;

            // One engine and one scope are shared by every expression and script, so names defined
            // by one script are visible to later ones.
            this._pythonEngine = Python.CreateEngine();
            this._pythonScope = this._pythonEngine.CreateScope();
            this._sourceCache = new Dictionary<string, ScriptSource>();

            // Initial values are copied in once, and SetVariableValue keeps them current
            // afterwards. A Python assignment to a name does not flow back into Variables.
            this.BindVariables();
            this._emulator.VariableChanged += this.EmulatorOnVariableChanged;

            // This is set after the variables, so an emulator variable named "emulator" is
            // shadowed by the emulator object.
            this._pythonScope.SetVariable("emulator", emulator);
        }

        private void EmulatorOnVariableChanged(object sender, EmulatorVariableChangedEventArgs e)
        {
            this._pythonScope.SetVariable(e.VariableName, e.NewValue);
        }
        #endregion

        #region Public Methods

        /// <summary>
        ///     Executes the expression.
        /// </summary>
        /// <param name="statement">The statement.</param>
        public object ExecuteExpression(string statement)
        {
            // The cache is read but never filled, so each call compiles the text again.
            var source = this._sourceCache.ContainsKey(statement)
                ? this._sourceCache[statement]
                : this._pythonEngine.CreateScriptSourceFromString(statement, SourceCodeKind.Expression);

            // Expression mode means only a single expression is accepted; statements raise a
            // syntax error at execution.
            var result = source.Execute(this._pythonScope);

            return result;
        }

        /// <summary>
        ///     Executes the script.
        /// </summary>
        /// <param name="block">The block.</param>
        public void ExecuteScript(string block)
        {
            var source = this._sourceCache.ContainsKey(block)
                ? this._sourceCache[block]
                : this._pythonEngine.CreateScriptSourceFromString(block, SourceCodeKind.File);

            source.Execute(this._pythonScope);
        }
        #endregion

        #region Methods

        /// <summary>
        ///     Binds the variables.
        /// </summary>
        private void BindVariables()
        {
            foreach (var variable in this._emulator.Variables)
            {
                this._pythonScope.SetVariable(variable.Name, variable.Value);
            }
        }
        #endregion
    }
}
