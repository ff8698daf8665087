/*
 * Alta exception that both constructors tag "TemplateException" in ExceptionName, for diagnostic
 * and log output.
 */
namespace ELBELIA.Alta.Exceptions
{
  public class TemplateException : AltaException
  {
    public TemplateException(string message)
      : base(message)
    {
      ExceptionName = "TemplateException";
    }

    public TemplateException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "TemplateException";
    }
  }
}
