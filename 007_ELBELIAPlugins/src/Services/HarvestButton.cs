using System.Linq.Expressions;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Setup;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// Base for harvest-screen buttons; the constructor wires Command to the abstract CanClick and
    /// OnClick, so derived classes supply the click behaviour.
    /// </summary>
    public abstract class HarvestButton : IconButtonViewModel
    {
        #region Fields

        private bool _isRightClickable;
        private ICommand _rightClickCommand;

        #endregion Fields

        #region Constructors

        protected HarvestButton()
        {
            // The command is built in the base constructor, before any derived constructor body
            // has run.
            Command = new RelayCommand(OnClick, CanClick);
        }

        #endregion

        #region Properties

        public abstract bool IsExclusiveSelection { get; }

        public abstract bool IsHarvestScreenRequester { get; }

        public int SortOrder { get; protected set; }

        public abstract string Name { get; }

        public bool IsRightClickable
        {
            get { return _isRightClickable; }
            set
            {
                _isRightClickable = value;
                RaisePropertyChanged(() => IsRightClickable);
            }
        }

        public ICommand RightClickCommand
        {
            // The right-click command is created on first read and the same instance is reused
            // afterwards.
            get { return _rightClickCommand ?? (_rightClickCommand = new RelayCommand(OnRightClick, CanRightClick)); }
        }


        #endregion Properties

        #region Methods
        /// <summary>
        /// By default, right-click is allowed only while IsRightClickable is true.
        /// </summary>
        public virtual bool CanRightClick()
        {
            return IsRightClickable;
        }

        public virtual void OnRightClick()
        {
        }

        protected abstract bool CanClick();

        protected abstract void OnClick();

        #endregion Methods
    }
}
