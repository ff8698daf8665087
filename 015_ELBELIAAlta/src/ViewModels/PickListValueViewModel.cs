/*
 * Holds one pick-list entry and lets it remove itself: RemoveCommand hands this instance to the
 * parent IPickListManager, which holds the list of entries.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;

namespace ELBELIA.Alta.ViewModels
{
    public class PickListValueViewModel : ViewModelBase
    {
        private ICommand _removeCommand;
        private readonly IPickListManager _parent;

        public string Value { get; set; }

        public PickListValueViewModel(string value, IPickListManager parent)
        {
            Value = value;
            _parent = parent;
        }

        public ICommand RemoveCommand
        {
            // The command is created on first access and the same instance is returned afterwards.
            get { return _removeCommand ?? (_removeCommand = new RelayCommand(Remove)); }
        }

        private void Remove()
        {
            _parent.RemovePickListItem(this);
        }
    }
}
