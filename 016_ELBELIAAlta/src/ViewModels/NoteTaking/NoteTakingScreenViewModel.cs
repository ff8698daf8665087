/*
 * Backs the note-taking screen. It tracks the navigator's current collector piece, the template's
 * custom traits, the collection order and the traits-per-page setting, and it relays the
 * identifier context's selection changes through its own SelectedIdsChanged event. The constructor
 * attaches handlers to the navigator, the note-taking navigator, the identifier context, the
 * template context and storage, and Cleanup detaches them, so Dispose has to run before the
 * instance is dropped. Move, remove and edit act on the template context's selected trait. Add
 * opens a trait picker and passes the chosen list to the template context. Settings and editors
 * open as lightboxes hosted under the "notes" name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Views;
using Mvvm.Overlay;

using ELBELIA.Alta.Navigation;
using Mvvm.Overlay.Lightboxes;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.ViewModels.NoteTaking
{
    public class NoteTakingScreenViewModel : LightboxHostViewModel, DorneBex.Mvvm.ViewModel.IViewModel
    {
        /// <summary>
        /// Raised once the program's view model locator has let this view model go; the note-taking screen listens for it.
        /// </summary>
        public event EventHandler Disposed;

        public void Dispose()
        {
            Cleanup();
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Navigator, note-taking navigator, identifier context and template context are checked
        /// for null. The handlers are attached before the first snapshots of collector piece and
        /// traits are taken, and TraitsPerPage is read from cached storage before SettingChanged is
        /// attached.
        /// </summary>
        public NoteTakingScreenViewModel(INavigator navigator, INoteTakingNavigator noteTakingNavigator, IIdentifierContext identifierContext, ITemplateContext templateContext, ILightboxFactory viewFactory, IViewModelLocator locator, IMapStorageAccess storage, DorneBex.Mvvm.IViewFactory winViewFactory, DorneBex.Mvvm.IViewModelLocator viewModelLocator)
            : base("notes", viewFactory, locator)
        {
            if (navigator == null)
            {
                throw new ArgumentNullException("navigator");
            }
            if (noteTakingNavigator == null)
            {
                throw new ArgumentNullException("noteTakingNavigator");
            }
            if (identifierContext == null)
            {
                throw new ArgumentNullException("identifierContext");
            }
            if (templateContext == null)
            {
                throw new ArgumentNullException("templateContext");
            }
            _navigator = navigator;
            // These take the program's own view factory and locator, not the lightbox factory and
            // locator passed to the base class.
            ViewFactory = winViewFactory;
            ViewModelLocator = viewModelLocator;

            _noteTakingNavigator = noteTakingNavigator;
            _identifierContext = identifierContext;
            _templateContext = templateContext;
            _storage = storage;
            navigator.CurrentCollectorPieceChanged += OnCurrentCollectorPieceChanged;
            _noteTakingNavigator.CollectionOrderChanged += OnCollectionOrderChanged;

            _identifierContext.SelectedIdChanged += OnSelectedIdsChanged;
            _templateContext.TemplateChanged += OnTemplateChanged;
            UpdateCollectorPiece();
            UpdateTraits();
            // Yields 5 when storage holds no saved value; see GetTraitsPerPage.
            TraitsPerPage = NoteTakingSettingsLightboxViewModel.GetTraitsPerPage(_storage.CachedStorage.AsMapStorage());
            _storage.SettingChanged += OnSettingChanged;
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Only the traits-per-page setting is handled. Its value is fetched again from cached
            // storage, not taken from the event arguments.
            if (e.Name == NoteTakingSettingsLightboxViewModel.TraitsPerPageSettingName)
            {
                TraitsPerPage = NoteTakingSettingsLightboxViewModel.GetTraitsPerPage(_storage.CachedStorage.AsMapStorage());
            }
        }
        public ITemplateContext TemplateContext
        {
            get { return _templateContext; }
        }
        /// <summary>
        /// Raised with the same AsyncEventArgs the identifier context sent, after the ShowID2 and
        /// ShowID3 notices.
        /// </summary>
        public event EventHandler<AsyncEventArgs> SelectedIdsChanged;

        /// <summary>The program's view factory and view model locator; the note-taking screen builds its cells through them.</summary>
        public new DorneBex.Mvvm.IViewFactory ViewFactory { get; }

        public DorneBex.Mvvm.IViewModelLocator ViewModelLocator { get; }
        public ICollectorPiece CollectorPiece
        {
            get { return _collectorPiece; }
            set
            {
                _collectorPiece = value;
                RaisePropertyChanged("CollectorPiece");
            }
        }

        public IList<Trait> Traits
        {
            get { return _traits; }
            set
            {
                // The setter stores its own copy, and null becomes an empty list. Since the
                // constructor always sets Traits, it is non-null afterwards, and changes to the
                // template's list only show here after UpdateTraits runs again.
                _traits = value == null ? new List<Trait>() : new List<Trait>(value);
                RaisePropertyChanged("Traits");
            }
        }
        public NoteTakingCollectionOrder NoteTakingCollectionOrder
        {
            get { return _noteTakingNavigator.NoteTakingCollectionOrder; }
            set
            {
                // SafeFireAndForget starts the change without awaiting it.
                // OnCollectionOrderChanged raises this notice again once the navigator reports the
                // new order.
                _noteTakingNavigator.ChangeCollectionOrder(value).SafeFireAndForget();
                RaisePropertyChanged("NoteTakingCollectionOrder");
            }
        }

        public bool ShowID2
        {
            get { return _identifierContext.Id2Visible; }
        }
        public bool ShowID3
        {
            get { return _identifierContext.Id3Visible; }
        }
        public INoteTakingNavigator NotesNavigator
        {
            get { return _noteTakingNavigator; }
            set { _noteTakingNavigator = value; }
        }
        public ICommand ShowNoteTakingSettingsLightboxCommand
        {
            // Each command is built once on first read. Its can-execute predicate is the paired
            // Can method, evaluated by RelayCommand.
            get { return _showNoteTakingSettingsLightboxCommand ?? (_showNoteTakingSettingsLightboxCommand = new RelayCommand(ShowNoteTakingSettingsLightbox, CanShowNoteTakingSettingsLightbox)); }
        }
        public ICommand UpButtonCommand
        {
            get { return _upButtonCommand ?? (_upButtonCommand = new RelayCommand(UpClicked, CanSelectUp)); }
        }
        public ICommand DownButtonCommand
        {
            get { return _downButtonCommand ?? (_downButtonCommand = new RelayCommand(DownClicked, CanSelectDown)); }
        }
        public ICommand AddButtonCommand
        {
            get { return _addButtonCommand ?? (_addButtonCommand = new RelayCommand(AddClicked, CanSelectAdd)); }
        }
        public ICommand RemoveButtonCommand
        {
            get { return _removeButtonCommand ?? (_removeButtonCommand = new RelayCommand(RemoveClicked, CanSelectRemove)); }
        }
        public ICommand EditTraitCommand
        {
            get { return _editTraitCommand ?? (_editTraitCommand = new RelayCommand(EditTrait, CanEditTrait)); }
        }

        public int TraitsPerPage
        {
            get { return _traitsPerPage; }
            // MvvmLight's Set only stores the value and raises the notice when the value differs
            // from the current one.
            set { Set(ref _traitsPerPage, value); }
        }

        /// <summary>
        /// Editing is offered only when a trait is selected and its data type is not MultiValue.
        /// </summary>
        private bool CanEditTrait()
        {
            if (_templateContext == null)
            {
                return false;
            }
            if (_templateContext.SelectedTrait == null)
            {
                return false;
            }
            if(_templateContext.SelectedTrait.DataType == DataType.MultiValue)
            {
                return false;
            }
            return true;
        }
        private void EditTrait()
        {
            LightboxMessage.ShowLightbox(new MapTraitEditorLightboxViewModel.MapTraitEditorMessage(_templateContext.SelectedTrait));
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // The navigator is checked for null before its handler is detached; the other sources
            // are detached directly.
            if (_navigator != null)
            {
                _navigator.CurrentCollectorPieceChanged -= OnCurrentCollectorPieceChanged;
            }
            _templateContext.TemplateChanged -= OnTemplateChanged;
            _noteTakingNavigator.CollectionOrderChanged -= OnCollectionOrderChanged;
            _identifierContext.SelectedIdChanged -= OnSelectedIdsChanged;
            _storage.SettingChanged -= OnSettingChanged;
        }

        /// <summary>
        /// The ID visibility notices go out before the relayed event, so handlers of
        /// SelectedIdsChanged read current flags.
        /// </summary>
        private void OnSelectedIdsChanged(object sender, AsyncEventArgs e)
        {
            RaisePropertyChanged(()=> ShowID2);
            RaisePropertyChanged(() => ShowID3);
            var handler = SelectedIdsChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        private void OnCollectionOrderChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => NoteTakingCollectionOrder);
        }
        
        private bool CanSelectUp()
        {
            return _templateContext.CanMoveSelectedTraitUp();
        }
        public void UpClicked()
        {
            _templateContext.MoveSelectedTraitUp();
        }

        private bool CanSelectDown()
        {
            return _templateContext.CanMoveSelectedTraitDown();
        }
        private void DownClicked()
        {            
            _templateContext.MoveSelectedTraitDown();
        }


        private bool CanSelectAdd()
        {
            return true;
        }
        private void AddClicked()
        {
            // The picker is seeded with the template's current custom traits. Nothing changes
            // until it closes and OnTraitSelectorHidden runs.
            new TraitSelectionLightboxViewModel.TraitSelectionMessage(_templateContext.CustomTraits)
                .WhenHidden(OnTraitSelectorHidden)
                .Send();            
        }
        private void OnTraitSelectorHidden(IOverlayMessage<LightboxResult> msg)
        {
            // Only an OK result applies the selection; a missing result or any other outcome
            // leaves the template untouched. The picker's data is converted into a trait list and
            // passed whole to UpdateTraits.
            if(msg.Result != null && msg.Result.Result == Mvvm.Overlay.OverlayMessageResult.OK)
            {
                IList<Trait> selectedTraits = TraitSelectionLightboxViewModel.GetSelectedTraits(msg.Result.Data);                
                _templateContext.UpdateTraits(selectedTraits);
            }
        }

        private bool CanSelectRemove()
        {
            return _templateContext.CanRemoveSelectedTrait();
        }
        private void RemoveClicked()
        {
            _templateContext.RemoveSelectedTrait();
        }

        /// <summary>
        /// The settings lightbox needs a current note-taking entry, because its plot and identifier
        /// values seed the message.
        /// </summary>
        private bool CanShowNoteTakingSettingsLightbox()
        {
            if(NotesNavigator == null)
            {
                return false;
            }
            if (NotesNavigator.Current == null)
            {
                return false;
            }
            return true;
        }

        private void ShowNoteTakingSettingsLightbox()
        {
            if(NotesNavigator != null && NotesNavigator.Current != null)
            {
                // Each .Result waits synchronously on the calling thread for its lookup to finish
                // before the message is built.
                var id1 = NotesNavigator.Current.ViewModel.GetId1Value().Result;
                var id2 = NotesNavigator.Current.ViewModel.GetId2Value().Result;
                var id3 = NotesNavigator.Current.ViewModel.GetId3Value().Result;
                ShowLightbox(new NoteTakingSettingsLightboxViewModel.NoteTakingSettingsMessage(NotesNavigator.Current.ViewModel.Plot, id1, id2, id3));
            }            
        }

        private void OnTemplateChanged(object sender, TemplateChangedEventArgs e)
        {
            UpdateTraits();
        }
        private void UpdateTraits()
        {
            // A missing template yields null, which the Traits setter turns into an empty list.
            Traits = _templateContext.Template == null ? null : _templateContext.Template.CustomTraits;
        }
        private void UpdateCollectorPiece()
        {
            if (_navigator != null)
            {
                CollectorPiece = _navigator.CurrentCollectorPiece;
            }
        }

        private void OnCurrentCollectorPieceChanged(object sender, EventArgs e)
        {
            UpdateCollectorPiece();
        }

        public async Task MoveNavigatorNext()
        {
            await _navigator.MoveCollectorPieceNext();
        }

        /// <summary>
        /// Moves back one location per collector, from the current collector down to the start of
        /// the piece's collector list, which is at most index + 1 moves, and stops as soon as a
        /// move reports failure. For example, with the current collector at index 2 it tries three
        /// moves (index 2, 1, 0). If the current collector is not in the list, IndexOf gives -1 and
        /// no move is made.
        /// </summary>
        public async Task MoveNavigatorPrevious()
        {
            var collectors = _navigator.CurrentCollectorPiece.Collectors.ToList();
            var index = collectors.IndexOf(_navigator.CurrentCollectorPiece.CurrentCollector);
            for (; index >= 0; index--)
            {
                var hasMoved = await _navigator.MoveToPreviousLocation();
                if (!hasMoved)
                {
                    break;
                }
            }
        }

        private readonly INavigator _navigator;
        /// <summary>
        /// Not readonly, because the NotesNavigator setter can replace it.
        /// </summary>
        private INoteTakingNavigator _noteTakingNavigator;
        private readonly IIdentifierContext _identifierContext;
        private ICommand _addButtonCommand;
        private ICollectorPiece _collectorPiece;
        private ICommand _downButtonCommand;
        private ICommand _removeButtonCommand;
        private ICommand _showNoteTakingSettingsLightboxCommand;
        private IList<Trait> _traits;
        private ICommand _upButtonCommand;
        private readonly ITemplateContext _templateContext;
        private readonly IMapStorageAccess _storage;
        private ICommand _editTraitCommand;
        private int _traitsPerPage;
    }
}
