/*
 * Supplies the diagnostics screen for a grain gage. It builds category views, per-category
 * actuator group views and two buttons, tare and glean, on first read and caches them.
 * DestroyViews cleans the cached objects up and clears the caches, so the next read builds fresh
 * ones. Both buttons run their device operation on a background task. While it runs they set
 * IsBusy, which makes their command's CanExecute false. They report failures through notifications
 * instead of rethrowing.
 */
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Devices;
using ELBELIA.Devices.Actuators;
using ELBELIA.Plugins.Services;
using Mvvm.Overlay.Notification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mvvm.Overlay;
using ELBELIA.Devices.DeviceProperties;
using GalaSoft.MvvmLight;

namespace ELBELIA.Devices.HM800
{
    public class HM800CustomDiagnosticsProvider : CustomDiagnosticsProvider
    {
        private readonly string _displayName;
        /// <summary>
        /// The same gage passed to the base constructor. The actuator views and both buttons read
        /// from it.
        /// </summary>
        private readonly IHMGrainGage _hm800;
        /// <summary>
        /// This field and the two below are lazy caches. Null means the views or buttons have not
        /// been built yet, or were destroyed by DestroyViews.
        /// </summary>
        private IReadOnlyList<IconButtonViewModel> _buttons;
        private IReadOnlyList<IDiagnosticViewProvider> _customCategoryViews;
        private IReadOnlyDictionary<string, IList<DiagnosticViewProvider>> _customGroupViews;
        /// <summary>
        /// Direct references to the buttons made by CreateButtons, so DestroyViews can call Cleanup
        /// on them by name.
        /// </summary>
        private GleanButton _gleanButton;
        private TareButton _tareButton;
        private IApplicationSettingsProvider _applicationSettings;

        public HM800CustomDiagnosticsProvider(IHMGrainGage device, string displayName = null)
            : base(device)
        {
            _hm800 = device;
            _displayName = displayName;
            TareDelay = 2000;
        }

        #region Overrides of CustomDiagnosticsProvider

        public override IReadOnlyList<IDiagnosticViewProvider> CustomCategoryViews
        {
            get
            {
                // The first read calls the virtual CreateCategoryViews. Later reads return the
                // same list until DestroyViews sets the field back to null.
                return _customCategoryViews ?? (_customCategoryViews = CreateCategoryViews());
            }
        }

        public override IReadOnlyDictionary<string, IList<DiagnosticViewProvider>> CustomGroupViews
        {
            get
            {
                return _customGroupViews ?? (_customGroupViews = CreateCustomGroupViews());
            }
        }

        public override IReadOnlyList<IconButtonViewModel> DiagnosticsButtons
        {
            get
            {
                return _buttons ?? (_buttons = CreateButtons());
            }
        }

        public int TareDelay { get; set; }

