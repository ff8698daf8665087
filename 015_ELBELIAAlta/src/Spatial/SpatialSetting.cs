/*
 * Base for one spatial map setting: a fixed name, a display name, an error flag and a bound
 * display value. Identity is by Name alone, for equality, hashing and the == operators. Subclasses
 * supply SaveSetting and Reset and can react to value changes through OnValueChanged. Save raises
 * Saved only when SaveSetting reports success.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;

namespace ELBELIA.Alta.Spatial
{
    public abstract class SpatialSetting : ViewModelBase
    {
        private string _displayName;

        private object _displayValue;

        private bool _hasError;
        private readonly string _name;

        protected SpatialSetting(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            protected set
            {
                _displayName = value;
                RaisePropertyChanged(() => (DisplayName));
            }
        }

        [Localizable(false)]
        public bool HasError
        {
            get { return _hasError;}
            set
            {
                _hasError = value;
                RaisePropertyChanged("HasError");
            }
            
        }

        public object DisplayValue
        {
            get { return _displayValue; }
            set
            {
                var oldValue = _displayValue;
                _displayValue = value;
                // Both values are typed object, so this compares references, and an equal value
                // boxed anew counts as a change. Listeners get the property change first, then
                // OnValueChanged.
                if (oldValue != _displayValue)
                {
                    RaisePropertyChanged(() => (DisplayValue));
                    OnValueChanged(oldValue, _displayValue);
                }
            }
        }

        protected bool Equals(SpatialSetting other)
        {
            // Two settings with the same Name are equal whatever their values, and two null names
            // are equal too.
            return string.Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is SpatialSetting)) return false;
            return Equals((SpatialSetting) obj);
        }

        public override int GetHashCode()
        {
            if (Name == null) return 0;
            return Name.GetHashCode();
        }

        public static bool operator ==(SpatialSetting left, SpatialSetting right)
        {
            // Static object.Equals handles null on either side before it calls the overridden
            // Equals.
            return Equals(left, right);
        }

        public static bool operator !=(SpatialSetting left, SpatialSetting right)
        {
            return !Equals(left, right);
        }

        public void Save()
        {
            if (SaveSetting()) NotifySaved();
        }

        protected abstract bool SaveSetting();
        public abstract void Reset();

        /// <summary>The program's form of <see cref="Save"/>, for settings stored asynchronously.</summary>
        public virtual Task SaveAsync()
        {
            // By default this runs the synchronous Save and returns a task that is already
            // complete.
            Save();
            return Task.CompletedTask;
        }

        /// <summary>The program's form of <see cref="Reset"/>, for settings read asynchronously.</summary>
        public virtual Task ResetAsync()
        {
            Reset();
            return Task.CompletedTask;
        }

        public event EventHandler Saved;

        protected virtual void NotifySaved()
        {
            Saved?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnValueChanged(object oldValue, object newValue)
        {
        }
    }
}
