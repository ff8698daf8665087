using System.ComponentModel;

namespace ELBELIA.Alta.Exceptions
{
  /// <summary>
  /// An exception type that supports localization for non-english languages
  /// </summary>
  public class AltaException : System.Exception
  {
    /// <summary>
    /// A description of the exception. This string is not localized/translated so it should
    /// not be displayed in the UI, but rather it should just be used for diagnostic and logging purposes.
    /// </summary>
    [Localizable(false)]
    public string ExceptionName { get; set; }

    /// <summary>
    /// Subclasses run this first and then overwrite ExceptionName with their own.
    /// </summary>
    public AltaException(string message)
      : base(message)
    {
      ExceptionName = "AltaException";
    }

    /// <summary>
    /// Same as above, keeping the inner exception for diagnostics.
    /// </summary>
    public AltaException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "AltaException";
    }
  }
}
