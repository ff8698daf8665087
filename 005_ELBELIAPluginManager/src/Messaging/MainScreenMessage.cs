/*
 * Defines a navigation request that carries a view type string and an optional view model, and
 * broadcasts itself through the MVVM Light default messenger when Send is called. Three public
 * flags ride along with it. AddToBackStack starts true, while RemoveCurrentFromBackStack and
 * AllowBack start false. Set all of them before calling Send, because receivers get this same
 * instance.
 */
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.PluginManager.ViewModels;

namespace ELBELIA.PluginManager.Messaging
{
    //-----------------------------------------------------------------------------
    public class MainScreenMessage
    {
        /// <summary>
        /// Null when the single-argument constructor is used, so receivers must handle a message
        /// with no view model.
        /// </summary>
        readonly MainScreenViewModelBase _viewModel;
        readonly string _type;

        //-----------------------------------------------------------------------------
        //Properties
        //-----------------------------------------------------------------------------
        public string ViewType
        {
            get { return _type; }
        }
        //-----------------------------------------------------------------------------
        public MainScreenViewModelBase ViewModel
        {
            get { return _viewModel; }
        }
        //-----------------------------------------------------------------------------
        public bool AddToBackStack
        {
            get;
            set;
        }
        //-----------------------------------------------------------------------------
        public bool RemoveCurrentFromBackStack
        {
            get;
            set;
        }
        //-----------------------------------------------------------------------------
        public bool AllowBack
        {
            get;
            set;
        }

        //-----------------------------------------------------------------------------
        //Constructors
        //-----------------------------------------------------------------------------
        public MainScreenMessage(string type):this(type, null)
        {
        }
        //-----------------------------------------------------------------------------
        public MainScreenMessage(string type, MainScreenViewModelBase viewModel)
        {
            _type = type;
            _viewModel = viewModel;
            // This is the only flag given a non-default value; the other two stay false unless the
            // sender sets them.
            AddToBackStack = true;
        }

        //-----------------------------------------------------------------------------
        public void Send()
        {
            // Publishes this object under its own type, so only recipients registered for
            // MainScreenMessage receive it.
            Messenger.Default.Send(this);
        }    
    }
}
