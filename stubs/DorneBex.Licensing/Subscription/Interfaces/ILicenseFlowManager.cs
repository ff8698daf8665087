// Stands in for DorneBex.Licensing.Subscription.Interfaces.ILicenseFlowManager (the maker's licensing library): the sign-in and licence selection flow.
namespace DorneBex.Licensing.Subscription.Interfaces;

public interface ILicenseFlowManager
{
    Task RunStartupFlowAsync();
}
