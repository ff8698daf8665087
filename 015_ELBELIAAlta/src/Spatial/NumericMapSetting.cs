/*
 * Holds one integer map setting that is edited as free text and checked against an inclusive
 * range. The saved value comes from a supplied retrieve delegate at construction and on Reset.
 * SaveSetting passes the setting to a supplied save delegate only when the edited value is valid
 * and differs from the saved one. OnValueChanged sets HasError from the display value, and
 * NumericValue falls back to the saved value whenever the display value cannot be converted.
 */
using System;
using System.Globalization;
using GalaSoft.MvvmLight;
using JS.Common.Logging;

namespace ELBELIA.Alta.Spatial
{
    public class NumericMapSetting : SpatialSetting
    {
        #region Fields

        /// <summary>
        /// These are inclusive bounds checked in OnValueChanged; with a minimum of 1 and a maximum
        /// of 10, the value 10 is accepted and 11 sets HasError.
        /// </summary>
        private readonly int _maxValue;

        private readonly int _minValue;

        private int _savedValue;

        private readonly Func<int> _retrieveSavedOrDefault;

        private readonly Action<NumericMapSetting> _saveAction;

        #endregion Fields

        #region Constructors

        public NumericMapSetting( string displayName,
                                  string name,
                                  int minValue,
                                  int maxValue, Func<int> retrieveSavedOrDefault,
                                  Action<NumericMapSetting> saveAction)
            : base( name )
        {
            _minValue = minValue;
            _maxValue = maxValue;
            DisplayName = displayName;
            _retrieveSavedOrDefault = retrieveSavedOrDefault;
            _saveAction = saveAction;
            
            // The display and saved values start equal, so nothing counts as changed until the
            // display value is edited.
            DisplayValue = SavedValue = _retrieveSavedOrDefault();
        }

        #endregion Constructors

        #region Public Properties

        /// <value>
        /// The saved value.
        /// </value>
        public int SavedValue
        {
            get { return _savedValue; }
            private set
            {
                _savedValue = value;
                RaisePropertyChanged( () => SavedValue );
            }
        }

        /// <value>
        /// The max value.
        /// </value>
        public int MaxValue
        {
            get { return _maxValue; }
        }

        /// <value>
        /// The minimum value.
        /// </value>
        public int MinValue
        {
            get { return _minValue; }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public int NumericValue
        {
            // Converts with the current culture. A failed conversion is logged, marks the setting
            // in error and yields SavedValue, so reading this property can change HasError.
            get
            {
                try
                {
                    return Convert.ToInt32( DisplayValue, CultureInfo.CurrentCulture );
                }
                catch ( Exception ex )
                {
                    ErrorLogger.Warn( ex.Message, ex );

                    HasError = true;
                }

                return SavedValue;
            }
        }

        #endregion Public Properties

        #region Other Methods

        /// <summary>
        /// Validates the display value whenever it changes.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected override void OnValueChanged( object oldValue, object newValue )
        {
            base.OnValueChanged( oldValue, newValue );
            int value;

            // A null or non-integer display value is an error before the range is checked; for
            // "12" with bounds 1 to 10 the parse succeeds but the range test sets HasError.
            if (
                !( DisplayValue != null &&
                   Int32.TryParse( DisplayValue.ToString(), out value ) ) )
            {
                HasError = true;
            }
            else if ( NumericValue >= MinValue &&
                      NumericValue <= MaxValue )
            {
                HasError = false;
            }
            else
            {
                HasError = true;
            }

            // Raised after HasError is settled so that bindings on NumericValue reread the
            // converted value.
            RaisePropertyChanged( () => NumericValue );
        }

        protected override bool SaveSetting()
        {
            if ( !HasError &&
                 NumericValue != SavedValue )
            {
                // The save delegate runs before SavedValue is updated, so it sees the new
                // NumericValue while SavedValue still holds the old one.
                _saveAction( this );
                SavedValue = NumericValue;

                // True tells the caller that a save happened; false covers both an invalid value
                // and an unchanged one.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public override void Reset()
        {
            DisplayValue = SavedValue = _retrieveSavedOrDefault();
        }

        #endregion Other Methods
    }
}
