/*
 * Builds a preferences page in the setup tree on demand. The first read of View resolves the view
 * model from the locator in the Setup context, hands it the parent list through OnCreate, then
 * creates the view and binds the two. The item is always a visible leaf with no children or
 * buttons. Dispose releases the view model and forgets the view, so a later read of View builds a
 * fresh pair.
 */
using ELBELIA.Alta.Setup;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Setup;

/// <summary>
/// One preferences page in the setup tree. Its view and view model are made when the page is first
/// shown; the view model is then told the preferences list it reports its changes to.
/// </summary>
public sealed class PreferenceSetupItemWrapper<TView, TViewModel> : ISettingPanelItem
    where TView : IView, new()
    where TViewModel : class, IPersistableViewModel, IViewModel
{
    private readonly IPersistableSetupList _parent;
    private readonly IViewFactory _viewFactory;
    private readonly IViewModelLocator _viewModelLocator;
    private readonly ILogger _logger;
    private TView? _view;

    public PreferenceSetupItemWrapper(string displayName, IPersistableSetupList parent, IViewFactory viewFactory,
        IViewModelLocator viewModelLocator, ILoggerFactory loggerFactory)
    {
        DisplayName = displayName;
        _parent = parent ?? throw new ArgumentNullException(nameof(parent));
        _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
        _viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
        _logger = (loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory))).CreateLogger<PreferenceSetupItemWrapper<TView, TViewModel>>();
    }

    public string DisplayName { get; }

    public string Name => typeof(TViewModel).Name;

    public TViewModel? ViewModel { get; private set; }

    /// <summary>
    /// Because of the ??=, the view and view model are created once per lifetime of _view;
    /// ViewModel stays null until then.
    /// </summary>
    public object View => _view ??= CreateView();

    public bool IsVisible => true;

    public bool IsLastSelected { get; set; }

    public bool HasChildren => false;

    public IEnumerable<ISettingPanelItem> Children => Array.Empty<ISettingPanelItem>();

    public IEnumerable<IconButtonViewModel> Buttons => Array.Empty<IconButtonViewModel>();

    public ValueTask OnSelected() => ValueTask.CompletedTask;

    private TView CreateView()
    {
        ViewModel = (TViewModel)_viewModelLocator.GetViewModel(typeof(TViewModel), MelbevoViewContext.Setup);
        // OnCreate runs before the view is bound, so the view model already knows its parent list
        // when the bindings first read it.
        ViewModel.OnCreate(_parent);

        var view = (TView)_viewFactory.CreateView<TView>();
        view.BindViewModel(ViewModel);
        _logger.LogDebug("Created the preferences page {ViewModel}", typeof(TViewModel).Name);
        return view;
    }

    public void Cleanup() => Dispose();

    public void Dispose()
    {
        ViewModel?.Dispose();
        ViewModel = null;
        _view = default;
    }
}
