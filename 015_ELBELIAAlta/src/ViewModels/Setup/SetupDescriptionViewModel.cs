/*
 * Holds the title, text, optional content and scroll flag shown with a setup description. Each
 * setter raises PropertyChanged on every assignment, even when the value is unchanged.
 */
using GalaSoft.MvvmLight;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public class SetupDescriptionViewModel : ViewModelBase
    {
        private string _title;
        private string _description;
        private object _content;
        private bool _canScroll;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// Typed as object, so any value can be assigned; nothing here restricts it.
        /// </summary>
        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        public bool CanScroll
        {
            get { return _canScroll; }
            set
            {
                _canScroll = value;
                RaisePropertyChanged(() => CanScroll);
            }
        }
    }
}
