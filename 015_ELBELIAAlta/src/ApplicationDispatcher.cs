/*
 * Hands work to the current WPF application's dispatcher behind two dispatcher interfaces, in
 * synchronous, fire-and-forget and awaitable forms. Each method except CheckAccess first checks
 * IsShutdown, and when that is true it skips the work and returns a default value or an
 * already-completed task.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta
{
  public class ApplicationDispatcher : IDispatcher, DorneBex.Mvvm.IAsyncDispatcher
  {
    /// <summary>
    /// When set, work handed over after the application's dispatcher has shut down is dropped.
    /// </summary>
    public bool NoOpIfDispatcherIsShutdown { get; set; }

    /// <summary>
    /// True only when the opt-in flag is set and the application or its dispatcher is missing or
    /// has begun shutting down. With the flag off, calls always go through.
    /// </summary>
    private bool IsShutdown => NoOpIfDispatcherIsShutdown && (System.Windows.Application.Current?.Dispatcher?.HasShutdownStarted ?? true);

    public T Invoke<T>(Func<T> func)
    {
      return IsShutdown ? default : System.Windows.Application.Current.Dispatcher.Invoke(func);
    }

    public Task InvokeAsync(Action action)
    {
      return IsShutdown ? Task.CompletedTask : System.Windows.Application.Current.Dispatcher.InvokeAsync(action).Task;
    }

    public Task<T> InvokeAsync<T>(Func<T> func)
    {
      return IsShutdown ? Task.FromResult(default(T)) : System.Windows.Application.Current.Dispatcher.InvokeAsync(func).Task;
    }

    public Task InvokeAsync(Func<Task> func)
    {
      // Unwrap makes the returned task finish when the inner task finishes, not just when the
      // delegate has returned it.
      return IsShutdown ? Task.CompletedTask : System.Windows.Application.Current.Dispatcher.InvokeAsync(func).Task.Unwrap();
    }

    public void Invoke(Action action)
    {
      if (IsShutdown)
        return;
      System.Windows.Application.Current.InvokeOnUI(action);
    }

    public void BeginInvoke(Action action)
    {
      if (IsShutdown)
        return;
      System.Windows.Application.Current.BeginInvokeOnUI(action);
    }

    public bool CheckAccess()
    {
      if (System.Windows.Application.Current.Dispatcher == null)
        return false;
      return System.Windows.Application.Current.Dispatcher.CheckAccess();
    }
  }
}
