/*
 * View model for the Exit section that holds the message to display and raises change notification
 * when it is set. It always permits moving next, which GoToNextSection turns into a shutdown.
 */
using GalaSoft.MvvmLight;

namespace InstallerUI.ViewModels
{
    public class ExitViewModel : InstallViewModelBase
    {
        private string _exitMessage;

        public ExitViewModel() : base("Exit")
        {
            
        }

        public string ExitMessage
        {
            get { return _exitMessage; }
            set
            {
                _exitMessage = value;
                RaisePropertyChanged(() => ExitMessage);
            }
        }

        protected override bool CanGoNext()
        {
            return true;
        }
    }
}
