/*
 * Base for a named module that sits on a parent IVCGCommunication and also implements that
 * interface, so nested modules can report through it. Errors and warnings are passed up to the
 * parent, and the command registry and processor are borrowed from the parent. Saving and
 * refreshing settings are delegated to shared VCGDevice routines. Subclasses create commands
 * through RegisterCommand, which keeps a local list that UnregisterCommands walks later.
 */
using System.Collections.Generic;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Commands;

namespace ELBELIA.Devices.VCG
{
    public class VCGModule : DeviceModule, IVCGModule, IComponentContainer, ISettingsProvider, IInfoProvider, IDiagnosticsProvider, IDataSourcesProvider, IVCGCommunication
    {
        private bool _disabled;

        protected internal IReadOnlyList<VCGCommand> RegisteredCommands { get { return _commands; } }
        private readonly List<VCGCommand> _commands = new List<VCGCommand>();

        /// <summary>
        /// The logger is fetched from the parent's provider under the module name before Device and
        /// ModuleName are assigned.
        /// </summary>
        protected VCGModule(IVCGCommunication device, string moduleName) : base(device.LoggerProvider.GetDeviceLogger(moduleName))
        {
            Device = device;
            ModuleName = moduleName;
        }

        protected T GetFromSettings<T>(H2Settings settings, string propertyName)
        {
            return settings.Get<T>(ModuleName, GetProperty(propertyName));
        }

        protected void RaiseErrorOccurred(ErrorEventArgs e)
        {
            Device.NotifyErrorOccurred(e);
        }

        protected void RaiseWarningOccurred(WarningEventArgs e)
        {
            Device.NotifyWarningOccurred(e);
        }

        public IVCGCommunication Device { get; }

        public override string ModuleName { get; }

        void IVCGCommunication.NotifyWarningOccurred(WarningEventArgs e)
        {
            NotifyWarningOccurred(e);
        }

        public VCGCommandRegistry Commands => Device.CommandRegistry;
        public IVCGCommandProcessor CommandProcessor => Device.CommandProcessor;

        /// <summary>
        /// When a child module reports an error here, it is forwarded straight to this module's
        /// parent via RaiseErrorOccurred.
        /// </summary>
        void IVCGCommunication.NotifyErrorOccurred(ErrorEventArgs args)
        {
            RaiseErrorOccurred(args);
        }

        public IDeviceLoggerProvider LoggerProvider => Device.LoggerProvider;

        T IVCGModule.GetValue<T>(string propertyName)
        {
            return GetValue<T>(propertyName);
        }

        void IVCGModule.SetValue<T>(T value, string propertyName)
        {
            SetValue(value, propertyName);
        }

        void IVCGModule.TrySetValue<T>(T value, bool coerce, string propertyName)
        {
            TrySetValue(value, coerce, propertyName);
        }

        public VCGCommandRegistry CommandRegistry => Device.CommandRegistry;

        public override void SaveSettings()
        {
            VCGDevice.SaveSettings(this, CommandProcessor, Logger, NotifyWarningOccurred);
        }

        /// <summary>
        /// Virtual so a subclass can handle warnings itself; SaveSettings and RefreshSettings pass
        /// this method as their warning callback.
        /// </summary>
        protected virtual void NotifyWarningOccurred(WarningEventArgs e)
        {
            Device.NotifyWarningOccurred(e);
        }

        public override string DisplayName => ModuleName;
        public override IDescriptionProvider DescriptionProvider => null;

        public override void RefreshSettings()
        {
            VCGDevice.RefreshSettings(this, CommandProcessor, Logger, NotifyWarningOccurred,  null, false);
        }

        public bool Disabled
        {
            get { return _disabled; }
            // Setting Disabled also writes the opposite value into the base IsEnabled, while the
            // overriding getter reads only the flag, so the two stay in step.
            set
            {
                _disabled = value;
                IsEnabled = !value;
            }
        }

        public override bool IsEnabled
        {
            get { return !Disabled; }
            protected set { base.IsEnabled = value; }
        }

        protected T RegisterCommand<T>(T command) where T : VCGCommand
        {
            _commands.Add(command);
            CommandRegistry.RegisterCommand(command);
            // Only handler commands are activated, and only when the parent has a processor;
            // otherwise the command is just registered.
            if (command.IsHandler)
            {
                CommandProcessor?.ActivateCommand(command);
            }

            return command;
        }

        public void UnregisterCommands()
        {
            // Removes from the shared registry only the commands this module registered; the local
            // list is left unchanged.
            foreach (var command in RegisteredCommands)
            {
                CommandRegistry.UnregisterCommand(command);
            }
        }
    }
}
