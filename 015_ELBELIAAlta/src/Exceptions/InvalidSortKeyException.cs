/*
 * Plain exception that derives straight from System.Exception, not AltaException, so it carries no
 * ExceptionName; all three constructors only forward to the base.
 */
using System;

namespace ELBELIA.Alta.Exceptions
{
  public class InvalidSortKeyException : Exception
  {
    public InvalidSortKeyException()
      : base()
    {
    }

    public InvalidSortKeyException(string message)
      : base(message)
    {
    }

    public InvalidSortKeyException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
