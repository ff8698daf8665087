// Stand-in for JS.Common.Web.IHttpServer: the HTTP connection the licence server talks through.
namespace JS.Common.Web
{
    public interface IHttpServer
    {
    }
}
