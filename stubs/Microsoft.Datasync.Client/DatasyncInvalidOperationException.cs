// Stands in for Microsoft.Datasync.Client.DatasyncInvalidOperationException (Microsoft.Datasync.Client): a datasync service answered with an error.
namespace Microsoft.Datasync.Client;

public class DatasyncInvalidOperationException : InvalidOperationException
{
    public DatasyncInvalidOperationException(string message, HttpRequestMessage? request, HttpResponseMessage? response) : base(message)
    {
        Request = request;
        Response = response;
    }

    public HttpRequestMessage? Request { get; }

    public HttpResponseMessage? Response { get; }
}
