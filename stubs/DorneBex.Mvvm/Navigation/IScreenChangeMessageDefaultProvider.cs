// Stands in for DorneBex.Mvvm.IScreenChangeMessageDefaultProvider of the maker's MVVM library: a view model that can make the message that shows it.
namespace DorneBex.Mvvm
{
    public interface IScreenChangeMessageDefaultProvider
    {
        IScreenChangeMessage CreateScreenMessage();
    }
}
