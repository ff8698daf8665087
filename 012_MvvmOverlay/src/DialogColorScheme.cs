/*
 * Four named colour schemes for dialogs: Red, Green, Black and Yellow.
 */
namespace Mvvm.Overlay
{
    public enum DialogColorScheme
    {
        Red,
        Green,
        Black,
        Yellow,
    }
}
