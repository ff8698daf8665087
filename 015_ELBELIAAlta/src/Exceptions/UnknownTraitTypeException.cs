/*
 * Alta exception that both constructors tag "UnknownTraitTypeException" in ExceptionName, for
 * diagnostic and log output.
 */
namespace ELBELIA.Alta.Exceptions
{
  public class UnknownTraitTypeException : AltaException
  {
    public UnknownTraitTypeException(string message)
      : base(message)
    {
      ExceptionName = "UnknownTraitTypeException";
    }

    public UnknownTraitTypeException(string message, System.Exception innerExcetion)
      : base(message, innerExcetion)
    {
      ExceptionName = "UnknownTraitTypeException";
    }
  }
}
