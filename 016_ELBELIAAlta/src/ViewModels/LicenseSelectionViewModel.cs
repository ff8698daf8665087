/*
 * Offers the activation wizard's license choices: activate by moving to the license entry step,
 * repair the plugin registered as "NoteTaking", or fall back to demo mode. Closing is guarded by
 * two shared fields. While _confirmClose is false, OnClose cancels the close, keeps its arguments
 * in _closeArgs and asks whether to enter demo mode. Answering Yes runs CloseConfirm, which
 * enables demo mode and re-runs the close with the kept arguments. A successful repair sets
 * _confirmClose first, so no question is asked.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Views.Controls;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using JS.Common.Licensing;
using Platform = DorneBex.Licensing.Platform;
using JS.Common.Logging;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;
using System.Windows.Input;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Views;

namespace ELBELIA.Alta.ViewModels
{
    public class LicenseSelectionViewModel : ActivationWizardStep
    {
        private readonly IPluginHost _pluginHost;
        private readonly ILicenseManager _licenseManager;
        private readonly LicenseProvider<AltaLicense> _licenseProvider;
        private readonly ILogger _logger;

        private ICommand _melbevoActivationCmd;
        private ICommand _noteTakingActivationCmd;
        private ICommand _demoCmd;

        private bool _confirmClose;
        private ToolboxCancelledEventArgs _closeArgs;

        public LicenseSelectionViewModel(IPluginHost pluginHost, ILicenseManager licenseManager, LicenseProvider<AltaLicense> licenseProvider,
                                         ActivationWizardViewModel parent, ILogger logger) 
            : base(parent)
        {
            _pluginHost = pluginHost;
            _licenseManager = licenseManager;
            _licenseProvider = licenseProvider;
            _logger = logger;
        }

        protected override IView CreateView()
        {
            return ViewFactory.GetView<LicenseSelectionView>();
        }

        public ICommand MelbevoActivationCommand
        {
            get { return _melbevoActivationCmd ?? (_melbevoActivationCmd = new RelayCommand(MelbevoActivation)); }
        }

        protected override bool CanGoNext()
        {
            // The wizard's generic next step is not offered; MelbevoActivationCommand moves
            // forward by calling GoNext itself.
            return false;
        }

        protected override void GoNext()
        {
            Parent.CurrentStep = new LicenseViewModel(this, _licenseManager, _licenseProvider, Parent, _logger);
        }

        private void MelbevoActivation()
        {
            GoNext();
        }

        public ICommand NoteTakingActivationCommand
        {
            get { return _noteTakingActivationCmd ?? (_noteTakingActivationCmd = new RelayCommand(NoteTakingActivation)); }
        }

        private async void NoteTakingActivation()
        {
            var plugins = _pluginHost.Registry.RegisteredPlugins;

            IPlugin noteTakingPlugin = null;
            // The loop does not break, so if several registered plugins are named "NoteTaking" the
            // last one wins. The string comparison is ordinal and case-sensitive.
            foreach (var plugin in plugins)
            {
                if (plugin.Name.Equals("NoteTaking"))
                {
                    noteTakingPlugin = plugin;
                }
            }

            if (noteTakingPlugin != null)
            {
                var inProgress = ProgressOverlayMessage.Show();
                // The repair runs on the thread pool behind a progress overlay. Any exception is
                // logged and turned into a failure message, so result is null only when
                // RepairFunction itself returned null.
                var result = await Task.Run(async () =>
                {
                    try
                    {
                        return await noteTakingPlugin.RepairFunction();
                    }
                    catch (System.Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                        return string.Format(Properties.Resource.Format_Failed_to_repair__0_,
                            noteTakingPlugin.DisplayName);
                    }
                });
                inProgress.RequestHide();

                // A null result counts as success and closes the wizard. A returned message only
                // hides the overlay and leaves the wizard open.
                if (result == null)
                {
                    _confirmClose = true; // they are activating a real plugin, they don't want the demo, so don't pass the message edit...
                    Parent.CloseCommand.Execute(new ToolboxCancelledEventArgs { StopClose = false });
                }
            }
        }

        /// <summary>
        /// Base handling runs first. An unconfirmed close is then cancelled and its arguments
        /// parked in _closeArgs until the user answers; the No answer does nothing, so the wizard
        /// stays open.
        /// </summary>
        public override void OnClose(ToolboxCancelledEventArgs args)
        {
            base.OnClose(args);
            if (!_confirmClose)
            {
                args.StopClose = true;
                _closeArgs = args;
                UserNotification.SendWarning(Resource.LicenseViewModel_OnCancel_Do_you_want_to_skip_activation_and_enter_demo_mode_,
                                             Resource.LicenseViewModel_OnCancel_Cancel_Activation_,
                                             UserNotificationAction.ForAction(CloseConfirm, Resource.Yes_Button_Text),
                                             UserNotificationAction.NoOp(Resource.No_Button_Text));
            }
        }

        public ICommand DemoActivationCommand
        {
            get { return _demoCmd ?? (_demoCmd = new RelayCommand(DemoActivation)); }
        }

        private void DemoActivation()
        {
            if (Parent != null)
            {
                // Clearing _confirmClose makes an OnClose triggered by this close ask for
                // confirmation before demo mode is enabled.
                _confirmClose = false;
                Parent.CloseCommand.Execute(new ToolboxCancelledEventArgs { StopClose = false });
            }
        }

        private void EnableDemo()
        {
            // Acts only while demo mode is off, so repeated confirmations neither reset the demo
            // platform nor resend the "RefreshLoadedPlugins" notification on the default
            // messenger.
            if (!_licenseManager.DemoEnabled)
            {
                _licenseManager.DemoEnabled = true;
                _licenseManager.DemoPlatform = (Platform) MelbevoPlatform.MelbevoStandard; // default to MelbevoStandard for now.
                Messenger.Default.Send(new NotificationMessage("RefreshLoadedPlugins"));
            }
        }

        private void CloseConfirm()
        {
            // _confirmClose is set before the close is executed again, so a re-entrant OnClose
            // lets it through. _closeArgs is cleared afterwards so a later prompt starts fresh. If
            // no arguments were parked, Execute receives null.
            if (_closeArgs != null)
            {
                _closeArgs.StopClose = false;
            }
            _confirmClose = true;
            EnableDemo();
            Parent.CloseCommand.Execute(_closeArgs);
            _closeArgs = null;
        }
    }
}
