/*
 * Alta exception whose constructors set ExceptionName to "NavigationException", so it can be told
 * apart when logged.
 */
namespace ELBELIA.Alta.Exceptions
{
  public class NavigationException : AltaException
  {
    public NavigationException(string message)
      : base(message)
    {
      ExceptionName = "NavigationException";
    }

    public NavigationException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "NavigationException";
    }
  }
}
