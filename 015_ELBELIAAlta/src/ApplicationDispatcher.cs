using System;
using System.Windows;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta
{
  /// <summary>
  /// Forwards to the current WPF application's dispatcher.
  /// </summary>
  public class ApplicationDispatcher : IDispatcher
  {
    public void Invoke(Action action)
    {
      System.Windows.Application.Current.InvokeOnUI(action);
    }

    public void BeginInvoke(Action action)
    {
      System.Windows.Application.Current.BeginInvokeOnUI(action);
    }

    public bool CheckAccess()
    {
      // With no dispatcher, access is reported as denied rather than throwing.
      if (System.Windows.Application.Current.Dispatcher == null)
        return false;
      return System.Windows.Application.Current.Dispatcher.CheckAccess();
    }
  }
}
