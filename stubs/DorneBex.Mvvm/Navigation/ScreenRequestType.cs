// Stands in for DorneBex.Mvvm.ScreenRequestType of the maker's MVVM library: how a screen request is placed (values as the program names them).
namespace DorneBex.Mvvm
{
    public enum ScreenRequestType
    {
        Push,
        Show,
        Replace,
        GoTo,
        Application,
        ModalScreen,
        View,
        UserInterface,
        Type,
        PushAsync,
        Other,
        OpenNew,
        Navigation,
        Home,
    }
}
