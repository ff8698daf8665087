/*
 * Alta exception that both constructors tag "StringDataException" in ExceptionName, for diagnostic
 * and log output.
 */
namespace ELBELIA.Alta.Exceptions
{
  public class StringDataException : AltaException
  {
    public StringDataException(string message)
      : base(message)
    {
      ExceptionName = "StringDataException";
    }

    public StringDataException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "StringDataException";
    }
  }
}
