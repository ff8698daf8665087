using System;
using System.Threading.Tasks;
using System.Windows;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// The program's harvest screen button: asks the harvest screen to show a TView bound to the
    /// Harvest context's TViewModel. The view is built once and kept until Cleanup.
    /// </summary>
    public class HarvestScreenButton<TView, TViewModel> : HarvestButton
        where TView : DorneBex.Mvvm.IView, new()
        where TViewModel : IDisposable
    {
        private readonly string _name;
        private readonly DorneBex.Mvvm.IViewFactory _viewFactory;
        private readonly DorneBex.Mvvm.IViewModelLocator _viewModelLocator;
        private TView _screen;

        public HarvestScreenButton(string name, int sortOrder, DorneBex.Wpf.ButtonIcons icon, DorneBex.Mvvm.IViewFactory viewFactory,
            DorneBex.Mvvm.IViewModelLocator viewModelLocator, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _name = name ?? throw new ArgumentNullException(nameof(name));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
            SortOrder = sortOrder;
            Icon = icon;
        }

        public override bool IsExclusiveSelection => false;

        public override bool IsHarvestScreenRequester => true;

        public override string Name => _name;

        /// <summary>
        /// The screen once it has been shown, else null.
        /// </summary>
        public TView Screen => _screen;

        protected override bool CanClick() => true;

        protected override Task OnClick()
        {
            // The harvest screen builds the view only if it takes the request.
            new HarvestScreenRequest(this, GetScreen, null).Send();
            return Task.CompletedTask;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _screen = default;
        }

        private IView GetScreen()
        {
            if (_screen == null)
            {
                var screen = (TView)_viewFactory.CreateView<TView>();
                screen.BindViewModel((DorneBex.Mvvm.ViewModel.IViewModel)_viewModelLocator.GetViewModel<TViewModel>(MelbevoViewContext.Harvest));
                _screen = screen;
            }

            // The harvest screen shows the project's older view family; the wrapper hands it the element.
            return _screen as IView ?? new ViewWrapper((FrameworkElement)(object)_screen);
        }
    }
}
