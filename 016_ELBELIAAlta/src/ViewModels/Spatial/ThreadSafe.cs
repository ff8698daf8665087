/*
 * Repaints WinForms controls from any thread. When called off the UI thread, each overload
 * re-enters itself on the control's UI thread through Control.Invoke, and calls Invalidate once it
 * is running there.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ELBELIA.Alta.ViewModels.Spatial;

public static class ThreadSafe
{
  public static void InvalidateControl(Control control)
  {
    if (control.InvokeRequired)
    {
      // If the control is disposed before or during the marshalled call, the resulting
      // ObjectDisposedException is swallowed and nothing is repainted.
      try
      {
        control.Invoke(new InvalidateControlHandler(InvalidateControl), control);
      }
      catch (ObjectDisposedException)
      {
      }
    }
    else
    {
      control.Invalidate();
    }
  }


  public static void InvalidateControl(Control control, Rectangle clip)
  {
    if (control.InvokeRequired)
    {
      try
      {
        control.Invoke(
          new InvalidateControlWithClipHandler(InvalidateControl),
          control,
          clip);
      }
      catch (ObjectDisposedException)
      {
      }
    }
    else
    {
      control.Invalidate(clip);
    }
  }

  #region InvalidateControlHandler Delegate

  /// <summary>
  /// Typed delegates let Invoke call back into the matching overload with its arguments.
  /// </summary>
  private delegate void InvalidateControlHandler(Control control);

  #endregion


  #region InvalidateControlWithClipHandler Delegate

  private delegate void InvalidateControlWithClipHandler(Control control, Rectangle clip);

  #endregion
}
