/*
 * Alta exception that both constructors tag "SystemDataException" in ExceptionName, for diagnostic
 * and log output.
 */
namespace ELBELIA.Alta.Exceptions
{
  public class SystemDataException : AltaException
  {
    public SystemDataException(string message)
      : base(message)
    {
      ExceptionName = "SystemDataException";
    }

    public SystemDataException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "SystemDataException";
    }
  }
}
