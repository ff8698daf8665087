/*
 * Raised by the CSV map importer when an identifier cell cannot be parsed as its column's type.
 * Both constructors set the same ExceptionName.
 */
using System;
using ELBELIA.Alta.Exceptions;

namespace ELBELIA.Alta.Map
{
    public class ImportFormatException : AltaException
    {
        public ImportFormatException(string message) : base(message)
        {
            ExceptionName = "ImportFormatException";
        }

        public ImportFormatException(string message, Exception innerException) : base(message, innerException)
        {
            ExceptionName = "ImportFormatException";
        }
    }
}
