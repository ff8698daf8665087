// Stands in for DorneBex.DataSync.Exceptions.CreateCloudProjectException (the maker's data sync library): the cloud service did not create a project.
using System.Net;

namespace DorneBex.DataSync.Exceptions;

public class CreateCloudProjectException(HttpStatusCode? statusCode, string message, Exception? innerException = null) : Exception(message, innerException)
{
    public HttpStatusCode? StatusCode { get; } = statusCode;
}
