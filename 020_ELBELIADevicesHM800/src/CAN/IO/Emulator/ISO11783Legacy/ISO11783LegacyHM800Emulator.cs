namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using ELBELIA.Devices.HM800.CAN.IO;

    /// <summary>
    /// Class that configures an ELBELIA-800 Can bus to allow emulator commands.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "HM800Emulator", Namespace = "urn:example:hm800emulator", IsNullable = false)]
    public class ISO11783LegacyHM800Emulator : IHM800Emulator, IDisposable
    {

        #region Fields

        /// <summary>
        ///     Save synchronization
        /// </summary>
        private object _saveLock = new object();

        #endregion

        #region Public Events

        /// <summary>
        ///     Occurs when [variable changed].
        /// </summary>
        public event EventHandler<EmulatorVariableChangedEventArgs> VariableChanged;
        #endregion

        #region Public Methods

        /// <summary>
        /// Deserializes the specified file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="control">The CAN port control.</param>
        /// <returns>HM800Emulator.</returns>
        public static ISO11783LegacyHM800Emulator Deserialize(string filePath, ICanPortControl control)
        {
            // The read is shared, so other readers can open the file while it loads.
            using (Stream s = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlSerializer ser = new XmlSerializer(typeof(ISO11783LegacyHM800Emulator));

                var result = (ISO11783LegacyHM800Emulator)ser.Deserialize(s);

                // Validation runs before PythonHost exists, so no validator may evaluate
                // expressions.
                result.ValidateSyntax();

                result.Filepath = filePath;
                result.Can = control;
                result.Logger = control.Logger;
                // The host is created last because it reads Variables and subscribes to events on
                // the finished instance.
                result.PythonHost = new EmulatorPythonHost(result);

                return result;
            }
        }

        /// <summary>
        /// Saves the process to the same file path.
        /// </summary>
        public void Save(string filepath)
        {
            // The same content is written three times in a row. Each pass holds the lock only for
            // its own write.
            for (int i = 0; i < 3; i++)
            {
                // The lock is per instance, so two emulators saving to one path are not serialized
                // against each other.
                lock (this._saveLock)
                {
                    Serialize(filepath, this);
                }
            }
        }

        /// <summary>
        ///     Serializes the specified file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="hm800Settings">The HM800 settings.</param>
        /// <exception cref="System.ArgumentNullException">filePath</exception>
        public static void Serialize(string filePath, ISO11783LegacyHM800Emulator hm800Settings)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // FileMode.Create truncates first. An exception during serialization leaves a partial
            // file behind.
            using (Stream stream = new FileStream(filePath, FileMode.Create))
            {
                var namespaces = new XmlSerializerNamespaces();
                // The empty prefix makes the schema namespace the default, so elements are written
                // without a prefix.
                namespaces.Add("", "urn:example:hm800emulator");

                XmlSerializer serializer = new XmlSerializer(typeof(ISO11783LegacyHM800Emulator));
                serializer.Serialize(stream, hm800Settings, namespaces);
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the connected module addresses
        /// </summary>
        /// <value>The connected modules.</value>
        [XmlElement("ConnectedModules", DataType = "hexBinary")]
        public byte[] ConnectedModules { get; set; }

        /// <summary>
        ///     Gets or sets the variables.
        /// </summary>
        /// <value>The variables.</value>
        public List<EmulatorVariable> Variables { get; set; }

        /// <summary>
        ///     Gets or sets the handlers.
        /// </summary>
        /// <value>The handlers.</value>
        public List<EmulatorCommandHandler> Handlers { get; set; }

        /// <summary>
        ///     Gets or sets the scripts.
        /// </summary>
        /// <value>The scripts.</value>
        public List<EmulatorScript> Scripts { get; set; }

        /// <summary>
        /// Gets or sets the unsolicited responses.
        /// </summary>
        /// <value>The unsolicited responses.</value>
        public List<UnsolicitedResponse> UnsolicitedResponses { get; set; }

        /// <summary>
        ///     The embedded Python script action host
        /// </summary>
        internal EmulatorPythonHost PythonHost { get; private set; }

        /// <summary>
        ///     Gets or sets the logger.
        /// </summary>
        /// <value>The logger.</value>
        [XmlIgnore]
        public IDeviceLogger Logger { get; set; }

        /// <summary>
        ///     Gets or sets the can.
        /// </summary>
        /// <value>The can.</value>
        [XmlIgnore]
        public ICanPortControl Can { get; set; }

        /// <summary>
        ///     Gets or sets the filepath.
        /// </summary>
        /// <value>The filepath.</value>
        [XmlIgnore]
        public string Filepath { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Validates the syntax of all emulator objects.
        /// </summary>
        public void ValidateSyntax()
        {
            // Scripts and UnsolicitedResponses are not validated here. A null Variables or
            // Handlers list throws.
            var allObjects = new List<EmulatorObject>(this.Variables);
            allObjects.AddRange(this.Handlers);

            foreach (var emulatorObject in allObjects)
            {
                emulatorObject.ValidateSyntax(this);
            }
        }

        /// <summary>
        ///     Attempts to find a matching handler for a given CAN Data request.
        /// </summary>
        /// <param name="data">The data.</param>
        public void ProcessRequest(CanData data)
        {
            // A null ConnectedModules means every receiver address is accepted.
            if (ConnectedModules != null && !ConnectedModules.Contains(data.Receiver))
            {
                Logger.InfoFormatted(
                    "The emulator is setup to ignore requests to {0:X2} because it is not a connected module",
                    data.Receiver);
                return;
            }

            // Address 0xFF matches any receiver. Any() stops at the first handler that returns
            // true, so handler order in the file sets precedence.
            if (Handlers.Where(
                    handler => (handler.Address == data.Receiver || handler.Address == 0xFF)
                               && handler.CmdId == data.CommandId).Any(handler => handler.ProcessRequest(data, this)))
            {
                return;
            }

            var sData = "";

            if (data.Data != null)
            {
                sData = BitConverter.ToString(data.Data);
            }

            Logger.WarnFormatted("No emulated command handler for CMD:{0:X2} Address:{1:X2} with data {2}",
                data.CommandId, data.Receiver, sData);
        }
        #endregion

        #region Explicit Interface Methods

        /// <summary>
        /// Gets the modules.
        /// </summary>
        /// <value>The modules.</value>
        public byte[] Modules => ConnectedModules;
        #endregion

        /// <summary>
        ///     Gets the variable value from the specified variable name.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <returns>System.Object.</returns>
        public object GetVariableValue(string variableName)
        {
            foreach (var variable in Variables)
            {
                // Names are matched exactly and case-sensitively. The first match wins if names
                // are duplicated.
                if (variable.Name.Equals(variableName))
                {
                    return variable.Value;
                }
            }

            throw new InvalidOperationException($"Failed to find variable matching '{variableName}'");
        }

        /// <summary>
        /// Sends the unsolicited response.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public void SendUnsolicitedResponse(string name)
        {
            // Lookup is by name, and the first match wins.
            var response = this.UnsolicitedResponses.FirstOrDefault(n => n.Name == name);

            if (response == null)
            {
                throw new ArgumentException($"Attempt to invoke unknown unsolicted response '{name}'");
            }

            response.Send(this);
        }

        /// <summary>
        ///     Sets the value of a variable matching the specified variable name.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.InvalidOperationException"></exception>
        public void SetVariableValue(string variableName, object value)
        {
            foreach (var variable in Variables)
            {
                if (variable.Name.Equals(variableName))
                {
                    // The value is stored before the event fires, so handlers see the new value
                    // through GetVariableValue.
                    variable.Value = value;
                    OnVariableChanged(variableName, value);
                    return;
                }
            }

            throw new InvalidOperationException($"Failed to find variable matching '{variableName}'");
        }
        /// <summary>
        /// Called when [variable changed].
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="newValue">The new value.</param>
        private void OnVariableChanged(string variableName, object newValue)
        {
            this.VariableChanged?.Invoke(this, new EmulatorVariableChangedEventArgs(variableName, newValue));
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose()
        {
        }
        #endregion
    }
}
