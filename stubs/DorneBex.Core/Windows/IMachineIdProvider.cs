// Stands in for DorneBex.Core.Windows.IMachineIdProvider of the maker's core library: names the user and the device.
namespace DorneBex.Core.Windows
{
    public interface IMachineIdProvider
    {
        string GetUserName();

        string GetDeviceName();
    }
}
