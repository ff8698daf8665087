/*
 * Base view models for form fields. Each item has a fixed key, an untyped value, and a validity
 * flag computed on demand by the subclass's ValidateValue; the generic subclass adds a typed view
 * of the same stored value.
 */
using GalaSoft.MvvmLight;

namespace Mvvm.Overlay
{
    public abstract class FormItem: ViewModelBase
    {
        private readonly string _key;
        private object _value;

        protected FormItem(string key)
        {
            _key = key;
            // New fields are required unless a caller clears this.
            IsRequired = true;
        }

        public string Key
        {
            get { return _key; }
        }

        public virtual object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
                // IsValidValue has no backing field, so it is announced here to make bindings
                // re-read validation after each value change.
                RaisePropertyChanged(() => IsValidValue);
            }
        }

        public bool IsRequired { get; set; }
        public bool IsValidValue
        {
            get { return ValidateValue(); }
        }

        protected abstract bool ValidateValue();
    }

    public abstract class FormItem<T> : FormItem
    {
        protected FormItem(string key)
            : base(key)
        {
        }

        /// <summary>
        /// Hides the base property. Reads cast the stored object to T, and writes go through the
        /// base setter, so change notifications still fire.
        /// </summary>
        public new T Value
        {
            get { return (T)base.Value; }
            set { base.Value = value; }
        }
    }
}
