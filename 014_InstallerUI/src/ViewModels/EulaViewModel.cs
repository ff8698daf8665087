namespace InstallerUI.ViewModels
{
    /// <summary>
    /// View model for the eula.
    /// </summary>
    public class EulaViewModel : InstallViewModelBase
    {
        private bool _eulaAccepted;

        public EulaViewModel() : base("Eula")
        {
        }

        /// <summary>
        /// Starts false. Each set raises a change notification, even when the value is the same.
        /// </summary>
        public bool EulaAccepted
        {
            get { return _eulaAccepted; }
            set 
            { 
                _eulaAccepted = value;
                RaisePropertyChanged(() => EulaAccepted);
            }
        }

        protected override bool CanGoNext()
        {
            // Only allow them to go to next when they accept eula.
            return EulaAccepted;
        }
    }
}
