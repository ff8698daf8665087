// Stands in for DorneBex.Mvvm.AnimationType of the maker's MVVM library: how a presenter brings a screen in.
namespace DorneBex.Mvvm
{
    public enum AnimationType
    {
        None,
        Zoom,
        Expand,
    }
}
