/*
 * Runs a lightbox where the user picks traits in a selector or creates one in an editor, and
 * returns the outcome in a bundle. OnLightboxLoad picks the mode from the incoming message: with
 * no EditType it shows the selector with an Add button; with an EditType it opens an exclusive
 * edit, where Back is disabled and OK closes the box. OK either saves the editor and returns to
 * the selector, or hides the lightbox with the chosen traits under SelectedTraitsKey. Static
 * helpers build the request message and read the traits back out of the result bundle.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Views;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;

namespace ELBELIA.Alta.ViewModels
{
    public class TraitSelectionLightboxViewModel : LightboxViewModel<TraitSelectionLightboxViewModel.TraitSelectionMessage>
    {
        /// <summary>
        /// Bundle key under which Close stores the result and from which GetSelectedTraits reads
        /// it.
        /// </summary>
        public const string SelectedTraitsKey = "selected";
        private readonly TraitEditViewModel _traitEditor;
        private readonly TraitSelectorViewModel _traitSelector;
        private ICommand _addButtonCommand;
        private ICommand _backCommand;
        private bool _isTraitEditorVisible;
        private ICommand _okCommand;
        private bool _showAddButton;

        /// <summary>
        ///     Initializes a new instance of the <see cref="TraitSelectionLightboxViewModel"/> class.
        /// </summary>
        /// <param name="locator"></param>
        public TraitSelectionLightboxViewModel(IViewModelLocator locator)
        {
            // Falls back to ViewContext.Any when the locator reports no context, and both child
            // view models are resolved in that same context.
            var context = locator.GetViewContext(this) ?? ViewContext.Any;
            _traitSelector = locator.GetFromKernel<TraitSelectorViewModel>(context, false, vm => ViewContext.CleanOnMain);
            _traitEditor = locator.GetFromKernel<TraitEditViewModel>(context, false, vm => ViewContext.CleanOnMain);

            // Lets editor header changes reach this lightbox's HeaderText; Cleanup removes the
            // handler.
            _traitEditor.PropertyChanged += OnTraitEditorPropertyChanged;
        }

        public ICommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(GoBack, CanGoBack));

        /// <summary>
        /// Depends on IsTraitEditorVisible, which is why that property's setter also raises
        /// HeaderText.
        /// </summary>
        public string HeaderText => IsTraitEditorVisible ? TraitEditor.HeaderText : Resource.CurrentTraits;

        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk));

        public ICommand AddButtonCommand => _addButtonCommand ?? (_addButtonCommand = new RelayCommand(ShowTraitEditor));

        public bool ShowAddButton
        {
            get { return _showAddButton; }
            set
            {
                _showAddButton = value;
                // Raised on every set, even when the value is unchanged.
                RaisePropertyChanged(() => ShowAddButton);
            }
        }

        public bool IsTraitEditorVisible
        {
            get { return _isTraitEditorVisible; }
            set
            {
                _isTraitEditorVisible = value;
                // HeaderText is derived from this flag, so it must be refreshed together with it.
                RaisePropertyChanged(() => HeaderText);
                RaisePropertyChanged(() => IsTraitEditorVisible);
            }
        }

        public TraitSelectorViewModel TraitSelector => _traitSelector;

        public TraitEditViewModel TraitEditor => _traitEditor;

        /// <summary>
        ///     Gets the is exclusive edit.
        /// </summary>
        protected bool IsExclusiveEdit { get; set; }

        public override void Cleanup()
        {
            base.Cleanup();
            _traitEditor.PropertyChanged -= OnTraitEditorPropertyChanged;
        }

        private void OnTraitEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only editor HeaderText changes matter, and only while the editor is shown; otherwise
            // the header shows Resource.CurrentTraits and needs no refresh.
            if (e.PropertyName.Equals(ExpressionExtensions.GetPropertyName<string>(() => _traitEditor.HeaderText)) &&
                IsTraitEditorVisible)
            {
                RaisePropertyChanged(() => HeaderText);
            }
        }

        protected override void OnLightboxLoad(TraitSelectionMessage msg)
        {
            // Visibility and editor state are reset before the message is applied, so nothing from
            // an earlier load carries over.
            IsTraitEditorVisible = false;
            TraitEditor.Reset();
            if (msg.EditType == null)
            {
                TraitSelector.SelectedTraits = msg.SelectedTraits;
                IsExclusiveEdit = false;
                ShowAddButton = true;
            }
            else
            {
                // In exclusive edit the selector's SelectedTraits is not set, and the editor gets
                // the first selected trait or null. For a message built from a null Trait the list
                // is {null}, so Setup also receives null.
                ShowTraitEditor();
                IsExclusiveEdit = true;
                TraitEditor.Setup(msg.EditType.Value, msg.SelectedTraits == null ? null : msg.SelectedTraits.FirstOrDefault(),
                    msg.ExistingTraits);
            }
        }

        private void ShowTraitEditor()
        {
            IsTraitEditorVisible = true;
            ShowAddButton = false;
        }

        private void Close()
        {
            // Falls back to the single SelectedTrait when the list is null or empty. For example,
            // an empty list with SelectedTrait T gives [T], and no trait at all gives null;
            // otherwise the selector's list itself is returned.
            var result = TraitSelector.SelectedTraits == null || TraitSelector.SelectedTraits.Count == 0
                ? TraitSelector.SelectedTrait == null ? null : new List<Trait> { TraitSelector.SelectedTrait }
                : TraitSelector.SelectedTraits;

            // Hiding with OK and a bundle holding only SelectedTraitsKey; the value under that key
            // may be null.
            CurrentLightboxMessage.RequestHide(OverlayMessageResult.OK,
                new BundleEventArgs(new Dictionary<string, object>{
                     { SelectedTraitsKey, result}
                }));
        }

        /// <summary>
        /// In editor mode OK follows TraitEditor.CanSave. In selector mode it needs a non-null list
        /// of at most MaxTraits items; an empty list is allowed, but MaxTraits + 1 items is not.
        /// </summary>
        private bool CanSelectOk()
        {
            if (IsTraitEditorVisible)
            {
                return TraitEditor.CanSave();
            }

            if (TraitSelector.SelectedTraits == null || TraitSelector.SelectedTraits.Count > TraitSelectorViewModel.MaxTraits)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// In the editor, Save runs only when CanSave holds, and the editor is reset only after a
        /// non-null save. Exclusive edit then stores the saved trait, or null, as SelectedTrait and
        /// closes; Close uses it only when SelectedTraits is null or empty. A non-exclusive edit
        /// instead goes back to the selector.
        /// </summary>
        private void SelectOk()
        {
            if (IsTraitEditorVisible)
            {
                Trait selectedTrait = null;
                if (TraitEditor.CanSave())
                {
                    selectedTrait = TraitEditor.Save();
                    if (selectedTrait != null)
                    {
                        TraitEditor.Reset();
                    }
                }

                if (IsExclusiveEdit)
                {
                    TraitSelector.SelectedTrait = selectedTrait;
                    Close();
                }
                else
                {
                    BackCommand.Execute(null);
                }
            }
            else
            {
                // In selector mode OK simply returns the current selection.
                Close();
            }
        }

        /// <summary>
        /// Back is possible only in a non-exclusive edit while the editor is shown.
        /// </summary>
        private bool CanGoBack()
        {
            if (IsExclusiveEdit)
            {
                return false;
            }

            return IsTraitEditorVisible;
        }

        private void GoBack()
        {
            // Returns to selector mode; the HeaderText notification comes from the
            // IsTraitEditorVisible setter.
            IsTraitEditorVisible = false;
            ShowAddButton = true;
        }

        /// <summary>
        ///     Gets the lightbox message.
        /// </summary>
        /// <param name="selectedTraits">The selected traits.</param>
        /// <param name="editType">Type of the edit.</param>
        /// <param name="existingTraits">The existing traits.</param>
        /// <returns>The <see cref="TraitSelectionMessage"/> instance.</returns>
        public static TraitSelectionMessage GetLightboxMessage(IList<Trait> selectedTraits, TraitEditViewModel.EditType? editType = default(TraitEditViewModel.EditType?),
            IList<Trait> existingTraits = null)
        {
            return new TraitSelectionMessage(selectedTraits, editType, existingTraits);
        }

        /// <summary>
        ///     Gets the lightbox message.
        /// </summary>
        /// <param name="trait">The trait.</param>
        /// <param name="editType">Type of the edit.</param>
        /// <param name="existingTraits">The existing traits.</param>
        /// <returns>The <see cref="TraitSelectionMessage"/> instance.</returns>
        public static TraitSelectionMessage GetLightboxMessage(Trait trait, TraitEditViewModel.EditType editType,
            IList<Trait> existingTraits = null)
        {
            // A null trait becomes a one-element list holding null, so the message still carries a
            // list and the editor later receives null through FirstOrDefault.
            return GetLightboxMessage(trait == null ? new List<Trait>() {null} : new List<Trait> {trait}, editType, existingTraits);
        }

        /// <summary>
        ///     Gets the selected traits.
        /// </summary>
        /// <param name="bundle">The bundle.</param>
        /// <returns>The <see cref="IList{Trait}"/> collection instance.</returns>
        public static IList<Trait> GetSelectedTraits(IReadOnlyDictionary<string, object> bundle)
        {
            // A missing bundle gives null instead of throwing.
            if (bundle == null)
            {
                return null;
            }

            // The indexer throws if the key is absent, and "as" yields null when the stored value
            // is not an IList<Trait>, including the null that Close can store.
            return bundle[SelectedTraitsKey] as IList<Trait>;
        }

        /// <summary>
        ///     Gets the selected traits.
        /// </summary>
        /// <param name="e">The bundle event args.</param>
        /// <returns>The <see cref="IList{Trait}"/> collection instance.</returns>
        public static IList<Trait> GetSelectedTraits(BundleEventArgs e)
        {
            if (e == null)
            {
                return null;
            }

            // A null Bundle becomes null through the null-conditional, and the overload above then
            // returns null.
            return GetSelectedTraits(e.Bundle?.AsReadOnly());
        }

        /// <summary>
        /// Request message for the lightbox. The constructor copies the given lists, so later
        /// changes to the caller's collections do not alter the message.
        /// </summary>
        public class TraitSelectionMessage : LightboxMessage<TraitSelectionLightbox>
        {
            private readonly TraitEditViewModel.EditType? _editType;
            private readonly IList<Trait> _existingTraits;
            private readonly IList<Trait> _selectedTraits;

            /// <summary>
            ///     Initializes a new instance of the <see cref="TraitSelectionMessage" /> class.
            /// </summary>
            /// <param name="selectedTraits">The selected traits.</param>
            /// <param name="editType">Type of the edit.</param>
            /// <param name="existingTraits">The existing traits.</param>
            public TraitSelectionMessage(IEnumerable<Trait> selectedTraits, TraitEditViewModel.EditType? editType = default(TraitEditViewModel.EditType?),
                IList<Trait> existingTraits = null)
            {
                if (selectedTraits != null)
                {
                    _selectedTraits = new List<Trait>(selectedTraits);
                }

                _editType = editType;
                if (existingTraits != null)
                {
                    _existingTraits = existingTraits.ToList();
                }
            }

            /// <summary>
            ///     Initializes a new instance of the <see cref="TraitSelectionMessage" /> class.
            /// </summary>
            /// <param name="selectedTrait">The selected trait.</param>
            /// <param name="editType">Type of the edit.</param>
            /// <param name="existingTraits">The existing traits.</param>
            public TraitSelectionMessage(Trait selectedTrait, TraitEditViewModel.EditType editType,
                IList<Trait> existingTraits)
                : this(new List<Trait> { selectedTrait }, editType, existingTraits)
            {}

            public IList<Trait> SelectedTraits => _selectedTraits;
            public TraitEditViewModel.EditType? EditType => _editType;

            public IList<Trait> ExistingTraits => _existingTraits;

            public IList<Trait> GetSelectedTraits()
            {
                // Before any result exists this returns the traits the message was created with.
                // Afterwards it casts Result to OverlayResult<BundleEventArgs>, which throws
                // InvalidCastException for any other result type, and reads the bundle.
                return Result == null
                    ? SelectedTraits
                    : TraitSelectionLightboxViewModel.GetSelectedTraits(((OverlayResult<BundleEventArgs>)Result).Data);
            }
        }
    }
}
