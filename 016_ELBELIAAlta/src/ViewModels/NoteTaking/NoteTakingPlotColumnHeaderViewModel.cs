/*
 * Keeps a plot column's header text in step with a shared identifier context. Whenever the plot is
 * set or the context reports a new selection, it fetches the three identifier values for that plot
 * and raises change notices for them and for the visibility flags. The visibility flags are not
 * stored here: they read and write straight through the identifier context, so every view model
 * using that context sees the same state. A command opens the note-taking settings lightbox,
 * seeded with this plot and its current identifier values.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using Mvvm.Overlay.Lightboxes;
using ELBELIA.Alta.Views;
using System.Windows;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage;

namespace ELBELIA.Alta.ViewModels.NoteTaking
{
    public class NoteTakingPlotColumnHeaderViewModel : ViewModelBase, DorneBex.Mvvm.ViewModel.IViewModel
    {
        /// <summary>
        /// Raised once the program's view model locator has let this view model go; its view listens for it.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Cleanup runs first, so the context's selection event no longer reaches this instance by
        /// the time listeners of Disposed react.
        /// </summary>
        public void Dispose()
        {
            Cleanup();
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        public NoteTakingPlotColumnHeaderViewModel(IIdentifierContext identifierContext)
        {
            if (identifierContext == null)
            {
                throw new ArgumentNullException("identifierContext");
            }
            _identifierContext = identifierContext;
            // The handler is attached before the first update, so a selection change raised during
            // the initial fetch still triggers another update.
            _identifierContext.SelectedIdChanged += OnSelectedIdsChanged;
            // At construction Plot is still null, so this call returns at once; the values are
            // first filled when a plot is assigned.
            UpdateSelectedIds();
        }

        public string ID1Value
        {
            get { return _id1Value; }
            set 
            { 
                _id1Value = value; 
                RaisePropertyChanged(() => ID1Value);
            }
        }
        public string ID2Value
        {
            get { return _id2Value; }
            set
            {
                _id2Value = value;
                RaisePropertyChanged(() => ID2Value);
            }
        }
        public string ID3Value
        {
            get { return _id3Value; }
            set
            {
                _id3Value = value;
                RaisePropertyChanged(() => ID3Value);
            }
        }
        /// <summary>
        /// Assigning a plot refetches all three values. Assigning null leaves the previous values
        /// in place, because the update returns early on a null plot.
        /// </summary>
        public PlotPosition Plot
        {
            get { return _plot; }
            set
            {
                _plot = value;
                RaisePropertyChanged(() => Plot);
                UpdateSelectedIds();
            }
        }

        /// <summary>
        /// Reads and writes go through the shared context rather than a field, so the getter
        /// reflects changes made elsewhere. This notice only covers this instance's own write.
        /// </summary>
        public bool ShowId2
        {
            get { return _identifierContext.Id2Visible; }
            set 
            {
                _identifierContext.ChangeId2Visibility(value);
                RaisePropertyChanged(()=>ShowId2);
            }
        }
        public bool ShowId3
        {
            get { return _identifierContext.Id3Visible; }
            set
            {
                _identifierContext.ChangeId3Visibility(value);
                RaisePropertyChanged(() => ShowId3);
            }
        }

        public ICommand ShowVisibleIDLightboxCommand
        {
            // The command is created on first read and reused afterwards.
            get { return _showVisibleIDLightboxCommand ?? (_showVisibleIDLightboxCommand = new RelayCommand(ShowVisibleIDsLightbox)); }
        }
        private void ShowVisibleIDsLightbox()
        {
            LightboxMessage.ShowLightbox(new NoteTakingSettingsLightboxViewModel.NoteTakingSettingsMessage(Plot, ID1Value, ID2Value, ID3Value), "notes");
        }

        public override void Cleanup()
        {
            _identifierContext.SelectedIdChanged -= OnSelectedIdsChanged;            
        }

        private void OnSelectedIdsChanged(object sender, EventArgs e)
        {
            UpdateSelectedIds();
        }
        /// <summary>
        /// Because this is async void, callers cannot await it. Each ID property is assigned as its
        /// lookup completes, after the caller has already returned.
        /// </summary>
        private async void UpdateSelectedIds()
        {
            if (Plot == null)
            {
                return;
            }
            // When the context has no first identifier, the plot's own text stands in for ID1. ID2
            // and ID3 are always looked up, each with a fresh PlotKey.
            ID1Value = _identifierContext.Id1 == null ? Plot.ToString() : await _identifierContext.GetId1Value(new PlotKey(Plot));
            ID2Value = await _identifierContext.GetId2Value(new PlotKey(Plot));
            ID3Value = await _identifierContext.GetId3Value(new PlotKey(Plot));
            // Bindings are told to reread both visibility flags from the context after each
            // refresh.
            RaisePropertyChanged(()=>ShowId2);
            RaisePropertyChanged(()=>ShowId3);
        }

        /// <summary>
        /// Shared with other view models; only this instance's handler is attached and removed
        /// here.
        /// </summary>
        private readonly IIdentifierContext _identifierContext;
        private string _id1Value;
        private string _id2Value;
        private string _id3Value;
        private PlotPosition _plot;
        private ICommand _showVisibleIDLightboxCommand;
    }
}
