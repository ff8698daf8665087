// Stands in for the generated DorneBex.Wpf.DorneBexWpfViewRegisterer of the maker's WPF library: registers the library's own views.
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf.Views;

namespace DorneBex.Wpf
{
    public sealed class DorneBexWpfViewRegisterer : IViewRegisterer
    {
        public void RegisterViews(IViewFactory factory)
        {
            factory.Register<ProgressViewModel, ProgressView>(static () => new ProgressView());
            factory.Register<SimpleNoteViewModel, SimpleNoteView>(static () => new SimpleNoteView());
        }
    }
}
