/*
 * Provides the harvest-screen button that opens observation dialogs, both when clicked and
 * automatically when the start or cycle button is pressed, the navigator changes, the collector
 * reaches a new plot in random navigation, or a template brings new custom traits. The constructor
 * registers the button on the shared observation manager, whose tracker supplies post- and
 * pre-harvest plot positions. The automatic path first runs guard checks and places the cycle
 * lock. It then shows a post-harvest dialog and, once that is hidden, a pre-harvest dialog, and
 * the lock is released whenever a dialog hides or there is nothing to show. Dispose undoes the
 * constructor's event subscriptions and clears the manager's tracker and button slot.
 */
using Microsoft.Extensions.Logging;
using AsyncAwaitBestPractices;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Harvest;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins
{
    [Injectable(InjectAs.Transient)]
    public class CombineObservationButton
        : HarvestButton, ICombineObservationButton
    {
        /// <summary>
        /// Harvest-context cycle state machine resolved from the locator; this button places its
        /// lock while a dialog is open and releases it, as owner, when the dialog hides.
        /// </summary>
        private readonly ICycleButtonStateMachine _cycleButton;
        /// <summary>
        /// Captured once at construction and never reassigned, so the CurrentCollectorPieceChanged
        /// subscription stays on this instance even after NavigatorChanged fires.
        /// </summary>
        private readonly INavigator _navigator;
        /// <summary>
        /// Same object as the injected navigatorManager, kept so Dispose can detach
        /// NavigatorChanged.
        /// </summary>
        private readonly INavigatorManager _navigatorWatcher;
        private readonly ICombineObservationManager _observationManager;
        private readonly IMapStorageAccess _storageAccess;
        private readonly ITemplateContext _templateContext;
        /// <summary>
        /// Manually opened lightbox, created on the first ShowDialog() call and reused by later
        /// clicks until Dispose clears it.
        /// </summary>
        private CombineObservationsMessage _message;

        public CombineObservationButton(
            IViewModelLocator locator,
            ITemplateContext templateContext,
            INavigatorManager navigatorManager,
            IMapStorageAccess storageAccess,
            ICombineObservationManager observationManager, 
            ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            // Both are dereferenced in the constructor, so null is rejected before any
            // subscription is made.
            ArgumentNullException.ThrowIfNull(locator);
            ArgumentNullException.ThrowIfNull(navigatorManager);

            _templateContext = templateContext ??
                               throw new ArgumentNullException(nameof(templateContext));
            _navigator = navigatorManager.Navigator;
            _navigatorWatcher = navigatorManager;

            _storageAccess = storageAccess;
            _observationManager = observationManager;

            // Every subscription made here is removed again in Dispose.
            _navigatorWatcher.NavigatorChanged += WhenNavigatorChanges;
            _navigator.CurrentCollectorPieceChanged += WhenCollectorPieceChanges;
            _cycleButton = locator.GetViewModel<ICycleButtonStateMachine>(MelbevoViewContext.Harvest);
            _cycleButton.StartButtonClicked += WhenStartButtonClicked;
            _cycleButton.OnCycleButtonClicked += WhenCycleButtonClicked;

            _templateContext.TemplateChanged += WhenTemplateChanges;

            Icon = ButtonIcons.Plot;
            
            // The manager holds a single button; a second instance logs an error and then takes
            // over the slot.
            if (_observationManager.CombineObservationButton != null)
            {
                Logger.LogError("Overridding existing combine observation button.");
            }

            _observationManager.CombineObservationButton = this;
        }

        public override bool IsExclusiveSelection => true;
        public override bool IsHarvestScreenRequester => false;
        public override string Name => "Observations";
        /// <summary>
        /// Read through the manager on each access, so it reflects whatever tracker the manager
        /// currently holds, including null after CleanupObservationTracker.
        /// </summary>
        protected IObservationTracker ObservationTracker => _observationManager.ObservationTracker;

        /// <summary>
        /// Determines whether the template has custom traits
        /// </summary>
        public bool HasCustomTraits
        {
            get
            {
                if (_templateContext.Template == null)
                {
                    return false;
                }

                // True only if at least one custom trait has a non-reserved name; a null trait
                // list falls back to false.
                return _templateContext.CustomTraits?.Any(trait => !ReservedTraits.IsReservedTraitName(trait.Name)) ??
                       false;
            }
        }

        /// <summary>
        /// Determines whether the template has pre harvest traits
        /// </summary>
        public bool HasPreHarvestTraits
        {
            get
            {
                if (_templateContext.Template == null)
                {
                    return false;
                }

                // A null list and an empty list both count as having no pre-plot traits.
                if (_templateContext.Template.PrePlotTraits == null || _templateContext.Template.PrePlotTraits.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Determines whether the template has post harvest traits
        /// </summary>
        public bool HasPostHarvestTraits
        {
            get
            {
                if (_templateContext.Template == null)
                {
                    return false;
                }

                if (_templateContext.Template.PostPlotTraits == null || _templateContext.Template.PostPlotTraits.Count == 0)                
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Displays a dialog showing specific plots and traits
        /// that need to be collected.
        /// </summary>
        public async Task<IScreenChangeMessage> ShowDialog(IList<PlotPosition> plots, TraitCollectionTime collectionTime)
        {
            // Builds a new message on every call rather than reusing _message; its hidden callback
            // releases the cycle lock, which the automatic flow relies on to free the lock it
            // placed.
            var dialogMsg = CombineObservationsViewModel.GetLightboxMessage(plots, collectionTime);

            dialogMsg.AfterHidden(_ =>
            {
                ReleaseCycleLock();
                return ValueTask.CompletedTask;
            });

            // Returned after Show completes so the caller can attach further AfterHidden
            // callbacks.
            await dialogMsg.Show();
            return dialogMsg;
        }

        /// <summary>
        /// Shows the combine observation dialog
        /// </summary>
        public async Task<IScreenChangeMessage> ShowDialog()
        {
            // Acts as a toggle: while selected, a click tries to hide the open message and returns
            // it without showing it again.
            if (IsSelected)
            {
                _message?.TryHide();
            }
            else
            {
                IsSelected = true;
                // The lock is placed before the dialog appears; WhenLightboxHidden clears the
                // selection and releases it.
                _cycleButton?.PlaceCycleLock(this);

                if (_message == null)
                {
                    Logger.LogInformation("Creating combine observation lightbox message");
                    _message = CombineObservationsViewModel.GetLightboxMessage();
                }
                else
                {
                    Logger.LogDebug("Re-showing existing combine observation view");
                }

                // Registered on every show, including when an existing message is shown again.
                _message.AfterHidden(async m => await WhenLightboxHidden(m));
                await _message.Show();
            }

            return _message;
        }

        /// <summary>
        /// Always clickable, because ShowDialog handles the already-open case itself.
        /// </summary>
        protected override bool CanClick()
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Handlers are detached after base disposal so that no later event reaches this
            // instance.
            _cycleButton.StartButtonClicked -= WhenStartButtonClicked;
            _cycleButton.OnCycleButtonClicked -= WhenCycleButtonClicked;
            _templateContext.TemplateChanged -= WhenTemplateChanges;
            _navigatorWatcher.NavigatorChanged -= WhenNavigatorChanges;
            _navigator.CurrentCollectorPieceChanged -= WhenCollectorPieceChanges;

            CleanupObservationTracker();

            _message = null;
            _observationManager.CombineObservationButton = null;
        }

        protected override Task OnClick()
        {
            return ShowDialog();
        }

        /// <summary>
        /// Disposes and nulls out the observation tracker
        /// </summary>
        private void CleanupObservationTracker()
        {
            Logger.LogDebug("Cleaning up combine observation services");
            // After this the manager holds a null tracker until a new one is assigned.
            ObservationTracker.Dispose();
            _observationManager.ObservationTracker = null;
        }

        /// <summary>
        /// Release the cycle lock
        /// </summary>
        private void ReleaseCycleLock()
        {
            // Released with this button as owner, matching each PlaceCycleLock(this).
            _cycleButton?.ReleaseCycleLock(this);
        }

        /// <summary>
        /// If there is no cycle button, no non-reserved custom trait, manual navigation order, or a
        /// disabled popup setting, this returns a completed task before any lock is placed.
        /// </summary>
        private Task ShowAutomaticCombineObservations()
        {
            if (_cycleButton == null)
            {
                return Task.CompletedTask;
            }

            if (HasCustomTraits == false)
            {
                return Task.CompletedTask;
            }

            // Call might have been delayed due to a time lapse on manual
            if (_navigator.NavigationOrder == NavigationOrder.Manual)
            {
                return Task.CompletedTask;
            }

            if (!_observationManager.IsAutomaticObservationPopupEnabled)
            {
                Logger.LogInformation("Automatic combine observations are disabled.");
                return Task.CompletedTask;
            }

            return ShowPostHarvestPlots();
        }

        /// <summary>
        /// Worked case: with 3 post-harvest positions and 2 pre-harvest positions, the lock is
        /// placed and the post dialog lists 3 plots. Hiding it releases the lock, the callback
        /// below places it again, the pre dialog lists 2 plots, and hiding that dialog releases the
        /// lock.
        /// </summary>
        private async Task ShowPostHarvestPlots()
        {
            _cycleButton?.PlaceCycleLock(this);

            var positions = ObservationTracker.PopPostHarvestPositions();

            // If there are no post plots, only process pre harvest positions
            if (positions.Count == 0 || HasPostHarvestTraits == false)
            {
                // ShowPreHarvestPlots releases the lock itself when it has nothing to show, or
                // through its dialog's hidden callback when it does.
                await ShowPreHarvestPlots();
                return;
            }

            // The {0} placeholder is filled by the logger from positions.Count as a structured
            // argument.
            Logger.LogInformation("Showing post harvest observations dialog for {0} plots", positions.Count);

            // The post-harvest dialog's own AfterHidden releases the lock. The callback below
            // places it again before the pre-harvest step.
            var msg = await ShowDialog(positions, TraitCollectionTime.PostHarvest);

            // Handle the post harvest dialog closed event
            msg.AfterHidden(_ =>
            {
                // Show pre harvest plots all at once after dismissing post harvest dialog
                _cycleButton?.PlaceCycleLock(this);
                // Not awaited inside the callback; SafeFireAndForget starts the pre-harvest step
                // without blocking the hide handler.
                ShowPreHarvestPlots().SafeFireAndForget();
            });
        }

        
        /// <summary>
        /// Positions are read with Get instead of Pop; a null or empty list, or a template without
        /// pre-plot traits, releases the lock and ends the flow.
        /// </summary>
        private Task ShowPreHarvestPlots()
        {
            var positions = ObservationTracker.GetPreHarvestPositions();
            if (positions == null || positions.Count == 0 || HasPreHarvestTraits == false)
            {
                Logger.LogDebug("No pre harvest observations to show");

                ReleaseCycleLock();
                return Task.CompletedTask;
            }

            var collectionTime = TraitCollectionTime.PreHarvest;
            Logger.LogInformation("Showing pre harvest observations for {0} plots", positions.Count);
            return ShowDialog(positions, collectionTime);
        }

        /// <summary>
        /// Async void event handler that reacts only to location changes and runs its work through
        /// e.HandleAsync.
        /// </summary>
        private async void WhenCollectorPieceChanges(object sender, CurrentCollectorPieceChangedEventArgs e)
        {
            if (!e.IsLocationChange)
            {
                // Not a new plot
                return;
            }

            await e.HandleAsync(async () =>
            {
                // Only in random navigation mode is the tracker discarded on each new plot. The
                // automatic flow then runs unless the start button is still visible.
                if (_storageAccess.IsRandomNavigationEnabled())
                {
                    CleanupObservationTracker();

                    if (_cycleButton == null || _cycleButton.IsStartVisible)
                    {
                        return;
                    }

                    ShowAutomaticCombineObservations().SafeFireAndForget();
                }
            });
        }

        /// <summary>
        /// Each cycle click re-runs the automatic flow; the guards in
        /// ShowAutomaticCombineObservations decide whether a dialog appears.
        /// </summary>
        private void WhenCycleButtonClicked(object? sender, EventArgs e)
        {
            ShowAutomaticCombineObservations().SafeFireAndForget();
        }

        private Task WhenLightboxHidden(CombineObservationsMessage combineObservationsMessage)
        {
            // Runs when the manually opened message hides; it clears the selection so the next
            // click shows the dialog instead of hiding it.
            IsSelected = false;

            ReleaseCycleLock();
            return Task.CompletedTask;
        }

        // Handle direction changes
        private void WhenNavigatorChanges(object? sender, EventArgs e)
        {
            // Ignored while the start button is visible; otherwise the tracker is discarded before
            // the automatic flow runs again.
            if (_cycleButton == null || _cycleButton.IsStartVisible)
            {
                return;
            }

            CleanupObservationTracker();

            ShowAutomaticCombineObservations()
                .SafeFireAndForget();
        }

        private void WhenStartButtonClicked(object? sender, EventArgs e)
        {
            ShowAutomaticCombineObservations()
                .SafeFireAndForget();
        }

        /// <summary>
        /// Starts the automatic flow only when the new template brings custom traits, either on the
        /// first load or as traits missing from the previous template.
        /// </summary>
        private void WhenTemplateChanges(object sender, TemplateChangedEventArgs e)
        {
            if (e.Template == null)
            {
                return;
            }
            
            if (_cycleButton == null || _cycleButton.IsStartVisible)
            {
                return;
            }

            bool updated = false;

            // For comparison when there's an existing template
            if (e.PreviousTemplate != null && e.Template.CustomTraits.Any())
            {
                // Except keeps the traits of the new template that are not in the previous one:
                // new {A,B,C} against previous {A,B} gives {C}, which sets updated, while
                // identical lists give nothing. Every item Except returns comes from
                // e.Template.CustomTraits, so the check below passes whenever the result is
                // non-empty.
                var updatedCustomTraits = e.Template.CustomTraits.Except(e.PreviousTemplate.CustomTraits);
                if (updatedCustomTraits.Any(trait => e.Template.CustomTraits.Contains(trait)))
                {
                    updated = true;
                }
            }
            // If this is the first template load, and the template has traits
            else if (e.PreviousTemplate == null && e.Template.CustomTraits.Any())
            {
                updated = true;
            }

            // There could be a case where an existing template wasn't reset back to
            // having 0 traits
            if (!e.Template.CustomTraits.Any())
            {
                // Null-conditional because the tracker may already have been cleared by
                // CleanupObservationTracker.
                ObservationTracker?.Reset();
            }

            if (updated)
            {
                ShowAutomaticCombineObservations().SafeFireAndForget();
            }
        }

    }
}
