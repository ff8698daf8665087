/*
 * Base for one wizard page. It supplies its own view, made once by CreateView with the step as
 * DataContext, and three commands that wrap virtual can/do pairs. Every can-method returns false
 * by default, so a step enables Next, Back or OK only by overriding it.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay.Lightboxes
{
    public abstract class WizardStep : ViewModelBase
    {
        private ICommand _backCommand;
        private ICommand _nextCommand;
        private ICommand _okCommand;
        private IView _view;

        protected abstract IView CreateView();

        public ICommand NextCommand
        {
            get { return _nextCommand ?? (_nextCommand = new RelayCommand(GoNext, CanGoNext)); }
        }

        public ICommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk)); }
        }

        public ICommand BackCommand
        {
            get { return _backCommand ?? (_backCommand = new RelayCommand(GoBack, CanGoBack)); }
        }
        /// <summary>
        /// A null from CreateView is not cached, so CreateView runs again on the next read.
        /// </summary>
        public IView View { get { return _view ?? (_view = InternalCreateView()); } }

        private IView InternalCreateView()
        {
            var view = CreateView();
            // A DataContext that CreateView already set is kept.
            if (view != null && view.DataContext == null)
                view.DataContext = this;
            return view;
        }

        protected virtual bool CanSelectOk()
        {
            return false;
        }

        protected virtual void SelectOk()
        {

        }

        protected virtual bool CanGoBack()
        {
            return false;
        }

        protected virtual void GoBack()
        {
        }

        protected virtual bool CanGoNext()
        {
            return false;
        }

        protected virtual void GoNext()
        {
        }
    }
}
