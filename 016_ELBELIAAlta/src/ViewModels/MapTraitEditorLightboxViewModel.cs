/*
 * Edits one trait inside a lightbox and writes it to map storage on save. For most traits it edits
 * the length and default value; for pick-list traits it edits the list of allowed values.
 * ShowLightbox sends a message carrying the trait, and OnLightboxLoad copies it into
 * SelectedTrait, which sets the length limits. For pick lists, it also fills PickListValues with
 * child view models that call back through IPickListManager to remove themselves. For pick lists,
 * DefaultValue is a local entry box used to add new values; otherwise it reads and writes the
 * trait's own default directly. Save asks about any entry not yet added, then copies the edited
 * values and length into the trait.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.ViewModels
{
    public class MapTraitEditorLightboxViewModel : LightboxViewModel<MapTraitEditorLightboxViewModel.MapTraitEditorMessage>, IPickListManager
    {
        private readonly IMapStorageAccess _mapStorageAccess;
        private readonly ObservableCollection<PickListValueViewModel> _pickListValues = new ObservableCollection<PickListValueViewModel>();
        private int _length;
        private int _maxLength;
        private ICommand _saveCommand;
        private Trait _selectedTrait;
        private ICommand _addDefaultValueCommand;
        /// <summary>
        /// Entry text for the next pick-list value; not used for traits that are not pick lists.
        /// </summary>
        private object _defaultValue;

        public MapTraitEditorLightboxViewModel(IMapStorageAccess mapStorageAccess)
        {
            if (mapStorageAccess == null)
                throw new ArgumentNullException("mapStorageAccess");

            _mapStorageAccess = mapStorageAccess;
        }

        public Trait SelectedTrait
        {
            get { return _selectedTrait; }
            set
            {
                _selectedTrait = value;
                RaisePropertyChanged(() => SelectedTrait);
                if (_selectedTrait != null)
                {
                    // Integer and Real cap the length at 10 and Date at 2000. String leaves
                    // MaxLength at whatever the previous trait set, and any other type throws.
                    switch (_selectedTrait.DataType)
                    {
                        case DataType.Integer:
                        case DataType.Real:
                            MaxLength = 10;
                            break;
                        case DataType.Date:
                            MaxLength = 2000;
                            break;
                        case DataType.String:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    Length = _selectedTrait.Length;
                    // DefaultValue and MinLength both depend on the selected trait, so their
                    // bindings are refreshed after it changes.
                    RaisePropertyChanged(() => DefaultValue);
                    RaisePropertyChanged(() => MinLength);
                }
            }
        }

        public ObservableCollection<PickListValueViewModel> PickListValues
        {
            get { return _pickListValues; }
        }

        public ICommand AddDefaultValueCommand
        {
            get { return _addDefaultValueCommand = _addDefaultValueCommand ?? new RelayCommand(AddPickListValue, CanAddPickListValue); }
        }

        /// <summary>
        /// Adding is allowed when the entry is null or empty, or when its text exactly matches no
        /// existing value (case-sensitive).
        /// </summary>
        private bool CanAddPickListValue()
        {
            if (DefaultValue == null)
                return true;

            var defValueStr = Convert.ToString(DefaultValue);

            if (string.IsNullOrEmpty(defValueStr))
                return true;

            return PickListValues.All(item => item.Value != defValueStr);
        }

        private void AddPickListValue()
        {
            if (DefaultValue == null)
                return;

            var defValueStr = Convert.ToString(DefaultValue);
            // Whitespace-only entries are stored as an empty string, so at most one blank value
            // can be added.
            if (string.IsNullOrWhiteSpace(defValueStr))
                defValueStr = string.Empty;

            // A blank value is dropped when a blank entry already exists, and the input is cleared.
            if (defValueStr.Length == 0 && PickListValues.Any(item => string.IsNullOrWhiteSpace(item.Value)))
            {
                DefaultValue = null;
                return;
            }

            PickListValues.Add(new PickListValueViewModel(defValueStr, this));
            DefaultValue = null;
            RaisePropertyChanged(() => PickListValues);
        }

        public void RemovePickListItem(PickListValueViewModel vm)
        {
            // Raises a notification only when the item was actually in the list.
            if (PickListValues.Remove(vm))
                RaisePropertyChanged(() => PickListValues);
        }

        public bool IsPickList
        {
            get
            {
                if (SelectedTrait == null)
                    return false;

                return SelectedTrait.IsPickList;
            }
        }

        public object DefaultValue
        {
            get
            {
                if (SelectedTrait == null)
                    return null;

                if (SelectedTrait.IsPickList)
                {
                    return _defaultValue;
                }

                return SelectedTrait.DefaultValue;
            }
            set
            {
                // For traits that are not pick lists, the default is written straight onto the
                // trait object, before Save runs.
                if (SelectedTrait == null || !SelectedTrait.IsPickList)
                {
                    if (SelectedTrait != null)
                        SelectedTrait.DefaultValue = value;
                    RaisePropertyChanged(() => DefaultValue);
                    RaisePropertyChanged(() => MinLength);
                    return;
                }

                Set(() => DefaultValue, ref _defaultValue, value);
            }
        }

        /// <summary>
        /// Length may not drop below the default's text length, and with no default the floor is 1;
        /// for example, a default of 12.5 gives a MinLength of 4.
        /// </summary>
        public int MinLength
        {
            get
            {
                if (DefaultValue == null)
                    return 1;

                return DefaultValue.ToString().Length;
            }
        }

        public int Length
        {
            get { return _length; }
            set
            {
                _length = value;
                RaisePropertyChanged(() => Length);
            }
        }

        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                _maxLength = value;
                RaisePropertyChanged(() => MaxLength);
            }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand = _saveCommand ?? new RelayCommand(Save, CanSave); }
        }

        /// <summary>
        /// Largest number that fits in MaxLength digits, capped at the ten digits of int.MaxValue.
        /// MaxLength 3 gives 999 and MaxLength 0 gives 9. MaxLength 10 gives ten nines, which
        /// overflows int, so int.MaxValue is returned.
        /// </summary>
        public int MaxValue
        {
            get
            {
                var maxValueBuilder = string.Empty;
                var maxValue = int.MaxValue.ToString(CultureInfo.InvariantCulture);
                for (var index = 0; index < MaxLength && index < maxValue.Length; index++)
                {
                    maxValueBuilder += 9.ToString(CultureInfo.InvariantCulture);
                }

                if (string.IsNullOrEmpty(maxValueBuilder))
                    return 9;

                int itemResult;
                if (int.TryParse(maxValueBuilder, out itemResult))
                    return itemResult;

                return int.MaxValue;
            }
        }

        protected override void OnLightboxLoad(MapTraitEditorMessage msg)
        {
            SelectedTrait = msg.SelectedTrait;
            if (SelectedTrait != null && SelectedTrait.IsPickList)
            {
                // Pick-list values are reloaded from the trait each time a pick-list trait is
                // opened; for other traits the collection is left as it was.
                PickListValues.Clear();
                foreach (var item in SelectedTrait.PickListValues)
                {
                    PickListValues.Add(new PickListValueViewModel(item, this));
                }
            }
        }

        protected override void CloseLightbox(ToolboxCancelledEventArgs obj)
        {
            Hide();
        }

        private bool CanSave()
        {
            if (SelectedTrait == null)
                return false;

            // Saving is blocked while the length is shorter than the default value's text.
            if (Length < MinLength)
                return false;

            return true;
        }

        private void Save()
        {
            if (SelectedTrait.IsPickList)
            {
                // An entry that was typed but not added triggers a yes/no prompt. Either answer
                // clears the entry, by adding it or by discarding it, and then calls Save again,
                // which then takes the normal path.
                if (DefaultValue != null)
                {
                    UserNotification.SendWarning(string.Format(Resource.Add___0___as_a_pick_list_value_, DefaultValue),
                        Resource.MoistureCurveEditViewModel_OnToolboxCancelled_Save_Changes_,
                        UserNotificationAction.ForAction(
                            () =>
                            {
                                AddPickListValue();
                                Save();
                            }, Resource.Yes),
                        UserNotificationAction.ForAction(
                            () =>
                            {
                                DefaultValue = null;
                                Save();
                            }, Resource.No));
                    return;
                }

                SelectedTrait.PickListValues = PickListValues.Select(s => s.Value).ToList();
                // Length grows to fit the longest value; for example, Length 5 with the values
                // apple and bananas ends as 7.
                foreach (var value in SelectedTrait.PickListValues)
                {
                    if (Length < value.Length)
                        Length = value.Length;
                }
            }
            else
                SelectedTrait.DefaultValue = DefaultValue;

            // The length is written for both kinds of trait before the trait is persisted and the
            // lightbox is closed.
            SelectedTrait.Length = Length;
            _mapStorageAccess.Storage.SaveTrait(SelectedTrait);

            Hide();
        }

        private void Hide()
        {
            HideLightbox();
        }

        public static MapTraitEditorMessage ShowLightbox(Trait selectedTrait)
        {
            var msg = new MapTraitEditorMessage(selectedTrait);
            msg.Show();

            return msg;
        }

        /// <summary>
        /// Carries the trait to edit from ShowLightbox to OnLightboxLoad.
        /// </summary>
        public class MapTraitEditorMessage : LightboxMessage<MapTraitEditorLightbox>
        {
            private readonly Trait _trait;

            public MapTraitEditorMessage(Trait trait)
            {
                _trait = trait;
            }

            public Trait SelectedTrait
            {
                get { return _trait; }
            }
        }
    }
}
