/*
 * Base for harvest toolbar buttons. Clicks run the derived class's async OnClick, gated by
 * CanClick, and a lazily created right-click command is gated by IsRightClickable.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Wpf.ViewModels;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Plugins.Services
{
    public abstract class HarvestButton : IconButtonViewModel
    {
        #region Fields

        private bool _isRightClickable;
        private ICommand _rightClickCommand;

        #endregion Fields

        #region Constructors

        protected HarvestButton()
        {
            // Both constructors wire Command the same way. The delegates are invoked only later,
            // when the command is queried or executed.
            Command = new AsyncRelayCommand(OnClick, CanClick);
        }

        protected HarvestButton(ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            Command = new AsyncRelayCommand(OnClick, CanClick);
        }

        #endregion

        #region Properties

        public abstract bool IsExclusiveSelection { get; }

        public abstract bool IsHarvestScreenRequester { get; }

        public abstract string Name { get; }

        public bool IsRightClickable
        {
            get { return _isRightClickable; }
            set
            {
                SetProperty(ref _isRightClickable, value);
            }
        }

        public ICommand RightClickCommand
        {
            // Created on first read and reused afterwards, so every binding gets the same command
            // instance.
            get { return _rightClickCommand ?? (_rightClickCommand = new RelayCommand(OnRightClick, CanRightClick)); }
        }


        #endregion Properties

        #region Methods
        public virtual bool CanRightClick()
        {
            return IsRightClickable;
        }

        public virtual void OnRightClick()
        {
        }

        protected abstract bool CanClick();

        protected abstract override Task OnClick();

        /// <summary>
        /// Does nothing here. Derived buttons override it to drop cached views or messages, calling
        /// this base method first.
        /// </summary>
        public virtual void Cleanup()
        {
        }

        #endregion Methods
    }
}
