/*
 * Alta exception that both constructors tag "NoDataException" in ExceptionName, for diagnostic and
 * log output.
 */
namespace ELBELIA.Alta.Exceptions
{
  public class NoDataException : AltaException
  {
    public NoDataException(string message)
      : base(message)
    {
      ExceptionName = "NoDataException";
    }

    public NoDataException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "NoDataException";
    }
  }
}
