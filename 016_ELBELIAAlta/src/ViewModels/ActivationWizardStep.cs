using GalaSoft.MvvmLight;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using JS.Common;
using JS.Common.Licensing;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// Base for the activation wizard steps. It gives each step access to the parent wizard and
    /// lets it veto closing.
    /// </summary>
    public abstract class ActivationWizardStep : WizardStep
    {
        private readonly ActivationWizardViewModel _parent;
        private string _header;

        protected ActivationWizardStep(ActivationWizardViewModel parent)
        {
            // Every step needs its parent, because ViewFactory is reached through it.
            if (parent == null)
                throw new System.ArgumentNullException("parent");

            _parent = parent;

            Header = Properties.Resource.Activation_Setup;
        }

        /// <summary>
        /// Gets the parent of the current activation manager view model.
        /// </summary>
        /// <value>
        /// The parent which was associated to the current step.
        /// </value>
        public ActivationWizardViewModel Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Gets the view factory of the current activation manager step.
        /// </summary>
        /// <value>
        /// The view factory of the current activation manager step.
        /// </value>
        protected IViewFactory ViewFactory
        {
            get { return Parent.ViewFactory; }
        }

        public string Header
        {
            get { return _header; }
            set { Set(ref _header, value); }
        }
        /// <summary>
        /// Invoked when then the activiation manager is getting closed.
        /// </summary>
        /// <param name="toolboxCancelledEventArgs">
        /// The toolbox cancelled event args. Caller must decide if event arg's property StopClose caller will stop closing the wizard
        /// </param>
        public virtual void OnClose(ToolboxCancelledEventArgs toolboxCancelledEventArgs)
        {
        }
    }
}
