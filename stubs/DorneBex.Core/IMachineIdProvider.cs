// Stands in for DorneBex.Core.IMachineIdProvider of the maker's core library: names the user and the device.
namespace DorneBex.Core
{
    public interface IMachineIdProvider
    {
        string GetUserName();

        string GetDeviceName();
    }
}
