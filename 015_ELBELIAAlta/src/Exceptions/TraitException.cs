/*
 * Alta exception that both constructors tag "TraitException" in ExceptionName, for diagnostic and
 * log output.
 */
namespace ELBELIA.Alta.Exceptions
{
  public class TraitException : AltaException
  {
    public TraitException(string message)
      : base(message)
    {
      ExceptionName = "TraitException";
    }

    public TraitException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "TraitException";
    }
  }
}
