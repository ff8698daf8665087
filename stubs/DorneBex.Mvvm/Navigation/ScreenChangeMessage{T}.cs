// Stands in for DorneBex.Mvvm.ScreenChangeMessage<TViewModel> of the maker's MVVM library: a screen request for one view model type.
using System;
using DorneBex.Mvvm.ViewModel;

namespace DorneBex.Mvvm
{
    public abstract class ScreenChangeMessage<TViewModel> : ScreenChangeMessage where TViewModel : IViewModel
    {
        protected ScreenChangeMessage(ViewContext context)
            : base(context)
        {
        }

        protected ScreenChangeMessage(Uri uri)
            : base(uri)
        {
        }

        /// <summary>A message for a view model that already exists: the host shows that one and leaves its disposal to its owner.</summary>
        protected ScreenChangeMessage(TViewModel viewModel, ViewContext context)
            : base(context)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            PresetViewModel = viewModel;
            NewInstance = false;
            ViewModel = viewModel;
        }

        public TViewModel? ViewModel { get; private set; }

        public override Type GetViewModelType() => typeof(TViewModel);

        internal override void Attach(IViewModel viewModel)
        {
            base.Attach(viewModel);
            ViewModel = (TViewModel)viewModel;
            OnSetViewModel(ViewModel);
        }

        protected virtual void OnSetViewModel(TViewModel value)
        {
        }
    }
}
