// Stand-in for JS.Common.Licensing.ILicenseCloud: the licence server a licence provider activates against.
namespace JS.Common.Licensing
{
    public interface ILicenseCloud
    {
    }
}
