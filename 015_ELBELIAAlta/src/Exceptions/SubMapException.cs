/*
 * Alta exception that both constructors tag "SubMapException" in ExceptionName, for diagnostic and
 * log output.
 */
namespace ELBELIA.Alta.Exceptions
{
  public class SubMapException : AltaException
  {
    public SubMapException(string message)
      : base(message)
    {
      ExceptionName = "SubMapException";
    }

    public SubMapException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "SubMapException";
    }
  }
}
