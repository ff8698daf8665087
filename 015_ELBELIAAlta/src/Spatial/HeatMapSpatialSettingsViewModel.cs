/*
 * Holds the editable heat map settings of one trait: an optional repetition-date chooser and, for
 * float and integer traits, a minimum and a maximum value. The settings list is built lazily, and
 * building it also fills the Minimum, Maximum and RepetitiveIds fields as a side effect; clearing
 * the list forces a rebuild from storage. Defaults for the validator, formatter, units and range
 * come from reserved traits, matched by reference or by name, or otherwise from the trait's data
 * type, length and precision. Saved values live in map storage under keys derived from the trait
 * name, and storage changes that differ from the current values rebuild the settings and notify
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices.DeviceProperties;
using System.Linq;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Spatial
{
    public class HeatMapSpatialSettingsViewModel : SpatialSettingsViewModel
    {
        private readonly IMapStorageAccess _storageAccess;
        private readonly Trait _trait;

        /// <summary>
        /// Defaults lazily in the Formatter getter, and a caller may override it by setting the
        /// property first.
        /// </summary>
        private IDevicePropertyValueFormatter _formatter;
        private DecimalSpatialSetting _maximum;
        private DecimalSpatialSetting _minimum;
        private SelectableMapSetting _repetitiveIds;
        /// <summary>
        /// Null until Settings is first read, and again after UpdateSettings, which forces a
        /// rebuild.
        /// </summary>
        private List<SpatialSetting> _settings;
        private DevicePropertyUnits _units;
        private DevicePropertyValueValidator _validator;

        public HeatMapSpatialSettingsViewModel(IMapStorageAccess storageAccess, Trait trait)
        {
            _storageAccess = storageAccess;
            _trait = trait;

            // Removed in Cleanup; while subscribed, the storage keeps this object reachable and
            // keeps calling it.
            _storageAccess.SettingChanged += WhenSettingChanges;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _storageAccess.SettingChanged -= WhenSettingChanges;
        }

        private void WhenSettingChanges(object sender, SettingChangedEventArgs e)
        {
            // Only the minimum and maximum keys are watched. The stored value is read back from
            // cached storage and compared with the current setting, so a value equal to the one
            // already held, such as one this object just saved, causes no rebuild; nothing happens
            // while the setting is still null.
            if (e.Name.Equals(MinimumKey))
            {
                var value = GetSavedMinimum(_trait, _storageAccess.CachedStorage.AsMapStorage());
                if (_minimum != null && Math.Abs(_minimum.Value - value) > double.Epsilon)
                    UpdateSettings();
            }
            else if (e.Name.Equals(MaximumKey))
            {
                var value = GetSavedMaximum(_trait, _storageAccess.CachedStorage.AsMapStorage());
                if (_maximum != null && Math.Abs(_maximum.Value - value) > double.Epsilon)
                    UpdateSettings();
            }
        }

        private void UpdateSettings()
        {
            _settings = null;
            // The Settings change is raised before NotifySettingsChanged, so a listener that reads
            // Settings in response rebuilds the list, and with it the minimum and maximum fields,
            // from storage.
            RaisePropertyChanged(() => Settings);
            NotifySettingsChanged();
        }

        private string RepIdKey
        {
            // Storage key for the last chosen repetition date, unique per trait name.
            get { return _trait.Name + "__Spatial__RepId"; }
        }

        public override IList<SpatialSetting> Settings
        {
            // Built once and reused until UpdateSettings clears it.
            get { return _settings ?? (_settings = CreateSettings()); }
        }

        public override string Header
        {
            get { return string.Format(Resource.HeatMapSettingsHeaderFormat, _trait.DisplayName); }
        }

        public DecimalSpatialSetting Minimum
        {
            get
            {
                // CreateSettings runs here only for its side effect of filling _minimum; the
                // returned list is dropped, so Settings still builds its own. For traits that are
                // neither float nor integer, _minimum stays null, so this runs again on every read
                // and returns null.
                if (_minimum == null)
                {
                    CreateSettings();
                }

                return _minimum;
            }
        }

        public DecimalSpatialSetting Maximum
        {
            get
            {
                if (_maximum == null)
                {
                    CreateSettings();
                }

                return _maximum;
            }
        }

        public SelectableMapSetting RepetitiveIds
        {
            get
            {
                // Follows the same pattern as Minimum; for traits that do not repeat, the field
                // stays null and this returns null.
                if (_repetitiveIds == null)
                {
                    CreateSettings();
                }

                return _repetitiveIds;
            }
        }

        public DevicePropertyValueValidator Validator
        {
            // Defaults from the trait on first use and is shared by the minimum and maximum
            // settings.
            get { return _validator ?? (_validator = GetDefaultValidator(_trait)); }
        }

        public IDevicePropertyValueFormatter Formatter
        {
            get { return _formatter ?? (_formatter = GetDefaultFormatter()); }
            set { _formatter = value; }
        }

        private string MinimumKey
        {
            get { return GetMinimumKey(_trait); }
        }

        /// <summary>
        /// Static so that code without an instance can reach the same storage entry; the key is the
        /// trait name plus a fixed suffix.
        /// </summary>
        public static string GetMinimumKey(Trait trait)
        {
            return trait.Name + "__Spatial__Min";
        }

        private string MaximumKey
        {
            get { return GetMaximumKey(_trait); }
        }

        public static string GetMaximumKey(Trait trait)
        {
            return trait.Name + "__Spatial__Max";
        }

        public DevicePropertyUnits Units
        {
            // Lazily defaulted from the trait and passed to both range settings, the legend and
            // the plot text.
            get { return _units ?? (_units = GetDefaultUnits()); }
        }

        private List<SpatialSetting> CreateSettings()
        {
            var result = new List<SpatialSetting>();

            if (_trait.Repetitive)
            {
                var repIds = _storageAccess.CachedStorage.AsMapStorage().GetRepetitiveIds(_trait.Name, true);

                // The chooser starts from the saved date, or from today's date when none is saved,
                // and writes each choice back through SaveLastSelectedRepId.
                _repetitiveIds = new SelectableMapSetting(Resource.RepetitiveIdentifierDisplayName,
                    _trait.Name + "-repId", repIds.Cast<object>().ToList(), () => GetSavedRepetitiveId(),
                    SaveLastSelectedRepId);

                // Inserted first so the date chooser comes before the range settings.
                result.Insert(0, _repetitiveIds);
            }

            // Other data types get no range settings, which leaves Minimum and Maximum null.
            if (_trait.DataType != DataType.Float && _trait.DataType != DataType.Int)
                return result;

            // Initial values are read from Storage, while WhenSettingChanges and the save
            // callbacks use CachedStorage.
            _minimum = new DecimalSpatialSetting(Resource.Minimum,
                string.Format(Resource.Min__0_, _trait.Name),
                Units,
                GetSavedMinimum(_trait, _storageAccess.Storage.AsMapStorage()),
                Validator,
                Formatter,
                SaveMinimumSetting);

            _maximum = new DecimalSpatialSetting(Resource.Maximum,
                string.Format(Resource.Max__0_, _trait.Name),
                Units,
                GetSavedMaximum(_trait, _storageAccess.Storage.AsMapStorage()),
                Validator,
                Formatter,
                SaveMaximumSetting);

            result.Add(_minimum);
            result.Add(_maximum);

            // Raised because the fields now hold new objects that bound views must pick up.
            RaisePropertyChanged(() => Maximum);
            RaisePropertyChanged(() => Minimum);

            return result;
        }

        private static DevicePropertyValueValidator GetDefaultValidator(Trait trait)
        {
            // Reserved traits, recognised by reference or by name, use the matching
            // GrainGageDataUnits validator. Other traits get a validator spanning the full Int32
            // range or the full Double range.
            if (trait == ReservedTraits.WeightTrait || trait.Name == "Weight")
                return (DecimalPropertyValueValidator) GrainGageDataUnits.WeightDataSourceValidator;
            if (trait == ReservedTraits.MoistureTrait || trait.Name == "Moisture")
                return (DecimalPropertyValueValidator) GrainGageDataUnits.MoistureDataSourceValidator;
            if (trait == ReservedTraits.TestWeightTrait || trait.Name == "TestWeight")
                return (DecimalPropertyValueValidator) GrainGageDataUnits.TestWeightDataSourceValidator;

            if (trait.DataType == DataType.Int)
                return new NumericPropertyValueValidator(Int32.MinValue, Int32.MaxValue);

            return new DecimalPropertyValueValidator(Double.MinValue, Double.MaxValue, 3);
        }

        private IDevicePropertyValueFormatter GetDefaultFormatter()
        {
            if (_trait == ReservedTraits.WeightTrait || _trait.Name == "Weight")
                return GrainGageDataUnits.WeightDataSourceFormatter;
            if (_trait == ReservedTraits.MoistureTrait || _trait.Name == "Moisture")
                return GrainGageDataUnits.MoistureDataSourceFormatter;
            if (_trait == ReservedTraits.TestWeightTrait || _trait.Name == "TestWeight")
                return GrainGageDataUnits.TestWeightDataSourceFormatter;

            if (_trait.DataType == DataType.Int)
                return new NumericValueFormatter();

            // Device-sourced traits use a fixed first argument of 10 without significant figures,
            // while other traits derive that argument from their length.
            if (_trait.DataSource == TraitDataSource.Device)
            {
                return new DecimalValueFormatter(10, _trait.Precision)
                {
                    UseSignificantFigures = false,
                    ShowTrailingZeroes = false
                };
            }

            // Example: a length of 0 is treated as 3, giving a first argument of 4; a length of 5
            // gives 6.
            var decimalLength = _trait.Length == 0 ? 3 : _trait.Length;

            return new DecimalValueFormatter(decimalLength + 1, _trait.Precision)
            {
                UseSignificantFigures = true,
                ShowTrailingZeroes = false
            };
        }

        private DevicePropertyUnits GetDefaultUnits()
        {
            if (_trait == ReservedTraits.WeightTrait || _trait.Name == "Weight")
                return GrainGageDataUnits.WeightDataSourceUnits;
            if (_trait == ReservedTraits.MoistureTrait || _trait.Name == "Moisture")
                return GrainGageDataUnits.MoistureDataSourceUnits;
            if (_trait == ReservedTraits.TestWeightTrait || _trait.Name == "TestWeight")
                return GrainGageDataUnits.TestWeightDataSourceUnits;


            // Other traits build their units from their own raw, metric and English unit values.
            return new DevicePropertyUnits(_trait.RawUnit, _trait.MetricUnit, _trait.EnglishUnit);
        }

        private void SaveLastSelectedRepId(SelectableMapSetting setting)
        {
            var key = (DateTime) setting.DisplayValue;
            // Uses the round-trip format "o", which GetSavedRepetitiveId parses back with
            // ParseExact.
            var value = key.ToString("o", CultureInfo.CurrentCulture);

            // Written to Storage, whereas the minimum and maximum saves go to CachedStorage.
            _storageAccess.Storage.AsMapStorage().SaveSetting(RepIdKey, value);
        }

        private void SaveMinimumSetting(DecimalSpatialSetting setting)
        {
            // Written with the invariant culture so GetSavedMinimum can parse it under any user
            // culture; setting.Value is in device units.
            _storageAccess.CachedStorage.AsMapStorage().SaveSetting(MinimumKey,
                Convert.ToString(setting.Value, CultureInfo.InvariantCulture));
        }

        private void SaveMaximumSetting(DecimalSpatialSetting setting)
        {
            _storageAccess.CachedStorage.AsMapStorage().SaveSetting(MaximumKey,
                Convert.ToString(setting.Value, CultureInfo.InvariantCulture));
        }

        private object GetSavedRepetitiveId()
        {
            // With no saved date, today's date at midnight is selected.
            return _storageAccess.CachedStorage.AsMapStorage().HasSetting(RepIdKey)
                ? _storageAccess.CachedStorage.AsMapStorage().GetSetting(RepIdKey,
                                                          val =>
                                                          DateTime.ParseExact(val, "o", CultureInfo.CurrentCulture))
                : DateTime.Now.Date;
        }

        /// <summary>
        /// The geo-storage overloads convert the storage and defer to the map-storage versions.
        /// </summary>
        public static double GetSavedMinimum(Trait trait, IGeoMapStorage storage) => GetSavedMinimum(trait, storage.AsMapStorage());

        public static double GetSavedMaximum(Trait trait, IGeoMapStorage storage) => GetSavedMaximum(trait, storage.AsMapStorage());

        public static double GetSavedMinimum(Trait trait, IMapStorage storage)
        {
            // Returns the stored value when present, parsed with the invariant culture it was
            // written in, and otherwise the trait's default.
            if (storage.HasSetting(GetMinimumKey(trait)))
                return storage.GetSetting(GetMinimumKey(trait),
                                          s => Convert.ToDouble(s, CultureInfo.InvariantCulture));
            return GetDefaultMinimum(trait);
        }

        public static double GetSavedMaximum(Trait trait, IMapStorage storage)
        {
            if (storage.HasSetting(GetMaximumKey(trait)))
                return storage.GetSetting(GetMaximumKey(trait),
                                          s => Convert.ToDouble(s, CultureInfo.InvariantCulture));
            return GetDefaultMaximum(trait);
        }

        public static double GetDefaultMinimum(Trait trait)
        {
            // Reserved traits have fixed default minimums.
            if (trait == ReservedTraits.WeightTrait || trait.Name == "Weight")
                return 1360.78;
            if (trait == ReservedTraits.MoistureTrait || trait.Name == "Moisture")
                return 5;
            if (trait == ReservedTraits.TestWeightTrait || trait.Name == "TestWeight")
                return 30;

            var validator = GetDefaultValidator(trait);

            var decimalValidator = validator as DecimalPropertyValueValidator;
            // For non-reserved float traits the default validator starts at Double.MinValue, so
            // this branch returns 0; the Single.MinValue test also maps other very low limits to
            // 0.
            if (decimalValidator != null)
            {
                if (Double.MinValue.Equals(decimalValidator.MinimumValue) || decimalValidator.MinimumValue <= Single.MinValue)
                    return 0;
                return decimalValidator.MinimumValue;
            }

            var numericValidator = validator as NumericPropertyValueValidator;
            if (numericValidator != null)
            {
                if (Int32.MinValue.Equals(numericValidator.MinimumValue))
                    return 0;
                return numericValidator.MinimumValue;
            }

            return 0;
        }

        private static double GetDefaultMaximum(Trait trait)
        {
            if (trait == ReservedTraits.WeightTrait || trait.Name == "Weight")
                return 14968.5;
            if (trait == ReservedTraits.MoistureTrait || trait.Name == "Moisture")
                return 35;
            if (trait == ReservedTraits.TestWeightTrait || trait.Name == "TestWeight")
                return 100;

            var defaultMax = 9d;

            // Builds a number of all nines with as many digits as the trait length: a length of 3
            // goes 9, 99, 999, while a length of 0 or 1 leaves 9.
            for (var i = 1; i < trait.Length; i++)
            {
                defaultMax *= 10;
                defaultMax += 9;
            }

            // Caps the nines value at a decimal validator's maximum. Non-reserved float traits use
            // Double.MaxValue as that maximum, and integer traits have no decimal validator, so
            // both keep the nines value.
            var decimalValidator = GetDefaultValidator(trait) as DecimalPropertyValueValidator;
            if (decimalValidator != null && decimalValidator.MaximumValue < defaultMax)
                return decimalValidator.MaximumValue;

            return defaultMax;
        }

        public override bool CanSelectOk()
        {
            // Any setting with an error disables OK, and reading Settings here builds the list if
            // it does not exist yet.
            if (Settings.Any(setting => setting.HasError))
                return false;

            return true;
        }
    }
}
