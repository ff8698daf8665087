/*
 * Keeps one process-wide current ViewContext, starting at Application, and broadcasts changes and
 * clean-up requests through static events. ChangeViewContext records the old value, logs only on a
 * real difference, stores the new value and then always raises CurrentViewContextChanged.
 * CleanViewContext leaves the current context alone and raises ViewContextCleaning, then
 * ViewContextCleaned. All logging goes through Logger.
 */
using System;

namespace ELBELIA.Alta.Views
{
  /// <summary>
  /// Define Class <c>ViewContextHub</c> to provide interface to control view layout context. 
  /// </summary>
  public static class ViewContextHub
  {
    private static IDebugLog _logger;
    private static ViewContext _currentContext = ViewContext.Application;

    private static readonly IDebugLog TraceLogger = new DebugLogger();

    public static ViewContext CurrentContext
    {
      get { return _currentContext; }
    }

    public static void CleanViewContext(object sender, ViewContext context)
    {
      RaiseViewContextCleaning(sender, context);
      RaiseViewContextCleaned(sender, context);
    }

    public static void ChangeViewContext(object sender, ViewContext context)
    {
      ViewContext prevContext = _currentContext;
      // For example, Application to Application skips the log line, but the event below still
      // fires with Previous equal to Current.
      if (_currentContext != context)
      {
        Logger.InfoFormatted("Changing view context from '{0}' to '{1}'", _currentContext, context);
      }

      _currentContext = context;
      RaiseLastViewContextChanged(sender, new ViewContextChangedEventArgs(prevContext, _currentContext));
    }

    public static event EventHandler<ViewContextChangedEventArgs> CurrentViewContextChanged;

    public static event EventHandler<ViewContext> ViewContextCleaning;

    private static void RaiseViewContextCleaning(object sender, ViewContext e)
    {
      // With no subscribers nothing happens; an exception from a handler propagates and stops
      // ViewContextCleaned from being raised.
      ViewContextCleaning?.Invoke(sender, e);
    }

    public static event EventHandler<ViewContext> ViewContextCleaned;

    private static void RaiseViewContextCleaned(object sender, ViewContext e)
    {
      ViewContextCleaned?.Invoke(sender, e);
    }

    private static void RaiseLastViewContextChanged(object sender, ViewContextChangedEventArgs context)
    {
      CurrentViewContextChanged?.Invoke(sender, context);
    }

    public static IDebugLog Logger
    {
      // Assigning null restores the discarding fallback, because the getter substitutes
      // TraceLogger whenever _logger is null.
      get { return _logger ?? TraceLogger; }
      set { _logger = value; }
    }
  }
}
