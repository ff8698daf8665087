/*
 * Alta exception whose two constructors both set ExceptionName to "IdentifierException", so logs
 * can tell it apart from the base AltaException.
 */
namespace ELBELIA.Alta.Exceptions
{
  public class IdentifierException : AltaException
  {
    public IdentifierException(string message)
      : base(message)
    {
      ExceptionName = "IdentifierException";
    }

    public IdentifierException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "IdentifierException";
    }
  }
}
