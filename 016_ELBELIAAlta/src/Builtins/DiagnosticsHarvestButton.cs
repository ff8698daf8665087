using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Diagnostics;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins
{
    /// <summary>
    /// Harvest screen button that opens the diagnostics overlay.
    /// </summary>
    [Injectable(InjectAs.Transient)]
    public class DiagnosticsHarvestButton : HarvestButton
    {
        #region Fields

        private readonly ICycleButtonStateMachine _cycleButton;
        private readonly IPluginAccessor _pluginAccessor;

        /// <summary>
        /// Held from opening until the overlay is hidden, so a second click while selected can
        /// close the same overlay.
        /// </summary>
        private DiagnosticsMessage? _message = default;
        /// <summary>
        /// Set only once collection was switched off for the overlay; it tells the hide handler
        /// whether to offer turning collection back on.
        /// </summary>
        private bool _reEnableCollection = false;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Create a new instance of <see cref="DiagnosticsHarvestButton"/>.
        /// </summary>
        /// <param name="pluginAccessor">Application plugins accessor.</param>
        /// <param name="cycleButton">Cycle button to check on states.</param>
        /// <exception cref="ArgumentNullException">One or more arguments are null.</exception>
        public DiagnosticsHarvestButton(IPluginAccessor pluginAccessor, ICycleButtonStateMachine cycleButton, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
            _cycleButton = cycleButton ?? throw new ArgumentNullException(nameof(cycleButton));

            // We want this on top.
            this.SortOrder = -10;
            this.Icon = ButtonIcons.Diagnostics;

            // Changes on the cycle button can change the result of CanClick, so each one makes the
            // command re-query its enabled state.
            _cycleButton.PropertyChanged += WhenPropertyChanges;
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// The active plot collector.
        /// </summary>
        public IPlotCollector? ActivePlotCollector
        {
            get => _pluginAccessor.Plugins.PlotCollectors?.ActivePlotCollectorInterface;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        /// <remarks>
        /// This specific button always participates in exclusive lock selection.
        /// </remarks>
        public override bool IsExclusiveSelection => true;

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        /// <remarks>
        /// This specific button never requests the harvest screen.
        /// </remarks>
        public override bool IsHarvestScreenRequester => false;

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override string Name => "Diagnostics";

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Check enabled state.
        /// </summary>
        protected override bool CanClick()
        {
            // No diagnostic plugins.
            if (!_pluginAccessor.Plugins.DiagnosticsProviderServices.EnabledServices.Any())
                return false;

            // We must be in... no plot collector or a collector active and not cycling.
            // Anything other than harvest order we can enable.
            if (_pluginAccessor.Plugins.NavigationServices.NavigationOrder == NavigationOrder.Harvest)
            {
                // Has to be a plot collector, a plot after all.
                if (null == ActivePlotCollector || ActivePlotCollector.IsCycling || ActivePlotCollector.IsPlotInProgress)
                    return false;

                // -or- the count down has started.
                if (null != _cycleButton && _cycleButton.IsCountingDown)
                    return false;
            }

            // Enable.
            return true;
        }

        /// <summary>
        /// The handler is removed only when disposing explicitly; a finalizer pass skips it because
        /// the cycle button may already be gone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposing)
                return;

            _cycleButton.PropertyChanged -= WhenPropertyChanges;
        }

        /// <summary>
        /// Click action taken whenever this button is clicked.
        /// </summary>
        protected override async Task OnClick()
        {
            // Turning it off.
            if (IsSelected)
            {
                // Hiding the overlay runs the hide handler, which clears the selection and
                // releases the cycle lock, so this path does neither itself.
                _message?.TryHide();
                _message = null;
                return;
            }
            // Turning it on.
            else
            {
                // Selecting and locking come before collection is wound down, so no other
                // exclusive button or cycle can start while the overlay is prepared.
                IsSelected = true;
                _cycleButton?.PlaceCycleLock(this);

                // Notify of intent to cycle.
                if (null != ActivePlotCollector && ActivePlotCollector.CollectionEnabled)
                {
                    // The progress message is disposed in the finally block, so it closes even
                    // when disabling collection throws.
                    ProgressMessage? msg = await ProgressMessage.ShowAsync().ConfigureAwait(false);
                    try
                    {
                        await Task.Run(async () =>
                        {                           
                            await ActivePlotCollector.DisableCollection().ConfigureAwait(false);
                            // Set only after DisableCollection returns without throwing; if it
                            // throws, the flag keeps its earlier value.
                            _reEnableCollection = true;
                        }).ConfigureAwait(false);

                        // Failed to wind down...
                        if (ActivePlotCollector.CollectionEnabled)
                        {
                            // Collection is still on, so the overlay never opens; selection and
                            // lock are undone here because no hide handler will run.
                            IsSelected = false;
                            _cycleButton?.ReleaseCycleLock(this);
                            return;
                        }
                    }
                    catch
                    {
                        // The overlay never opens, so no hide handler will undo selection and lock.
                        IsSelected = false;
                        _cycleButton?.ReleaseCycleLock(this);
                        throw;
                    }
                    finally
                    {
                        if (null != msg)
                            await msg.DisposeAsync();
                    }
                }
                else _reEnableCollection = false;
            }

            // The overlay is built only after collection is confirmed off or was never on.
            _message = new DiagnosticsMessage(true)
                .AfterHidden(async m => await WhenLightboxHidden().ConfigureAwait(false));

            await _message.Show().ConfigureAwait(false);
        }

        private async Task WhenLightboxHidden()
        {
            // Selection and lock are released first, so the button and the cycle button are free
            // again even if re-enabling collection fails.
            IsSelected = false;
            _cycleButton?.ReleaseCycleLock(this);

            if (_reEnableCollection)
            {
                ProgressMessage? msg = await ProgressMessage.ShowAsync().ConfigureAwait(false);
                try
                {
                    await Task.Run(async () =>
                    {
                        // Collection comes back only if the user agrees to the warning; declining
                        // leaves it off.
                        if (await UserNotification.ShowWarning(Resource.MainMenuViewModel_DiagnosticCheck_MayContinue,
                            Resource.MainMenuViewModel_DiagnosticCheck_MayContinue_Title).ConfigureAwait(false))
                        {
                            // Make sure we're disabled.
                            await ActivePlotCollector!.DisableCollection().ConfigureAwait(false);

                            // Full enable.
                            await ActivePlotCollector.EnableCollection().ConfigureAwait(false);
                        }
                    });
                }
                finally
                {
                    if (null != msg)
                        await msg.DisposeAsync();
                }
            }
        }

        private void WhenPropertyChanges(object? sender, PropertyChangedEventArgs e) => base.Command.InvalidateCanExecute();

        #endregion // Methods
    }
}
