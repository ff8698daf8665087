/*
 * Alta exception that both constructors label "MapException" in ExceptionName, for diagnostic and
 * log output.
 */
namespace ELBELIA.Alta.Exceptions
{
  public class MapException : AltaException
  {
    public MapException(string message)
      : base(message)
    {
      ExceptionName = "MapException";
    }

    public MapException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "MapException";
    }
  }
}
