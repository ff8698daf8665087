// Stand-in for JS.Common.Licensing.RequestResult: the outcome of one request to the licence server.
namespace JS.Common.Licensing
{
    public class RequestResult
    {
        public RequestResult(ObjectStatus status)
        {
            Status = status;
        }

        public ObjectStatus Status { get; }
    }
}
