/*
 * Tracks an edited value against a saved copy. Setting Value rechecks pending changes and validity
 * and raises notifications, while UpdateSaved accepts the current value or a given value as saved.
 * HasChanges and IsInvalid raise their own events only when they flip.
 */
using System;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using JS.Common;

namespace ELBELIA.Samples.ViewModel
{
	public abstract partial class InputViewModelBase<T> :
		ViewModelBase,
		IInputViewModel
	{
		private bool _hasChanges;

		private bool _isInvalid;

		private T _savedValue;
		/// <summary>
		/// Protected so subclasses can change parts of the value in place and then call
		/// InvalidateValue themselves.
		/// </summary>
		protected T ValueInternal;

		public InputViewModelBase(string name, T savedValue, Predicate<T> validator = null)
		{
			Name = name;
			Validator = validator;
			_savedValue = savedValue;
			ValueInternal = savedValue;
		}

		public virtual void Reset()
		{
			Value = SavedValue;
			// Every property is raised, so members of Value bound on their own are read again.
			RaisePropertyChanged(string.Empty);
		}

		public bool HasChanges
		{
			get => _hasChanges;
			protected set
			{
				// Set returns true only on a real change, so !value is the previous value and is
				// passed along with the new one.
				if (Set(ref _hasChanges, value))
					HasChangesChanged?.Invoke(this, new ValueChangedEventArgs<bool>(value, !value));
			}
		}

		public bool IsInvalid
		{
			get => _isInvalid;
			protected set
			{
				if (Set(ref _isInvalid, value))
					IsInvalidChanged?.Invoke(this, new ValueChangedEventArgs<bool>(value, !value));
			}
		}

		public string Name { get; }

		public T SavedValue
		{
			get => _savedValue;
			set
			{
				Set(ref _savedValue, value);
				InvalidateHasChanges();
			}
		}

		public Predicate<T> Validator { get; set; }

		public virtual void UpdateSaved()
		{
			SavedValue = Value;
		}

		public virtual void UpdateSaved(T value)
		{
			Value = value;
			SavedValue = value;
			RaisePropertyChanged(string.Empty);
		}

		public virtual T Value
		{
			get => ValueInternal;
			set
			{
				Set(ref ValueInternal, value);
				InvalidateValue();
			}
		}

		public event EventHandler<ValueChangedEventArgs<bool>> HasChangesChanged;

		public event EventHandler<ValueChangedEventArgs<bool>> IsInvalidChanged;

		protected void InvalidateIsInvalid()
		{
			// With no validator, Invoke gives null, and ?? turns that into false, so the value
			// counts as valid. Otherwise the value is invalid exactly when the validator returns
			// false.
			IsInvalid = !Validator?.Invoke(Value) ?? false;
		}

		protected virtual void InvalidateValue()
		{
			InvalidateHasChanges();
			InvalidateIsInvalid();
			RaisePropertyChanged(nameof(Value));
		}
	}
}
