/*
 * Adds a Factory Reset entry to the H2 settings panel, visible only while the gauge is enabled.
 * Its view is a description page whose button runs FactoryResetCommand, which first asks for
 * confirmation through a warning notification. Confirming runs PerformFactoryReset. On a worker
 * thread it resets the device settings, restores default actuator names, waits for a heartbeat
 * node state, then refreshes and saves settings. Afterwards it hides the progress overlay and
 * disables the gauge.
 */
namespace ELBELIA.Devices.Plugin.H2
{
    using VCG;
    using Alta.Properties;
    using Views;
    using Alta.Setup;
    using Alta.ViewModels.Setup;
    using Alta.Views;
    using Alta.Views.Setup;
    using GalaSoft.MvvmLight.Command;
    using JS.Common.Logging;
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using System.Windows.Controls;
    using Mvvm.Overlay;
    using Mvvm.Overlay.Notification;
    using System.Threading.Tasks;
    using static ELBELIA.Devices.VCG.VCG;

    public class FactoryResetPanelItem
        : SettingPanelItem
    {
        private ICommand _factoryResetCommand;

        public FactoryResetPanelItem(H2GrainGage h2, IViewFactory viewFactory, ILogger logger)
            : base(viewFactory, logger)
        {
            H2 = h2;
        }

        public H2GrainGage H2 { get; }

        public override bool IsVisible
        {
            get { return H2.IsEnabled; }
        }

        public override string DisplayName
        {
            get { return Resource.FactoryReset; }
        }

        public override bool HasChildren
        {
            get { return false; }
        }

        protected override IList<ISettingPanelItem> GetChildren()
        {
            return null;
        }

        protected override object OnCreateView()
        {
            var view = ViewFactory.GetView<SettingDescriptionView>();
            // The description, title and reset button are set only when the factory returns a
            // SettingDescriptionView; the DataContext is assigned either way.
            var settingvw = view as SettingDescriptionView;
            if(settingvw != null)
            {
                settingvw.Description = Resource.FactoryResetDescription;
                settingvw.Title = DisplayName;
                settingvw.Content = new Button()
                {
                    Command = FactoryResetCommand,
                    Content = DisplayName
                };
            }

            view.DataContext = this;

            return view;
        }

        public ICommand FactoryResetCommand
        {
            get { return _factoryResetCommand ?? (_factoryResetCommand = new RelayCommand(ShowFactoryResetMessage)); }
        }

        private void ShowFactoryResetMessage()
        {
            // Nothing runs until the user picks the reset action; the Cancel action does nothing.
            UserNotification.SendWarning(
                Resource.InitiateFactoryResetMessage,
                DisplayName,
                UserNotificationAction.ForAction(PerformFactoryReset, Resource.FactoryReset),
                UserNotificationAction.NoOp(Resource.Cancel_Button_Text));
        }

        private async void PerformFactoryReset()
        {
            var msg = ProgressOverlayMessage.Show(Resource.ResettingToFactoryDefaultsMessage, true);
            await Task.Run(() =>
            {
                // Heartbeat timeouts stay suppressed for the whole sequence and are restored in
                // finally, so a failure partway through still re-enables them.
                H2.Commands.Heartbeat.SuppressHeartbeatTimeout = true;
                try
                {
                    // A reset result that carries an exception is only logged; the remaining steps
                    // still run.
                    var result = H2.ResetSettings().Wait(true, 5000);
                    if(result.Exception != null)
                    {
                        Logger.Error(result.Exception.Message, result.Exception);
                    }

                    foreach(var actuatorcmd in H2.Commands.ActuatorCommands.Commands)
                    {
                        actuatorcmd.RestoreDefaultActuatorName();
                    }

                    // Waits, with a limit of 2500, for the node to report OperationalProhibitTpdo4
                    // before the settings are read again.
                    H2.Commands.Heartbeat.AwaitNext(NodeState.OperationalProhibitTpdo4, 2500);

                    Logger.Debug("Refreshing settings after factory reset");
                    H2.RefreshSettings();

                    Logger.Debug("Storing settings after factory reset");
                    H2.SaveSettings();
                }
                catch(Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    UserNotification.SendError(ex.Message, Resource.FactoryResetPanelItem_PerformFactoryReset_Factory_Reset_Failed);
                }
                finally
                {
                    H2.Commands.Heartbeat.SuppressHeartbeatTimeout = false;
                }

                // Logged after the try block, whether or not an exception was caught.
                Logger.Info("Completed factory reset");
            });

            msg.RequestHide();
            // Runs back on the awaiting context once the worker finishes; the gauge ends up
            // disabled unless it already is.
            if(H2.NodeState != NodeState.Disabled)
            {
                H2.Disable(true);
            }
        }
    }
}
