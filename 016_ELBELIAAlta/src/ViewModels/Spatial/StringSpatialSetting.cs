using System;
using System.Globalization;
using ELBELIA.Alta.Spatial;
using Properties = ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.ViewModels.Spatial
{
    /// <summary>
    /// A setting that takes a string as input.
    /// </summary>
    /// <seealso cref="ELBELIA.Alta.Spatial.SpatialSetting" />
    public class StringSpatialSetting : SpatialSetting
    {
        private Func<string> _retrieveSavedOrDefault;
        private readonly Action<StringSpatialSetting> _saveAction;
        string _savedValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringSpatialSetting"/> class.
        /// </summary>
        /// <param name="displayName">Display name used for UI.</param>
        /// <param name="retrieveSavedOrDefault">Retrieves the saved value of the setting from
        /// storage or a default value.</param>
        /// <param name="saveAction">The action that saves the
        /// setting back to storage or takes the application specific action.</param>
        public StringSpatialSetting(string displayName,
            Func<string> retrieveSavedOrDefault,
            Action<StringSpatialSetting> saveAction)
            : base(displayName)
        {
            _saveAction = saveAction;
            _retrieveSavedOrDefault = retrieveSavedOrDefault;
            DisplayName = displayName;
            // A snapshot of the saved value is taken at construction and later used to detect
            // changes.
            DisplayValue = _savedValue = _retrieveSavedOrDefault();
        }

        /// <summary>
        /// The program's form: the saved value is read and written asynchronously, read by
        /// <see cref="ResetAsync"/>.
        /// </summary>
        public StringSpatialSetting(string displayName,
            Func<System.Threading.Tasks.Task<string>> retrieveSavedOrDefault,
            Func<StringSpatialSetting, System.Threading.Tasks.Task> saveAction)
            : this(displayName, () => retrieveSavedOrDefault().GetAwaiter().GetResult(), setting => saveAction(setting).GetAwaiter().GetResult())
        {
            _retrieveSavedOrDefaultAsync = retrieveSavedOrDefault;
            _retrieveSavedOrDefault = () => retrieveSavedOrDefault().GetAwaiter().GetResult();
        }

        private readonly Func<System.Threading.Tasks.Task<string>> _retrieveSavedOrDefaultAsync;

        public override async System.Threading.Tasks.Task ResetAsync()
        {
            if (_retrieveSavedOrDefaultAsync == null)
            {
                await base.ResetAsync();
                return;
            }

            DisplayValue = _savedValue = await _retrieveSavedOrDefaultAsync();
        }

        /// <summary>
        /// Resets the value currently displayed back to the saved value.
        /// </summary>
        public override void Reset()
        {
            // Reset calls the retrieve delegate again instead of using the snapshot, so the value
            // reflects current storage.
            DisplayValue = _retrieveSavedOrDefault();
        }

        /// <summary>
        /// Saves the setting using the application specific save action if the value has not been saved yet. 
        /// </summary>
        /// <returns>Returns true if this call applied the saved value to the application.</returns>
        /// <exception cref="System.InvalidOperationException">DisplayValue is not a valid value.</exception>
        protected override bool SaveSetting()
        {
            // An invalid value throws instead of being saved silently. Callers must check HasError
            // first.
            if (HasError)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    Properties.Resource.DecimalSpatialSetting_Save__0__setting_has_errors_and_cannot_be_saved,
                    DisplayName));
            }

            // Fire save action if setting has changed.
            if (_saveAction != null && _savedValue != this.DisplayValue as string)
            {
                // The comparison is string equality, and a non-string DisplayValue compares as
                // null. The snapshot is updated before the action runs, so it holds the new value
                // even if the action throws. True is returned only when the action ran.
                _savedValue = this.DisplayValue as string;
                _saveAction(this);
                return true;
            }

            return false;
        }
    }
}
