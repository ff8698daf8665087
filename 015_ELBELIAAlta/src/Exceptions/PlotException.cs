/*
 * Alta exception that both constructors tag "PlotException" in ExceptionName, for diagnostic and
 * log output.
 */
namespace ELBELIA.Alta.Exceptions
{
  public class PlotException : AltaException
  {
    public PlotException(string message)
      : base(message)
    {
      ExceptionName = "PlotException";
    }

    public PlotException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "PlotException";
    }
  }
}
