using System;
using System.Linq.Expressions;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Views.Controls;

namespace ELBELIA.Alta.ViewModels
{
	/// <summary>
	/// Handles wait toolbox
	/// </summary>
	public class WaitToolboxViewModel : ViewModelBase
	{
        private string _header;
        private string _message;
        /// <summary>
        /// Single shared instance; the static properties and commands all go through it so the
        /// overlay has one binding source.
        /// </summary>
        private static WaitToolboxViewModel _singleton;
        private bool _allowCancel;
        private ICommand _cancelCmd;

        /// <summary>
        /// Event indicating cancellation of operation by user
        /// </summary>
        public event EventHandler<ToolboxCancelledEventArgs> WaitToolboxCancelled;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WaitToolboxViewModel"/> class.
        /// </summary>
        private WaitToolboxViewModel()
        {
        }
        #endregion Constructors

        #region Singleton

        /// <summary>
		/// Gets the one and only instance of WaitToolboxViewModel.
		/// </summary>
		public static WaitToolboxViewModel Instance
		{
			// Created on first access; every static accessor below ends up here.
			get { return _singleton ?? (_singleton = new WaitToolboxViewModel()); }
		}
		#endregion Singleton

        #region Static Properties

        /// <summary>
        /// Sets the header
        /// </summary>
        public static string Header
        {
            // The static wrappers forward to the instance properties, so callers can set the text
            // without holding a reference and the view still gets change notifications.
            get { return Instance.HeaderText; }
            set { Instance.HeaderText = value; }
        }

        /// <summary>
        /// Sets the message
        /// </summary>
        public static string Message
        {
            get { return Instance.WaitMessage; }
            set { Instance.WaitMessage = value; }
        }

        /// <summary>
        /// Gets or sets whether user will be able to cancel operation
        /// </summary>
        public static bool ShowCancel
        {
            get { return Instance.AllowCancel;}
            set { Instance.AllowCancel = value; }
        }
        #endregion Static Properties


        #region Properties

        /// <summary>
        /// Gets or sets the header text
        /// </summary>
        public string HeaderText
        {
            get
            {
                return _header;
            }
            set
            {
                _header = value;
                RaisePropertyChanged(()=>HeaderText);
            }
        }

        /// <summary>
        /// Gets or sets the message text
        /// </summary>
        public string WaitMessage
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                RaisePropertyChanged(() => WaitMessage);
            }
        }

        /// <summary>
        /// Gets or sets whether operation can be cancelled
        /// </summary>
        public bool AllowCancel
        {
            get { return _allowCancel; }
            set
            {
                _allowCancel = value;
                RaisePropertyChanged(() => AllowCancel);
            }
        }

        /// <summary>
        /// Gets the cancel command
        /// </summary>
        public ICommand ToolboxCancelledCommand
        {
            get
            {
                // Created once and reused, so every binding sees the same command object.
                return _cancelCmd ??
                       (_cancelCmd = new RelayCommand<ToolboxCancelledEventArgs>(OnCancel));
            }
        }

        /// <summary>
        /// Cancels operation
        /// </summary>
        /// <param name="toolboxCancelledEventArgs"></param>
        private void OnCancel(ToolboxCancelledEventArgs toolboxCancelledEventArgs)
        {
            // With no subscribers a cancel click does nothing; the owning operation must subscribe
            // to stop itself.
            WaitToolboxCancelled?.Invoke(this, toolboxCancelledEventArgs);
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Shows the toolbox
        /// </summary>
        public static void ShowWaitToolbox()
		{
			// The overlay opens only if a listener is registered on ToolboxNavigation.Token. The
			// message text must match what that listener compares against, and the same applies to
			// "CloseToolbox" below.
			Messenger.Default.Send(new GenericMessage<string>("WaitToolbox"), ToolboxNavigation.Token);
		}

		/// <summary>
		/// Hides the toolbox
		/// </summary>
		public static void HideToolbox()
		{
			Messenger.Default.Send(new GenericMessage<string>("CloseToolbox"), ToolboxNavigation.Token);
		}
		#endregion Methods
	}
}