        /// <summary>
        /// Group view providers get Cleanup before their dictionary is dropped. Category views are
        /// only dereferenced. Null dictionary values are skipped.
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
                        foreach (var diagnosticViewProvider in kvp.Value)
                        {
                            diagnosticViewProvider.Cleanup();
                        }
                    }
                }
            }
            _customGroupViews = null;

            if (_buttons != null)
            {
                foreach (IconButtonViewModel b in _buttons)
                {
                    // The null-conditional call tolerates null entries in a list built by an
                    // overriding CreateButtons.
                    b?.Cleanup();
                }
            }

            _tareButton?.Cleanup();
            _gleanButton?.Cleanup();

            _gleanButton = null;
            _buttons = null;
            _tareButton = null;
        }

        public override string DisplayName
        {
            get
            {
                // An explicit display name wins. Otherwise the name comes from the gage when it is
                // a Device, else null.
                if (_displayName != null) return _displayName;

                var device = _hm800 as Device;
                if (device != null) return device.DisplayName;
                return null;
            }
        }

        #endregion

        private IApplicationSettingsProvider ApplicationSettings
        {
            get
            {
                // Resolved from ApplicationServices on first use and cached for later reads.
                return _applicationSettings ?? (_applicationSettings = ApplicationServices.GetService<IApplicationSettingsProvider>());
            }
        }
        #region Private Methods

        #region Views
        /// <summary>
        /// Builds one entry per diagnostics category that has at least one actuator tagged with
        /// that category's name. Categories with no matching actuators are left out of the
        /// dictionary. For example, a category whose name appears on two actuators gets a list
        /// holding one provider that covers both. Two categories with the same name would make
        /// Dictionary.Add throw.
        /// </summary>
        protected virtual IReadOnlyDictionary<string, IList<DiagnosticViewProvider>> CreateCustomGroupViews()
        {
            Dictionary<string, IList<DiagnosticViewProvider>> all =
                new Dictionary<string, IList<DiagnosticViewProvider>>();

            foreach (var cat in Diagnostics)
            {
                List<DiagnosticViewProvider> providers = new List<DiagnosticViewProvider>();
                // Matching is by exact category-name membership in each actuator's Categories.
                // ToList fixes the set before the count check.
                var actuators = _hm800.Actuators.Where(actuator => actuator.Categories.Contains(cat.CategoryName)).ToList();
                if (actuators.Count > 0)
                {
                    providers.Add(new ActuatorDiagnosticsViewProvider(ViewFactory, _hm800, actuators, ApplicationServices));
                }

                if (providers.Count > 0)
                {
                    all.Add(cat.CategoryName, providers);
                }
            }

            return all;
        }

        protected virtual IReadOnlyList<IDiagnosticViewProvider> CreateCategoryViews()
        {
            // A single view provider covering every actuator of the gage, regardless of category.
            return new List<IDiagnosticViewProvider>()
            {
                new ActuatorDiagnosticsViewProvider(ViewFactory, _hm800, _hm800.Actuators, ApplicationServices)
            };
        }
        #endregion

        #region Buttons
        /// <summary>
        /// Stores each button in its field before returning them, tare first and then glean.
        /// </summary>
        protected virtual IReadOnlyList<IconButtonViewModel> CreateButtons()
        {
            _tareButton = new TareButton(_hm800, ApplicationServices);
            _gleanButton = new GleanButton(_hm800, ApplicationServices);

            return new List<IconButtonViewModel>()
            {
                _tareButton,
                _gleanButton
            };
        }

        /// <summary>
        /// Toggles the gage's glean mode. Its label shows CloseAll while glean is active and
        /// OpenAll otherwise.
        /// </summary>
        private class GleanButton : IconButtonViewModel
        {
            private readonly IApplicationServiceProvider _applicationServices;
            private readonly IHMGrainGage _gg;

            public GleanButton(IHMGrainGage hm800, IApplicationServiceProvider applicationServices)
            {
                _gg = hm800;
                _applicationServices = applicationServices;
                // CanChangeGleanState returns false while IsBusy, so the command is disabled
                // during a running toggle.
                Command = new RelayCommand(ChangeGleanState, CanChangeGleanState);
                DisplayName = Resource.OpenAll;
                // Subscribing keeps the label in step when glean mode changes elsewhere. Cleanup
                // removes these handlers.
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

            /// <summary>
            /// Unsubscribing drops the gage's references to this button, so a destroyed button no
            /// longer reacts to glean events.
            /// </summary>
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
            /// The direction is chosen from the current state: inactive means enter, active means
            /// exit. The device call runs on the thread pool. A failure is shown as a toast error
            /// and not rethrown, so the steps after it always run. The label is then recomputed
            /// from the gage's actual state rather than assumed to have flipped. A failed enter
            /// therefore still shows OpenAll.
            /// </summary>
            private async void ChangeGleanState()
            {
                IsBusy = true;

                if (!_gg.IsGleanModeActive)
                {
                    try
                    {
                        await Task.Run(() => { _gg.EnterGlean(); });
                    }
                    catch (Exception ex)
                    {
                        ToastNotification.SendError(ex.Message, Resource.Failed_to_enter_glean_mode);
                    }
                }
                else
                {
                    try
                    {
                        await Task.Run(() => { _gg.ExitGlean(); });
                    }
                    catch (Exception ex)
                    {
                        ToastNotification.SendError(ex.Message, Resource.Failed_to_exit_glean_mode);
                    }
                }
                IsBusy = false;
                DisplayName = _gg.IsGleanModeActive ? Resource.CloseAll : Resource.OpenAll;
                (Command as RelayCommand)?.RaiseCanExecuteChanged();

                _applicationServices.InvalidateCommandManager();
            }
        }

        /// <summary>
        /// Tares the gage from the diagnostics screen while showing a progress overlay.
        /// </summary>
        private class TareButton : IconButtonViewModel
        {
            private readonly IApplicationServiceProvider _appServices;
            private readonly IHMGrainGage _gg;

            public TareButton(IHMGrainGage hm800, IApplicationServiceProvider appServices)
            {
                _gg = hm800;
                _appServices = appServices;
                Command = new RelayCommand(PerformTare, CanPerformTare);
                DisplayName = Resource.Tare;
            }

            private bool CanPerformTare()
            {
                if (IsBusy)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// The overlay, disabling diagnostics and the tare all run inside the background task.
            /// A tare exception is logged and sent to the user, not rethrown. After the task
            /// completes, diagnostics are enabled again whether or not they were on before. Only
            /// InvalidOperationException from that call is caught.
            /// </summary>
            private async void PerformTare()
            {
                _gg.Logger.Info("Diagnostics Tare button clicked. Performing Tare.");
                IsBusy = true;
                await Task.Run(() =>
                {
                    ProgressOverlayMessage progress = ProgressOverlayMessage.Show(Resource.Cal_TaringTransitionMessage,
                        true);
                    try
                    {
                        // Diagnostics are switched off before Tare when they are currently
                        // enabled.
                        if (_gg.IsDiagnosticsEnabled)
                        {
                            _gg.DisableDiagnostics();
                        }

                        _gg.Tare();
                    }
                    catch (Exception ex)
                    {
                        _gg.Logger.Error(ex.Message, ex);
                        UserNotification.SendError(ex.Message,
                            Resource.CalibrationViewModel_Tare_Tare_Error);
                    }

                    // Reached whether or not Tare threw, because the catch above does not rethrow,
                    // so the overlay is hidden either way.
                    progress.RequestHide();
                });
                try
                {
                    _gg.EnableDiagnostics();
                }
                catch (InvalidOperationException ex)
                {
                    _gg.Logger.Error(ex.Message, ex);
                    _gg.Logger.Info("Workaround for collection enabled after performing tare.");
                }

                // Clearing IsBusy and invalidating the command manager lets CanPerformTare return
                // true and the button re-enable.
                IsBusy = false;
                _appServices.InvalidateCommandManager();
            }
        }

        #endregion
        #endregion
    }
}
