/*
 * A bindable view model for an icon button, built on MvvmLight's ViewModelBase: each setter stores
 * its field and raises a property-change notification so a bound view refreshes. CustomContent
 * falls back to Icon when no content was set, which is why Icon's setter also notifies
 * CustomContent. IsBusy and IsSelected also raise their own plain .NET events, and IsBusy can be
 * set only from derived types. Cleanup runs the base cleanup and then turns ObserveIsPressed off.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Views;

namespace ELBELIA.Alta.Setup {
	public class IconButtonViewModel : ViewModelBase {
		/// <summary>
		/// Returns the instance itself, so a binding can reach the whole view model through a
		/// property path.
		/// </summary>
		public IconButtonViewModel This { get { return this; } }

		#region Fields
		private bool _isVisible = true;
		private ICommand _command;
		private object _customContent;
		private string _displayName;
		private ButtonIcons _icon;
		private bool _isBusy;
		private bool _isSelected;
		private bool _isPressed;

		private bool _observeIsPressed = true;

		#endregion Fields

		public IconButtonViewModel() {
		}

		/// <summary>
		/// The program's form: a button for the command (the button itself logs nothing).
		/// </summary>
		public IconButtonViewModel(ICommand command, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory) {
			_command = command;
		}

		public ICommand Command {
			get {
				return _command;
			}
			set {
				_command = value;
				RaisePropertyChanged(() => Command);
			}
		}

		public object CustomContent {
			get {
				// With no custom content and an icon other than None, the icon value itself is
				// returned as the content; content set explicitly always takes precedence over the
				// icon.
				if (_customContent == null && Icon != ButtonIcons.None) {
					return Icon;
				}
				return _customContent;
			}
			set {
				_customContent = value;
				RaisePropertyChanged(() => CustomContent);
			}
		}

		public bool IsVisible {
			get {
				return _isVisible;
			}
			set {
				// Setting the same value returns early, so no notification is raised.
				if (_isVisible == value) {
					return;
				}
				_isVisible = value;
				RaisePropertyChanged(() => IsVisible);
			}
		}

		public virtual bool IsBusy {
			get { return _isBusy; }
			protected set {
				if (_isBusy == value) {
					return;
				}
				_isBusy = value;
				// The IsBusyChanged event fires before the property-change notification;
				// IsSelected raises its two in the opposite order.
				RaiseIsBusyChanged();
				RaisePropertyChanged(() => IsBusy);
			}
		}

		public ButtonIcons Icon {
			get {
				return _icon;
			}
			set {
				_icon = value;
				RaisePropertyChanged(() => Icon);
				// CustomContent can be derived from Icon, so its bindings must be told that Icon
				// changed too.
				RaisePropertyChanged(() => CustomContent);
			}
		}


		public string DisplayName {
			get {
				return _displayName;
			}
			set {
				_displayName = value;
				RaisePropertyChanged(() => DisplayName);
			}
		}

		public virtual bool IsSelected {
			get {
				return _isSelected;
			}
			set {
				_isSelected = value;
				RaisePropertyChanged(() => IsSelected);
				RaiseIsSelectedChanged();
			}
		}

		public bool IsPressed {
			get {
				return _isPressed;
			}
			set {
				_isPressed = value;
				RaisePropertyChanged(() => IsPressed);
			}
		}

		public bool ObserveIsPressed {
			get {
				return _observeIsPressed;
			}
			set {
				_observeIsPressed = value;
				RaisePropertyChanged(() => ObserveIsPressed);
			}
		}

		public event EventHandler IsBusyChanged;
		public event EventHandler IsSelectedChanged;

		protected virtual void RaiseIsSelectedChanged() {
			IsSelectedChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void RaiseIsBusyChanged() {
			IsBusyChanged?.Invoke(this, EventArgs.Empty);
		}

		public override void Cleanup() {
			base.Cleanup();
			ObserveIsPressed = false;
		}
	}
}
