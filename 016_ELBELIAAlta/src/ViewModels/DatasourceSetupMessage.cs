/*
 * Routes to the data-source setup screen and carries both its query parameters and its outcome.
 * Query values arrive through ApplyQueryAttributes, are URL-decoded and stored. The stored query
 * is passed to the view model when the screen appears. Each lifecycle override forwards the event
 * to the view model. On disappearing, the view model can cancel before the base class runs. The
 * view model writes its choice back through Canceled or Result before the screen is hidden.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;

namespace ELBELIA.Alta.ViewModels;

[ScreenMessage]
public class DatasourceSetupMessage : CollectionSetupMessage<DatasourceSetupViewModel>, IRoutableScreenRequest
{
    private NameValueCollection _query;

    public string RouteName { get; } = "DatasourceSetup";

    public bool Canceled { get; set; }

    public DatasourceResult Result { get; set; }

    public DatasourceSetupMessage()
    {
    }

    /// <summary>
    /// Used only through Create, so callers that route by URI cannot bypass the factory.
    /// </summary>
    private DatasourceSetupMessage(Uri uri) : base(uri)
    {
    }

    public static DatasourceSetupMessage Create(Uri uri)
    {
        return new DatasourceSetupMessage(uri);
    }

    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        var query = new NameValueCollection();
        foreach (var pair in parameters)
        {
            // Each value is URL-decoded before storage, so for example "a%20b" reaches the view
            // model as "a b".
            query.Add(pair.Key, WebUtility.UrlDecode(pair.Value));
        }

        // The query is stored because ViewModel may still be null here, and HandleQueryParameters
        // skips it when it is.
        _query = query;
        HandleQueryParameters(query);
    }

    protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);

        if (_query != null)
        {
            // Replays the stored query once the view model exists. Clearing it afterwards stops a
            // reshow from applying it again.
            ViewModel.HandleQueryParameters(_query);
        }

        _query = null;
        await ViewModel.OnAppearing(this).ConfigureAwait(false);
    }

    protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        // The view model is told before the base handler runs, which reverses the order used in
        // OnAppearing.
        await ViewModel.OnAppeared(this).ConfigureAwait(false);
        await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
    }

    protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
    {
        if (ViewModel != null)
        {
            await ViewModel.OnDisappeared(this).ConfigureAwait(false);
        }

        await base.OnDisappeared(viewHost).ConfigureAwait(false);
    }

    protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow,
        CancelEventArgs cancelEventArgs)
    {
        if (ViewModel != null)
        {
            // The view model may set Cancel. When it does, the base handler is skipped and the
            // screen stays visible.
            await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);

            if (cancelEventArgs.Cancel)
            {
                return;
            }
        }

        await base.OnDisappearing(viewHost, viewModel, isReshow, cancelEventArgs).ConfigureAwait(false);
    }

    protected override void HandleQueryParameters(NameValueCollection nameValueCollection)
    {
        base.HandleQueryParameters(nameValueCollection);
        ViewModel?.HandleQueryParameters(nameValueCollection);
    }

    /// <summary>
    /// Lists the data sources the user enabled. EnableDataSource appends names in call order and
    /// does not reject duplicates. DataSources returns a read-only wrapper, so callers cannot
    /// change the list.
    /// </summary>
    public class DatasourceResult
    {
        public bool CustomTraitsEnabled { get; set; }

        public ReadOnlyCollection<string> DataSources => _dataSources.AsReadOnly();

        public bool DatasourceSetupRequired { get; set; }

        public void EnableDataSource(string datasourceName)
        {
            _dataSources.Add(datasourceName);
        }

        private readonly List<string> _dataSources = new();
    }
}
