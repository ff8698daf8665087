/*
 * Builds the H2 gauge's diagnostics page: category views, per-category actuator groups, and Tare
 * and Open All/Close All buttons. Each collection is built lazily on first access and cached in a
 * field. DestroyViews cleans up and clears those caches, so the next access rebuilds them. The
 * Tare button tares the gauge and every attached VCG device one after another on worker threads,
 * suspending diagnostics and glean mode around each tare. The glean button toggles glean mode on a
 * worker thread and keeps its label in step with the device's glean events.
 */
namespace ELBELIA.Devices.Plugin.H2
{
    using ELBELIA.Devices.VCG;
    using ELBELIA.Devices.VCG.Commands;
    using Alta;
    using Alta.Setup;
    using Alta.Views;
    using Actuators;
    using Alta.Properties;
    using HM800;
    using Plugins.Services;
    using GalaSoft.MvvmLight.Command;
    using DeviceProperties;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class H2CustomDiagnosticsProvider
        : CustomDiagnosticsProvider
    {
        private readonly IH2GrainGage _h2;
        private readonly string _displayName;

        public H2CustomDiagnosticsProvider(IH2GrainGage device, string displayName = null)
            : base(device)
        {
            _h2 = device;
            _displayName = displayName;
            TareDelay = 2000;
        }

        public override IReadOnlyList<IDiagnosticViewProvider> CustomCategoryViews
        {
            get { return _customCategoryViews ?? (_customCategoryViews = CreateCategoryViews()); }
        }

        public override IReadOnlyDictionary<string, IList<DiagnosticViewProvider>> CustomGroupViews
        {
            get { return _customGroupViews ?? (_customGroupViews = CreateCustomGroupViews()); }
        }

        public override IReadOnlyList<IconButtonViewModel> DiagnosticsButtons
        {
            get
            {
                if (_buttons == null)
                {
                    _buttons = CreateButtons();
                }

                // The glean button is always created, but a gauge of type H2 gets a filtered copy
                // without it, so only Tare shows; other types get both buttons.
                if (_h2.GrainGageType == GrainGageType.H2) return _buttons.Where(button => button != _gleanButton).ToList();

                return _buttons;
            }
        }

        public int TareDelay { get; set; }

        private IReadOnlyList<IDiagnosticViewProvider> _customCategoryViews;
        private IReadOnlyDictionary<string, IList<DiagnosticViewProvider>> _customGroupViews;
        private IReadOnlyList<IconButtonViewModel> _buttons;

        private TareButton _tareButton;
        private GleanButton _gleanButton;

        #region GleanButton

        /// <summary>
        /// Toggles glean mode, entering it when inactive and exiting it when active; the label
        /// reads OpenAll while inactive and CloseAll while active.
        /// </summary>
        private class GleanButton
            : IconButtonViewModel
        {
            private readonly IHMGrainGage _gg;
            private readonly IApplicationServiceProvider _applicationServices;

            public GleanButton(IHMGrainGage hm800, IApplicationServiceProvider applicationServices)
            {
                _gg = hm800;
                _applicationServices = applicationServices;
                // CanChangeGleanState disables the command while a toggle is in progress.
                Command = new RelayCommand(ChangeGleanState, CanChangeGleanState);
                DisplayName = Resource.OpenAll;

                // Subscribed so the label also follows glean changes started elsewhere; Cleanup
                // removes both handlers.
                _gg.GleanStarted += OnGleanStarted;
                _gg.GleanStopped += OnGleanStopped;
            }

            private void OnGleanStopped(object sender, EventArgs e)
            {
                Invalidate();
            }

            private void Invalidate()
            {
                if (_gg.IsGleanModeActive)
                {
                    DisplayName = DisplayName = Resource.CloseAll;
                }
                else
                {
                    DisplayName = DisplayName = Resource.OpenAll;
                }

            }

            private void OnGleanStarted(object sender, EventArgs e)
            {
                Invalidate();
            }

            public override void Cleanup()
            {
                base.Cleanup();
                _gg.GleanStarted -= OnGleanStarted;
                _gg.GleanStopped -= OnGleanStopped;
            }

            private bool CanChangeGleanState()
            {
                if (IsBusy)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// async void: the device call runs on a thread-pool thread, and its exceptions are
            /// caught and shown as an error toast instead of propagating.
            /// </summary>
            private async void ChangeGleanState()
            {
                IsBusy = true;
                if (!_gg.IsGleanModeActive)
                {
                    try
                    {
                        await Task.Run(() =>
                        {
                            _gg.EnterGlean();
                        });

                    }
                    catch (Exception ex)
                    {
                        Mvvm.Overlay.Notification.ToastNotification.SendError(ex.Message, Resource.Failed_to_enter_glean_mode);
                    }
                }
                else
                {
                    try
                    {
                        await Task.Run(() =>
                        {
                            _gg.ExitGlean();
                        });
                    }
                    catch (Exception ex)
                    {
                        Mvvm.Overlay.Notification.ToastNotification.SendError(ex.Message, Resource.Failed_to_exit_glean_mode);
                    }
                }
                // After success or failure, the label is rebuilt from the device's actual glean
                // state. This command and the application command manager are then asked to check
                // CanExecute again, which lifts the busy block.
                IsBusy = false;
                DisplayName = _gg.IsGleanModeActive ? Resource.CloseAll : Resource.OpenAll;
                var cmd = Command as RelayCommand;
                if (cmd != null)
                {
                    cmd.RaiseCanExecuteChanged();
                }

                _applicationServices.InvalidateCommandManager();
            }
        }
        #endregion

        #region TareButton

        /// <summary>
        /// Tares the gauge and all attached VCG devices in sequence; the command is unavailable
        /// while busy or while any of those devices is in glean mode.
        /// </summary>
        private class TareButton : IconButtonViewModel
        {
            private readonly IApplicationServiceProvider _appServices;
            private readonly IH2GrainGage _gg;

            public TareButton(IH2GrainGage h2, IApplicationServiceProvider appServices)
            {
                _gg = h2;
                _appServices = appServices;
                Command = new RelayCommand(PerformTare, CanPerformTare);
                DisplayName = Resource.Tare;
            }

            /// <summary>
            /// The gauge itself comes first, followed by the attached devices that implement
            /// IVCGDevice; other attached devices are ignored.
            /// </summary>
            private List<IVCGDevice> GetAllConnectedGrainGages()
            {
                var gglist = new List<IVCGDevice>() { _gg };
                gglist.AddRange(_gg.AttachedDevices.OfType<IVCGDevice>());
                return gglist;
            }

            private bool CanPerformTare()
            {
                return !IsBusy && !GetAllConnectedGrainGages().Any(gg => gg.IsGleanModeActive);
            }
            private async void PerformTare()
            {
                _gg.Logger.Info("Diagnostics Tare button clicked. Performing Tare.");
                var gglist = GetAllConnectedGrainGages();
                IsBusy = true;
                foreach (var gg in gglist)
                {
                    // Non-null only for an H2GrainGage; such a device skips the diagnostics
                    // disable and re-enable steps.
                    var gateway = gg as H2GrainGage;
                    // Each device is awaited before the next one starts, so only one progress
                    // overlay and one tare run at a time.
                    await Task.Run(() =>
                    {
                        var msg = Mvvm.Overlay.ProgressOverlayMessage.Show(string.Format(Resource.Taring__0__, gg.DisplayName), true);

                        try
                        {
                            if (gg.IsDiagnosticsEnabled && gateway == null)
                            {
                                gg.DisableDiagnostics();
                            }
                            // Glean state is captured before exiting, so glean mode is entered
                            // again only if it was active; if Tare throws, that re-entry is
                            // skipped.
                            var isGleanModeActive = gg.IsGleanModeActive;
                            if (isGleanModeActive)
                            {
                                gg.ExitGlean();
                            }
                            gg.Tare();
                            if (isGleanModeActive)
                            {
                                gg.EnterGlean();
                            }
                        }
                        catch (Exception ex)
                        {
                            gg.Logger.Error(ex.Message, ex);
                            Mvvm.Overlay.Notification.UserNotification.SendError(ex.Message, Resource.CalibrationViewModel_Tare_Tare_Error);
                        }

                        // Outside the try, so the overlay hides whether the tare succeeded or
                        // failed.
                        msg.RequestHide();
                    });

                    /*
                     * Tare was not working properly while the data diagnostic was
                     * enabled. Disabling the diagnostic while performing
                     * a tare solves the issue. Re-enabling the diagnostic
                     * here was causeing an InvalidOperation who's cause
                     * is still not understood. The code below prevents the
                     * exception from being generated while maintaining
                     * the Tare functionality.
                     */
                    try
                    {
                        // Runs for every device that is not an H2GrainGage, including one whose
                        // diagnostics were not enabled before the tare.
                        if (gateway == null)
                        {
                            gg.EnableDiagnostics();
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        gg.Logger.Error(ex.Message, ex);
                        gg.Logger.Info("Workaround for collection enabled after performing tare.");
                    }
                }
                // Clears the busy flag after the last device and asks the command manager to run
                // CanExecute again, so Tare becomes available.
                IsBusy = false;
                _appServices.InvalidateCommandManager();

            }
        }
        #endregion

        /// <summary>
        /// Category views are only dropped, while group view providers and buttons get Cleanup
        /// first. Clearing each cache field makes the next getter call rebuild it.
        /// </summary>
        public override void DestroyViews()
        {
            _customCategoryViews = null;
            if (_customGroupViews != null)
            {
                foreach (var kvp in _customGroupViews)
                {
                    if (kvp.Value != null)
                    {
                        foreach (var view in kvp.Value)
                        {
                            view.Cleanup();
                        }
                    }
                }
            }

            _customGroupViews = null;

            if (_buttons != null)
            {
                foreach (var button in _buttons)
                {
                    button?.Cleanup();
                }
            }

            _tareButton?.Cleanup();
            _gleanButton?.Cleanup();
            _gleanButton = null;
            _buttons = null;
            _tareButton = null;
        }

        /// <summary>
        /// An explicit name from the constructor wins; otherwise the device's own DisplayName is
        /// used when the gauge is a Device, and null otherwise.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (_displayName != null)
                {
                    return _displayName;
                }

                var device = _h2 as Device;
                if (device != null)
                {
                    return device.DisplayName;
                }
                return null;
            }
        }

        private IApplicationSettingsProvider ApplicationSettings
        {
            // Resolved from ApplicationServices on first use and cached.
            get { return _applicationSettings ?? (_applicationSettings = ApplicationServices.GetService<IApplicationSettingsProvider>()); }
        }

        /// <summary>
        /// One entry per diagnostics category that has actuators. For example, actuator A in Inlet
        /// and B in Inlet and Outlet give Inlet one provider for A and B, and Outlet one provider
        /// for B. Categories with no actuators get no key.
        /// </summary>
        protected virtual IReadOnlyDictionary<string, IList<DiagnosticViewProvider>> CreateCustomGroupViews()
        {
            var groupViews = new Dictionary<string, IList<DiagnosticViewProvider>>();
            foreach (var cat in Diagnostics)
            {
                var diagnosticViewProviders = new List<DiagnosticViewProvider>();

                var actuators = ((IActuatorProvider)_h2).Actuators.Where(actuator => actuator.Categories.Contains(cat.CategoryName)).ToList();
                if (actuators.Count > 0)
                {
                    diagnosticViewProviders.Add(
                    new ActuatorDiagnosticsViewProvider(ViewFactory, _h2, actuators, ApplicationServices));
                }

                if (diagnosticViewProviders.Count > 0)
                    groupViews.Add(cat.CategoryName, diagnosticViewProviders);
            }

            return groupViews;
        }

        private IApplicationSettingsProvider _applicationSettings;

        /// <summary>
        /// Always includes one actuator provider for the connected actuators; the Debug streaming
        /// provider is added only when developer mode is enabled in application settings.
        /// </summary>
        protected virtual IReadOnlyList<IDiagnosticViewProvider> CreateCategoryViews()
        {
            var customCategoryViews = new List<IDiagnosticViewProvider>()
            {
                new ActuatorDiagnosticsViewProvider(ViewFactory, _h2, ((IActuatorProvider)_h2).Actuators.Cast<ActuatorCommands>().Where(a => a.IsConnected), ApplicationServices),
            };

            // show debug viewprovider if developer mode is enabled
            if (ReservedApplicationSettings.GetDeveloperModeEnabled(ApplicationSettings))
            {
                var h2 = _h2 as H2GrainGage;
                // Uses the Tpdo4 command of the gauge's DSP module as the stream source.
                customCategoryViews.Add(new DebugStreamingDiagnosticViewProvider(ViewFactory, h2.DspModule.Tpdo4));
            }

            return customCategoryViews;
        }

        protected virtual IReadOnlyList<IconButtonViewModel> CreateButtons()
        {
            // Kept in fields as well as in the returned list, so DiagnosticsButtons can filter out
            // the glean button and DestroyViews can clean both.
            _tareButton = new TareButton(_h2, ApplicationServices);
            _gleanButton = new GleanButton(_h2, ApplicationServices);

            return new List<IconButtonViewModel>
                {
                    _tareButton,
                    _gleanButton
                };
        }
    }
}
