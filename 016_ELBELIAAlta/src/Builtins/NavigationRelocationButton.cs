/*
 * A harvest-screen button that opens and closes the active navigation service's relocation
 * overlay. It is disabled while a plot is running or the cycle button is counting down. The
 * selection toggles on each click. When the overlay hides with a result, a navigator is built from
 * that result's navigation data and the current map context, and then activated.
 */
using ELBELIA.Alta.Core;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins
{
    /// <summary>
    /// Button class that provides the button which relocates the active navigation.
    /// </summary>
    [Injectable(InjectAs.Transient)]
    public sealed class NavigationRelocationButton : HarvestButton
    {
        private readonly ICycleButtonStateMachine _cycleButton;
        private readonly INavigatorActivator _navigatorActivator;
        private readonly IServiceProvider _services;

        private INavigationSetupMessage? _relocateMsg = default;

        public NavigationRelocationButton(INavigatorActivator navigatorActivator, IServiceProvider services, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _navigatorActivator = navigatorActivator ?? throw new ArgumentNullException(nameof(navigatorActivator));
            // The container is kept for later use: it resolves map storage when the overlay hides
            // and is handed on to CreateNavigator.
            _services = services;

            // The cycle state machine is taken from the container and is required, so it must be
            // registered.
            _cycleButton = services.GetRequiredService<ICycleButtonStateMachine>();

            this.Icon = ButtonIcons.Relocation;
        }

        #region Properties

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        /// <remarks>
        /// This button always participates in exclusive selection.
        /// </remarks>
        public override bool IsExclusiveSelection => true;

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        /// <remarks>
        /// This button will never explicitly request the harvest screen to show.
        /// </remarks>
        public override bool IsHarvestScreenRequester => false;

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override string Name => "Relocate";

        #endregion // Properties

        #region Methods
        
        /// <summary>
        /// Relocation is refused once a plot has started or a cycle countdown is running.
        /// </summary>
        protected override bool CanClick()
        {
            if (null != _cycleButton)
            {
                // Plot already started.
                if (_cycleButton.IsPlotStarted)
                    return false;

                // Cycle button is counting down.
                if (_cycleButton.IsCountingDown)
                    return false;
            }

            // Allow.
            return true;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        protected override async Task OnClick()
        {
            // Toggle state.
            IsSelected = !IsSelected;

            // Open relocation up.
            if (IsSelected)
            {
                // The active service may offer no relocation overlay. A null message undoes the
                // selection that was just toggled on.
                _relocateMsg = _navigatorActivator.ActiveNavigationService.GetSetupMessage(true);
                if (null == _relocateMsg)
                {
                    IsSelected = false;
                }
                else
                {
                    // The overlay is shown without a view context.
                    _relocateMsg.ViewContext = ViewContext.None;
                    await _relocateMsg.Show();
                    _relocateMsg.AfterHidden(async m => await WhenRelocationOverlayHides(m));
                }
            }

            // Close it.
            else
            {
                // Clearing Result before hiding makes the hide handler treat the close as a
                // cancel, so no relocation takes place.
                await _relocateMsg!.TryHide(m => m.Result = null);
            }
        }

        #endregion // Methods

        /// <summary>
        /// Runs on every hide and always clears the selection. A null Result means the overlay was
        /// dismissed without choosing a new location.
        /// </summary>
        private async Task WhenRelocationOverlayHides(INavigationSetupMessage message)
        {
            IsSelected = false;

            // Sure, we hid it.
            if (null == message.Result)
            {
                return;
            }

            var storage = _services.GetRequiredService<IMapStorageAccess>();

            // The navigator is created by the active service from the chosen navigation data and
            // the current map context.
            var nav = await _navigatorActivator.ActiveNavigationService.CreateNavigator(message.Result.NavigationData, storage.MapContext, _services);

            // Activation is given the same service and the same navigation data used to create the
            // navigator.
            await _navigatorActivator.ActivateNavigator(_navigatorActivator.ActiveNavigationService, message.Result.NavigationData, nav);
        }
    }
}
