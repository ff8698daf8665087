/*
 * Backs the identifier filter settings screen, which holds the identifier to filter on, the string
 * comparison and the search text. OnAppeared loads every identifier from cached storage and builds
 * three settings. Their retrieve callbacks read saved values from CachedStorage, and their save
 * callbacks write to Storage and update the matching public property. OnAppeared then registers
 * the settings, calls ResetSettings and takes the comparison from the resulting display value. Ok
 * raises IdentifierFilterSettingsChanged once the base Ok has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels.Spatial;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Spatial
{
    public sealed class IdentifierFilterSettingsViewModel : SpatialSettingsViewModel<IdentifierFilterSettingsMessage>
    {
        private readonly IMapStorageAccess _storageAccess;
        /// <summary>
        /// Both selectable settings are created in OnAppeared, not in the constructor, so they stay
        /// null until the screen first appears.
        /// </summary>
        private SelectableMapSetting _selectableFilterType;
        private SelectableMapSetting _selectableIdentifiersSetting;

        public IdentifierFilterSettingsViewModel(IMapStorageAccess storageAccess, IAsyncDispatcher dispatcher, ILoggerFactory loggerFactory) 
            : base(dispatcher, loggerFactory)
        {
            _storageAccess = storageAccess ?? throw new ArgumentNullException(nameof(storageAccess));
        }

        public string? FilterValue { get; private set; }
        public StringSpatialSetting? FilterValueSetting { get; private set; }
        public override string Header => Properties.Resource.IdentifierFilterSettingsViewModel_Header_Identifier_Filter_Settings;
        public StringFilterComparison SelectedFilterComparison { get; private set; }
        public Identifier? SelectedIdentifier { get; private set; }

        public override async Task OnAppeared(IdentifierFilterSettingsMessage message)
        {
            await base.OnAppeared(message).ConfigureAwait(false);

            var idsCollection = await _storageAccess.CachedStorage.GetAllIdentifiers().ConfigureAwait(false);
            var displayIds = new List<object>(idsCollection);
            // The list on screen leaves out identifiers named RangeRow and those whose data type
            // is String, Integer or Double. The full idsCollection is still what
            // RetrieveSavedIdentifier searches.
            displayIds.RemoveAll((object i) =>
            {
                var id = (Identifier)i;
                // ReSharper disable once MergeIntoPattern
                // ReSharper disable once MergeSequentialPatterns
                if (id is { Name: "RangeRow" } || id is { DataType: DataType.String or DataType.Integer or DataType.Double })
                {
                    return true;
                }

                // ReSharper disable once RedundantIfElseBlock
                else
                {
                    return false;
                }
            });

            // Starting comparison, which the end of this method replaces with the display value
            // produced by ResetSettings.
            SelectedFilterComparison = StringFilterComparison.BeginsWith;
            FilterValueSetting = new StringSpatialSetting(Properties.Resource.IdentifierFilterSettingsViewModel_IdentifierFilterSettingsViewModel_Search_Criteria, RetrieveSavedFilterValue,
                SaveIdentifierFilterValue);
            _selectableFilterType = new SelectableMapSetting(Properties.Resource.IdentifierFilterSettingsViewModel_IdentifierFilterSettingsViewModel_Search_Comparison, "filterType", GetStringFilterComparisonValues(),
                RetrieveSavedFilterType, SaveFilterType);

            _selectableIdentifiersSetting = new SelectableMapSetting(Properties.Resource.IdentifierFilterSettingsViewModel_IdentifierFilterSettingsViewModel_Select_Identifier, "ids", displayIds, async () => await RetrieveSavedIdentifier(idsCollection).ConfigureAwait(false),
                SaveSelectedIdentifier);
            // SavedValue is read before ResetSettings runs; the as cast leaves SelectedIdentifier
            // null when the value is not an Identifier.
            SelectedIdentifier = _selectableIdentifiersSetting.SavedValue as Identifier;
            _selectableIdentifiersSetting.Saved += OnIdentifierSaved;
            FilterValue = FilterValueSetting.DisplayValue as string;
            AddSettings([_selectableIdentifiersSetting, _selectableFilterType, FilterValueSetting]);
            await ResetSettings().ConfigureAwait(false);
            // The cast with ! expects a boxed StringFilterComparison, which both
            // GetStringFilterComparisonValues and RetrieveSavedFilterType supply.
            SelectedFilterComparison = (StringFilterComparison)_selectableFilterType.DisplayValue!;
        }

        void OnIdentifierSaved(object sender, EventArgs e)
        {
        }

        public override bool CanSelectOk()
        {
            // Ok is allowed only when no setting reports an error; with an empty Settings list,
            // All returns true.
            return Settings.All(setting => !setting.HasError);
        }

        public override IScreenChangeMessage CreateScreenMessage()
        {
            return new IdentifierFilterSettingsMessage(this);
        }

        public event EventHandler? IdentifierFilterSettingsChanged;
        public override async Task Ok()
        {
            await base.Ok().ConfigureAwait(false);
            // Subscribers are notified only after base Ok has finished.
            IdentifierFilterSettingsChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Matches the saved name against every loaded identifier: a stored "Depth" with names Zone
        /// and Depth returns Depth, and an unmatched name gives null. With nothing saved it uses
        /// the first identifier, or null if the list is empty.
        /// </summary>
        private async Task<Identifier?> RetrieveSavedIdentifier(IReadOnlyList<Identifier> idsCollection)
        {
            var hasIdKey = await _storageAccess.CachedStorage.HasSetting(ReservedSettings.IdentifierFilterId)
                .ConfigureAwait(false);
            if (hasIdKey)
            {
                var setting = await _storageAccess.CachedStorage.GetSetting(ReservedSettings.IdentifierFilterId,
                        s => idsCollection.FirstOrDefault(id => id.Name.Equals(s)))
                    .ConfigureAwait(false);
                return setting;
            }

            return idsCollection.FirstOrDefault();
        }

        private List<object> GetStringFilterComparisonValues()
        {
            // Each enum member is boxed as object so that SelectableMapSetting can offer it as a
            // choice.
            var array = Enum.GetValues(typeof(StringFilterComparison));
            var objects = array.Cast<object>().ToList();
            return objects;
        }

        private async Task<object> RetrieveSavedFilterType()
        {
            var hasIdKey = await _storageAccess.CachedStorage.HasSetting(ReservedSettings.IdentifierFilterType)
                .ConfigureAwait(false);
            if (hasIdKey)
            {
                // Reads back the enum name that SaveFilterType wrote; Enum.Parse throws
                // ArgumentException if the stored name is not a member.
                var setting = await _storageAccess.CachedStorage.GetSetting(ReservedSettings.IdentifierFilterType
                        , s => (StringFilterComparison)Enum.Parse(typeof(StringFilterComparison), s))
                    .ConfigureAwait(false);
                return setting;
            }

            // Nothing saved yet, so the comparison defaults to BeginsWith.
            return StringFilterComparison.BeginsWith;
        }

        private async Task<string> RetrieveSavedFilterValue()
        {
            var hasIdKey = await _storageAccess.CachedStorage.HasSetting(ReservedSettings.IdentifierFilterValue)
                .ConfigureAwait(false);
            if (hasIdKey)
            {
                var setting = await _storageAccess.CachedStorage.GetSetting(ReservedSettings.IdentifierFilterValue
                        , s => s)
                    .ConfigureAwait(false);
                return setting!;
            }

            // With nothing saved, the search text starts out empty.
            return string.Empty;
        }

        private Task SaveSelectedIdentifier(SelectableMapSetting setting)
        {
            // Only an Identifier display value is stored, and any other value changes nothing. The
            // Name is written because RetrieveSavedIdentifier matches on it.
            if (setting.DisplayValue is Identifier identifier)
            {
                SelectedIdentifier = identifier;
                return _storageAccess.Storage.SaveSetting(ReservedSettings.IdentifierFilterId,
                    SelectedIdentifier.Name);
            }

            return Task.CompletedTask;
        }

        private Task SaveFilterType(SelectableMapSetting setting)
        {
            SelectedFilterComparison = (StringFilterComparison)setting.DisplayValue!;
            // Stored as the enum name so that RetrieveSavedFilterType can parse it back.
            return _storageAccess.Storage.SaveSetting(ReservedSettings.IdentifierFilterType, SelectedFilterComparison.ToString());
        }

        private Task SaveIdentifierFilterValue(StringSpatialSetting setting)
        {
            // FilterValue is updated before the write, so the property holds the new text even
            // while the save is still running.
            FilterValue = (string)setting.DisplayValue!;
            return  _storageAccess.Storage.SaveSetting(ReservedSettings.IdentifierFilterValue, FilterValue);
        }
    }
}
