/*
 * Routes view lookup and creation through the injected IAsyncDispatcher's Invoke, delegating the
 * work to an inner DorneBex ViewFactory built with the given logger. Both Register overloads call
 * the inner factory directly, without the dispatcher.
 */
using System;
using DorneBex.Core;
using DorneBex.Mvvm;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta;

[Injectable(InjectAs.Singleton)]
[Injectable<IViewFactory>(InjectAs.ForwardSingleton)]
public class AltaViewFactory : IViewFactory
{
    private readonly IAsyncDispatcher _dispatcher;
    private readonly DorneBex.Mvvm.ViewFactory _factory;

    public AltaViewFactory(IAsyncDispatcher dispatcher, ILogger<DorneBex.Mvvm.ViewFactory> logger)
    {
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        _factory = new(logger);
    }

    public IView GetViewForViewModel<TViewModel>() where TViewModel : IDisposable
        => _dispatcher.Invoke(() => _factory.GetViewForViewModel<TViewModel>());

    public IView GetViewForViewModel(Type viewModelType)
        => _dispatcher.Invoke(() => _factory.GetViewForViewModel(viewModelType));

    /// <summary>
    /// Registration is not marshalled through the dispatcher, so it runs on the caller's thread and
    /// fills the same inner factory that the dispatched lookups read.
    /// </summary>
    public void Register<TViewModel, TView>() where TViewModel : IDisposable where TView : IView
        => _factory.Register<TViewModel, TView>();

    public void Register<TViewModel, TView>(Func<TView> creator) where TViewModel : IDisposable where TView : IView
        => _factory.Register<TViewModel, TView>(creator);

    public IView CreateView<TView>() where TView : IView, new()
        => _dispatcher.Invoke(() => _factory.CreateView<TView>());
}
