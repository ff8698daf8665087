/*
 * Drives a form for creating, editing or copying a Trait. Setup must be called first: it records
 * the edit type, loads the source trait's values into the bindable properties and decides which
 * existing traits a new name is checked against. Property setters raise change notifications and
 * recompute the IsNameInvalid, IsLengthInvalid and IsDefaultValueInvalid flags, while the indexer
 * reports the same checks as messages for bound validation. Pick-list entries are held as child
 * view models that remove themselves through RemovePickListItem. Save builds a new trait or
 * updates the edited one and writes it through SaveTrait.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace ELBELIA.Alta.ViewModels
{
    public class TraitEditViewModel : ViewModelBase, IDataErrorInfo, IPickListManager
    {
        private readonly ILogger _logger;
        private readonly ISystemStorage _systemStorage;
        private readonly IMapStorage _mapStorage;
        /// <summary>
        /// Traits that a new or copied name must not collide with; stays null in Edit mode unless a
        /// list is supplied, and IsValidTraitName loads it lazily when it is needed.
        /// </summary>
        private IList<Trait> _allExistingTraits;
        private object _defaultTraitValue;
        private string _description;
        private EditType _editType;
        private bool _isDefaultValueInvalid;
        private bool _isLengthInvalid;
        private bool _isNameInvalid;
        private string _name;
        private ICommand _saveCommand;
        /// <summary>
        /// The trait being edited; set only for EditType.Edit, so New and Copy leave it null.
        /// </summary>
        private Trait _traitToEdit;
        private string _headerText;
        private bool _isNewTrait = true;
        private bool _isPreHarvest = true;
        /// <summary>
        /// Length starts at 1, the smallest value IsValidLength accepts.
        /// </summary>
        private int _length = 1;
        /// <summary>
        /// Upper bound for Length; the rating, text and decimal setters replace it with 10 or 2000
        /// according to the chosen type.
        /// </summary>
        private int _maxLength = 10;
        private bool _isRepetitive;
        /// <summary>
        /// Together with _isListTrait this encodes the trait kind: a pick list is a String trait
        /// with _isListTrait set, which is why IsTextTrait also checks the list flag.
        /// </summary>
        private DataType _traitDataType = DataType.String;
        private bool _isListTrait;
        private ICommand _addDefaultValueCommand;

        public TraitEditViewModel(ILogger logger, ISystemStorage systemStorage, IMapStorage mapStorage)
        {
            _logger = logger;
            _systemStorage = systemStorage;
            _mapStorage = mapStorage;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
                // Name validity is recomputed on every change so the invalid flag tracks empty or
                // duplicate names and, in Edit mode, any change from the original name.
                IsNameInvalid = !IsValidTraitName();
            }
        }

        public bool IsNameInvalid
        {
            get { return _isNameInvalid; }
            set
            {
                _isNameInvalid = value;
                RaisePropertyChanged(() => IsNameInvalid);
            }
        }

        public bool IsNewTrait
        {
            get { return _isNewTrait; }
            set
            {
                _isNewTrait = value;
                RaisePropertyChanged(() => IsNewTrait);
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        public bool IsRatingTrait
        {
            get { return _traitDataType == DataType.Int; }
            set
            {
                // Assigning false changes nothing but the notifications; only assigning true
                // switches the type.
                if (value)
                {
                    _traitDataType = DataType.Int;
                    _isListTrait = false;
                    // Rating and decimal traits cap Length at 10; the MaxLength setter itself runs
                    // Invalidate again.
                    MaxLength = 10;
                }
                Invalidate();
            }
        }

        public bool IsTextTrait
        {
            get { return _traitDataType == DataType.String && !IsListTrait; }
            set
            {
                if (value)
                {
                    _traitDataType = DataType.String;
                    _isListTrait = false;
                    // Free text allows a Length up to 2000, though IsValidDefaultValue still
                    // limits a text default value to 100 characters.
                    MaxLength = 2000;
                }
                Invalidate();
            }
        }

        public bool IsDateTrait
        {
            get { return _traitDataType == DataType.DateTime; }
            set
            {
                if (value)
                {
                    _traitDataType = DataType.DateTime;
                    _isListTrait = false;
                    // MaxLength is left as it was, and the previous default value, which belongs
                    // to another type, is cleared.
                    DefaultTraitValue = null;
                }
                Invalidate();
            }
        }

        public bool IsDecimalTrait
        {
            get { return _traitDataType == DataType.Float; }
            set
            {
                if (value)
                {
                    _traitDataType = DataType.Float;
                    _isListTrait = false;
                    MaxLength = 10;
                }
                Invalidate();
            }
        }

        public bool IsListTrait
        {
            get { return _isListTrait; }
            set
            {
                // Set returns true only when the value actually changes, so the type is forced to
                // String only when list mode is switched on; switching it off keeps String, which
                // then reads as a text trait. MaxLength is not changed here.
                if (Set(ref _isListTrait, value) && value)
                {
                    _traitDataType = DataType.String;
                }
                Invalidate();
            }
        }

        private readonly ObservableCollection<PickListValueViewModel> _pickListValues =
            new ObservableCollection<PickListValueViewModel>();

        public bool IsPreHarvest
        {
            get { return _isPreHarvest; }
            set
            {
                _isPreHarvest = value;
                RaisePropertyChanged(() => IsPreHarvest);
                // IsPostHarvest is derived from this field, so both properties are announced.
                RaisePropertyChanged(() => IsPostHarvest);
            }
        }

        public bool IsPostHarvest
        {
            get { return !IsPreHarvest; }
            set { IsPreHarvest = !value; }
        }

        public int Length
        {
            get { return _length; }
            set
            {
                var length = value;
                // A pick-list trait's length is raised to fit its longest entry; for example,
                // setting 3 while the list holds "apple" stores 5.
                if(IsListTrait)
                {
                    foreach (var item in PickListValues)
                    {
                        if (length < item.Value.Length)
                            length = item.Value.Length;
                    }
                }
                _length = length;
                RaisePropertyChanged(() => Length);
                IsLengthInvalid = !IsValidLength();
                // The default value's validity depends on Length, so bound views are asked to
                // re-read and re-validate it.
                RaisePropertyChanged(()=> DefaultTraitValue);
            }
        }

        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                _maxLength = value;
                RaisePropertyChanged(() => MaxLength);
                // Length validity depends on MaxLength, hence the full re-validation.
                Invalidate();
            }
        }

        public bool IsLengthInvalid
        {
            get { return _isLengthInvalid; }
            set
            {
                _isLengthInvalid = value;
                RaisePropertyChanged(() => IsLengthInvalid);
            }
        }

        public bool IsRepetitive
        {
            get { return _isRepetitive; }
            set { Set(ref _isRepetitive, value); }
        }

        public object DefaultTraitValue
        {
            get { return _defaultTraitValue; }
            set
            {
                _defaultTraitValue = value;
                RaisePropertyChanged(() => DefaultTraitValue);
                // Re-runs IsValidDefaultValue, which for date traits may assign the converted
                // DateTime back through this setter a second time.
                IsDefaultValueInvalid = !IsValidDefaultValue();
            }
        }

        public bool IsDefaultValueInvalid
        {
            get { return _isDefaultValueInvalid; }
            set
            {
                _isDefaultValueInvalid = value;
                RaisePropertyChanged(() => IsDefaultValueInvalid);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                // The command discards the trait that Save returns; CanSave decides whether the
                // command is enabled.
                return _saveCommand ??
                       (_saveCommand = new StrongRelayCommand(() => { Save(); }, CanSave));
            }
        }

        public string this[string columnName]
        {
            get
            {
                // Error is reset on each lookup and then set by whichever checks match columnName,
                // so it reflects only the most recently queried property.
                Error = string.Empty;

                string validationMessage;

                if (columnName.Equals(ExpressionExtensions.GetPropertyName(() => Name)))
                {
                    Error = IsValidTraitName(out validationMessage) ? String.Empty : validationMessage;
                }

                if (columnName.Equals(ExpressionExtensions.GetPropertyName(() => Length)))
                {
                    Error = IsValidLength(out validationMessage) ? String.Empty : validationMessage;
                }

                //Validate Default Value
                if (columnName.Equals(ExpressionExtensions.GetPropertyName(() => DefaultTraitValue)))
                {
                    Error = IsValidDefaultValue(out validationMessage) ? String.Empty : validationMessage;
                }

                if (
                    columnName.Equals(ExpressionExtensions.GetPropertyName(() => IsDateTrait)) ||
                    columnName.Equals(ExpressionExtensions.GetPropertyName(() => IsRatingTrait)) ||
                    columnName.Equals(ExpressionExtensions.GetPropertyName(() => IsDecimalTrait)) ||
                    columnName.Equals(ExpressionExtensions.GetPropertyName(() => IsTextTrait)))
                {
                    // A type change affects both the length and default-value rules; the length
                    // message wins because || stops at the first failing check, leaving that
                    // check's message in validationMessage.
                    if (!IsValidLength(out validationMessage) ||
                        !IsValidDefaultValue(out validationMessage))
                    {
                        Error = validationMessage;
                    }
                }

                return Error;
            }
        }

        public string Error { get; private set; }

        /// <summary>
        /// Announces every type flag, since one type change flips several of them, then recomputes
        /// all three invalid flags.
        /// </summary>
        private void Invalidate()
        {
            RaisePropertyChanged(() => IsRatingTrait);  
            RaisePropertyChanged(() => IsTextTrait);
            RaisePropertyChanged(() => IsDateTrait);
            RaisePropertyChanged(() => DefaultTraitValue);
            RaisePropertyChanged(() => IsDecimalTrait);
            RaisePropertyChanged(() => IsListTrait);

            IsDefaultValueInvalid = !IsValidDefaultValue();
            IsNameInvalid = !IsValidTraitName();
            IsLengthInvalid = !IsValidLength();
        }

        public void Setup(EditType editType, Trait trait = null, IList<Trait> existingTraits = null)
        {
            _editType = editType;
            _traitToEdit = null;

            // When the caller gives no list, Edit needs none because an edited trait's name cannot
            // change, while New and Copy load the combined existing traits now.
            if (existingTraits == null)
            {
                // We had this class call TraitSelectorViewModel.CombineTraits to get the list 
                // of existing traits. In the case where we are importing a Requirments xml, it is quitea
                // bit faster to simply pass in that list of existing traits since they are already loaded.

                _allExistingTraits = _editType == EditType.Edit
                    ? null
                    : TraitSelectorViewModel.CombineTraits(_mapStorage, _systemStorage);
            }
            else
            {
                _allExistingTraits = existingTraits;
            }

            switch (editType)
            {
                case EditType.New:
                    if (trait != null)
                    {
                        _logger.WarnFormatted("{0} received a trait [{1}] during setup with an edit type set to New",
                            GetType().Name, trait.Name);
                    }

                    // Reset clears values left from an earlier Setup, since Setup is public and
                    // the same instance can be set up again.
                    Reset();
                    IsNewTrait = true;
                    HeaderText = string.Format(Resource.TraitsViewModel_OnLightboxLoad_Add_New_Trait);
                    break;
                case EditType.Edit:
                    if (trait == null)
                    {
                        throw new InvalidOperationException(string.Format(
                            Resource
                                .When_setup_is_called_on__0__with_an_edit_type_of__Edit__a_trait_must_also_be_provided,
                            GetType().Name));
                    }

                    // _traitToEdit must be assigned before Name, because the Name setter validates
                    // against it in Edit mode and would otherwise mark the name invalid.
                    _traitToEdit = trait;
                    IsNewTrait = false;
                    HeaderText = string.Format(Resource.TraitsViewModel_OnLightboxLoad_Edit____0_, trait.DisplayName);
                    Name = trait.DisplayName;
                    LoadTrait(trait);
                    break;
                case EditType.Copy:
                    if (trait == null)
                    {
                        throw new InvalidOperationException(string.Format(
                            Resource
                                .When_setup_is_called_on__0__with_an_edit_type_of__Copy__a_trait_must_also_be_provided,
                            GetType().Name));
                    }

                    // The source trait's display name formatted with AppendCopyFormat serves as
                    // both header and new name; _traitToEdit stays null, so Save creates a new
                    // trait.
                    HeaderText = Name = string.Format(Resource.AppendCopyFormat, trait.DisplayName);
                    LoadTrait(trait);
                    IsNewTrait = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("editType");
            }
        }

        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                RaisePropertyChanged(() => HeaderText);
            }
        }

        public ObservableCollection<PickListValueViewModel> PickListValues
        {
            get { return _pickListValues; }
        }

        public ICommand AddDefaultValueCommand
        {
            get { return _addDefaultValueCommand ?? (_addDefaultValueCommand = new RelayCommand(AddPickListValue, CanAddPickListValue)); }
        }

        private bool CanAddPickListValue()
        {
            // For the String type this is only an as-cast, so a non-string value gives null and
            // counts as empty.
            var value = ConvertDefaultValue(DataType.String, DefaultTraitValue) as string;

            // An empty entry may always be attempted; AddPickListValue itself keeps at most one
            // blank entry.
            if (string.IsNullOrEmpty(value))
                return true;

            // Otherwise the value must not already be in the list and must pass
            // IsValidDefaultValue; the out argument just reuses the variable after the duplicate
            // check has run.
            return PickListValues.All(item => item.Value != value) && IsValidDefaultValue(out value);
        }

        private void AddPickListValue()
        {
            var value = ConvertDefaultValue(DataType.String, DefaultTraitValue) as string;

            // Whitespace-only input is stored as an empty entry, and a second blank entry is
            // refused.
            if (string.IsNullOrWhiteSpace(value))
                value = string.Empty;

            if (value.Length == 0 && PickListValues.Any(item => string.IsNullOrWhiteSpace(item.Value)))
                return;

            if (!IsValidDefaultValue())
                return;

            PickListValues.Add(new PickListValueViewModel(value, this));

            // Clearing the input leaves the box ready for the next value; Save treats leftover
            // non-empty input as an entry not yet added.
            DefaultTraitValue = null;
            RaisePropertyChanged(() => PickListValues);
        }

        /// <summary>
        /// This method is used by the attached <see cref="PickListValues"/> to remove itself from the <see cref="PickListValues"/>
        /// </summary>
        /// <param name="vm">The <see cref="PickListValueViewModel"/> to remove</param>
        public void RemovePickListItem(PickListValueViewModel vm)
        {
            // The notification is raised only when an entry was actually removed; a view model not
            // in the list is ignored.
            if (PickListValues.Remove(vm))
                RaisePropertyChanged(() => PickListValues);
        }

        private void LoadTrait(Trait trait)
        {
            Description = trait.Description;

            // The type flag setters switch _traitDataType and MaxLength exactly as a user
            // selection would, before Length is validated against the new maximum.
            switch (trait.DataType)
            {
                case DataType.Int:
                    IsRatingTrait = true;
                    break;
                case DataType.Float:
                    IsDecimalTrait = true;
                    break;
                case DataType.DateTime:
                    IsDateTrait = true;
                    break;
                case DataType.String:
                    if (trait.IsPickList)
                    {
                        IsListTrait = true;
                    }
                    else
                    {
                        IsTextTrait = true;                        
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Clearing before Length is set means the list-length stretch in the Length setter
            // sees no old entries; the loaded values are added afterwards, so the trait's stored
            // length is kept as it is.
            PickListValues.Clear();
            Length = trait.Length;
            IsPostHarvest = trait.CollectPostPlot;

            if (IsListTrait)
            {
                PickListValues.Clear();

                foreach (var value in trait.PickListValues)
                {
                    PickListValues.Add(new PickListValueViewModel(value, this));
                }
            }
            else
            {
                // Only non-list traits load a stored default value; list traits get their entries
                // instead.
                DefaultTraitValue = trait.DefaultValue;
            }

            IsRepetitive = trait.Repetitive;
        }

        public bool CanSave()
        {
            //If the length is invalid return false
            if (!IsValidLength())
                return false;

            if (!IsValidDefaultValue())
                return false;

            // A pick-list trait needs at least one entry.
            if (IsListTrait && PickListValues.Count == 0)
                return false;

            if (_editType == EditType.Edit)
            {
                // In Edit mode the data type and name must still match the original trait; New and
                // Copy check the name for emptiness and duplicates instead.
                if (_traitToEdit.DataType != _traitDataType)
                    return false;

                if (_traitToEdit.DisplayName != this.Name)
                    return false;
            }
            else
            {
                if (!IsValidTraitName())
                    return false;
            }

            return true;
        }

        private bool IsValidLength()
        {
            string _;
            return IsValidLength(out _);
        }

        private bool IsValidLength(out string msg)
        {
            // Valid lengths run from 1 to MaxLength inclusive, for example 1 to 10 for a rating
            // trait.
            if (Length <= 0)
            {
                msg = Resource.LengthMustBeGreaterThan_0;
                return false;
            }

            if (Length > MaxLength)
            {
                msg = Resource.LengthExceedsMaximumAllowedLength;
                return false;
            }

            msg = string.Empty;
            return true;
        }

        private bool IsValidTraitName()
        {
            string _;
            return IsValidTraitName(out _);
        }

        private bool IsValidTraitName(out string msg)
        {
            if (string.IsNullOrWhiteSpace(this.Name))
            {
                msg = Resource.NameCannotBeEmpty;
                return false;
            }

            // An edited trait keeps its name: the check passes only when Name equals the original
            // display name, and the message is set up front for the failing case.
            if (_editType == EditType.Edit)
            {
                msg = Resource.NameCannotBeChanged;
                return (_traitToEdit != null) && (_traitToEdit.DisplayName == this.Name);
            }

            //We have to have a reference to the `_allExistingTraits` as there maybe use-cases where outter code may choose not to supply it.
            if (_allExistingTraits == null)
                _allExistingTraits = TraitSelectorViewModel.CombineTraits(_mapStorage, _systemStorage);

            // New names are compared with each existing internal name both as typed and with the
            // _LIST_ prefix that Save gives pick-list traits, so "Color" is rejected when
            // "_LIST_Color" exists. The comparison is ordinal and case-sensitive.
            if (!_allExistingTraits.All(trait =>
                            !trait.Name.Equals(Name) &&
                            !trait.Name.Equals("_LIST_" + Name)))
            {
                msg = Resource.ATraitWithThisNameAlreadyExists;
                return false;
            }

            msg = string.Empty;
            return true;
        }

        private bool IsValidDefaultValue()
        {
            string _;
            return IsValidDefaultValue(out _);
        }

        private bool IsValidDefaultValue(out string msg)
        {
            // An empty default value is allowed for every type.
            if (DefaultTraitValue == null || String.Empty.Equals(DefaultTraitValue))
            {
                msg = string.Empty;
                return true;
            }

            switch (_traitDataType)
            {
                case DataType.Int:
                    if (!string.IsNullOrWhiteSpace(DefaultTraitValue.ToString()))
                    {
                        try
                        {
                            var v = Convert.ToInt32(DefaultTraitValue);
                            // max is the largest number with Length digits: for Length 3 the loop
                            // turns 9 into 99 and then 999, so 1000 is rejected.
                            var max = 9;
                            for (int i = 1; i < Length; i++)
                            {
                                max *= 10;
                                max += 9;
                            }

                            if (v > max)
                            {
                                msg = Resource.ValueExceedsLength;
                                return false;
                            }
                        }
                        catch (Exception e)
                        {
                            // Conversion errors, such as text that is not a number, are logged and
                            // reported as an invalid value instead of being thrown.
                            msg = Resource.InvalidValue;
                            _logger.Warn(e.Message, e);
                            return false;
                        }
                    }
                    break;
                case DataType.Float:
                    if (!string.IsNullOrWhiteSpace(DefaultTraitValue.ToString()))
                    {
                        try
                        {
                            // Decimal defaults use the same all-nines bound, so 999.5 exceeds a
                            // Length of 3.
                            var v = Convert.ToDouble(DefaultTraitValue);
                            var max = 9;
                            for (int i = 1; i < Length; i++)
                            {
                                max *= 10;
                                max += 9;
                            }

                            if (v > max)
                            {
                                msg = Resource.ValueExceedsLength;
                                return false;
                            }
                        }
                        catch (Exception e)
                        {
                            msg = Resource.InvalidValue;
                            _logger.Warn(e.Message, e);
                            return false;
                        }
                    }
                    break;
                case DataType.DateTime:
                    if (!(DefaultTraitValue is DateTime))
                    {
                        try
                        {
                            // The parsed value is written back through the DefaultTraitValue
                            // setter, which validates again and this time finds a DateTime.
                            DefaultTraitValue = Convert.ToDateTime(DefaultTraitValue);
                        }
                        catch (Exception e)
                        {
                            msg = Resource.InvalidValue;
                            _logger.Warn(e.Message, e);
                            return false;
                        }
                    }
                    break;
                case DataType.String:
                    var str = Convert.ToString(DefaultTraitValue);
                    // Text defaults are limited by both Length and a fixed 100 characters,
                    // whichever is smaller.
                    if (str.Length > Length
                        || str.Length > 100)
                    {
                        msg = Resource.ValueExceedsLength;
                        return false;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            msg = string.Empty;
            return true;
        }

        public void Reset()
        {
            // Restores a blank text trait; setting IsTextTrait also sets MaxLength to 2000.
            Name = null;
            Description = null;
            DefaultTraitValue = null;
            IsPreHarvest = true;
            IsTextTrait = true;
            Length = 1;
            PickListValues.Clear();
        }

        public Trait Save()
        {
            // Saving a pick list while the default-value box still holds input asks the user
            // whether to add it; each answer either adds or discards the input and then calls Save
            // again, and this call returns null.
            if (IsListTrait && DefaultTraitValue != null && !String.IsNullOrEmpty(ConvertDefaultValue(DefaultTraitValue) as string))
            {
                UserNotification.SendWarning(
                    string.Format(Resource.Add___0___as_a_pick_list_value_, DefaultTraitValue),
                    Resource.MoistureCurveEditViewModel_OnToolboxCancelled_Save_Changes_,
                    UserNotificationAction.ForAction(() =>
                    {
                        AddPickListValue();
                        if (CanSave())
                        {
                            Save();
                            return;
                        }

                        _logger.Warn("Can't save pick list trait");
                    }, Resource.Yes),
                    UserNotificationAction.ForAction(() =>
                    {
                        DefaultTraitValue = null;
                        if (CanSave())
                        {
                            Save();
                            return;
                        }

                        _logger.Warn("Can't save pick list trait");
                    }, Resource.No));
                
                return null;
            }

            // Past this point the form must be valid; SaveCommand already checks CanSave, and
            // other callers get an exception instead.
            if (!CanSave())
            {
                throw new InvalidOperationException(Resource.TraitIsInvalidAndCannotBeSaved);
            }

            switch (_editType)
            {
                case EditType.New:
                case EditType.Copy:
                    var internalTraitName = string.Empty;
                    if (IsListTrait)
                    {
                        // Pick-list traits get an internal name with the _LIST_ prefix while the
                        // display name stays as typed, matching the duplicate check in
                        // IsValidTraitName.
                        internalTraitName = "_LIST_";
                    }

                    Trait t = new Trait(internalTraitName + this.Name, this.Name, _traitDataType);
                    t.Length = Length;
                    t.Description = Description;
                    if (IsListTrait)
                    {
                        var picklist = PickListValues.Select(item => item.Value).ToList();
                        t.PickListValues = picklist;
                    }
                    else
                    {
                        t.DefaultValue = ConvertDefaultValue(this.DefaultTraitValue);
                    }

                    t.CollectPostPlot = IsPostHarvest;
                    t.DataSource = TraitDataSource.Keyboard;
                    t.Repetitive = IsRepetitive;

                    SaveTrait(t);
                    return t;

                case EditType.Edit:
                    // Edit updates the original object in place; its name and data type are
                    // unchanged because CanSave requires them to match.
                    _traitToEdit.Length = Length;
                    _traitToEdit.Description = Description;
                    _traitToEdit.CollectPostPlot = IsPostHarvest;

                    if (IsListTrait)
                    {
                        var picklist = PickListValues.Select(item => item.Value).ToList();
                        _traitToEdit.PickListValues = picklist;
                    }
                    else
                    {
                        _traitToEdit.DefaultValue = this.ConvertDefaultValue(this.DefaultTraitValue);
                    }

                    _traitToEdit.Repetitive = IsRepetitive;

                    SaveTrait(_traitToEdit);
                    return _traitToEdit;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static T ConvertDefaultValue<T>(DataType dataType, object defaultTraitValue)
        {
            // A null result, for example from an empty string, becomes default(T); otherwise the
            // boxed value is cast, so T must match the converted type, such as int for
            // DataType.Int.
            var result = ConvertDefaultValue(dataType, defaultTraitValue);
            if (result == null)
                return default(T);            
            return (T)result;
        }

        public static object ConvertDefaultValue(DataType dataType, object defaultTraitValue)
        {
            // An empty string means no default, whatever the data type.
            if (defaultTraitValue is string && string.IsNullOrEmpty((string)defaultTraitValue))
                return null;

            switch (dataType)
            {
                case DataType.Int:
                    if (defaultTraitValue == null)
                        return null;
                    // Convert throws FormatException for text that cannot be parsed, for example
                    // "abc".
                    return Convert.ToInt32(defaultTraitValue);
                case DataType.Float:
                    if (defaultTraitValue == null)
                        return null;
                    return Convert.ToDouble(defaultTraitValue);
                case DataType.DateTime:
                    if (defaultTraitValue == null)
                        return null;
                    return Convert.ToDateTime(defaultTraitValue);
                case DataType.String:
                    // A non-string value gives null here.
                    return defaultTraitValue as string;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private object ConvertDefaultValue(object defaultTraitValue)
        {
            return ConvertDefaultValue(_traitDataType, defaultTraitValue);
        }

        private void SaveTrait(Trait trait)
        {
            // Every trait is written to system storage; the map copy is updated only when the map
            // already holds a trait with that internal name.
            _systemStorage.SaveTrait(trait);

            if (_mapStorage.GetTrait(trait.Name) != null)
                _mapStorage.SaveTrait(trait);
        }

        /// <summary>
        /// New and Copy both create a trait on save, while Edit changes the trait passed to Setup.
        /// </summary>
        public enum EditType
        {
            New,
            Edit,
            Copy
        }
    }
}
