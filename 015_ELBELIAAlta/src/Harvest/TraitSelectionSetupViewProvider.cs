/*
 * A harvest setup page for picking traits, with an add button that swaps the list for a trait
 * editor. Both public constructors run the private one, which makes that button, and which public
 * one was used decides how BuildView gets its view and view model. While the editor is shown, next
 * saves and back closes it instead of leaving the page, and validity follows the editor. BuildView
 * must run before the navigation handlers or the add command, which use ViewModel without a null
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.HarvestSetup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.HarvestSetup;
using Resource = ELBELIA.Alta.Properties.Resource;

namespace ELBELIA.Alta.Harvest
{
    public class TraitSelectionSetupViewProvider : HarvestSetupViewProvider
    {
        private readonly IconButtonViewModel _addButton;
        private readonly IApplicationServiceProvider _applicationServiceProvider;
        private readonly DorneBex.Mvvm.IViewModelLocator _viewModelLocator;
        private IReadOnlyList<IconButtonViewModel> _buttons;

        private IView _traitSetup;

        public TraitSelectionSetupViewProvider(IApplicationServiceProvider applicationServiceProvider)
            : this()
        {
            if (applicationServiceProvider == null)
            {
                throw new ArgumentNullException(nameof(applicationServiceProvider));
            }

            _applicationServiceProvider = applicationServiceProvider;
        }

        /// <summary>
        /// The program's form: the page's view model comes from the program's view model locator.
        /// </summary>
        public TraitSelectionSetupViewProvider(DorneBex.Mvvm.IViewFactory viewFactory, DorneBex.Mvvm.IViewModelLocator viewModelLocator, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
            : this()
        {
            _viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
        }

        private TraitSelectionSetupViewProvider()
        {
            _addButton = new IconButtonViewModel()
            {
                Command = new GalaSoft.MvvmLight.Command.RelayCommand(ShowAddNewTrait),
                Icon = ButtonIcons.Add
            };

            _buttons = new List<IconButtonViewModel>
            {
                _addButton
            };
        }

        /// <summary>
        /// True only while the editor is shown, the one case OnMovePrevious handles itself.
        /// </summary>
        public override bool CanGoBack()
        {
            return ViewModel != null && ViewModel.ShowTraitEditor;
        }

        public TraitHarvestSetupViewModel ViewModel { get; private set; }

        #region IHarvestSetupViewProvider

        public override string Caption => Resource.SelectTraits_TraitSelectionSetupViewProvider_Caption;

        public override bool IsValid
        {
            get
            {
                // No view model yet means invalid. With the editor open the editor's CanSave
                // decides; otherwise one to TraitSelectorViewModel.MaxTraits traits must be
                // selected, so zero or a null list is invalid.
                if (ViewModel == null)
                {
                    return false;
                }

                if (ViewModel.ShowTraitEditor)
                {
                    return ViewModel.TraitEditor.CanSave();
                }

                return ViewModel != null
                       && ViewModel.TraitSelector.SelectedTraits != null
                       && ViewModel.TraitSelector.SelectedTraits.Count > 0
                       && ViewModel.TraitSelector.SelectedTraits.Count <= TraitSelectorViewModel.MaxTraits;
            }
        }

        public IList<Trait> Traits
        {
            get
            {
                // Before BuildView this is a fresh empty list; afterwards it is the selector's
                // SelectedTraits, passed on as is, null included.
                if (ViewModel == null)
                {
                    IList<Trait> traits = new List<Trait>();
                    return traits;
                }
                else
                {
                    return ViewModel.TraitSelector.SelectedTraits;
                }
            }
        }

        public override IReadOnlyList<IconButtonViewModel> Buttons
        {
            get => _buttons;
            protected set => _buttons = value;
        }

        #endregion

        private void ShowAddNewTrait()
        {
            // The add button stays hidden while the editor is open, until HideTraitEditor; the
            // editor starts a new trait and is given the selector's traits.
            _addButton.IsVisible = false;
            ViewModel.ShowTraitEditor = true;
            ViewModel.TraitEditor.Setup(
                TraitEditViewModel.EditType.New,
                null,
                ViewModel.TraitSelector.Traits);
        }

        public override void OnMoveNext(HarvestSetupAction args)
        {
            // The base handler goes first; only if it left the action unhandled is an open,
            // savable editor saved and closed. The editor is reset only when Save returns
            // something, but it is closed either way; an editor that can't save stays open and the
            // action stays unhandled.
            base.OnMoveNext(args);
            if (!args.Handled)
            {
                //handle save
                if (ViewModel.ShowTraitEditor && ViewModel.TraitEditor.CanSave())
                {
                    if (ViewModel.TraitEditor.Save() != null)
                    {
                        ViewModel.TraitEditor.Reset();
                    }

                    args.Handled = true;
                    HideTraitEditor();
                }
            }
        }

        public override void OnMovePrevious(HarvestSetupAction args)
        {
            // With the editor open, back closes it and marks the action handled, so the page is
            // not left.
            base.OnMovePrevious(args);
            if (!args.Handled)
            {
                if (ViewModel.ShowTraitEditor)
                {
                    args.Handled = true;
                    HideTraitEditor();
                }
            }
        }

        private void HideTraitEditor()
        {
            ViewModel.ShowTraitEditor = false;
            _addButton.IsVisible = true;
        }

        protected override object BuildView()
        {
            // Locator path: the view is made directly, and the view model comes from the locator
            // for the harvest setup context.
            if (_applicationServiceProvider == null)
            {
                _traitSetup = new TraitHarvestSetup();
                ViewModel = _viewModelLocator.GetViewModel<TraitHarvestSetupViewModel>(new DorneBex.Mvvm.ViewContext(MelbevoViewContext.HarvestSetup.Name));
                _traitSetup.DataContext = ViewModel;
                return _traitSetup;
            }

            // Service provider path: the view and the view model come from the factory and locator
            // it resolves.
            var locator = _applicationServiceProvider.GetService<IViewModelLocator>();
            var factory = _applicationServiceProvider.GetService<IViewFactory>();

            _traitSetup = factory.GetView<TraitHarvestSetup>();
            ViewModel = locator.GetFromKernel<TraitHarvestSetupViewModel>(MelbevoViewContext.HarvestSetup, true, null);
            _traitSetup.DataContext = ViewModel;
            return _traitSetup;
        }
    }
}
