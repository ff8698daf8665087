/*
 * Defines the plot position exception family. The range and row variants derive from
 * PlotPositionException, so one catch of that type takes all three. Every constructor in the file
 * sets ExceptionName to "PlotPositionException", so logs cannot tell these kinds apart by that
 * name.
 */
namespace ELBELIA.Alta.Exceptions
{
  public class PlotPositionException : AltaException
  {
    public PlotPositionException(string message)
      : base(message)
    {
      ExceptionName = "PlotPositionException";
    }

    public PlotPositionException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "PlotPositionException";
    }
  }

  public sealed class PlotPositionRangeException : PlotPositionException
  {
    public PlotPositionRangeException(string message)
      : base(message)
    {
      ExceptionName = "PlotPositionException";
    }

    public PlotPositionRangeException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "PlotPositionException";
    }
  }

  public sealed class PlotPositionRowException : PlotPositionException
  {
    public PlotPositionRowException(string message)
      : base(message)
    {
      ExceptionName = "PlotPositionException";
    }

    public PlotPositionRowException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "PlotPositionException";
    }
  }

  /// <summary>
  /// Derives from AltaException rather than PlotPositionException, so a catch for
  /// PlotPositionException does not take it, even though its ExceptionName is the same.
  /// </summary>
  public sealed class PositionNotFoundException : AltaException
  {
    public PositionNotFoundException(string message)
      : base(message)
    {
      ExceptionName = "PlotPositionException";
    }

    public PositionNotFoundException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "PlotPositionException";
    }
  }
}
