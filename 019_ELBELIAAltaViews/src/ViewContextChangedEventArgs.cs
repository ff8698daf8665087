/*
 * Carries the context before and after a view context change as two read-only values fixed at
 * construction; ViewContextHub raises it even when both are equal.
 */
namespace ELBELIA.Alta.Views
{
  /// <summary>
  /// Define Class <c>ViewContextChangedEventArgs</c> for view context changed.
  /// </summary>
  public class ViewContextChangedEventArgs
  {
    private readonly ViewContext _current;
    private readonly ViewContext _previous;

    /// <summary>
    /// Both arguments are stored as given, with no checks.
    /// </summary>
    public ViewContextChangedEventArgs(ViewContext previous, ViewContext current)
    {
      _previous = previous;
      _current = current;
    }

    public ViewContext Previous
    {
      get { return _previous; }
    }

    public ViewContext Current
    {
      get { return _current; }
    }
  }
}
