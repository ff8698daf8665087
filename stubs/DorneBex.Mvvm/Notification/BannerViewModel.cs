// Stands in for DorneBex.Mvvm.Notification.BannerViewModel of the maker's MVVM library: the banner strip of the main window (the program sets nothing on it).
using DorneBex.Mvvm.ViewModel;

namespace DorneBex.Mvvm.Notification
{
    public class BannerViewModel : ViewModelBase
    {
    }
}
