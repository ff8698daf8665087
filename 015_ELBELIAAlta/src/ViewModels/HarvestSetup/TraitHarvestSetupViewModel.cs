/*
 * Combines a trait selector and a trait editor for harvest setup, both taken from the locator
 * under this view model's context, with a flag for whether the editor is shown.
 */
using System;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Views;

namespace ELBELIA.Alta.ViewModels.HarvestSetup
{
    public class TraitHarvestSetupViewModel : ViewModelBase, DorneBex.Mvvm.ViewModel.IViewModel
    {
        private readonly TraitSelectorViewModel _traitSelector;
        private readonly TraitEditViewModel _traitEditor;
        private bool _showTraitEditor;

        public TraitHarvestSetupViewModel(IViewModelLocator locator)
        {
            // Falls back to the harvest-setup context when the locator has none for this instance.
            ViewContext viewContext = locator.GetViewContext(this) ?? MelbevoViewContext.HarvestSetup;
            // The typed null gives the last argument a type, so the compiler can work out which
            // view model is requested.
            _traitSelector = locator.GetFromKernel(viewContext, true, (Func<TraitSelectorViewModel, ViewContext>)null);
            _traitEditor = locator.GetFromKernel(viewContext, true, (Func<TraitEditViewModel, ViewContext>)null);
        }

        public TraitSelectorViewModel TraitSelector
        {
            get { return _traitSelector; }
        }

        public TraitEditViewModel TraitEditor
        {
            get { return _traitEditor; }
        }

        public void Dispose() => Cleanup();

        public bool ShowTraitEditor
        {
            get { return _showTraitEditor; }
            set
            {
                _showTraitEditor = value;
                RaisePropertyChanged(() => ShowTraitEditor);
            }
        }
    }
}
