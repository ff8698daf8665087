namespace ELBELIA.Alta.Exceptions
{
  /// <summary>
  /// An import file whose type does not fit the import asked for.
  /// </summary>
  public class BadFileTypeException : AltaException
  {
    public BadFileTypeException(string message)
      : base(message)
    {
      ExceptionName = "BadFileTypeException";
    }
  }
}
