// Stand-in for JS.Common.Licensing.LicenseServer: the maker's licence server; this stand-in activates nothing.
using System;
using JS.Common.Web;

namespace JS.Common.Licensing
{
    public class LicenseServer : ILicenseCloud
    {
        public LicenseServer(IHttpServer httpServer)
        {
            HttpServer = httpServer ?? throw new ArgumentNullException(nameof(httpServer));
        }

        public IHttpServer HttpServer { get; }
    }
}
