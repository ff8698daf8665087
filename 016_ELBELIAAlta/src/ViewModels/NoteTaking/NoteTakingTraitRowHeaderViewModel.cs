/*
 * Represents one trait's row header on the note-taking screen. It exposes the trait's name, data
 * type, length and icon, and keeps its IsSelected flag in two-way sync with a shared trait
 * selection. Selecting the row writes its trait into the selection, and deselecting clears the
 * selection only while it still holds this trait. The selection's change event updates each row
 * that listens to it. The row swaps in a newly saved trait when storage reports one equal to its
 * own, and drops its cached icon when the trait or the color palette changes.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using System.Windows.Input;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.ViewModels.Spatial;

namespace ELBELIA.Alta.ViewModels.NoteTaking
{
    public class NoteTakingTraitRowHeaderViewModel : ViewModelBase, DorneBex.Mvvm.ViewModel.IViewModel
    {       
        /// <summary>
        /// Raised once the program's view model locator has let this view model go; its view listens for it.
        /// </summary>
        public event EventHandler Disposed;

        public void Dispose()
        {
            Cleanup();
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        public NoteTakingTraitRowHeaderViewModel(IMapStorageAccess mapStorageAccess, ITemplateContext templateContext)
        {
            if (mapStorageAccess == null)
            {
                throw new ArgumentNullException("mapStorageAccess");
            }
            if (templateContext == null)
            {
                throw new ArgumentNullException("templateContext");
            }
            _mapStorageAccess = mapStorageAccess;
            _templateContext = templateContext;
            _mapStorageAccess.TraitSaved += OnTraitSaved;
            // ColorPaletteChanged is static, so the row stays attached to it until Cleanup runs.
            CustomTraitColorsSettingsViewModel.ColorPaletteChanged += OnColorPalletChanged;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _mapStorageAccess.TraitSaved -= OnTraitSaved;
            CustomTraitColorsSettingsViewModel.ColorPaletteChanged -= OnColorPalletChanged;
            // TraitSelection may never have been assigned, so the handler is only detached from a
            // selection that exists.
            if (_templateEditor != null)
            {
                _templateEditor.SelectedTraitChanged -= OnSelectedTraitChanged;
            }
        }

        private void OnColorPalletChanged(object sender, EventArgs e)
        {
            // Clearing the cache makes the next Icon read rebuild it from the template context
            // with the new palette.
            _icon = null;
            RaisePropertyChanged(() => Icon);
        }

        private void OnTraitSaved(object sender, TraitSavedEventArgs e)
        {
            // A match is decided by Equals, and the saved instance then replaces the held one,
            // which re-runs the setter's selection and notice steps.
            if(Trait != null && Trait.Equals(e.Trait))
            {                
                Trait = e.Trait;
            }
        }

        public Trait Trait
        {
            get { return _trait; }
            set
            {
                var oldValue = _trait;
                _trait = value;
                // A row whose trait is already selected marks itself selected. Any other row marks
                // itself unselected, which leaves the selection alone because the selection does
                // not hold this trait.
                if (TraitSelection != null && TraitSelection.SelectedTrait == _trait)
                {
                    IsSelected = true;
                }
                else
                {
                    IsSelected = false;
                }
                InvalidateTrait();
                // The cached icon is dropped only when the new value differs from the old one by
                // !=, so re-setting the same trait keeps the icon.
                if(oldValue != _trait)
                {
                    _icon = null;
                    RaisePropertyChanged(()=>Icon);
                }
            }
        }
        
        private void InvalidateTrait()
        {
            RaisePropertyChanged(() => Trait);
            RaisePropertyChanged(() => Name);
            RaisePropertyChanged(() => DataType);
            RaisePropertyChanged(() => Length);
        }
        /// <summary>
        /// Moves the SelectedTraitChanged handler from the old selection to the new one. IsSelected
        /// is not recomputed here and keeps its value until the trait or the selection changes.
        /// </summary>
        public ITraitSelection TraitSelection
        {
            get { return _templateEditor; }
            set
            {
                if (_templateEditor != null)
                {
                    _templateEditor.SelectedTraitChanged -= OnSelectedTraitChanged;
                }
                _templateEditor = value;
                if (_templateEditor != null)
                {
                    _templateEditor.SelectedTraitChanged += OnSelectedTraitChanged;
                }
                RaisePropertyChanged(() => Icon);
            }
        }

        private void OnSelectedTraitChanged(object sender, EventArgs e)
        {
            // The guard skips setting IsSelected to true again, which would write the trait back
            // into the selection. In the else branch the selection holds another trait, so setting
            // false leaves it untouched.
            if (TraitSelection.SelectedTrait == Trait)
            {
                if(IsSelected == false)
                {
                    IsSelected = true;
                }                
            }
            else
            {
                IsSelected = false;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // For example, clicking an unselected row sets it true and makes its trait the
                // selection. When the selection raises SelectedTraitChanged, other rows set
                // themselves false and leave the selection alone, because it no longer holds their
                // trait.
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                if (TraitSelection != null)
                {
                    if(_isSelected == true)
                    {
                        TraitSelection.SelectedTrait = Trait;
                    }
                    else
                    {
                        if(TraitSelection.SelectedTrait == Trait)
                        {
                            TraitSelection.SelectedTrait = null;
                        }
                    }
                }
            }
        }
        public ICommand MouseUpCommand
        {
            get { return _mouseUpCommand ?? (_mouseUpCommand = new RelayCommand(ToggleSelected)); }
        }
        public object Icon
        {
            // Built on first read from the trait's name and cached until a trait or palette change
            // clears it. It reads _trait.Name, so a trait must be set before the first read.
            get { return _icon ?? (_icon = _templateContext.CreateIcon(_trait.Name)); }
        }
        public string Name
        {
            get
            {
                // The display name is used when present, and the plain name when it is null.
                return Trait.DisplayName ?? Trait.Name;
            }
        }
        public DataType DataType
        {
            get
            {
                return Trait.DataType;
            }
        }
        public int Length
        {
            get
            {
                return Trait.Length;
            }
            set
            {
                // The length is written onto the held Trait instance itself.
                Trait.Length = value;
                RaisePropertyChanged("Length");
            }
        }
        private void ToggleSelected()
        {
            // Runs from MouseUpCommand, so each mouse-up flips the selection and takes the
            // IsSelected write-back path.
            IsSelected = !IsSelected;
        }

        private readonly IMapStorageAccess _mapStorageAccess;
        private readonly ITemplateContext _templateContext;
        private Trait _trait;
        /// <summary>
        /// Backing field for TraitSelection.
        /// </summary>
        private ITraitSelection _templateEditor;
        private bool _isSelected;
        private ICommand _mouseUpCommand;
        private object _icon;
    }
}
