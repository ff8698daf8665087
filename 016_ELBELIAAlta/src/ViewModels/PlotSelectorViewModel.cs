/*
 * A lightbox for picking a plot on a spatial screen. It is loaded either through its nested
 * PlotSelectorMessage or, via Load, through the screen-level PlotSelectorMessage in this
 * namespace. Each fresh load reads map info, takes a new SpatialScreenViewModel from the kernel
 * and places it at the requested plot or at range 1, row 1. When a sub-map is active, it names the
 * view after the sub-map and moves to the sub-map's start plot if needed. OK returns the selected
 * plot and cancel returns the plot it was loaded with. Hide answers the screen message when one is
 * set, otherwise the lightbox message with a bundle. Dispose runs Cleanup and then raises
 * Disposed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels.Maps;
using ELBELIA.Alta.ViewModels.Spatial;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using PlotKey = ELBELIA.Alta.Map.PlotKey;

namespace ELBELIA.Alta.ViewModels
{
    public class PlotSelectorViewModel : LightboxViewModel<PlotSelectorViewModel.PlotSelectorMessage>, DorneBex.Mvvm.ViewModel.IViewModel
    {
        /// <summary>
        /// Raised once the program's view model locator has let this view model go; the PlotSelector view listens for it.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Cleanup runs before Disposed, so listeners see the spatial screen already cleaned.
        /// </summary>
        public void Dispose()
        {
            Cleanup();
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The same key is used when Hide writes the bundle and when GetSelectedPlotFromBundle
        /// reads it.
        /// </summary>
        public const string SelectedPlotKey = "selectedPlot";
        private readonly IMapStorageAccess _storageAccess;
        private readonly IViewModelLocator _viewModelLocator;
        private ICommand _exportCommand;
        /// <summary>
        /// Returned by CloseLightbox, so cancelling gives back the plot the selector was opened
        /// with.
        /// </summary>
        private PlotPosition _initialPlot;
        private string _mapName;
        private ICommand _okSelectedCommand;
        private SpatialScreenViewModel _spatialScreen;
        private SubMapInfo _subMapInfo;
        /// <summary>
        /// Lets OnLightboxLoad recognise a reload of the same message.
        /// </summary>
        private PlotSelectorMessage _lastLoaded;

        public PlotSelectorViewModel(IMapStorageAccess storageAccess, IViewModelLocator viewModelLocator)
        {
            if (storageAccess == null) { throw new ArgumentNullException(nameof(storageAccess)); }
            if (viewModelLocator == null) { throw new ArgumentNullException(nameof(viewModelLocator)); }

            _storageAccess = storageAccess;
            _viewModelLocator = viewModelLocator;
        }

        public ICommand ExportCommand
        {
            get { return _exportCommand ?? (_exportCommand = new RelayCommand(ShowExportOptions, CanShowExportOptions)); }
        }

        public string MapName
        {
            get { return _mapName; }
            set
            {
                _mapName = value;
                RaisePropertyChanged(() => MapName);
            }
        }

        public ICommand OkSelectedCommand
        {
            get { return _okSelectedCommand ?? (_okSelectedCommand = new RelayCommand(OkSelected, CanOkBeSelected)); }
        }

        public SpatialScreenViewModel SpatialScreen
        {
            get { return _spatialScreen; }
            private set
            {
                _spatialScreen = value;
                RaisePropertyChanged(() => SpatialScreen);
            }
        }

        /// <summary>
        /// Shows the message right away; the caller keeps the returned message to follow its
        /// result.
        /// </summary>
        public static PlotSelectorMessage ShowLightbox(PlotPosition selectedPlot)
        {
            var message = new PlotSelectorMessage(selectedPlot);
            message.Show();
            return message;
        }

        /// <summary>
        /// Returns null when there is no bundle, when the key is absent, or when the stored value
        /// is not a PlotPosition.
        /// </summary>
        public static PlotPosition GetSelectedPlotFromBundle(BundleEventArgs e)
        {
            if (e.Bundle == null) { return null; }
            object rtnVal;
            e.Bundle.TryGetValue(SelectedPlotKey, out rtnVal);
            return rtnVal as PlotPosition;
        }

        public override void Cleanup()
        {
            if (SpatialScreen != null) { SpatialScreen.Cleanup(); }
            base.Cleanup();
        }

        public bool CanOkBeSelected()
        {
            // In design mode the command is always enabled.
            if (IsInDesignModeStatic) { return true; }
            if (SpatialScreen.SelectedPlot == null) { return false; }
            // _subMapInfo is only filled during load when a sub-map context exists.
            if (SubMapInfo.IsOutSideSubMap(SpatialScreen.SelectedPlot, _subMapInfo)) { return false; }
            return true;
        }

        public void Hide(PlotPosition selectedPlot)
        {
            // The screen-message path returns early, so the lightbox message is not answered in
            // that case.
            if (_screenMessage != null)
            {
                _screenMessage.SelectedPlot = selectedPlot;
                _screenMessage.Hide();
                SpatialScreen.Cleanup();
                return;
            }

            // Lightbox path: OK is sent with the plot stored under SelectedPlotKey.
            CurrentLightboxMessage.RequestHide(OverlayMessageResult.OK,
                new BundleEventArgs(new Dictionary<string, object>
                {
                    {SelectedPlotKey, selectedPlot}
                }));
            SpatialScreen.Cleanup();
        }

        public void OkSelected()
        {
            Hide(SpatialScreen.SelectedPlot);
        }

        /// <summary>
        /// Set only by Load; once set, every later Hide answers this message.
        /// </summary>
        private ELBELIA.Alta.ViewModels.PlotSelectorMessage _screenMessage;

        /// <summary>Loads the selector for the program's screen message, as a lightbox message loads it.</summary>
        internal void Load(ELBELIA.Alta.ViewModels.PlotSelectorMessage message)
        {
            // A new lightbox message is built on each call, so the reference check in
            // OnLightboxLoad never matches and every Load does a full reload.
            _screenMessage = message;
            OnLightboxLoad(new PlotSelectorMessage(message.SelectedPlot));
        }

        protected override async void OnLightboxLoad(PlotSelectorMessage msg)
        {
            // Both checks are reference comparisons: the same message and the same plot object as
            // the screen already shows.
            if (_lastLoaded == msg && msg.SelectedPlot == SpatialScreen.SelectedPlot)
            {
                //This typically occurs when a sub-window gets activated, so basically only refresh our screen
                SpatialScreen.InvalidateAll();
                return;
            }

            _lastLoaded = msg;

            // Cleared before the awaits, so a cancel during loading returns a null plot.
            _subMapInfo = null;
            _initialPlot = null;

            MapInfo mapInfo = await _storageAccess.CachedStorage.GetMapInfo();
            // Each full load replaces the spatial screen with a new one from the CleanOnMain
            // context.
            SpatialScreen = _viewModelLocator.GetFromKernel<SpatialScreenViewModel>(ViewContext.CleanOnMain);
            
            if (msg.SelectedPlot == null)
            {
                SpatialScreen.Range = 1;
                SpatialScreen.Row = 1;
            }
            else
            {
                SpatialScreen.SelectedPlot = msg.SelectedPlot;
            }


            // With no sub-map active the view is named after the whole map and the requested
            // position is kept.
            if (_storageAccess.MapContext.SubmapContext == null)
            {
                MapName = mapInfo.Name;
            }
            else
            {
                _subMapInfo = await _storageAccess.CachedStorage.GetSubMapInfo(_storageAccess.MapContext.SubmapContext.MapName);
                // A second lookup by the sub-map's own name must give an equal result; otherwise
                // loading throws with the sub-map and map names.
                if (await _storageAccess.CachedStorage.GetSubMapInfo(_subMapInfo.Name) != _subMapInfo)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                        Resource.PlotSelectorViewModel_OnLightboxLoad_Submap__0__does_not_exist_in_map__1_, _subMapInfo.Name, mapInfo.Name));
                }
                MapName = _subMapInfo.Name;
                //Make sure initial plot is inside submap, if not - set range/row to start of submap
                if (msg.SelectedPlot == null || ELBELIA.Alta.Spatial.GridSpatial.IsOutSideSubMap(new PlotKey(SpatialScreen.Range, SpatialScreen.Row), _storageAccess.MapContext.SubmapContext))
                {
                    SpatialScreen.Range = _subMapInfo.StartPlotPosition.Range;
                    SpatialScreen.Row = _subMapInfo.StartPlotPosition.Row;
                }
            }

            // Stores the requested plot, not any start-plot adjustment, so cancel hands back
            // exactly what the caller passed.
            _initialPlot = msg.SelectedPlot;
        }

        /// <summary>
        /// A toolbox cancel is treated like closing: the initial plot is returned.
        /// </summary>
        protected override void CloseLightbox(ToolboxCancelledEventArgs obj)
        {
            CloseLightbox();
        }

        public void CloseLightbox()
        {
            Hide(_initialPlot);
        }

        private bool CanShowExportOptions()
        {
            // Export is enabled only when a screen exists, an attribute is selected, and at least
            // one attribute is a map image or an overlay.
            if (SpatialScreen == null) { return false; }
            if (SpatialScreen.SelectedAttribute == null) { return false; }

            return SpatialScreen.Attributes.Any(
                item => item.SpatialAttributeType == SpatialAttributeType.MapImage || item.SpatialAttributeType == SpatialAttributeType.Overlay);
        }

        /// <summary>
        /// The export lightbox is shown and its result is discarded, not awaited.
        /// </summary>
        private void ShowExportOptions()
        {
            // A null sub-map is passed when no sub-map is active.
            _ = ExportOptionsViewModel.GetLightboxMessage(_storageAccess.MapContext.SystemMapInfo, _subMapInfo).Show();
        }

        #region Nested Type: PlotSelectorMessage

        /// <summary>
        /// Carries the requested plot into the lightbox; the plot can be read or replaced after
        /// construction.
        /// </summary>
        public class PlotSelectorMessage : LightboxMessage<Views.PlotSelector>
        {
            public PlotSelectorMessage(PlotPosition selectedPlot)
            {
                SelectedPlot = selectedPlot;
            }

            public PlotPosition SelectedPlot { get; set; }
        }

        #endregion
    }
}
