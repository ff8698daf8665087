/*
 * Shows one lightbox at a time and queues the others by priority. While one is visible, a request
 * of the same type, visible or queued, is dropped unless it allows multiples. A request of equal
 * or higher priority pushes the visible one back to the front of its own list. A lower one waits
 * at the end of its list. Views come from the factory or from the message's earlier Lightbox, and
 * view models come from the locator. Hiding the current lightbox, or a failure while loading it,
 * brings up the next queued message, taking High before Normal before Low. Hiding first runs a
 * host veto hook and then the message's own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay.Lightboxes
{
    public class LightboxHostViewModel : OverlayHostViewModel, ILightboxHost
    {
        /// <summary>
        /// Same object the base receives as its view factory, kept under its lightbox type so
        /// GetLightbox can be called.
        /// </summary>
        private readonly ILightboxFactory _lightboxFactory;
        /// <summary>
        /// One waiting list per NotificationPriority; index 0 is the next to show. The constructor
        /// fills in every enum value, so indexing by any priority always finds a list.
        /// </summary>
        private readonly Dictionary<NotificationPriority, List<LightboxMessage>> _lightboxMessages;
        private Lightbox _currentLightbox;
        /// <summary>
        /// Last message whose lightbox failed to create or load. HideLightbox recognises it and
        /// only reports it hidden, leaving the queues and CurrentLightbox alone. Only one is
        /// tracked, so a later failure overwrites it.
        /// </summary>
        private LightboxMessage _failedLightbox;
        #region PublicProperties

        public LightboxHostViewModel(string hostToken, ILightboxFactory viewFactory, IViewModelLocator locator) : base(viewFactory, locator, hostToken)
        {
            _lightboxFactory = viewFactory;
            _lightboxMessages = new Dictionary<NotificationPriority, List<LightboxMessage>>();
            foreach (var np in Enum.GetValues(typeof(NotificationPriority)).Cast<NotificationPriority>())
            {
                _lightboxMessages.Add(np, new List<LightboxMessage>());
            }
        }

        #region IsLightboxVisible
        public bool IsLightboxVisible => CurrentLightbox != null;

        #endregion
        public Lightbox CurrentLightbox
        {
            get { return _currentLightbox; }
            // Raises PropertyChanged for CurrentLightbox only; IsLightboxVisible is derived from
            // it.
            private set
            {
                _currentLightbox = value;
                RaisePropertyChanged(() => CurrentLightbox);
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Calls ShowLightbox on this host directly, not through messaging, and returns the message
        /// even when it was queued or dropped.
        /// </summary>
        public LightboxMessage<T> ShowLightbox<T>() where T : IView
        {
            var msg = new LightboxMessage<T>();
            ShowLightbox(msg);
            return msg;
        }

        public LightboxMessage ShowLightbox(LightboxMessage msg)
        {
            if (msg == null)
                throw new ArgumentNullException(nameof(msg));
            ViewContextHub.Logger.DebugFormatted("Showing lightbox {0} from message {1}", msg.Lightbox?.LightboxType ?? msg.ViewType, msg);
            // Admission rules while a lightbox is showing. NotificationPriority runs High=0,
            // Normal=1, Low=2, so a smaller value wins. With Normal visible, a High request (0 <=
            // 1) or a Normal one displaces it. A Low request (2 > 1) is appended to the Low list
            // and returned unshown.
            if (IsLightboxVisible)
            {
                if (!msg.AllowMultiple)
                {
                    // The rejected duplicate is passed to OnHidden at once instead of being left
                    // pending.
                    if (CurrentLightbox.Originator.IsSameType(msg) || IsSameTypeQueued(msg))
                    {
                        ViewContextHub.Logger.DebugFormatted("A lightbox is already visible of type {0}.  Ignoring message.", msg.ViewType);
                        msg.OnHidden(this);
                        return msg;
                    }
                }
                if (msg.Priority <= CurrentLightbox.Originator.Priority)
                {
                    // The displaced message goes to the front of its own list, so it is the first
                    // of that priority to return once the new one is hidden.
                    _lightboxMessages[CurrentLightbox.Originator.Priority].Insert(0, CurrentLightbox.Originator);
                    ViewContextHub.Logger.DebugFormatted("Replacing existing overlay {0} with {1}", CurrentLightbox.Originator.ViewType, msg.ViewType);
                }
                else
                {
                    _lightboxMessages[msg.Priority].Add(msg);
                    return msg;
                }
            }

            // If the factory fails for msg, CreateLightbox reports it and returns null, and one
            // queued message is tried instead. If that also fails, CurrentLightbox is null and the
            // code falls through to the warning below. A message shown before already carries its
            // Lightbox and is reused without the factory.
            CurrentLightbox = GetOrCreateLightbox(msg) ?? GetOrCreateLightbox(GetNextLightboxMessage());
            if (CurrentLightbox != null)
            {
                // From here on, msg is the message actually being shown, which may be the queued
                // fallback.
                msg = CurrentLightbox.Originator;
                try
                {
                    // When the factory gave a view without a view model, one is resolved from the
                    // locator using the message's view model type and context. The Lightbox is
                    // then rebuilt around it and the view's DataContext is pointed at it.
                    if (CurrentLightbox.ViewModel == null && msg.ViewModelType != null && msg.ViewContext != null)
                    {
                        CurrentLightbox = new Lightbox(CurrentLightbox.View, (ILightboxViewModel) Locator.GetFromKernel(msg.ViewModelType, msg.ViewContext), msg);
                        CurrentLightbox.View.DataContext = CurrentLightbox.ViewModel;
                    }

                    // Runs before OnLoad, so the message already knows this host and its lightbox,
                    // and may have adopted the view model, when the view model loads.
                    CurrentLightbox.Originator.OnShowLightbox(this, CurrentLightbox);
                    if (CurrentLightbox.ViewModel != null)
                    {
                        LightboxResult hiddenArgs = null;
                        // Catches a result that arrives while OnLoad runs, such as a view model
                        // requesting a hide during load. The handler is detached right after.
                        EventHandler<LightboxResult> hiddenEvent = (sender, args) => { hiddenArgs = args; };
                        msg.ResultReceived += hiddenEvent;
                        CurrentLightbox.ViewModel.OnLoad(msg);
                        msg.ResultReceived -= hiddenEvent;
                        // hidden event got called during load
                        if (hiddenArgs != null)
                            return null;
                    }
                    else
                    {
                        ViewContextHub.Logger.DebugFormatted("{0} does not have a lightbox view model.  OnLoad cannot be called.", CurrentLightbox.View);
                    }
                }
                catch (Exception ex)
                {
                    // ShowError logs the exception, notifies the user, marks msg as the failed
                    // message and requests its hide with a Cancelled result.
                    ShowError(msg, ex);
                    // Clear the failed lightbox and bring up the next pending message, if any
                    CurrentLightbox = null;
                    var nextMessage = GetNextLightboxMessage();
                    if (nextMessage != null)
                        ShowLightbox(nextMessage);
                    // Returns the failed message even if a queued one is now showing.
                    return msg;
                }

                // This can differ from the requested message when the factory failed and a queued
                // message was shown instead.
                return CurrentLightbox.Originator;
            }
            // Reached only when neither msg nor the queued fallback produced a lightbox.
            ViewContextHub.Logger.WarnFormatted("Failed to show {0}", msg.ViewType);
            return msg;
        }

        private bool IsSameTypeQueued(LightboxMessage msg)
        {
            // Scans every priority list, so a duplicate waiting at any priority blocks a new one.
            return _lightboxMessages.Any(pair => pair.Value.Any(message => message.IsSameType(msg)));
        }

        private Lightbox GetOrCreateLightbox(LightboxMessage msg)
        {
            if (msg == null)
                return null;
            // A Lightbox the message already holds from an earlier display is reused; only a
            // message without one goes to the factory.
            return msg.Lightbox ?? CreateLightbox(msg);
        }

        private Lightbox CreateLightbox(LightboxMessage msg)
        {
            try
            {
                // Factory exceptions are reported through ShowError and turned into null, which
                // lets ShowLightbox fall back to a queued message.
                return _lightboxFactory.GetLightbox(msg);
            }
            catch (Exception e)
            {
                ShowError(msg, e);
                return null;
            }
        }

        private void ShowError(LightboxMessage msg, Exception ex)
        {
            ViewContextHub.Logger.Error(ex.Message, ex);
            UserNotification.SendError($"Lightbox {msg.ViewType} failed to load.\n\n{ex.Message}", "Error");
            _failedLightbox = msg;
            // _failedLightbox is set before RequestHide, so if the hide reaches HideLightbox it is
            // already recognised as a failure.
            msg.RequestHide(LightboxResult.Cancelled);
        }

        #endregion


        /// <summary>
        /// Lightbox messages arriving through the overlay pipeline get the queueing logic; any
        /// other overlay keeps the base behaviour.
        /// </summary>
        protected override void ShowOverlay(IOverlayMessage msg)
        {
            if (msg is LightboxMessage)
            {
                ShowLightbox((LightboxMessage) msg);
            }
            else
            {
                base.ShowOverlay(msg);
            }
        }

        #region Protected Methods

        protected override void HideOverlay(IOverlayMessage msg)
        {
            // A message already marked hidden is ignored, so a repeated hide cannot reach OnHidden
            // again or pull another queued lightbox.
            if (msg.IsHidden)
            {
                ViewContextHub.Logger.DebugFormatted("Message {0} has already been hidden previously", msg.ViewType);
                return;
            }

            if (msg is LightboxMessage)
            {
                HideLightbox((LightboxMessage) msg);
            }
            else
            {
                base.HideOverlay(msg);
            }
        }

        private void HideLightbox(LightboxMessage msg)
        {
            // The args carry the visible lightbox, which need not be msg's, and the message's
            // result. One args object is shared, so a veto by the host hook skips the message's
            // own PreviewHide handlers.
            var previewArg = new PreviewLightboxHideArgs(CurrentLightbox, msg.Result);
            OnPreviewLightboxHide(previewArg);
            if (previewArg.PreventHide)
            {
                ViewContextHub.Logger.DebugFormatted("The hidding of lightbox {0} was prevented", msg.ViewType);
                return;
            }
            // OnPreviewHide throws if msg belongs to another host, and clears the message's hide
            // request when its handlers veto.
            msg.OnPreviewHide(this, previewArg);
            if (previewArg.PreventHide)
            {
                ViewContextHub.Logger.DebugFormatted("The hidding of lightbox {0} was prevented", msg.ViewType);
                return;
            }

            // A message marked by ShowError is only reported hidden. The marker is cleared so that
            // a later message is not mistaken for it.
            if (msg == _failedLightbox)
            {
                msg.OnHidden(this);
                _failedLightbox = null;
                return;
            }

            // Hiding a queued message just removes it from its list. The log fires only when msg
            // is neither queued nor visible.
            if (!_lightboxMessages[msg.Priority].Remove(msg))
            {
                if (CurrentLightbox == null || CurrentLightbox.Originator != msg)
                {
                    ViewContextHub.Logger.DebugFormatted("Received a hide message from {0}:{1} that wasn't found and isn't currently visible", msg, msg.ViewType);
                }
            }
            // The next queued lightbox is shown before msg.OnHidden runs, so Hidden handlers may
            // already see its successor in CurrentLightbox.
            if (CurrentLightbox != null && CurrentLightbox.Originator == msg)
            {
                CurrentLightbox = null;
                var nextMessage = GetNextLightboxMessage();
                if (nextMessage != null)
                {
                    ShowLightbox(nextMessage);
                }
            }
            msg.OnHidden(this);
            ViewContextHub.Logger.DebugFormatted("Hiding lightbox {0} from message {1}", msg.Lightbox?.LightboxType ?? msg.ViewType, msg);
        }

        /// <summary>
        /// Host-level veto hook for subclasses; setting PreventHide cancels the hide before the
        /// message is consulted.
        /// </summary>
        protected virtual void OnPreviewLightboxHide(PreviewLightboxHideArgs args)
        {
        }

        #endregion

        #region Private Methods

        private LightboxMessage GetNextLightboxMessage()
        {
            // Takes the highest priority first, and within a list takes the front. The order is
            // therefore arrival order, except that displaced messages sit at the front. Example:
            // Normal [A, B] and Low [C] yield A, then B, then C.
            return GetNextLightboxMessage(NotificationPriority.High) ??
                   GetNextLightboxMessage(NotificationPriority.Normal) ??
                   GetNextLightboxMessage(NotificationPriority.Low);
        }

        private LightboxMessage GetNextLightboxMessage(NotificationPriority priority)
        {
            if (_lightboxMessages[priority].Count > 0)
            {
                LightboxMessage msg = _lightboxMessages[priority][0];
                _lightboxMessages[priority].RemoveAt(0);
                return msg;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Goes to the host hook and then to the message's PreviewHide handlers; any of them can
        /// set PreventHide, and it is checked after each stage.
        /// </summary>
        public class PreviewLightboxHideArgs
        {
            public PreviewLightboxHideArgs(Lightbox currentLightbox, LightboxResult result)
            {
                CurrentLightbox = currentLightbox;
                Response = result;
            }

            public Lightbox CurrentLightbox { get; }
            public bool PreventHide { get; set; }
            public LightboxResult Response { get; }
        }
    }
}
