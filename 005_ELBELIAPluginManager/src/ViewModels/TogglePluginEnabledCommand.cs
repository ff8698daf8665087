/*
 * A command view model that flips a plugin manifest's Disabled flag and writes the manifest to the
 * plugin's install path. Its icon and label always offer the opposite of the current state. The
 * constructor wires Command to a lazily created RelayCommand, so every toggle goes through the
 * Enabled setter. That setter saves first, rolls back on failure, and only after a successful save
 * raises change notification and refreshes the icon and label.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Views;
using ELBELIA.PluginManager.Properties;
using ELBELIA.Plugins;
using Mvvm.Overlay.Notification;

namespace ELBELIA.PluginManager.ViewModels
{
    public class TogglePluginEnabledCommand : PluginCommandViewModel
    {
        readonly PluginManifest _manifest;
        ICommand _toggleEnabledCommand;

        public TogglePluginEnabledCommand(PluginManifest manifest)
            : base(PluginCommand.ToggleEnabled)
        {
            _manifest = manifest;
            // Reading the property creates and caches the RelayCommand, so Command and
            // ToggleEnabledCommand share one instance.
            Command = ToggleEnabledCommand;

            // Sets the initial icon and label from the manifest state as loaded.
            InvalidateState();
        }

        //-----------------------------------------------------------------------------
        public PluginManifest Manifest
        {
            get { return _manifest; }
        }
        //-----------------------------------------------------------------------------
        public bool Enabled
        {
            get { return !Manifest.Disabled; }
            set
            {
                // The manifest is changed in memory at once; the save below runs before the UI
                // updates, so the UI only shows a state that was written.
                bool wasDisabled = Manifest.Disabled;
                Manifest.Disabled = !value;

                // A failing save restores the previous flag and reports the error.
                try
                {
                    SaveManifest();
                }
                catch (Exception ex)
                {
                    Manifest.Disabled = wasDisabled;
                    Core.Logger.Error(ex.Message, ex);
                    UserNotification.SendError(ex.Message, Resources.Error);
                    return;
                }

                // Reached only when the save succeeded. After a failure no change notification is
                // raised and the icon and label keep their old values.
                RaisePropertyChanged(() => Enabled);
                InvalidateState();
            }
        }
        //-----------------------------------------------------------------------------
        void InvalidateState()
        {
            // The button offers the opposite action. For example, an enabled plugin shows the
            // Disable icon and the DisablePlugin label.
            if (Enabled)
            {
                Icon = ButtonIcons.Disable;
                CommandName = Resources.DisablePlugin;
            }
            else
            {
                Icon = ButtonIcons.Enable;
                CommandName = Resources.EnablePlugin;
            }
        }
        //-----------------------------------------------------------------------------
        void SaveManifest()
        {
            // Any exception thrown while getting the path or saving propagates to the catch in the
            // Enabled setter.
            Manifest.Save(PluginManifestHelper.GetInstallPath(Manifest));
        }
        //-----------------------------------------------------------------------------
        // Plugin commands
        //-----------------------------------------------------------------------------
        public ICommand ToggleEnabledCommand
        {
            get
            {
                return _toggleEnabledCommand ?? (_toggleEnabledCommand = new RelayCommand(ToggleSelected, CanToggleSelected));
            }
        }
        //-----------------------------------------------------------------------------
        bool CanToggleSelected()
        {
            // Always executable, so the command never greys out its control.
            return true;
        }
        //-----------------------------------------------------------------------------
        void ToggleSelected()
        {
            // Example: if Disabled is true, Enabled reads false and is set to true, so Disabled
            // becomes false and is saved.
            Enabled = !Enabled;
        }
    }
}
