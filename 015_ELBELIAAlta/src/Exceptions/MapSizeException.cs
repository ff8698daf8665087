/*
 * Sealed Alta exception; both constructors set ExceptionName to "MapSizeException", which
 * identifies it in logs.
 */
namespace ELBELIA.Alta.Exceptions
{
  public sealed class MapSizeException : AltaException
  {
    public MapSizeException(string message)
      : base(message)
    {
      ExceptionName = "MapSizeException";
    }

    public MapSizeException(string message, System.Exception innerException)
      : base(message, innerException)
    {
      ExceptionName = "MapSizeException";
    }
  }
}
