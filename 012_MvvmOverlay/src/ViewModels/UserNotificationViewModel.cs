/*
 * Drives a single modal notification with up to three action buttons. A notification from
 * NotificationHub either becomes the visible one, replaces it when its priority value is lower, or
 * waits in one of three first-in first-out lists keyed by priority. A button press or a dismissal
 * request leads to DequeueOrClose, which unhooks the visible notification, hides the overlay and
 * loads the next waiting one: High first, then Normal, then Low. _gate serialises these steps.
 * Setting ErrorMessageVisibility drives IsVisible, and when IsVisible goes false it clears all
 * bound text and the visible notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Views;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.Properties;

namespace Mvvm.Overlay.ViewModels
{
    public class UserNotificationViewModel : ViewModelBase
    {
        private ICommand                _button1Command;
        private String                  _button1Text;
        private ICommand                _button2Command;
        private String                  _button2Text;
        private Visibility              _button2Visibility;
        private ICommand                _button3Command;
        private String                  _button3Text;
        private Visibility              _button3Visibility;
        private ICommand                _cancelCommand;
        private DialogColorScheme       _color;
        private String                  _errorMessage;
        private String                  _errorTitle;
        private Boolean                 _isVisible;
        /// <summary>
        /// The notification currently displayed, or null. Buttons, dismissal and change handling
        /// all refer to it.
        /// </summary>
        private UserNotification        _visibleNotification;
        private Visibility              _visibility;
        private readonly Object         _gate = new Object();
        /// <summary>
        /// One queue per priority. A notification sits in a queue only while it waits, and its
        /// DismissRequested stays hooked there so it can be pulled out before it is shown.
        /// </summary>
        private readonly Dictionary<NotificationPriority, List<UserNotification>> _notifications;
        private ButtonIcons? _customIcon;

        /// <summary>
        /// Setting Collapsed here already runs the IsVisible setter. The button texts, the icon and
        /// the static IsNotificationVisible are therefore cleared before the queues exist.
        /// </summary>
        public UserNotificationViewModel()
        {
            ErrorMessageVisibility = Visibility.Collapsed; // Ensure that the message overlay is hidden by default

            NotificationHub.UserNotificationRequest += WhenUserNotificationIsReceived; // Hook up to the framework
            
            _notifications = new Dictionary<NotificationPriority, List<UserNotification>>
            {
                { NotificationPriority.High,   new List<UserNotification>() },
                { NotificationPriority.Normal, new List<UserNotification>() },
                { NotificationPriority.Low,    new List<UserNotification>() }
            };
        }

        /// <summary>
        /// Static, so it is shared by every instance and holds the value most recently written by
        /// any IsVisible setter.
        /// </summary>
        public static Boolean IsNotificationVisible { get; set; }

        [Localizable(false)]
        public ICommand Button1Command
        {
            get { return _button1Command ?? (_button1Command = new RelayCommand(ClickButton1, CanClickButton1)); }
        }

        public String Button1Text
        {
            get { return _button1Text; }
            set
            {
                _button1Text = value;
                RaisePropertyChanged(() => Button1Text);
            }
        }

        [Localizable(false)]
        public ICommand Button2Command
        {
            get { return _button2Command ?? (_button2Command = new RelayCommand(ClickButton2, CanClickButton2)); }
        }

        public String Button2Text
        {
            get { return _button2Text; }
            set
            {
                _button2Text = value;
                RaisePropertyChanged(() => Button2Text);
            }
        }

        [Localizable(false)]
        public Visibility Button2Visibility
        {
            get { return _button2Visibility; }
            set
            {
                _button2Visibility = value;
                RaisePropertyChanged(() => Button2Visibility);
            }
        }

        [Localizable(false)]
        public ICommand Button3Command
        {
            get { return _button3Command ?? (_button3Command = new RelayCommand(ClickButton3, CanClickButton3)); }
        }

        public String Button3Text
        {
            get { return _button3Text; }
            set
            {
                _button3Text = value;
                RaisePropertyChanged(() => Button3Text);
            }
        }

        [Localizable(false)]
        public Visibility Button3Visibility
        {
            get { return _button3Visibility; }
            set
            {
                _button3Visibility = value;
                RaisePropertyChanged(() => Button3Visibility);
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(Cancel, CanCancel)); }
        }

        [Localizable(false)]
        public DialogColorScheme Color
        {
            get { return _color; }
            set
            {
                _color = value;
                RaisePropertyChanged(() => Color);
            }
        }
        /// <summary>
        /// Error and IsErrorVisible read the same fields as ErrorMessage and IsVisible but raise no
        /// change notification of their own.
        /// </summary>
        public String Error {
            get { return _errorMessage; }
        }

        public String ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        /// <summary>
        /// Collapsed and Hidden both count as not visible. Any other value counts as visible, and
        /// this setter is the only way IsVisible becomes true.
        /// </summary>
        [Localizable(false)]
        public Visibility ErrorMessageVisibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                RaisePropertyChanged(() => ErrorMessageVisibility);
                if (_visibility == Visibility.Collapsed || _visibility == Visibility.Hidden)
                {
                    IsVisible = false;
                    return;
                }

                IsVisible = true;
            }
        }

        public String ErrorTitle
        {
            get { return _errorTitle; }
            set
            {
                _errorTitle = value;
                RaisePropertyChanged(() => ErrorTitle);
            }
        }

        public Boolean IsErrorVisible {
            get { return _isVisible; } 
        } 

        /// <summary>
        /// Going false resets everything the view binds to and forgets the visible notification
        /// without unhooking its events. DequeueOrClose does that unhooking before it collapses the
        /// overlay.
        /// </summary>
        public Boolean IsVisible
        {
            get { return _isVisible; }
            private set
            {
                IsNotificationVisible = _isVisible = value;

                if (_isVisible)
                {
                    return;
                }

                ClearBindings();
                _visibleNotification = null;
            }
        }

        public ButtonIcons? CustomIcon {
            get { return _customIcon; } 
            set {
                 _customIcon = value; 
                 RaisePropertyChanged(() => CustomIcon);
            } 
        }

        public override void Cleanup()
        {
            NotificationHub.UserNotificationRequest -= WhenUserNotificationIsReceived;
            base.Cleanup();
        }

        /// <summary>
        /// Always false, so a bound cancel control stays disabled and the exception in Cancel is
        /// not reached through the command.
        /// </summary>
        private Boolean CanCancel()
        {
            return false; // Cancel is not allowed
        }

        private Boolean CanClickButton1()
        {
            return CanExecuteAction(0);
        }

        private Boolean CanClickButton2()
        {
            return CanExecuteAction(1);
        }

        private Boolean CanClickButton3()
        {
            return CanExecuteAction(2);
        }

        /// <summary>
        /// actionIndex is zero-based, 0 to 2 for the three buttons. A processing notification with
        /// no actions enables nothing. Otherwise a button is enabled only if its action slot
        /// exists, is non-null and its command can execute. For example, with two actions, index 2
        /// needs a count of at least 3, so button 3 is disabled.
        /// </summary>
        private Boolean CanExecuteAction(Int32 actionIndex)
        {
            if (_visibleNotification != null)
            {
                if (_visibleNotification.Processing && _visibleNotification.Actions.Count == 0)
                {
                    return false;
                }

                if (_visibleNotification.Actions.Count >= (actionIndex + 1))
                {
                    var action = _visibleNotification.Actions[actionIndex];
                    if (action != null)
                    {
                        return action.Action.CanExecute(null);
                    }
                }
            }
            return false;
        }

        [Localizable(false)]
        private void Cancel()
        {
            throw new InvalidOperationException(Resources.YouCantCancelThis);
        }

        /// <summary>
        /// Runs only when IsVisible turns false. The command fields are nulled so the next getter
        /// call builds fresh RelayCommands. Buttons 2 and 3 are set to Hidden here, whereas
        /// LoadUserInterfaceProperties uses Collapsed for unused buttons.
        /// </summary>
        private void ClearBindings()
        {
            Button1Text = null;
            Button2Text = null;
            Button3Text = null;

            Button2Visibility = Visibility.Hidden;
            Button3Visibility = Visibility.Hidden;

            ErrorMessage = null;
            ErrorTitle   = null;
            _button1Command      = null;
            _button2Command      = null;
            _button3Command      = null;
            CustomIcon = null;
        }

        private void ClickButton1()
        {
            ExecuteAction(0);
        }

        private void ClickButton2()
        {
            ExecuteAction(1);
        }

        private void ClickButton3()
        {
            ExecuteAction(2);
        }

        /// <summary>
        /// Collapsing the overlay clears the view and _visibleNotification through IsVisible, so
        /// the next message, if any, loads onto a blank state. When all queues are empty the
        /// overlay stays hidden.
        /// </summary>
        private void DequeueOrClose()
        {
            lock (_gate)
            {
                if (_visibleNotification != null)
                {   // Unregister the just completed notification
                    _visibleNotification.DismissRequested -= WhenNotificationDismissalIsRequested;
                    _visibleNotification.Changed          -= WhenNotificationChanges;
                    _visibleNotification = null;
                }

                // Hide the notification
                ErrorMessageVisibility = Visibility.Collapsed;

                // Are there more notifications to show?
                UserNotification message = GetNextMessage();
                if (message != null)
                {
                    LoadMessageData(message);
                }
            }
        }

        /// <summary>
        /// Lists are drained strictly in order: a Low message is shown only when High and Normal
        /// are both empty.
        /// </summary>
        private UserNotification GetNextMessage()
        {
            // Sort messages by priority
            return GetNextMessage(NotificationPriority.High) ??
                   GetNextMessage(NotificationPriority.Normal) ??
                   GetNextMessage(NotificationPriority.Low);
        }

        /// <summary>
        /// Takes the oldest entry, so each list is first-in first-out, except that a displaced
        /// notification is reinserted at index 0.
        /// </summary>
        private UserNotification GetNextMessage(NotificationPriority priority)
        {
            if (_notifications[priority].Count > 0)
            {
                var msg = _notifications[priority][0];
                _notifications[priority].RemoveAt(0);
                return msg;
            }
            return null;
        }

        /// <summary>
        /// The command is read before DequeueOrClose, because closing nulls _visibleNotification.
        /// If the button cannot execute, the overlay still closes and nothing runs. The choice is
        /// logged with the action's label and the notification's caption and message.
        /// </summary>
        private void ExecuteAction(Int32 actionIndex)
        {
            ICommand action = null;
            if (CanExecuteAction(actionIndex) && _visibleNotification.Actions.Count >= (actionIndex + 1))
            {
                ViewContextHub.Logger.InfoFormatted("User selected '{0}' on message '{1}: {2}'",
                                                       _visibleNotification.Actions[actionIndex].ActionMessage,
                                                       _visibleNotification.Caption,
                                                       _visibleNotification.Message);

                action = _visibleNotification.Actions[actionIndex].Action;
            }

            DequeueOrClose(); // NB: Should occur before execute, we don't know if the command will show another overlay...
            if (action != null)
            {
                action.Execute(null);
            }
        }

        /// <summary>
        /// Runs under _gate so the visibility check and the queue change happen as one step. For
        /// example, if the arriving notification's priority value is lower than the visible one's,
        /// the visible one goes to the head of its list and the new one is shown. With an equal or
        /// higher value, the new one is appended to the tail of its own list.
        /// </summary>
        private void HandleNotification(UserNotification notification)
        {
            lock (_gate)
            {
                if (IsVisible)
                {
                    // A lower enum value is treated as more urgent. The displaced notification
                    // goes back to the head of its own queue, so it is shown again next at its
                    // priority; its dismissal stays hooked while it waits.
                    if (notification.Priority < _visibleNotification.Priority)
                    {
                        _visibleNotification.Changed          -= WhenNotificationChanges;
                        _notifications[_visibleNotification.Priority].Insert(0, _visibleNotification);

                        LoadMessageData(notification);
                        return;
                    }
                    notification.DismissRequested += WhenNotificationDismissalIsRequested;
                    _notifications[notification.Priority].Add(notification);
                    return;
                }
                LoadMessageData(notification);
            }
        }

        /// <summary>
        /// DismissRequested is removed before it is added, so a notification hooked while queued,
        /// or before being displaced, ends up with exactly one handler. _visibleNotification is set
        /// before the overlay becomes visible, so button CanExecute checks see the new
        /// notification.
        /// </summary>
        private void LoadMessageData(UserNotification notification)
        {
            _visibleNotification          = notification;
            notification.DismissRequested -= WhenNotificationDismissalIsRequested;
            notification.DismissRequested += WhenNotificationDismissalIsRequested;
            notification.Changed          += WhenNotificationChanges;

            LoadUserInterfaceProperties(notification);

            ErrorMessageVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Maps severity to a colour; Information and any unlisted value both get Black. Button
        /// labels are filled from the first three actions, and any further actions get no button.
        /// With no actions and not processing, button 1 is labelled Ok. Processing shows the Cancel
        /// icon, and processing with no actions blanks all labels.
        /// </summary>
        private void LoadUserInterfaceProperties(UserNotification notification)
        {
            DialogColorScheme color;
            switch (notification.Severity)
            {
                case NotificationSeverity.Warning:
                    color = DialogColorScheme.Yellow;
                    break;
                case NotificationSeverity.Error:
                    color = DialogColorScheme.Red;
                    break;
                case NotificationSeverity.Success:
                    color = DialogColorScheme.Green;
                    break;
                case NotificationSeverity.Information:
                    color = DialogColorScheme.Black;
                    break;
                default:
                    color = DialogColorScheme.Black;
                    break;
            }

            if (notification.Processing && notification.Actions.Count == 0)
            {
                Button1Text = string.Empty;
                Button2Text = string.Empty;
                Button3Text = string.Empty;
                Button2Visibility = Visibility.Collapsed;
                Button3Visibility = Visibility.Collapsed;
                CustomIcon = ButtonIcons.Cancel;
            } else {
                CustomIcon = notification.Processing ? ButtonIcons.Cancel : (ButtonIcons?) null;

                if (notification.Actions.Count >= 3)
                {
                    var button1Action = notification.Actions[0];
                    var button2Action = notification.Actions[1];
                    var button3Action = notification.Actions[2];

                    Button1Text = button1Action.ActionMessage;
                    Button2Text = button2Action.ActionMessage;
                    Button3Text = button3Action.ActionMessage;

                    Button2Visibility = Visibility.Visible;
                    Button3Visibility = Visibility.Visible;
                }
                else if (notification.Actions.Count == 2)
                {
                    var button1Action = notification.Actions[0];
                    var button2Action = notification.Actions[1];

                    Button1Text = button1Action.ActionMessage;
                    Button2Text = button2Action.ActionMessage;
                    Button3Text = String.Empty;

                    Button3Visibility = Visibility.Collapsed;
                    Button2Visibility = Visibility.Visible;
                }
                else if (notification.Actions.Count == 1)
                {
                    var button1Action = notification.Actions[0];

                    Button1Text = button1Action.ActionMessage;
                    Button2Text = String.Empty;
                    Button3Text = String.Empty;

                    Button2Visibility = Visibility.Collapsed;
                    Button3Visibility = Visibility.Collapsed;
                }
                else
                {
                    Button1Text = "Ok";
                    Button2Text = String.Empty;
                    Button3Text = String.Empty;

                    Button2Visibility = Visibility.Collapsed;
                    Button3Visibility = Visibility.Collapsed;
                }
            }

            ErrorMessage = notification.Message;
            ErrorTitle   = notification.Caption;
            Color        = color;

            // Need to re-evaluate the CanExecute method of each button
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                // CanExecute results depend on _visibleNotification, so WPF is asked to re-query
                // them. The request is queued on the dispatcher and is skipped when no Application
                // or dispatcher is available.
                Application.Current.Dispatcher.BeginInvoke((Action) CommandManager.InvalidateRequerySuggested);
            }
        }

        /// <summary>
        /// Only the visible notification has this handler attached, so a change refreshes the
        /// displayed texts, buttons and colour in place.
        /// </summary>
        private void WhenNotificationChanges(object sender, EventArgs e)
        {
            lock (_gate)
            {
                var notification = sender as UserNotification;
                if (notification == null)
                {
                    return; // We can't conform to the current contract otherwise...
                }

                LoadUserInterfaceProperties(notification);
            }
        }

        /// <summary>
        /// A waiting notification is simply unhooked and removed from its queue. The visible one,
        /// or a sender that is not a UserNotification, closes the overlay instead. DequeueOrClose
        /// is called after the lock is released and takes _gate itself.
        /// </summary>
        private void WhenNotificationDismissalIsRequested(object sender, EventArgs e)
        {
            lock (_gate)
            {
                var notification = sender as UserNotification;
                if (notification != null && notification != _visibleNotification)
                {
                    notification.DismissRequested -= WhenNotificationDismissalIsRequested;
                    _notifications[notification.Priority].Remove(notification);
                    return;
                }
            }
            DequeueOrClose();
        }

        [Localizable(false)]
        private void WhenUserNotificationIsReceived(object sender, NotificationEventArgs<UserNotification> e)
        {
            HandleNotification(e.Notification);
        }
    }
}
