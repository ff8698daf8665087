/*
 * Holds one editable setting as two values: Value, which the user edits, and SavedValue, the last
 * value known to be stored. Each change recomputes HasChanges by comparing the two with the
 * default equality comparer, and IsInvalid by running Validator on Value, where no validator
 * counts as valid. Both flags raise their events only when they actually flip. UpdateSaved copies
 * Value into SavedValue after a store, and UpdateSaved(T) sets both at once.
 */
using GalaSoft.MvvmLight;
using JS.Common;
using System;

namespace ELBELIA.ServiceApp.ViewModel
{
    public abstract partial class InputViewModelBase<T> : ViewModelBase, IInputViewModel
    {
        private bool _hasChanges;
        private bool _isInvalid;

        private T _savedValue;
        /// <summary>
        /// Protected so subclasses can edit members of Value in place and then call InvalidateValue
        /// themselves.
        /// </summary>
        protected T ValueInternal;

        public InputViewModelBase(string name, T savedValue, Predicate<T> validator = null)
        {
            Name = name;
            Validator = validator;

            _savedValue = savedValue;
            ValueInternal = savedValue;
        }

        public string Name { get; }

        public T SavedValue
        {
            get { return _savedValue; }
            set
            {
                Set("SavedValue", ref _savedValue, value);
                InvalidateHasChanges();
            }
        }

        public Predicate<T> Validator { get; set; }

        public virtual T Value
        {
            get { return ValueInternal; }
            set
            {
                Set("Value", ref ValueInternal, value);
                InvalidateValue();
            }
        }

        public event EventHandler<ValueChangedEventArgs<bool>> HasChangesChanged;
        public event EventHandler<ValueChangedEventArgs<bool>> IsInvalidChanged;

        public virtual void Reset()
        {
            Value = SavedValue;
            // Every property is raised, so members of Value bound on their own are read again.
            RaisePropertyChanged(string.Empty);
        }

        public bool HasChanges
        {
            get { return _hasChanges; }
            protected set
            {
                if (Set(ref _hasChanges, value))
                {
                    // The old value is always the opposite of the new one, because the event fires
                    // only when Set reports a change.
                    HasChangesChanged?.Invoke(this, new ValueChangedEventArgs<bool>(value, !value));
                }
            }
        }

        public bool IsInvalid
        {
            get { return _isInvalid; }
            protected set
            {
                if (Set(ref _isInvalid, value))
                {
                    IsInvalidChanged?.Invoke(this, new ValueChangedEventArgs<bool>(value, !value));
                }
            }
        }

        public virtual void UpdateSaved()
        {
            SavedValue = Value;
        }

        public virtual void UpdateSaved(T value)
        {
            // Value is set first, briefly marking the setting as changed against the old saved
            // value; assigning SavedValue next brings HasChanges back to false, and the empty-name
            // notification then refreshes every binding.
            Value = value;
            SavedValue = value;
            RaisePropertyChanged(string.Empty);
        }

        protected void InvalidateHasChanges()
        {
            HasChanges = !System.Collections.Generic.EqualityComparer<T>.Default.Equals(Value, SavedValue);
        }

        protected void InvalidateIsInvalid()
        {
            IsInvalid = !(Validator?.Invoke(Value) ?? true);
        }

        protected virtual void InvalidateValue()
        {
            InvalidateHasChanges();
            InvalidateIsInvalid();

            RaisePropertyChanged("Value");
        }
    }
}
