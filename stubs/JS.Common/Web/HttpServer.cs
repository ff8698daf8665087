// Stand-in for JS.Common.Web.HttpServer: the maker's web connection; this stand-in reaches no server.
namespace JS.Common.Web
{
    public class HttpServer : IHttpServer
    {
    }
}
