/*
 * Keeps one overlay view visible at a time for a host picked out by a token, and holds the rest in
 * per-priority lists. Show and hide requests arrive through static OverlayHub events subscribed in
 * the constructor. Show requests are posted to the UI thread and run under a lock, where
 * ShowOverlay either displays the message or queues it. HideOverlay drops a queued message, or
 * closes the visible one and shows the next queued message, scanning High, Normal, then Low.
 * Cleanup must be called to detach from the static events, or the hub keeps this instance
 * reachable.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Views;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;

namespace Mvvm.Overlay.ViewModels
{
	public class OverlayHostViewModel : ViewModelBase, IOverlayHostViewModel
	{
		public const string DefaultToken = "__defaultHost";
		/// <summary>
		/// One list per priority, where index 0 is shown next; all three keys are created in the
		/// constructor, so indexing by High, Normal or Low always finds a list.
		/// </summary>
		private readonly Dictionary<NotificationPriority, List<IOverlayMessage>> _messages;
		private readonly IViewModelLocator _locator;
		private readonly string _token;
		private readonly IViewFactory _viewFactory;

		public OverlayHostViewModel(IViewFactory viewFactory, IViewModelLocator locator, string token)
		{
			_messages = new Dictionary<NotificationPriority, List<IOverlayMessage>>
			{
				{NotificationPriority.High, new List<IOverlayMessage>()},
				{NotificationPriority.Normal, new List<IOverlayMessage>()},
				{NotificationPriority.Low, new List<IOverlayMessage>()}
			};
			_viewFactory = viewFactory;
			_locator = locator;
			_token = token;
			// These subscriptions tie this instance to the static hub until Cleanup removes them.
			OverlayHub.ShowOverlayRequest += WhenOverlayRequestReceived;
			OverlayHub.HideOverlayRequest += WhenHideRequestReceived;
		}

		public IViewModelLocator Locator { get { return _locator; } }

		public IViewFactory ViewFactory { get { return _viewFactory; } }

		private readonly object _gate = new object();

		private IOverlayMessage _currentOverlayMessage;
		public IOverlayMessage CurrentOverlayMessage
		{
			get { return _currentOverlayMessage; }
			private set
			{
				_currentOverlayMessage = value;
				RaisePropertyChanged(() => CurrentOverlayMessage);
			}
		}

		private IView _overlay;
		public IView Overlay
		{
			get { return _overlay; }
			set
			{
				_overlay = value;
				RaisePropertyChanged(() => Overlay);
			}
		}

		public string Token { get { return _token; } }

		private void WhenHideRequestReceived(object sender, OverlayRequest e)
		{
			// A host with a null Token accepts requests for any token, otherwise the tokens must
			// match; the message is then hidden only if it has no Host or is hosted here.
			if (Token == null || Token.Equals(e.Token))
			{
				if (e.OverlayMessage.Host == null || e.OverlayMessage.Host.Equals(this))
				{
					HideOverlay(e.OverlayMessage);
				}
			}
		}

		private void WhenOverlayRequestReceived(object sender, OverlayRequest e)
		{
			if (Token == null || Token.Equals(e.Token))
			{
				// Only messages without a Host are shown; one that already carries a Host is
				// logged and ignored.
				if (e.OverlayMessage.Host == null)
				{
					WhenOverlayDialogMessageReceived(e.OverlayMessage);
				}
				else
				{
					ViewContextHub.Logger.DebugFormatted("The overlay message {1} already has a host {0}", e.OverlayMessage.ViewType, e.OverlayMessage.Host.Token);
				}
			}
		}

		public override void Cleanup()
		{
			base.Cleanup();
			OverlayHub.ShowOverlayRequest -= WhenOverlayRequestReceived;
			OverlayHub.HideOverlayRequest -= WhenHideRequestReceived;
		}

		private void WhenOverlayDialogMessageReceived(IOverlayMessage msg)
		{
			// Showing is posted to the UI thread because Overlay and CurrentOverlayMessage are
			// bound properties that raise change notifications.
			Application.Current.InvokeOnUI(() => ShowOverlayMessage(msg));
		}

		private void ShowOverlayMessage(IOverlayMessage msg)
		{
			lock (_gate)
			{
				ShowOverlay(msg);
			}
		}

		protected virtual void ShowOverlay(IOverlayMessage msg)
		{
			//there's already a message open: if the new one is not of higher priority, queue it under its own priority
			//if this message is higher than the current message we're replacing, send the current message back to the front of its queue
			if (CurrentOverlayMessage != null)
			{
				// Priorities compare by enum value: a message whose value is less than or equal to
				// the current one's takes over the display, and the displaced message goes to the
				// front of its list. Example: Normal A is visible and Normal B arrives, so A is
				// inserted at index 0 of the Normal list and B is shown; hiding B later brings A
				// back ahead of other Normal entries.
				if (msg.Priority <= CurrentOverlayMessage.Priority)
				{
					_messages[CurrentOverlayMessage.Priority].Insert(0, CurrentOverlayMessage);
					ViewContextHub.Logger.DebugFormatted("Replacing existing overlay {0} with {1}", CurrentOverlayMessage.ViewType, msg.ViewType);
				}
				else
				{
					// Otherwise the message goes to the back of its own list and waits until
					// HideOverlay promotes it.
					_messages[msg.Priority].Add(msg);
					return;
				}
			}

			// A view supplied on the message is reused, and one is built only when it is null; the
			// message is notified before it becomes CurrentOverlayMessage.
			Overlay = msg.View ?? CreateOverlay(msg);
			msg.OnShowOverlay(this, Overlay);
			CurrentOverlayMessage = msg;
		}

		protected virtual IView CreateOverlay(IOverlayMessage msg)
		{
			//create content
			var view = _viewFactory.GetView(msg.ViewType);
			//If has no DataContext or the DataContext don't have the expeted type we create it.
			if ((view.DataContext == null) || (view.DataContext.GetType() != msg.ViewModelType))
			{
				//If a view model type is specified.
				if (msg.ViewModelType != null)
				{
					// When the message gives no ViewContext, ViewContext.CleanOnMain is used to
					// resolve the view model.
					view.DataContext = _locator.GetFromKernel(msg.ViewModelType, (msg.ViewContext ?? ViewContext.CleanOnMain));
				}

			}
			
			//initialize view model with the parameters
			var vm = view.DataContext as IOverlayViewModel;
			
			// A DataContext that does not implement IOverlayViewModel receives no message
			// parameters.
			if (vm != null)
			{
				vm.OnLoad(msg);
			}
			return view;
		}

		/// <summary>
		/// hides the current overlay and shows another queued message if one exists
		/// </summary>
		/// <param name="msg"></param>
		protected virtual void HideOverlay(IOverlayMessage msg)
		{
			// OnHidden is called for every hide request, even when the message is neither visible
			// nor queued.
			msg.OnHidden(this);
			if (CurrentOverlayMessage != msg)
			{
				// A queued message is only taken out of its list, and the visible overlay stays.
				if (_messages[msg.Priority].Remove(msg)) return;
				ViewContextHub.Logger.DebugFormatted("Received a hide message from {0}:{1} that wasn't found and isn't currently visible", msg, msg.ViewType);
				return;
			}
			
			//close the overlay
			Overlay = null;
			CurrentOverlayMessage = null;
			var next = GetNextMessage();
			if (next != null)
			{
				ShowOverlay(next);
			}
		}

		private IOverlayMessage GetNextMessage()
		{
			// The first non-empty list, in High, Normal, Low order, gives up its front entry; null
			// means every list is empty.
			return GetNextMessage(NotificationPriority.High) ??
				   GetNextMessage(NotificationPriority.Normal) ??
				   GetNextMessage(NotificationPriority.Low)
				;
		}

		private IOverlayMessage GetNextMessage(NotificationPriority priority)
		{
			// Taking index 0 makes appended messages first-in, first-out, while displaced messages
			// inserted at 0 jump ahead of them.
			if (_messages[priority].Count > 0)
			{
				var next = _messages[priority][0];
				_messages[priority].RemoveAt(0);
				return next;
			}
			return null;
		}
	}
}
