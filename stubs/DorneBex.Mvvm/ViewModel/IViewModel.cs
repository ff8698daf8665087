// Stands in for DorneBex.Mvvm.ViewModel.IViewModel of the maker's MVVM library: a view model a view binds to.
using System;
using System.ComponentModel;

namespace DorneBex.Mvvm.ViewModel
{
    public interface IViewModel : IDisposable, INotifyPropertyChanged
    {
    }
}
