using System;
using System.Linq;
using System.Windows;
using ELBELIA.Alta;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views;
using ELBELIA.Plugins.Hosting;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// The program's quad screen view: a TView bound to a Harvest context TViewModel, offered for the
    /// navigation orders it lists.
    /// </summary>
    public class QuadView<TView, TViewModel> : IQuadView
        where TView : DorneBex.Mvvm.IView, new()
        where TViewModel : IDisposable
    {
        private readonly NavigationOrder[] _supportedOrders;

        public QuadView(DorneBex.Wpf.ButtonIcons icon, string name, string displayName, bool persistVisibilityState, params NavigationOrder[] supportedOrders)
            : this((object)icon, name, displayName, true, supportedOrders)
        {
            PersistVisibilityState = persistVisibilityState;
        }

        protected QuadView(object icon, string name, string displayName, bool isCollecting, params NavigationOrder[] supportedOrders)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Icon = icon;
            DisplayName = displayName;
            IsCollecting = isCollecting;
            PersistVisibilityState = true;
            IsVisible = true;
            _supportedOrders = supportedOrders ?? Array.Empty<NavigationOrder>();
        }

        public string Name { get; }

        public object Icon { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Whether the view takes part in collecting (a view that only shows, like diagnostics, does not).
        /// </summary>
        public bool IsCollecting { get; }

        /// <summary>
        /// Whether the quad screen keeps this view's shown or hidden state.
        /// </summary>
        public bool PersistVisibilityState { get; }

        /// <summary>
        /// Each pane gets its own view and view model.
        /// </summary>
        public bool IsSingleInstance => false;

        public bool IsVisible { get; set; }

        /// <summary>
        /// Offered while harvesting in one of the listed navigation orders.
        /// </summary>
        public virtual bool SupportsConfiguration(HarvestConfiguration harvestConfiguration)
            => _supportedOrders.Contains(harvestConfiguration.NavigationOrder);

        bool IQuadView.SupportsConfiguration(IPluginHost pluginHost, IApplicationServiceProvider serviceProvider)
            => SupportsConfiguration(new HarvestConfiguration(pluginHost.NavigationOrder));

        /// <summary>
        /// The view comes from the program's view factory and its view model from the Harvest context;
        /// the older factory and locator the quad screen hands in are not used.
        /// </summary>
        IView IQuadView.CreateView(IViewFactory viewFactory, IViewModelLocator locator, IApplicationServiceProvider serviceProvider, ILogger logger)
        {
            var container = DorneBex.Mvvm.Mvvm.Current?.Container ?? throw new InvalidOperationException("The application has not started.");
            var view = (TView)container.Get<DorneBex.Mvvm.IViewFactory>().CreateView<TView>();
            view.BindViewModel((DorneBex.Mvvm.ViewModel.IViewModel)container.Get<DorneBex.Mvvm.IViewModelLocator>().GetViewModel<TViewModel>(MelbevoViewContext.Harvest));
            return view as IView ?? new ViewWrapper((FrameworkElement)(object)view);
        }
    }
}
